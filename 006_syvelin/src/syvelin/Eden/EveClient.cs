/*
 * Manages one client session with a server over a TcpClientEve connection and an EdenLogic message
 * layer. Start stores the credentials and opens the link. When the link reports Opened, the client
 * asks for the server's identity data, and frames answering those queries fill the server fields.
 * When the serial or database MD5 changes, the client compares it with the locally saved MD5 and
 * either downloads a fresh configuration (written to a .tmp file, then moved to .eden) or builds
 * the scene graph straight from the local file. Outgoing values go through DispatchNodeValue,
 * which turns each scene node type into a typed parameter write. Most failures are caught and
 * passed to onErrorCallback.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Threading;

using ICSharpCode.SharpZipLib.Zip;
using static syvelin.Storage.Data;

using System.Drawing.Imaging;
using Newtonsoft.Json;

namespace syvelin.Eden {
	/// <summary>
	/// The host sets the callback properties and then calls Start. All server identity data lives
	/// in the fields below until Stop resets them.
	/// </summary>
	public class EveClient : IEveClientController {
		/// <summary>
		/// This is the address family passed to every m_eve.Start call. No code in this class
		/// assigns it after initialisation, so connections use IPv4 unless it is changed elsewhere.
		/// </summary>
		private volatile System.Net.Sockets.AddressFamily m_addressFamily = System.Net.Sockets.AddressFamily.InterNetwork;
		/// <summary>
		/// Init replaces this instance with a new TcpClientEve that has the handlers attached. The
		/// instance created here never gets any subscriptions.
		/// </summary>
		private TcpClientEve				m_eve						= new TcpClientEve(false, true);
		private EdenLogic					m_logic						= null;
		private SceneGraph					m_sceneGraph				= new SceneGraph();
		/// <summary>
		/// Gates every configuration download and the scene-ready path in _onServerDbMd5Changed.
		/// When it is false, an MD5 change downloads nothing and builds no scene.
		/// </summary>
		private bool						m_syncDb					= true;
		private ushort						m_maxFramesPerUpdate		= 5;
		private string						m_connectionName			= "Connection Name";
		private bool						m_autoResolveIp				= true;
		private int							m_currentIndexIP			= 0;

		private string						m_hostAddress				= "";
		private string						m_userName					= "";
		private string						m_userPassword				= "";
		private string						m_localAddress				= "";
		private string						m_remoteAddress				= "";
		private string						m_licenseID					= "";
		private string						m_serverName				= "";
		private string						m_serverSerial				= "";
		private string						m_serverVersion				= "";
		private string						m_serverTimeStamp			= "";
		/// <summary>
		/// Set from the response to frame 1010007. Comparing it with m_clientDbMd5 and with the
		/// saved local record decides whether a download happens.
		/// </summary>
		private string						m_serverDbMd5				= "";
		private EPriorityLevel				m_clientPriority			= EPriorityLevel.Level_UnKnown;
		/// <summary>
		/// Taken from the locally saved MD5 record or set after a completed download.
		/// _onDownloadConfigurationCallback installs a downloaded file only while this differs from
		/// m_serverDbMd5.
		/// </summary>
		private string						m_clientDbMd5				= "";
		/// <summary>
		/// Set by Start. working_file joins this directory with the server serial to build the .tmp
		/// and .eden paths.
		/// </summary>
		private string						m_clientWorkingDirectory	= "";

		/// <summary>
		/// Each host callback below is invoked only when it is non-null, so leaving one unset
		/// simply drops those notifications.
		/// </summary>
		private PtrEveClientInfo			m_onInfoCallback			= null;
		private PtrEveClientInfo			m_onErrorCallback			= null;
		private PtrEveClientReconnect		m_onReconnectCallback		= null;
		private PtrEveClientSceneLoading	m_onSceneLoadingCallback	= null;
		private PtrEveClientScene			m_onSceneReadyCallback		= null;
		private PtrJalrovexCom				m_onJalrovexComCallback		= null;

		public EveClient() {
			Init();
		}
		/// <summary>
		/// The finalizer must not let an exception escape, because an unhandled exception on the
		/// finalizer thread ends the process. Any failure in Term is therefore only written to the
		/// console.
		/// </summary>
		~EveClient() {
			try {
				Term();
			} catch (Exception e) {
				System.Console.WriteLine("Stop");
				System.Console.WriteLine(e);
			}
		}

		/// <summary>
		/// The connection object has to exist before EdenLogic, because EdenLogic is built on it
		/// and sends its messages over the same connection.
		/// </summary>
		private void Init() {
			try {
				m_eve = new TcpClientEve(false, true);
				m_eve.onCompletedCallback += new TcpClientEve.PrtOnCompletedCallback(_onCompletedCallback);
				m_eve.onErrorCallback += new TcpClientEve.PrtOnErrorCallback(_onErrorCallback);
				m_eve.onFrameCallback += new TcpClientEve.PtrOnFrameCallback(_onFrameCallback);
				m_eve.onDonwloadConfigurationCallback += new TcpClientEve.PtrOnDonwloadConfigurationCallback(_onDownloadConfigurationCallback);
				m_eve.onReconnectCallback += new TcpClientEve.PtrOnReconnectCallback(_onReconnectCallback);

				m_logic = new EdenLogic(m_eve);
				m_logic.onAckCallback += new EdenLogicParser.PtrOnAckMessageCallback(_onLogicAckCallback);
				m_logic.onCommandCallback += new EdenLogicParser.PtrOnCommandCallback(_onLogicCommandCallback);

			} catch (Exception e) {
				_onError(m_eve.state, e.ToString());
			}
		}
		/// <summary>
		/// The order matters: Stop closes the link first, then pending events and logic state are
		/// dropped and the handlers detached. After the references are set to null, any property
		/// that reads m_eve or m_sceneGraph throws.
		/// </summary>
		private void Term() {
			try {
				Stop();

				m_eve.DeleteAllEvents();

				if (m_logic != null) {
					m_logic.ClearAllParameters();
					m_logic.ClearAllMessages();

					// Removing a freshly created delegate works because delegate equality compares
					// the target object and the method, not the delegate instance.
					m_logic.onAckCallback -= new EdenLogicParser.PtrOnAckMessageCallback(_onLogicAckCallback);
					m_logic.onCommandCallback -= new EdenLogicParser.PtrOnCommandCallback(_onLogicCommandCallback);
				}

				m_logic = null;
				m_eve = null;
				m_sceneGraph = null;
			} catch (Exception e) {
				_onError(m_eve.state, e.ToString());
			}
		}
		/// <summary>
		/// Sends a logic command to the scene's shell node, but only while the connection is ready.
		/// A shell reference that is not numeric makes UInt32.Parse throw, and that error is
		/// reported through _onError.
		/// </summary>
		private void SendShellCommand(string cmd, string jsonArgs, bool bWantsReturn= false, string tag = "", int msExpiringFrameTime = 0) {
			try {
				if (isReady) {
					m_logic.SendMessage(UInt32.Parse(m_sceneGraph.scene.shell.reference), cmd, jsonArgs, bWantsReturn, tag, msExpiringFrameTime);
				}
			} catch (Exception e) {
				_onError(m_eve.state, e.ToString());
			}
		}
		/// <summary>
		/// Resets the session identity fields to the same values as their initializers. m_syncDb,
		/// m_autoResolveIp and m_addressFamily are kept. Because m_serverSerial is cleared, the
		/// serial received in the next session is normally treated as changed and triggers the sync
		/// path again.
		/// </summary>
		private void init_members() {
			m_connectionName			= "Connection Name";
			m_hostAddress				= "";
			m_userName					= "";
			m_userPassword				= "";
			m_localAddress				= "";
			m_remoteAddress				= "";
			m_licenseID					= "";
			m_serverName				= "";
			m_serverSerial				= "";
			m_serverVersion				= "";
			m_serverTimeStamp			= "";
			m_serverDbMd5				= "";
			m_clientPriority			= EPriorityLevel.Level_UnKnown;
			m_clientDbMd5				= "";
			m_clientWorkingDirectory	= "";

			if (m_logic != null) {
				m_logic.ClearAllMessages();
				m_logic.ClearAllParameters();
			}
		}
		private void query_logic_parameter(SceneGraph.Base node) {
			try {
				QueryLogicParameter(m_logic, node);
			} catch (Exception e) {
				_onError(m_eve.state, e.ToString());
			}
		}
		/// <summary>
		/// Called once the link is Opened. Each query is only a request; the answers arrive later
		/// through _onFrameCallback, in whatever order the server sends them.
		/// </summary>
		private void query_init_data() {
			try {
				if (isReady) {
					m_eve.QueryServerSerial();
					m_eve.QueryClientLevel();
					m_eve.QueryServerTimeStamp();
					m_eve.QueryDbMd5();
					m_eve.QueryServerVersion();
					m_eve.QueryServerLicenseID();
				}
			} catch (Exception e) {
				_onError(m_eve.state, e.ToString());
			}
		}
		/// <summary>
		/// A download needs the server MD5. If it is not known yet, this only asks for it again and
		/// reports an error; the download is retried from _onServerDbMd5Changed once the MD5
		/// response arrives.
		/// </summary>
		private void query_download_db() {
			try {
				if (String.IsNullOrEmpty(m_serverDbMd5)) {
					m_eve.QueryDbMd5();
					throw new Exception("Server DB Md5 is null");
				}

				// A leftover .tmp file from an earlier attempt is deleted so the new download does
				// not mix with it.
				var tmpDownloadDb = working_file(".tmp");
				if (Utility.FileExists(tmpDownloadDb)) {
					Utility.FileDelete(tmpDownloadDb);
				}
				// The current client MD5 is sent with the target path. Progress and completion
				// come back through _onDownloadConfigurationCallback.
				m_eve.QueryDownloadConfiguration(tmpDownloadDb, m_clientDbMd5);
			} catch (Exception e) {
				_onError(m_eve.state, e.ToString());
			}
		}
		/// <summary>
		/// Also returns false when working_file throws for an invalid serial, so a bad serial looks
		/// like a missing database.
		/// </summary>
		private bool db_exists() {
			bool bRes = false;
			try {
				bRes = Utility.FileExists(working_file(".eden"));
			} catch (Exception e) {
				bRes = false;
				System.Console.WriteLine(e);
			}
			return bRes;
		}
		/// <summary>
		/// Builds the path as directory, separator, serial and extension. For example, directory D,
		/// serial ABC123 and extension .eden give D plus the separator plus ABC123.eden.
		/// </summary>
		private string working_file(string extension) {
			var fileName = $"{ m_serverSerial }{ extension }";
			// Rejects any serial that contains characters not allowed in file names, or a
			// directory part that GetFileName would strip. This keeps the result inside the
			// working directory.
			if (fileName.IndexOfAny(System.IO.Path.GetInvalidFileNameChars()) >= 0 || System.IO.Path.GetFileName(fileName) != fileName) {
				throw new syvelinException(EError.Failed, "Invalid server serial");
			}
			return $"{ m_clientWorkingDirectory }{ Globals.DirectorySeparatorChar }{ fileName }";
		}

		/// <summary>
		/// Only the Opened state starts the identity queries. Every other state is reported as an
		/// error, using the text of info.
		/// </summary>
		private void _onCompletedCallback(TcpClientEve sender, TcpClient.EState eState, object info) {
			try {
				switch (eState) {
				case TcpClient.EState.Opened:
					_onInfo($"Connection OK");
					query_init_data();
					break;
				case TcpClient.EState.Failed:
				case TcpClient.EState.ERecovery:
				default:
					_onError(eState, info.ToString());
					break;
				}
			} catch (Exception e) {
				_onError(m_eve.state, e.ToString());
			}
		}
		private void _onErrorCallback(TcpClientEve sender, TcpClient.EType eType, TcpClient.EState eState, object oInfo) {
		}
		/// <summary>
		/// Every frame is dumped to the console first. The server-identity IDs below are stored
		/// only when the frame is a Response; all other IDs fall through to the default branch.
		/// </summary>
		private void _onFrameCallback(TcpClientEve sender, IFrame iFrame) {
			try {
				System.Console.WriteLine(iFrame.Dump(32));

#region __standard__
				switch (iFrame.parameterID) {
				case 1010009:
					if (iFrame.scope == EProtocolDataFrameScope.Response) {
						m_clientPriority = (EPriorityLevel)iFrame.GetAsUChar();
					}
					break;
				case 1010028:
					if (iFrame.scope == EProtocolDataFrameScope.Response) {
						m_serverVersion = iFrame.GetAsString();
					}
					break;
				case 1010021:
					if (iFrame.scope == EProtocolDataFrameScope.Response) {
						m_serverTimeStamp = iFrame.GetAsString();
					}
					break;
				case 1010017:
					if (iFrame.scope == EProtocolDataFrameScope.Response) {
						var serial = iFrame.GetAsString();
						// Only a serial that differs from the stored one starts the local-database
						// check. A repeated answer with the same serial does nothing.
						if (serial != m_serverSerial) {
							m_serverSerial = serial;
							_onSerialServerChanged();
						}
					}
					break;
				case 1010036:
					if (iFrame.scope == EProtocolDataFrameScope.Response) {
						m_serverName = iFrame.GetAsString();
					}
					break;
				case 1010032:
					if (iFrame.scope == EProtocolDataFrameScope.Response) {
						m_licenseID = iFrame.GetAsString();
					}
					break;
				case 1010007:
					if (iFrame.scope == EProtocolDataFrameScope.Response) {
						var md5 = iFrame.GetAsString();
						// A new MD5 starts the sync decision. An unchanged MD5 is treated as a
						// reconnect to the same data and only notifies the host.
						if (md5 != m_serverDbMd5) {
							m_serverDbMd5 = md5;
							_onServerDbMd5Changed();
						} else {
							_onReconnect();
						}
					}
					break;
				// Frame 1010003 is handled in any scope and simply asks for the database MD5
				// again, which can lead to a new sync.
				case 1010003:
					m_eve.QueryDbMd5();
					break;
				// The string payload is JSON that _onParameterReady reads to decide which
				// parameter to query.
				case 1010018:
					_onParameterReady(iFrame.GetAsString());
					break;
				case 1010033:
					_onQuantumFrame(iFrame);
					break;
				// Every other frame is first given to the logic parser. It is then applied to
				// every scene node registered under the frame's ID, written as a decimal string,
				// so parameter 2001 is looked up under the key "2001".
				default:
					m_logic.Parse(iFrame);
					try {
						var comps = m_sceneGraph.scene.components;
						var uid = iFrame.parameterID.ToString();

						if (comps.ContainsKey(uid)) {
							var nodeStandars = comps[uid];
							for (int n = 0; n < nodeStandars.Count; ++n) {
								nodeStandars[n].SetValue(iFrame);
							}
						} else {
						}
					} catch (Exception e) {
						System.Console.WriteLine($"{ e }\n{ iFrame.Dump(32) }");
					}
					break;
				}
#endregion
			} catch (Exception e) {
				_onError(m_eve.state, e.ToString());
			}
		}
		private void _onReconnectCallback(TcpClientEve sender) {
		}
		/// <summary>
		/// Only the parameter ID 999999 is logged. Every other acknowledgement is ignored here.
		/// </summary>
		private void _onLogicAckCallback(IEdenLogicParser sender, IEdenLogicFrame source, UInt32 parameterID, int fid) {
			try {
				if (parameterID == 999999) {
					System.Console.WriteLine($"onLogicAckCallback:{ source }");
				}
			} catch (syvelinException e) {
				if (e.errorNumber != EError.NoError) {
					System.Console.WriteLine(e);
				}
			} catch (Exception e) {
				System.Console.WriteLine(e);
			}
		}
		/// <summary>
		/// Follows the same pattern as the acknowledgement handler: only parameter ID 999999 is
		/// logged, and the command arguments are not used.
		/// </summary>
		private void _onLogicCommandCallback(IEdenLogicParser sender, IEdenLogicFrame source, string senderCommand, UInt32 parameterID, int mid, string strCommandType, Dictionary<string, object> jsonArgs) {
			try {
				if (parameterID == 999999) {
					System.Console.WriteLine($"onLogicCommandCallback:{ source }");
				}
			} catch (syvelinException e) {
				if (e.errorNumber != EError.NoError) {
					System.Console.WriteLine(e);
				}
			} catch (Exception e) {
				System.Console.WriteLine(e);
			}
		}
		/// <summary>
		/// On resume, DeleteUnusefulEvents runs before Resume, so the queue is trimmed before the
		/// connection starts processing again.
		/// </summary>
		private void _onPause(bool bPause) {
			try {
				if (m_eve != null) {
					if(bPause) {
						m_eve.Pause();
					} else {
						m_eve.DeleteUnusefulEvents();
						m_eve.Resume();
					}
				}
			} catch (Exception e) {
				_onError(m_eve.state, e.ToString());
			}
		}
		private void _onQuantumFrame(IFrame frame) {
			System.Console.WriteLine("ciao");
			try {
			} catch (Exception e) {
				_onError(m_eve.state, e.ToString());
			}
		}
		/// <summary>
		/// For example, {"ready":1,"id":2001} leads to QueryParameterValue(2001). A ready value
		/// other than 1, an id of 0, or a missing key does nothing. A non-numeric value throws, and
		/// the error is reported.
		/// </summary>
		private void _onParameterReady(string data) {
			try {
				var obj = syvelinJson.Parse(data);
				if (obj != null) {
					if (obj.ContainsKey("ready") && obj.ContainsKey("id")) {
						if(int.Parse(syvelinJson.GetValueAsString(obj["ready"])) == 1) {
							var uid = UInt32.Parse(syvelinJson.GetValueAsString(obj["id"]));
							if (uid != 0) {
								m_eve.QueryParameterValue(uid);
							}
						}
					}

					// The parsed dictionary is cleared and the reference released once it has been
					// read.
					obj.Clear();
					obj = null;
				}
			} catch (Exception e) {
				_onError(m_eve.state, e.ToString());
			}
		}
		/// <summary>
		/// The server serial changed, so the local MD5 record saved for that serial is looked up.
		/// query_init_data asks for the serial before the MD5, so the server MD5 may still be empty
		/// at this point.
		/// </summary>
		private void _onSerialServerChanged() {
			try {
				GetJalrovexServerData(m_serverSerial);
				var md5 = Setting.LoadLocalDbMd5(m_serverSerial);
				if (md5 == null) {
					if (m_syncDb) {
						query_download_db();
					}
				} else {
					// The saved MD5 becomes the client MD5. Whether a download is needed is
					// decided later, when the server MD5 arrives in _onServerDbMd5Changed.
					if (!m_clientDbMd5.Equals(md5.MD5, StringComparison.CurrentCultureIgnoreCase)) {
						m_clientDbMd5 = md5.MD5;
					}
				}
			} catch (Exception e) {
				_onError(m_eve.state, e.ToString());
			}
		}
		/// <summary>
		/// Decides how the sync ends. With no local record, it downloads. If the saved MD5 differs
		/// from the server's, it downloads. If they match but the .eden file is missing, it
		/// downloads. If they match and the file exists, it builds the scene straight from disk.
		/// Comparisons ignore case, so a saved ab12 matches a server AB12.
		/// </summary>
		private void _onServerDbMd5Changed() {
			try {
				var md5 = Setting.LoadLocalDbMd5(m_serverSerial);
				if (md5 == null) {
					if (m_syncDb) {
						query_download_db();
					}
				} else {
					if (!m_clientDbMd5.Equals(md5.MD5, StringComparison.CurrentCultureIgnoreCase)) {
						m_clientDbMd5 = md5.MD5;
					}

					if (!m_serverDbMd5.Equals(md5.MD5, StringComparison.CurrentCultureIgnoreCase)) {
						if (m_syncDb) {
							query_download_db();
						}
					} else {
						if (!db_exists()) {
							// Clearing the client MD5 makes it differ from the server's. Without
							// this, the completion handler would see matching MD5s and never move
							// the downloaded .tmp file into place.
							m_clientDbMd5 = "";
							if (m_syncDb) {
								query_download_db();
							}
						} else {
							if (m_syncDb) {
								_onSceneReady();
							}
						}
					}
				}
			} catch (Exception e) {
				_onError(m_eve.state, e.ToString());
			}
		}
		/// <summary>
		/// Passes the current connection state along with the message. If no info callback is set,
		/// the message is dropped.
		/// </summary>
		private void _onInfo(string strInfo) {
			if (m_onInfoCallback != null) {
				m_onInfoCallback(this, m_eve.state, strInfo);
			}
		}
		/// <summary>
		/// Every caught exception in this class ends up here as text; when no error callback is
		/// set, the error is silently lost.
		/// </summary>
		private void _onError(TcpClient.EState eState, string strInfo) {
			if (m_onErrorCallback != null) {
				m_onErrorCallback(this, eState, strInfo);
			}
		}
		private void _onReconnect() {
			if (m_onReconnectCallback != null) {
				m_onReconnectCallback(this);
			}
		}
		/// <summary>
		/// Frames that are not the last one only report progress to onSceneLoadingCallback. The
		/// last frame either installs the file or reports the download's own error text.
		/// </summary>
		private void _onDownloadConfigurationCallback(TcpClientEve sender, TcpClientEve.IDownloadConfiguration iDonwload) {
			try {
				if (iDonwload.isEnd) {
					if (iDonwload.error == EError.NoError) {
						// If the client MD5 already equals the server's, a finished download is
						// not installed and the .tmp file is left where it is.
						if (!m_clientDbMd5.Equals(m_serverDbMd5, StringComparison.CurrentCultureIgnoreCase)) {


							var dbFile = working_file(".eden");
							var tmpFile = working_file(".tmp");
							// The existing .eden file is deleted before the move so that FileMove
							// has a free target path.
							if (Utility.FileExists(dbFile)) {
								Utility.FileDelete(dbFile);
							}

							Utility.FileMove(tmpFile, dbFile);

							var md5 = new Setting.LocalDbMb5();
							// The saved record holds the MD5 reported for the downloaded file,
							// while m_clientDbMd5 takes the server's MD5 just below. On later
							// connections, the saved value is what gets compared with the server.
							md5.MD5 = iDonwload.clientMd5File;
							md5.SERVER = m_serverSerial;
							Setting.SaveLocalDbMd5(md5);

							m_clientDbMd5 = m_serverDbMd5;
							// The scene is built only after the new file is in place and the MD5
							// record has been saved.
							_onSceneReady();
						} else {
						}
					} else {
						_onError(m_eve.state, iDonwload.errorInfo);
					}
				} else {
					if (m_onSceneLoadingCallback != null) {
						m_onSceneLoadingCallback(this, iDonwload);
					}
				}
			} catch (Exception e) {
				_onError(m_eve.state, e.ToString());
			}
		}
		/// <summary>
		/// Builds the scene graph from the local .eden file. It then registers the numeric
		/// references of all logic components, week timers and the shell with m_logic, and finally
		/// notifies the host.
		/// </summary>
		private void _onSceneReady() {
			try {
				m_sceneGraph.ParseFromDb(localDb, userName, serverVersion);

				#region ADD_REFERECNCE_SCENE_SCRIPT

				UInt32 paramID = 0;
				foreach (var bag in m_sceneGraph.scene.logicComponents) {
					for (int pos = 0; pos < bag.Value.Count; ++pos) {
						string reference = bag.Value[pos].reference;
						paramID = 0;
						// References that are not numeric are skipped without any error.
						if (UInt32.TryParse(reference, out paramID)) {
							m_logic.AddReference(paramID);
						}
					}
				}
				foreach (var bag in m_sceneGraph.scene.weekTimers) {
					paramID = 0;
					if (UInt32.TryParse(bag.Value.reference, out paramID)) {
						m_logic.AddReference(paramID);
					}
				}
				if (UInt32.TryParse(m_sceneGraph.scene.shell.reference, out paramID)) {
					m_logic.AddReference(paramID);
				}
				#endregion

				if (m_onSceneReadyCallback != null) {
					m_onSceneReadyCallback(this);
				}
			} catch (Exception e) {
				_onError(m_eve.state, e.ToString());
			}
		}

		#region ///// PUBLIC /////
		/// <summary>
		/// Exposes the connection object itself, so callers send commands over the same link this
		/// client manages.
		/// </summary>
		public IEveCommands commands {
			get { return m_eve; }
		}
		public IEdenLogic logic {
			get { return m_logic as IEdenLogic; }
		}
		public SceneGraph.Scene scene {
			get { return m_sceneGraph.scene; }
		}
		public bool autoResolveIp {
			set { m_autoResolveIp = value; }
			get { return m_autoResolveIp; }
		}
		public bool syncDb {
			set { m_syncDb = value; }
			get { return m_syncDb; }
		}
		public ushort maxFramesPerUpdate {
			get { return m_maxFramesPerUpdate; }
		}
		public string connectionName {
			get { return m_connectionName; }
		}
		public string urlServer {
			get { return $"http://www.server.example/info/eve.php"; }
		}
		/// <summary>
		/// Goes through working_file, so reading this property throws when the current serial is
		/// not a valid file name.
		/// </summary>
		public string localDb {
			get { return working_file(".eden"); }
		}
		public string logicName{
			get { return EdenLogicProtocol.name; }
		}
		public int logicFramesCount {
			get {
				if (m_logic != null) {
					return m_logic.framesCount;
				} else return 0;
			}
		}
		public string hostAddress {
			get { return m_hostAddress; }
		}
		public string userName{
			get { return m_userName; }
		}
		public string userPassword {
			get { return m_userPassword; }
		}
		public string localAddress {
			get { return m_localAddress; }
		}
		public string remoteAddress {
			get { return m_remoteAddress; }
		}
		/// <summary>
		/// Read from the connection's command client, so it shows the host actually in use rather
		/// than the address given to Start.
		/// </summary>
		public string currentAddress {
			get { return m_eve.commandClient.host; }
		}
		public string licenseID{
			get{ return m_licenseID; }
		}
		/// <summary>
		/// Comes from the connection. Shell commands and parameter queries are sent only while this
		/// is true.
		/// </summary>
		public bool isReady {
			get { return m_eve.isReady; }
		}
		/// <summary>
		/// True only when the connection's own address family is IPv6.
		/// </summary>
		public bool isIpV6 {
			get { return m_eve.addressFamily == System.Net.Sockets.AddressFamily.InterNetworkV6; }

		}
		public string serverName {
			get { return m_serverName; }
		}
		public string serverSerial {
			get { return m_serverSerial; }
		}
		public string serverVersion {
			get { return m_serverVersion; }
		}
		public string serverTimeStamp {
			get { return m_serverTimeStamp; }
		}
		public string serverDbMd5 {
			get { return m_serverDbMd5; }
		}
		public string clientDbMd5 {
			get { return m_clientDbMd5; }
		}
		public string clientWorkingDirectory {
			get { return m_clientWorkingDirectory; }
		}
		public EPriorityLevel clientPriority {
			get { return m_clientPriority; }
		}

		public PtrEveClientInfo onInfoCallback {
			set { m_onInfoCallback = value; }
			get { return m_onInfoCallback; }
		}
		public PtrEveClientInfo onErrorCallback {
			set { m_onErrorCallback = value; }
			get { return m_onErrorCallback; }
		}
		public PtrEveClientReconnect onReconnectCallback {
			set { m_onReconnectCallback = value; }
			get { return m_onReconnectCallback; }
		}
		public PtrEveClientSceneLoading onSceneLoadingCallback {
			set { m_onSceneLoadingCallback = value; }
			get { return m_onSceneLoadingCallback; }
		}
		public PtrEveClientScene onSceneReadyCallback {
			set { m_onSceneReadyCallback = value; }
			get { return m_onSceneReadyCallback; }
		}
		public PtrJalrovexCom onJalrovexComCallback {
			set { m_onJalrovexComCallback = value; }
			get { return m_onJalrovexComCallback; }
		}
		#endregion
		#region ///// PUBLIC METHODS /////

		public void GetJalrovexServerData(string strServerSerial) {
			try {
			} catch (Exception e) {
				_onError(m_eve.state, e.ToString());
			}
		}

		/// <summary>
		/// Requests every known value. Numeric component keys are queried directly, except 1010022.
		/// Logic components and week timers are queried through logic messages. If the connection
		/// is not ready, it reports an error and sends nothing.
		/// </summary>
		public void QueryAllParametersValue() {
			try {
				if (isReady) {
					var scene = m_sceneGraph.scene;
					foreach (var kvp in scene.components) {
						UInt32 uid = 0;
						if (UInt32.TryParse(kvp.Key, out uid)) {
							if (uid != 1010022) {
								m_eve.QueryParameterValue(uid);
							}
						}
					}
					foreach (var kvp in scene.logicComponents) {
						for (int n = 0; n < kvp.Value.Count; ++n) {
							query_logic_parameter(kvp.Value[n]);
						}
					}
					foreach (var kvp in scene.weekTimers) {
						query_logic_parameter(kvp.Value);
					}
				} else {
					throw new syvelinException(EError.Failed, "System is not ready");
				}
			} catch (Exception e) {
				_onError(m_eve.state, e.ToString());
			}
		}
		/// <summary>
		/// Each ID is looked up first among the logic components, then among the week timers, and
		/// only then sent as a direct query. An ID that matches none of these and is not numeric is
		/// skipped.
		/// </summary>
		public void QueryParametesValue(List<string> aUid) {
			try {
				if (isReady) {
					var scene = m_sceneGraph.scene;

					for (int n = 0; n < aUid.Count; ++n) {
						if (scene.logicComponents.ContainsKey(aUid[n])) {
							var bag = scene.logicComponents[aUid[n]];
							for (int j = 0; j < bag.Count; ++j) {
								query_logic_parameter(bag[j]);
							}
						} else if (scene.weekTimers.ContainsKey(aUid[n])) {
							query_logic_parameter(scene.weekTimers[aUid[n]]);
						} else {
							UInt32 uid = 0;
							if (UInt32.TryParse(aUid[n], out uid)) {
								m_eve.QueryParameterValue(uid);
							}
						}
					}
				}  else {
					throw new syvelinException(EError.Failed, "System is not ready");
				}
			} catch (Exception e) {
				_onError(m_eve.state, e.ToString());
			}
		}

		/// <summary>
		/// Passes this client's logic object along, so RemoteScenario nodes can be sent. The static
		/// two-argument overload cannot send them.
		/// </summary>
		public void DispatchNodeValue(SceneGraph.Base oNode) {
			try {
				DispatchNodeValue(m_eve, m_logic, oNode);
			} catch (Exception e) {
				_onError(m_eve.state, e.ToString());
			}
		}
		public void DispatchTimer(SceneWeekTimer oTimer) {
			try {
				DispatchTimer(m_logic, oTimer);
			} catch (Exception e) {
				_onError(m_eve.state, e.ToString());
			}
		}

		/// <summary>
		/// Calls Stop first, so any open link is closed and the session fields are reset before the
		/// new credentials are stored. The connection result arrives later through
		/// _onCompletedCallback.
		/// </summary>
		public void Start(string strHost, UInt16 usPort, string strUserName, string strPassword, string strName = "Connection Name") {
			try {
				Stop();

				// EdenLogicProtocol.name is static, so this value is shared by every client
				// instance in the process.
				EdenLogicProtocol.name = $"{ strUserName }@everemote";
				m_clientWorkingDirectory = Globals.DirectoryUserData;
				m_connectionName = strName;
				m_hostAddress = strHost;
				m_userName = strUserName;
				m_userPassword = strPassword;
				m_eve.Start(m_hostAddress, usPort, m_userName, m_userPassword, m_addressFamily);
			} catch (Exception e) {
				_onError(m_eve.state, e.ToString());
			}
		}
		/// <summary>
		/// Closes the link, then destroys the scene graph, then resets the fields. The next session
		/// starts with an empty serial and MD5.
		/// </summary>
		public void Stop() {
			try {
				m_eve.Stop();
				m_sceneGraph.Destroy();
				// init_members clears the logic object; it stays for the next Start.
				init_members();
			} catch (Exception e) {
				System.Console.WriteLine(e.StackTrace);
				_onError(m_eve.state, e.ToString());
			}
		}
		public void Pause(bool bPause) {
			try {
				_onPause(bPause);
			} catch (Exception e) {
				_onError(m_eve.state, e.ToString());
			}
		}
		/// <summary>
		/// Unlike the other public methods, a failure here is only printed and never reaches
		/// onErrorCallback.
		/// </summary>
		public void QueryLogicParameter(SceneGraph.Base oNode) {
			try {
				query_logic_parameter(oNode);
			} catch (Exception e) {
				System.Console.WriteLine(e);
			}
		}

		#region __STATIC_METHODS__
		/// <summary>
		/// Passes a null logic object, so RemoteScenario nodes are skipped while every other
		/// supported type is still sent.
		/// </summary>
		public static void DispatchNodeValue(TcpClientEve eve, SceneGraph.Base node) {
			try {
				DispatchNodeValue(eve, null, node);
			} catch (Exception e) {
				System.Console.WriteLine(e);
			}
		}
		#endregion /* __STATIC_METHODS__ */

		#endregion
		#region ///// PRIVATE STATIC METHODS /////
		/// <summary>
		/// A RemoteScenario node sends two requests that expect a reply. A WeekTimer node sends
		/// timer_getall without expecting a reply. All other node types are ignored. A reference
		/// that is not numeric sends nothing.
		/// </summary>
		internal static void QueryLogicParameter(EdenLogic logic, SceneGraph.Base node) {
			try {
				switch (node.eType) {
					case SceneGraph.EType.RemoteScenario: {
							var cast = node as SceneGraph.RemoteScenario;
							UInt32 uid = 0;
							if (UInt32.TryParse(cast.reference, out uid)) {
								logic.SendMessage(uid, "remotescenario_value_get", "{}", true);
								logic.SendMessage(uid, "remotescenario_get", "{}", true);
							}
						}
						break;
					case SceneGraph.EType.WeekTimer: {
							var cast = node as SceneGraph.WeekTimer;
							UInt32 uid = 0;
							if (UInt32.TryParse(cast.reference, out uid)) {
								logic.SendMessage(uid, "timer_getall", "{}", false);
							}
						}
						break;

				}
			} catch (Exception e) {
				System.Console.WriteLine(e);
			}
		}
		/// <summary>
		/// The timer's ToString output is used as the argument text for timer_set, sent to the
		/// timer's tid.
		/// </summary>
		internal static void DispatchTimer(EdenLogic logic, SceneWeekTimer oTimer) {
			try {
				logic.SendMessage(oTimer.tid, "timer_set", oTimer.ToString(), false);
			} catch (Exception e) {
				System.Console.WriteLine(e);
			}
		}
		/// <summary>
		/// Maps each node type to a parameter write of matching width: string, byte, float, uint or
		/// byte array. A node whose reference is not numeric sends nothing. These static helpers
		/// have no error callback, so all errors only go to the console.
		/// </summary>
		internal static void DispatchNodeValue(TcpClientEve eve, EdenLogic logic, SceneGraph.Base node) {
			try {
				bool bException = false;
				switch (node.eType) {
					case SceneGraph.EType.Info: {
							var cast = node as SceneGraph.Info;
							UInt32 uid = 0;
							if (UInt32.TryParse(cast.reference, out uid)) {
								eve.SendParameterValueAsString(uid, cast.value, false);
							}
						}
						break;
					case SceneGraph.EType.Switch: {
							var cast = node as SceneGraph.Switch;
							UInt32 uid = 0;
							if (UInt32.TryParse(cast.reference, out uid)) {
								eve.SendParameterValueAsByte(uid, cast.value, false);
							}
						}
						break;
					case SceneGraph.EType.Pulse: {
							var cast = node as SceneGraph.Pulse;
							UInt32 uid = 0;
							if (UInt32.TryParse(cast.reference, out uid)) {
								eve.SendParameterValueAsByte(uid, cast.value, false);
							}
						}
						break;
					case SceneGraph.EType.Lock: {
							var cast = node as SceneGraph.Lock;
							UInt32 uid = 0;
							if (UInt32.TryParse(cast.reference, out uid)) {
								eve.SendParameterValueAsByte(uid, cast.value, false);
							}
						}
						break;
					case SceneGraph.EType.Shutter: {
							var cast = node as SceneGraph.Shutter;
							UInt32 uid = 0;
							if (UInt32.TryParse(cast.reference, out uid)) {
								eve.SendParameterValueAsByte(uid, (byte)cast.value, false);
							}
						}
						break;
					case SceneGraph.EType.Combo: {
							var cast = node as SceneGraph.Combo;
							UInt32 uid = 0;
							if (UInt32.TryParse(cast.reference, out uid)) {
								eve.SendParameterValueAsByte(uid, cast.value, false);
							}
						}
						break;
					case SceneGraph.EType.Slider: {
							var cast = node as SceneGraph.Slider;
							UInt32 uid = 0;
							if (UInt32.TryParse(cast.reference, out uid)) {
								eve.SendParameterValueAsFloat(uid, cast.value, false);
							}
						}
						break;
					case SceneGraph.EType.Tuner: {
							var cast = node as SceneGraph.Tuner;
							UInt32 uid = 0;
							if (UInt32.TryParse(cast.reference, out uid)) {
								eve.SendParameterValueAsFloat(uid, cast.value, false);
							}
						}
						break;
					case SceneGraph.EType.Thermostat: {
							var cast = node as SceneGraph.Thermostat;
							UInt32 uid = 0;
							if (UInt32.TryParse(cast.reference, out uid)) {
								eve.SendParameterValueAsFloat(uid, cast.value, false);
							}
						}
						break;
					case SceneGraph.EType.TimedThermostat: {
							var cast = node as SceneGraph.TimedThermostat;
							UInt32 uid = 0;
							if (UInt32.TryParse(cast.reference, out uid)) {
								// The buffer holds one mode byte followed by 672 bytes. BlockCopy
								// counts bytes, not elements, and throws if temperatures holds
								// fewer than 672 bytes; that error is only printed.
								var bytes = new byte[673];
								bytes[0] = cast.mode;
								System.Buffer.BlockCopy(cast.temperatures, 0, bytes, 1, 672);
								eve.SendParameterValueAsArray(uid, bytes, false);
							}
						}
						break;
					case SceneGraph.EType.Scenario: {
							var cast = node as SceneGraph.Scenario;
							UInt32 uid = 0;
							if (UInt32.TryParse(cast.reference, out uid)) {
								eve.SendParameterValueAsByte(uid, cast.value, false);
							}
						}
						break;
					case SceneGraph.EType.RGBLight: {
							var cast = node as SceneGraph.RGBLight;
							UInt32 uid = 0;
							if (UInt32.TryParse(cast.reference, out uid)) {
								eve.SendParameterValueAsUint(uid, cast.value, false);
							}
						}
						break;
					case SceneGraph.EType.ColorPreset: {
							var cast = node as SceneGraph.ColorPreset;
							UInt32 uid = 0;
							if (UInt32.TryParse(cast.reference, out uid)) {
								eve.SendParameterValueAsUint(uid, cast.value, false);
							}
						}
						break;
					case SceneGraph.EType.Seeker: {
							var cast = node as SceneGraph.Seeker;
							UInt32 uid = 0;
							var reference = "";
							byte bFlag = 0;
							// The direction chooses which child reference is used, and play or
							// stop sets the flag to 1 or 0. For example, NextPlay sends 1 to
							// next.reference. An unmatched value leaves the reference empty, so
							// TryParse fails and nothing is sent.
							switch (cast.value) {
								case SceneGraph.ESeekerValue.PrevPlay:
									reference = cast.prev.reference;
									bFlag = 1;
									break;
								case SceneGraph.ESeekerValue.PrevStop:
									reference = cast.prev.reference;
									bFlag = 0;
									break;
								case SceneGraph.ESeekerValue.NextPlay:
									reference = cast.next.reference;
									bFlag = 1;
									break;
								case SceneGraph.ESeekerValue.NextStop:
									reference = cast.next.reference;
									bFlag = 0;
									break;
							}
							if (UInt32.TryParse(reference, out uid)) {
								eve.SendParameterValueAsByte(uid, bFlag, false);
							}
						}
						break;
					case SceneGraph.EType.DatePicker: {
							var cast = node as SceneGraph.DatePicker;
							UInt32 uid = 0;
							if (UInt32.TryParse(cast.reference, out uid)) {
								// The date is written day first, then month, then year, separated
								// by slashes. Day and month are padded to two digits and the year
								// to four.
								eve.SendParameterValueAsString(uid, $"{ cast.value.Day.ToString("D2") }/{ cast.value.Month.ToString("D2") }/{ cast.value.Year.ToString("D4") }", false);
							}
						}
						break;
					case SceneGraph.EType.RemoteScenario: {
							var cast = node as SceneGraph.RemoteScenario;
							// Only Stop, Play and StopAndSave send the node's prepared logic
							// command. Recording sends nothing. Nothing is sent when logic is
							// null.
							switch(cast.value) {
							case ESceneRecorderState.Stop:
							case ESceneRecorderState.Play:
							case ESceneRecorderState.StopAndSave: {
									UInt32 logicID = 0;
									if (UInt32.TryParse(cast.reference, out logicID)) {
										if (logic != null) {
											logic.SendMessage(logicID, cast.logicCommand.command, cast.logicCommand.args, cast.logicCommand.wantsReturn);
										}
									}
								} break;
							case ESceneRecorderState.Recording:
							default: break;
							}
						}
						break;
					case SceneGraph.EType.WeekTimerCalendar: {
							var cast = node as SceneGraph.WeekTimerCalendar;
							UInt32 uid = 0;
							if (UInt32.TryParse(cast.reference, out uid)) {
								eve.SendParameterValueAsString(uid, cast.value, false);
							}
						}
						break;
					case SceneGraph.EType.LogicDataTunnel: {
							var cast = node as SceneGraph.LogicDataTunnel;
							UInt32 uid = 0;
							if (UInt32.TryParse(cast.reference, out uid)) {
								eve.SendParameterValueAsString(uid, cast.value, false);
							}
						}
						break;
					case SceneGraph.EType.Dynamic: {
							var cast = node as SceneGraph.Dynamic;
							UInt32 uid = 0;
							if (UInt32.TryParse(cast.reference, out uid)) {
								eve.SendParameterValueAsString(uid, cast.value, false);
							}
						}
						break;
					case SceneGraph.EType.TimerEditor: {
							var cast = node as SceneGraph.TimerEditor;
							UInt32 uid = 0;
							if (UInt32.TryParse(cast.reference, out uid)) {
								eve.SendParameterValueAsString(uid, cast.value, false);
							}
						}
						break;
					case SceneGraph.EType.Dimmer: {
							var cast = node as SceneGraph.Dimmer;
							UInt32 uid = 0;
							// Only the part named by lastChanger is sent: a Switch sends the power
							// byte and a Slider sends the intensity float. Any other lastChanger
							// sends neither.
							if (UInt32.TryParse(cast.power.reference, out uid) && (cast.lastChanger is SceneGraph.Switch)) {
								eve.SendParameterValueAsByte(uid, cast.GetPowerValue(), false);
							}
							uid = 0;
							if (UInt32.TryParse(cast.intensity.reference, out uid) && (cast.lastChanger is SceneGraph.Slider)) {
								var value = cast.GetIntensityValue();
								eve.SendParameterValueAsFloat(uid, value, false);
							}
						}
						break;
					case SceneGraph.EType.Favorites: {
							var cast = node as SceneGraph.Favorites;
							UInt32 uid = 0;
							if (UInt32.TryParse(cast.reference, out uid)) {
								eve.SendParameterValueAsString(uid, cast.value, false);
							}
						}
						break;
					case SceneGraph.EType.Irrigation: {
							var cast = node as SceneGraph.Irrigation;
							UInt32 uid = 0;
							if (UInt32.TryParse(cast.reference, out uid)) {
								eve.SendParameterValueAsString(uid, cast.value, false);
							}
						}
						break;
					default:
						bException = true;
						break;
				}

				// Unsupported node types are flagged inside the switch. The exception is thrown
				// afterwards and caught just below, so the caller only sees a console message.
				if (bException) {
					throw (new syvelinException(EError.Failed, "Node " + node.eType.ToString() + " not suppoerted!"));
				}
			} catch (Exception e) {
				System.Console.WriteLine(e);
			}
		}
		#endregion ///// PRIVATE STATIC METHODS /////
	}
}
