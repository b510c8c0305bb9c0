using System.Net.Sockets;
using System.IO;
using Newtonsoft.Json;
using System.Threading;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace syvelin.Eden
{
	public class TcpClientEve: IEveCommands
	{
		/**
		 * @brief Callback: Call completed event, this way the user application
		 * knows when to start it's own work
		 *
		 * @publicsection
		 */
		public delegate void PrtOnCompletedCallback(TcpClientEve sender, TcpClient.EState eState, object oInfo);
		public delegate void PrtOnErrorCallback(TcpClientEve sender, TcpClient.EType eType, TcpClient.EState eState, object oInfo);
		public delegate void PtrOnDonwloadConfigurationCallback(TcpClientEve sender, IDownloadConfiguration iDonwload);
		public delegate void PtrOnFrameCallback(TcpClientEve sender, IFrame iFrame);
		public delegate void PtrOnIPv6Callback(TcpClientEve sender);
		public delegate void PtrOnReconnectCallback(TcpClientEve sender);

		/**
		 * @brief Properties
		 * @publicsection
		 */
		/**
		 * @property isReady
		 * @brief Returns true if the TcpClientEve is connected with ther server, false otherwase
		 * @sa TcpClientEve::user
		 *
		 * @access public
		 */
		public bool isReady
		{
			get
			{
				return (m_command.isReady && m_monitor.isReady);
			}
		}

		/**
		 * @property user
		 * @brief Returns the user user name used to log in.
		 * @sa TcpClientEve::isReady
		 * @sa TcpClientEve::Start
		 *
		 * @access public
		 */
		public string user
		{
			get
			{
				return (m_command.user);
			}
		}

		/**
		 * @property addressFamily
		 * @brief Returns the address family.
		 * @sa TcpClientEve::TcpClientEve
		 * @sa TcpClientEve::on_command_ipv6_callback
		 * @sa TcpClientEve::on_command_completed_callback
		 *
		 * @access public
		 */
		public AddressFamily addressFamily
		{
			get
			{
				return (m_command.addressFamily);
			}
		}

		/**
		 * @property isPause
		 * @brief Returns true if TcpClientEve has Pause set to true.
		 * @sa TcpClientEve::Pause
		 * @sa TcpClientEve::Resume
		 *
		 * @access public
		 */
		public bool isPause
		{
			get
			{
				return (m_eventPause.WaitOne(0));
			}
		}

		/**
		 * @property useQueueEvents
		 * @brief Returns if TcpClientEve use queue events or not.
		 *
		 * @access public
		 */
		public bool useQueueEvents
		{
			get
			{
				return(m_queueEvents != null);
			}
		}

		/**
		 * @property state
		 * @brief Returns the internal stte.
		 *
		 * @access public
		 */
		public TcpClient.EState state
		{
			get
			{
				return(m_state);
			}
		}

		/**
		 * @property msKeepAliveHeartBeat
		 * @brief If no data is received for msKeepAliveHeartBeat msec, TcpClientEve queries the server time stamp
		 * @access public
		 */
		public int msKeepAliveHeartBeat
		{
			get
			{
				return(m_msKeepAliveheartBeat);
			}
			set
			{
				m_msKeepAliveheartBeat = value;
			}
		}

		/**
		 * @property msKeepAliveTimeout
		 * @brief The TcpClientEve expect that the server send some information each msKeepAliveTimeout msec.
		 * If not, TcpClientEve detects that the connection is down and try to reconnect with it
		 * @access public
		 */
		public int msKeepAliveTimeout
		{
			get
			{
				return(m_msKeepAliveTimeout);
			}
			set
			{
				m_msKeepAliveTimeout = value;
			}
		}

		public bool useRelations { get { return(m_useRelations); } }

		public ITcpClient commandClient { get { return(m_command); } }

		public ITcpClient monitorClient { get { return(m_monitor); } }

		/**
		 * @brief EVE frames parameters
		 * @publicsection
		 */

		public void AddFrameToQueue(IFrame iFrame)
		{
			try
			{
				m_command.AddFrameToQueue(iFrame);
			}catch(Exception e)
			{
				Console.WriteLine(e);
			}
		}

		public void QueryParametersUID()
		{
			try
			{
				Frame oFrame = new Frame();

				oFrame.SetAsBool(false);
				oFrame.SetFrameScope(EProtocolDataFrameScope.Read);
				oFrame.SetParameterID(1010001);
				m_command.AddFrameToQueue(oFrame);
			}catch(Exception e)
			{
				Console.WriteLine(e);
			}
		}

		public void QueryParameterValue(UInt32 uid)
		{
			try
			{
				Frame oFrame = new Frame();

				oFrame.SetAsUInt(uid);
				oFrame.SetFrameScope(EProtocolDataFrameScope.Read);
				oFrame.SetParameterID(uid);
				m_command.AddFrameToQueue(oFrame);
			}catch(Exception e)
			{
				Console.WriteLine(e);
			}
		}

		public void QueryParameterConfiguration(UInt32 uid)
		{
			try
			{
				Frame oFrame = new Frame();

				oFrame.SetAsUInt(uid);
				oFrame.SetFrameScope(EProtocolDataFrameScope.Read);
				oFrame.SetParameterID(1010002);
				m_command.AddFrameToQueue(oFrame);
			}catch(Exception e)
			{
				Console.WriteLine(e);
			}
		}

		public void QueryParameterSettings(UInt32 uid)
		{
			try
			{
				Frame oFrame = new Frame();

				oFrame.SetAsUInt(uid);
				oFrame.SetFrameScope(EProtocolDataFrameScope.Read);
				oFrame.SetParameterID(1010023);
				m_command.AddFrameToQueue(oFrame);
			}catch(Exception e)
			{
				Console.WriteLine(e);
			}
		}

		public void QueryParameterUIConfiguration(UInt32 uid)
		{
			try
			{
				Frame oFrame = new Frame();

				oFrame.SetAsUInt(uid);
				oFrame.SetFrameScope(EProtocolDataFrameScope.Read);
				oFrame.SetParameterID(1010004);
				m_command.AddFrameToQueue(oFrame);
			}catch(Exception e)
			{
				Console.WriteLine(e);
			}
		}

		public void QueryParameterCustomData(UInt32 uid)
		{
			try
			{
				Frame oFrame = new Frame();

				oFrame.SetAsUInt(uid);
				oFrame.SetFrameScope(EProtocolDataFrameScope.Read);
				oFrame.SetParameterID(1010029);
				m_command.AddFrameToQueue(oFrame);
			}catch(Exception e)
			{
				Console.WriteLine(e);
			}
		}

		public void QueryUserUI(string strUserName = "")
		{
			try
			{
				Frame oFrame = new Frame();

				oFrame.SetAsString(strUserName == "" ? user : strUserName);
				oFrame.SetFrameScope(EProtocolDataFrameScope.Read);
				oFrame.SetParameterID(1010005);
				m_command.AddFrameToQueue(oFrame);
			}catch(Exception e)
			{
				Console.WriteLine(e);
			}
		}

		public void QuerySendUserUI(string strUserName, string strXMLUI)
		{
			try
			{
				Frame oFrame = new Frame();
				string strJSon = "{\"key\":\"" + strUserName + "\",\"base64\":\"" + Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(strXMLUI)) + "\"}";

				oFrame.SetAsString(strJSon);
				oFrame.SetFrameScope(EProtocolDataFrameScope.Write);
				oFrame.SetParameterID(1010005);
				m_command.AddFrameToQueue(oFrame);
			}catch(Exception e)
			{
				Console.WriteLine(e);
			}
		}

		public void QueryDbMd5()
		{
			try
			{
				Frame oFrame = new Frame();

				oFrame.SetAsUChar(0);
				oFrame.SetFrameScope(EProtocolDataFrameScope.Read);
				oFrame.SetParameterID(1010007);
				m_command.AddFrameToQueue(oFrame);
			}catch(Exception e)
			{
				Console.WriteLine(e);
			}
		}

		public void QueryDbMaxSize()
		{
			try
			{
				Frame oFrame = new Frame();

				oFrame.SetAsUChar(0);
				oFrame.SetFrameScope(EProtocolDataFrameScope.Read);
				oFrame.SetParameterID(1010008);
				m_command.AddFrameToQueue(oFrame);
			}catch(Exception e)
			{
				Console.WriteLine(e);
			}
		}

		public void QueryClientLevel()
		{
			try
			{
				Frame oFrame = new Frame();

				oFrame.SetAsUChar(0);
				oFrame.SetFrameScope(EProtocolDataFrameScope.Read);
				oFrame.SetParameterID(1010009);
				m_command.AddFrameToQueue(oFrame);
			}catch(Exception e)
			{
				Console.WriteLine(e);
			}
		}

		public void QueryFolderCreate(string strFolder)
		{
			try
			{
				Frame oFrame = new Frame();

				oFrame.SetAsString(strFolder);
				oFrame.SetFrameScope(EProtocolDataFrameScope.Write);
				oFrame.SetParameterID(1010011);
				m_command.AddFrameToQueue(oFrame);
			}catch(Exception e)
			{
				Console.WriteLine(e);
			}
		}

		public void QueryFolderDelete(string strFolder)
		{
			try
			{
				Frame oFrame = new Frame();

				oFrame.SetAsString(strFolder);
				oFrame.SetFrameScope(EProtocolDataFrameScope.Write);
				oFrame.SetParameterID(1010010);
				m_command.AddFrameToQueue(oFrame);
			}catch(Exception e)
			{
				Console.WriteLine(e);
			}
		}

		public void QueryFileCreate(string strFile)
		{
			try
			{
				Frame oFrame = new Frame();

				oFrame.SetAsString(strFile);
				oFrame.SetFrameScope(EProtocolDataFrameScope.Write);
				oFrame.SetParameterID(1010013);
				m_command.AddFrameToQueue(oFrame);
			}catch(Exception e)
			{
				Console.WriteLine(e);
			}
		}

		public void QueryFileDelete(string strFile)
		{
			try
			{
				Frame oFrame = new Frame();

				oFrame.SetAsString(strFile);
				oFrame.SetFrameScope(EProtocolDataFrameScope.Write);
				oFrame.SetParameterID(1010012);
				m_command.AddFrameToQueue(oFrame);
			}catch(Exception e)
			{
				Console.WriteLine(e);
			}
		}

		public void QueryFileMd5(string strFile)
		{
			try
			{
				Frame oFrame = new Frame();

				oFrame.SetAsString(strFile);
				oFrame.SetFrameScope(EProtocolDataFrameScope.Read);
				oFrame.SetParameterID(1010015);
				m_command.AddFrameToQueue(oFrame);
			}catch(Exception e)
			{
				Console.WriteLine(e);
			}
		}

		public void QueryFileSize(string strFile)
		{
			try
			{
				Frame oFrame = new Frame();

				oFrame.SetAsString(strFile);
				oFrame.SetFrameScope(EProtocolDataFrameScope.Read);
				oFrame.SetParameterID(1010026);
				m_command.AddFrameToQueue(oFrame);
			}catch(Exception e)
			{
				Console.WriteLine(e);
			}
		}

		public void QueryDbChange(string strMd5ServerFile, string strServerFile)
		{
			try
			{
				Frame oFrame = new Frame();
				string strJSon = "{\"md5\":\"" + strMd5ServerFile + "\",\"file\":\"" + strServerFile + "\"}";

				oFrame.SetAsString(strJSon);
				oFrame.SetFrameScope(EProtocolDataFrameScope.Write);
				oFrame.SetParameterID(1010016);
				m_command.AddFrameToQueue(oFrame);
			}catch(Exception e)
			{
				Console.WriteLine(e);
			}
		}

		public void QueryServerSerial()
		{
			try
			{
				Frame oFrame = new Frame();

				oFrame.SetAsUChar(0);
				oFrame.SetFrameScope(EProtocolDataFrameScope.Read);
				oFrame.SetParameterID(1010017);
				m_command.AddFrameToQueue(oFrame);
			}catch(Exception e)
			{
				Console.WriteLine(e);
			}
		}

		public void QueryServerLicenseID()
		{
			try
			{
				Frame oFrame = new Frame();

				oFrame.SetAsUChar(0);
				oFrame.SetFrameScope(EProtocolDataFrameScope.Read);
				oFrame.SetParameterID(1010032);
				m_command.AddFrameToQueue(oFrame);
			}catch(Exception e)
			{
				Console.WriteLine(e);
			}
		}

		public void QueryServerVersion()
		{
			try
			{
				Frame oFrame = new Frame();

				oFrame.SetAsUChar(0);
				oFrame.SetFrameScope(EProtocolDataFrameScope.Read);
				oFrame.SetParameterID(1010028);
				m_command.AddFrameToQueue(oFrame);
			}catch(Exception e)
			{
				Console.WriteLine(e);
			}
		}

		public void QueryServerName()
		{
			try
			{
				Frame oFrame = new Frame();

				oFrame.SetAsUChar(0);
				oFrame.SetFrameScope(EProtocolDataFrameScope.Read);
				oFrame.SetParameterID(1010036);
				m_command.AddFrameToQueue(oFrame);
			}catch(Exception e)
			{
				Console.WriteLine(e);
			}
		}

		public void QueryParameterReady(UInt32 uid)
		{
			try
			{
				Frame oFrame = new Frame();

				oFrame.SetAsULong(uid);
				oFrame.SetFrameScope(EProtocolDataFrameScope.Read);
				oFrame.SetParameterID(1010018);
				m_command.AddFrameToQueue(oFrame);
			}catch(Exception e)
			{
				Console.WriteLine(e);
			}
		}

		public void QueryClientsCount()
		{
			try
			{
				Frame oFrame = new Frame();

				oFrame.SetAsUChar(0);
				oFrame.SetFrameScope(EProtocolDataFrameScope.Read);
				oFrame.SetParameterID(1010019);
				m_command.AddFrameToQueue(oFrame);
			}catch(Exception e)
			{
				Console.WriteLine(e);
			}
		}

		public void QueryServerTimeStamp()
		{
			try
			{
				Frame oFrame = new Frame();

				oFrame.SetAsUChar(0);
				oFrame.SetFrameScope(EProtocolDataFrameScope.Read);
				oFrame.SetParameterID(1010021);
				m_command.AddFrameToQueue(oFrame);
			}catch(Exception e)
			{
				Console.WriteLine(e);
			}
		}

		/**
		 * @brief Executes a command line in the server shell.
		 *
		 * @param strCommand, command to execute in evecore shell.
		 *
		 * @exception none
		 * @privatesection
		 */
		public void QueryExecuteCommandLine(string strCommand)
		{
			try
			{
				Frame oFrame = new Frame();

				oFrame.SetAsString(strCommand);
				oFrame.SetFrameScope(EProtocolDataFrameScope.Write);
				oFrame.SetParameterID(1010024);
				m_command.AddFrameToQueue(oFrame);
			}catch(Exception e)
			{
				Console.WriteLine(e);
			}
		}

		public void QueryFileAppendData(string strDestinationFile, string strSourceFile, int offset, int blockSize)
		{
			try
			{
				byte[] bytes = Globals.encoding.GetBytes(strDestinationFile);
				byte[] data = new byte[1 + bytes.Length + blockSize];

				data[0] = (byte)bytes.Length;
				Buffer.BlockCopy(bytes, // src
					0,  // index
					data,  // dest
					1,  // index
					bytes.Length);  // count

				FileStream oFile = System.IO.File.Open(strSourceFile, FileMode.Open);

				oFile.Seek(offset, SeekOrigin.Begin);
				BinaryReader br = new BinaryReader(oFile);
				byte[] readed = new byte[blockSize];
				int readedData = br.Read(readed, 0, blockSize);

				if(readedData != blockSize)
				{
					br.Close();
					br = null;
					oFile.Close();
					oFile.Dispose();
					oFile = null;
					readed = null;
					data = null;
					bytes = null;
					throw new syvelinException(EError.Failed, "Request bytes " + blockSize + " but read " + readedData);
				} else
				{
					Buffer.BlockCopy(readed, // src
						0,  // index
						data,  // dest
						bytes.Length + 1,  // index
						blockSize);  // count
					Frame oFrame = new Frame();
					oFrame.SetAsData(data);
					oFrame.SetFrameScope(EProtocolDataFrameScope.Write);
					oFrame.SetParameterID(1010014);
					m_command.AddFrameToQueue(oFrame);
					br.Close();
					br = null;
					oFile.Close();
					oFile.Dispose();
					oFile = null;
					readed = null;
					data = null;
					bytes = null;
				}
			}catch(Exception e)
			{
				Console.WriteLine(e);
			}
		}

		public void QueryDownloadConfiguration(string strFileDestination, string strMd5Configuration = "00000000000000000000000000000000")
		{
			try
			{
				if(this.m_oDownloadConfiguration.bInProcess)
					throw new Exception("Download in process...");
				if(Utility.FileExists(strFileDestination))
					Utility.FileDelete(strFileDestination);
				m_oDownloadConfiguration.Init();
				m_oDownloadConfiguration.bInProcess = true;
				m_oDownloadConfiguration.strClientDbFile = strFileDestination;
				m_oDownloadConfiguration.strClientMd5 = strMd5Configuration.ToLower();
				QueryDbMd5();
				Frame oFrame = new Frame();

				oFrame.SetAsString(strMd5Configuration);
				oFrame.SetFrameScope(EProtocolDataFrameScope.Read);
				oFrame.SetParameterID(1010006);
				m_command.AddFrameToQueue(oFrame);
			}catch(Exception e)
			{
				Console.WriteLine(e);
			}
		}

		public void QueryUploadConfiguration(string strFileSource, int blockSize = 524288)
		{
			throw new syvelinException(EError.NotImplemented, "QueryUploadConfiguration");
		}

		public void QueryEnableRawBusMessage()
		{
			try
			{
				Frame oFrame = new Frame();

				oFrame.SetAsUChar(0);
				oFrame.SetFrameScope(EProtocolDataFrameScope.Read);
				oFrame.SetParameterID(1010030);
				m_command.AddFrameToQueue(oFrame);
			}catch(Exception e)
			{
				Console.WriteLine(e);
			}
		}

		public void QueryEnableLogClients()
		{
			try
			{
				Frame oFrame = new Frame();

				oFrame.SetAsUChar(0);
				oFrame.SetFrameScope(EProtocolDataFrameScope.Read);
				oFrame.SetParameterID(1010035);
				m_command.AddFrameToQueue(oFrame);
			}catch(Exception e)
			{
				Console.WriteLine(e);
			}
		}

		public void QueryUserProjectJson(string strUserName)
		{
			try
			{
				Frame oFrame = new Frame();

				oFrame.SetAsString(strUserName);
				oFrame.SetFrameScope(EProtocolDataFrameScope.Read);
				oFrame.SetParameterID(1010034);
				m_command.AddFrameToQueue(oFrame);
			}catch(Exception e)
			{
				Console.WriteLine(e);
			}
		}

		public void SendBroadcastMessage(string strMessage, EPriorityLevel eLevel)
		{
			try
			{
				Frame oFrame = new Frame();

				oFrame.SetAsString("<message level=\"" + ((int)eLevel) + "\"><![CDATA[" + strMessage + "]]></message>");
				oFrame.SetFrameScope(EProtocolDataFrameScope.Write);
				oFrame.SetParameterID(1010022);
				m_command.AddFrameToQueue(oFrame);
			}catch(Exception e)
			{
				Console.WriteLine(e);
			}
		}

		public void SendBroadcastData(string strData)
		{
			try
			{
				Frame oFrame = new Frame();

				oFrame.SetAsString(strData);
				oFrame.SetFrameScope(EProtocolDataFrameScope.Write);
				oFrame.SetParameterID(1010025);
				m_command.AddFrameToQueue(oFrame);
			}catch(Exception e)
			{
				Console.WriteLine(e);
			}
		}

		public void SendEnableRawBusMessage(bool bEnable)
		{
			try
			{
				Frame oFrame = new Frame();

				oFrame.SetAsUChar(bEnable ? (byte)1 : (byte)0);
				oFrame.SetFrameScope(EProtocolDataFrameScope.Write);
				oFrame.SetParameterID(1010030);
				m_command.AddFrameToQueue(oFrame);
			}catch(Exception e)
			{
				Console.WriteLine(e);
			}
		}

		public void SendEnableLogClients(bool bEnable)
		{
			try
			{
				Frame oFrame = new Frame();

				oFrame.SetAsUChar(bEnable ? (byte)1 : (byte)0);
				oFrame.SetFrameScope(EProtocolDataFrameScope.Write);
				oFrame.SetParameterID(1010035);
				m_command.AddFrameToQueue(oFrame);
			}catch(Exception e)
			{
				Console.WriteLine(e);
			}
		}

		/**
		 * @brief Send to server a parameter value.
		 *
		 * @param uid, id of the parameter.
		 * @param val, value of the parameter.
		 * @param bPhysical, control value.
		 * @privatesection
		 */
		public void SendParameterValueAsFrame(IFrame iFrame)
		{
			try
			{
				AddFrameToQueue(iFrame);
			}catch(Exception e)
			{
				Console.WriteLine(e);
			}
		}

		public void SendParameterValueAsByte(UInt32 uid, Byte val, bool bPhysical = false)
		{
			try
			{
				Frame oFrame = new Frame();

				oFrame.SetAsUChar(val);
				oFrame.SetFrameScope(bPhysical ? EProtocolDataFrameScope.WriteVisual : EProtocolDataFrameScope.Response);
				oFrame.SetParameterID(uid);
				m_command.AddFrameToQueue(oFrame);
			}catch(Exception e)
			{
				Console.WriteLine(e);
			}
		}

		public void SendParameterValueAsFloat(UInt32 uid, float val, bool bPhysical = false)
		{
			try
			{
				Frame oFrame = new Frame();

				oFrame.SetAsFloat(val);
				oFrame.SetFrameScope(bPhysical ? EProtocolDataFrameScope.WriteVisual : EProtocolDataFrameScope.Response);
				oFrame.SetParameterID(uid);
				m_command.AddFrameToQueue(oFrame);
			}catch(Exception e)
			{
				Console.WriteLine(e);
			}
		}

		public void SendParameterValueAsUint(UInt32 uid, UInt32 val, bool bPhysical = false)
		{
			try
			{
				Frame oFrame = new Frame();

				oFrame.SetAsUInt(val);
				oFrame.SetFrameScope(bPhysical ? EProtocolDataFrameScope.WriteVisual : EProtocolDataFrameScope.Response);
				oFrame.SetParameterID(uid);
				m_command.AddFrameToQueue(oFrame);
			}catch(Exception e)
			{
				Console.WriteLine(e);
			}
		}

		public void SendParameterValueAsString(UInt32 uid, string val, bool bPhysical = false)
		{
			try
			{
				Frame oFrame = new Frame();

				oFrame.SetAsString(val);
				oFrame.SetFrameScope(bPhysical ? EProtocolDataFrameScope.WriteVisual : EProtocolDataFrameScope.Response);
				oFrame.SetParameterID(uid);
				m_command.AddFrameToQueue(oFrame);
			}catch(Exception e)
			{
				Console.WriteLine(e);
			}
		}

		public void SendParameterValueAsArray(UInt32 uid, byte[] val, bool bPhysical = false)
		{
			try
			{
				Frame oFrame = new Frame();

				oFrame.SetAsData(val);
				oFrame.SetFrameScope(bPhysical ? EProtocolDataFrameScope.WriteVisual : EProtocolDataFrameScope.Response);
				oFrame.SetParameterID(uid);
				m_command.AddFrameToQueue(oFrame);
			}catch(Exception e)
			{
				Console.WriteLine(e);
			}
		}

		/** 
		 * @brief Send to server a quantum frame.
		 *
		 * @param data, data in array format.
		 * @param bPhysical, control value.
		 * @privatesection
		 */
		public void SendQuantumFrame(byte[] data, bool bPhysical = false)
		{
			try
			{
				Frame oFrame = new Frame();

				oFrame.SetAsData(data);
				oFrame.SetFrameScope(bPhysical ? EProtocolDataFrameScope.WriteVisual : EProtocolDataFrameScope.Response);
				oFrame.SetParameterID(1010033);
				m_command.AddFrameToQueue(oFrame);
			}catch(Exception e)
			{
				Console.WriteLine(e);
			}
		}

		/**
		 * @brief Callbacks
		 * @publicsection
		 */

		public PrtOnCompletedCallback onCompletedCallback
		{
			get
			{
				return (m_onCompletedCallback);
			}
			set
			{
				m_onCompletedCallback = value;
			}
		}

		public PtrOnFrameCallback onFrameCallback
		{
			get
			{
				return (m_onFrameCallback);
			}
			set
			{
				m_onFrameCallback = value;
			}
		}

		public PtrOnIPv6Callback onIPv6Callback
		{
			get
			{
				return (m_onIPv6Callback);
			}
			set
			{
				m_onIPv6Callback = value;
			}
		}

		public PtrOnReconnectCallback onReconnectCallback
		{
			get
			{
				return (m_onReconnectCallback);
			}
			set
			{
				m_onReconnectCallback = value;
			}
		}

		public PrtOnErrorCallback onErrorCallback
		{
			get
			{
				return (m_onErrorCallback);
			}
			set
			{
				m_onErrorCallback = value;
			}
		}

		public PtrOnDonwloadConfigurationCallback onDonwloadConfigurationCallback
		{
			get
			{
				return (m_onDonwloadConfigurationCallback);
			}
			set
			{
				m_onDonwloadConfigurationCallback = value;
			}
		}

		public static EValue EveValueTypeToEdenValueType(string strEvetype)
		{
			if(strEvetype == "ParameterHDScene" ||
				strEvetype == "ParameterVRScene" ||
				strEvetype == "ParameterAlert" ||
				strEvetype == "ParameterByte" ||
				strEvetype == "ParameterSwitch" ||
				strEvetype == "ParameterSwitchRelease" ||
				strEvetype == "ParameterShutter")
				return(EValue.UChar);
			else if(strEvetype == "ParameterTuner" ||
				strEvetype == "ParameterThermo" ||
				strEvetype == "ParameterSlider")
				return(EValue.Float);
			else if(strEvetype == "ParameterColor")
				return(EValue.UInt);
			else if(strEvetype == "ParameterCamera" ||
				strEvetype == "ParameterInfo")
				return(EValue.CharString);
			else if(strEvetype == "ParameterThermoChronoWeek")
				return(EValue.BinaryData);
			return(EValue.UnKnown);
		}

		private PrtOnCompletedCallback m_onCompletedCallback = null;
		private PtrOnFrameCallback m_onFrameCallback = null;
		private PtrOnIPv6Callback m_onIPv6Callback = null;
		private PtrOnReconnectCallback m_onReconnectCallback = null;
		private PrtOnErrorCallback m_onErrorCallback = null;
		private PtrOnDonwloadConfigurationCallback m_onDonwloadConfigurationCallback = null;
		private TcpClient.EState m_state = TcpClient.EState.Closed;
		private int m_msKeepAliveheartBeat = 3000;
		private int m_msKeepAliveTimeout = 10000;
		private bool m_useRelations = true;
		private TcpClient m_monitor = null;
		private TcpClient m_command = null;
		private DownloadConfiguration m_oDownloadConfiguration = null;
		private UploadConfiguration m_oUploadConfiguration = null;
		private ManualResetEvent m_eventExit = new ManualResetEvent(false);
		private ManualResetEvent m_eventConnecting = new ManualResetEvent(false);
		private ManualResetEvent m_eventReconnect = new ManualResetEvent(false);
		private ManualResetEvent m_eventPause = new ManualResetEvent(false);
		private DateTime m_lastDateTime = DateTime.Now;
		private Mutex m_safeAccess = new Mutex();
		private Queue<IEveEvent> m_queueEvents = null;
		private string m_lastHost = "localhost";
		private UInt16 m_lastPort = 18000;
		private string m_lastUserName = "admin";
		private string m_lastPassword = "password";
		private AddressFamily m_addressFamily = AddressFamily.InterNetwork;
		private Thread m_threadKeepAlive = null;

		public class DownloadConfiguration: IDownloadConfiguration
		{
			public bool bInProcess;
			public UInt64 ulServerDbBytes;
			public UInt64 ulReceivedBytes;
			public float fPercentage;
			public EError eError;
			public string strError;
			public string strClientDbFile;
			public string strClientMd5;
			public string strServerMd5;
			public bool bInterpretFrame;

			public DownloadConfiguration()
			{
				Init();
			}

			public void Init()
			{
				bInProcess = false;
				ulServerDbBytes = 0;
				ulReceivedBytes = 0;
				fPercentage = 0;
				eError = EError.NoError;
				strError = "";
				strClientDbFile = "";
				strClientMd5 = "";
				strServerMd5 = "";
				bInterpretFrame = false;
			}

			public bool isEnd { get { return(!bInProcess); } }
			public UInt64 serverBytes { get { return(ulServerDbBytes); } }
			public UInt64 receivedBytes { get { return(ulReceivedBytes); } }
			public float percentage { get { return(fPercentage); } }
			public EError error { get { return(eError); } }
			public string errorInfo { get { return(strError); } }
			public string clientFile { get { return(strClientDbFile); } }
			public string clientMd5File { get { return(strClientMd5); } }
			public string serverMd5File { get { return(strServerMd5); } }

			public IDownloadConfiguration Clone()
			{
				DownloadConfiguration oDownloadConfiguration = new DownloadConfiguration();
		
				oDownloadConfiguration.bInProcess = bInProcess;
				oDownloadConfiguration.ulServerDbBytes = ulServerDbBytes;
				oDownloadConfiguration.ulReceivedBytes = ulReceivedBytes;
				oDownloadConfiguration.fPercentage = fPercentage;
				oDownloadConfiguration.eError = eError;
				oDownloadConfiguration.strError = strError;
				oDownloadConfiguration.strClientDbFile = strClientDbFile;
				oDownloadConfiguration.strClientMd5 = strClientMd5;
				oDownloadConfiguration.strServerMd5 = strServerMd5;
				oDownloadConfiguration.bInterpretFrame = bInterpretFrame;
				return(oDownloadConfiguration);
			}
		};
		public interface IDownloadConfiguration
		{
			bool isEnd
			{ get; }

			ulong serverBytes
			{ get; }

			ulong receivedBytes
			{ get; }

			float percentage
			{ get; }

			EError error
			{ get; }

			string errorInfo
			{ get; }

			string clientFile
			{ get; }

			string clientMd5File
			{ get; }

			string serverMd5File
			{ get; }

			IDownloadConfiguration Clone();
		};

		public class UploadConfiguration: IUploadConfiguration
		{
			public bool bInProcess;
			public UInt64 ulBlockSize;
			public UInt64 ulOffset;
			public float fPercentage;
			public int iError;
			public string strError;
			public UInt64 ulServerMaxDbBytes;
			public UInt64 ulFileSourceSize;
			public string strFileSource;
			public string strServerDbFile;
			public string strClientMd5;
			public string strServerMd5;

			public UploadConfiguration()
			{
				init();
			}

			public void init()
			{
				bInProcess = false;
				ulBlockSize = 0x80000;
				ulOffset = 0;
				fPercentage = 0;
				iError = 0;
				strError = "";
				ulServerMaxDbBytes = 0;
				ulFileSourceSize = 0;
				strFileSource = "";
				strServerDbFile = "";
				strClientMd5 = "";
				strServerMd5 = "";
			}

			public bool isEnd { get { return(!bInProcess); } }
			public int error { get { return(iError); } }
			public string info { get { return(strError); } }
			public UInt64 clientBytes { get { return(ulFileSourceSize); } }
			public UInt64 sentBytes { get { return(ulOffset); } }
			public float percentage { get { return(fPercentage); } }
			public string clientFile { get { return(strFileSource); } }
			public string clientMd5File { get { return(strClientMd5); } }
			public string serverMd5File { get { return(strServerMd5); } }

			public IUploadConfiguration Clone()
			{
				UploadConfiguration oUploadConfiguration = new UploadConfiguration();

				oUploadConfiguration.bInProcess = bInProcess;
				oUploadConfiguration.ulBlockSize = ulBlockSize;
				oUploadConfiguration.ulOffset = ulOffset;
				oUploadConfiguration.fPercentage = fPercentage;
				oUploadConfiguration.iError = iError;
				oUploadConfiguration.strError = strError;
				oUploadConfiguration.ulServerMaxDbBytes = ulServerMaxDbBytes;
				oUploadConfiguration.ulFileSourceSize = ulFileSourceSize;
				oUploadConfiguration.strFileSource = strFileSource;
				oUploadConfiguration.strServerDbFile = strServerDbFile;
				oUploadConfiguration.strClientMd5 = strClientMd5;
				oUploadConfiguration.strServerMd5 = strServerMd5;
				return(oUploadConfiguration);
			}
		}
		public interface IUploadConfiguration
		{
			bool isEnd
			{ get; }

			int error
			{ get; }

			string info
			{ get; }

			ulong clientBytes
			{ get; }

			ulong sentBytes
			{ get; }

			float percentage
			{ get; }

			string clientFile
			{ get; }

			string clientMd5File
			{ get; }

			string serverMd5File
			{ get; }

			IUploadConfiguration Clone();
		};

		/**
		* @brief Public memebers
		* @publicsection
		*/

		/**
		* @brief Constructor
		*
		* @param bool, true if TcpClientEve require queue events
		* @param bool, true if TcpClientEve monitor has to add relations between parameters, false if no
		*/
		public TcpClientEve(bool useQueueEvents = false, bool useRelations = true)
		{
			try
			{
				m_useRelations = useRelations;
				if(useQueueEvents)
				{
					m_queueEvents = new Queue<IEveEvent>();
					this.onCompletedCallback += delegate (TcpClientEve sender, TcpClient.EState eState, object oInfo)
					{
						{
							bool bReleaseMutex = m_safeAccess.WaitOne();
				
							m_queueEvents.Enqueue(new EveEventCompleted(eState, oInfo));
							if(bReleaseMutex)
								m_safeAccess.ReleaseMutex();
						}
					};
					this.onErrorCallback += delegate (TcpClientEve sender, TcpClient.EType eType, TcpClient.EState eState, object oInfo)
					{
						{
							bool bReleaseMutex = m_safeAccess.WaitOne();
				
							m_queueEvents.Enqueue(new EveEventError(eType, eState, oInfo));
							if(bReleaseMutex)
								m_safeAccess.ReleaseMutex();
						}
					};
					this.onFrameCallback += delegate (TcpClientEve sender, IFrame iFrame)
					{
						{
							bool bReleaseMutex = m_safeAccess.WaitOne();
				
							m_queueEvents.Enqueue(new EveEventFrame(iFrame));
							if(bReleaseMutex)
								m_safeAccess.ReleaseMutex();
						}
					};
					this.onDonwloadConfigurationCallback += delegate (TcpClientEve sender, IDownloadConfiguration iDonwload)
					{
						{
							bool bReleaseMutex = m_safeAccess.WaitOne();
				
							m_queueEvents.Enqueue(new EveEventDownloadConfiguration(iDonwload));
							if(bReleaseMutex)
								m_safeAccess.ReleaseMutex();
						}
					};
					this.onReconnectCallback += delegate (TcpClientEve sender)
					{
						{
							bool bReleaseMutex = m_safeAccess.WaitOne();
				
							m_queueEvents.Enqueue(new EveEventReconnect());
							if(bReleaseMutex)
								m_safeAccess.ReleaseMutex();
						}
					};
				}
				m_command = new TcpClient(TcpClient.EType.Command);
				m_command.onCompletedCallback += new TcpClient.PrtOnCompletedCallback(on_command_completed_callback);
				m_command.onErrorCallback += new TcpClient.PtrOnErrorCallback(on_command_error_callback);
				m_command.onIPv6Callbask += new TcpClient.PrtOnIPv6Callback(on_command_ipv6_callback);
				m_monitor = new TcpClient(TcpClient.EType.Monitor);
				m_monitor.onCompletedCallback += new TcpClient.PrtOnCompletedCallback(on_monitor_completed_callback);
				m_monitor.onFrameCallback += new TcpClient.PtrOnFrameCallback(on_monitor_frame_callback);
				m_monitor.onErrorCallback += new TcpClient.PtrOnErrorCallback(on_monitor_error_callback);
			}catch(Exception e)
			{
				Console.WriteLine("TcpClientEve");
				Console.WriteLine(e);
			}
		}

		~TcpClientEve()
		{
			try
			{
				Stop();
			}catch(ObjectDisposedException)
			{
				Console.WriteLine("ObjectDisposedException");
			}catch(Exception e)
			{
				Console.WriteLine("~TcpClientEve");
				Console.WriteLine(e);
			}
		}

		public void Start(string strHost = "demo.example", UInt16 usPort = 18000, string strUserName = "demo", string strPassword = "demo", AddressFamily addressFamily = AddressFamily.InterNetwork)
		{
			try
			{
				m_lastHost = strHost;
				m_lastPort = usPort;
				m_lastUserName = strUserName;
				m_lastPassword = strPassword;
				m_addressFamily = addressFamily;
				Console.WriteLine("Starting EVE Client");
				Stop();
				m_oDownloadConfiguration = new DownloadConfiguration();
				m_oUploadConfiguration = new UploadConfiguration();
				start_keepalive();
				if(m_eventConnecting.WaitOne(0))
					m_eventConnecting.WaitOne();
				m_eventConnecting.Set();
				m_command.Start(strHost, usPort, strUserName, strPassword, addressFamily);
				Console.WriteLine("[" + addressFamily.ToString() + "][" + strHost + "][" + usPort + "][" + strUserName + "]");
			}catch(Exception e)
			{
				Console.WriteLine("Start");
				Console.WriteLine(e);
			}
		}

		public void Stop()
		{
			try
			{
				stop_keepalive();
				m_command.Stop();
				m_monitor.Stop();
				m_oDownloadConfiguration = null;
				m_oUploadConfiguration = null;
				m_state = TcpClient.EState.Closed;
				if(m_queueEvents != null)
				{
					bool bReleaseMutex = m_safeAccess.WaitOne(1000);
				
					m_queueEvents.Clear();
					if(bReleaseMutex)
						m_safeAccess.ReleaseMutex();
				}
			}catch(ObjectDisposedException)
			{
				Console.WriteLine("Disposed");
			}catch(Exception e)
			{
				Console.WriteLine("Stop");
				Console.WriteLine(e);
			}
		}

		public void Pause()
		{
			try
			{
				if(!isPause)
				{
					stop_keepalive();
					_stop();
					m_eventPause.Set();
				}
			}catch(Exception e)
			{
				Console.WriteLine("Pause");
				Console.WriteLine(e);
			}
		}

		public void Resume()
		{
			try
			{
				if(isPause)
				{
					start_keepalive();
					_start();
					m_lastDateTime = DateTime.Now;
					m_eventPause.Reset();
				}
			}catch(Exception e)
			{
				Console.WriteLine("Pause");
				Console.WriteLine(e);
			}
		}

		public IEveEvent DequeueEvent()
		{
			IEveEvent evt = null;

			try
			{
				if(m_queueEvents != null)
				{
					bool bReleaseMutex = m_safeAccess.WaitOne();
				
					if(m_queueEvents.Count > 0)
						evt = m_queueEvents.Dequeue();
					if(bReleaseMutex)
						m_safeAccess.ReleaseMutex();
				}
			}catch(Exception e)
			{
				Console.WriteLine(e);
			}
			return(evt);
		}

		public void DeleteAllEvents()
		{
			try
			{
				if(m_queueEvents != null)
				{
					bool bReleaseMutex = m_safeAccess.WaitOne();
				
					m_queueEvents.Clear();
					if(bReleaseMutex)
						m_safeAccess.ReleaseMutex();
				}
			}catch(ObjectDisposedException)
			{
			}catch(Exception e)
			{
				Console.WriteLine(e);
			}
		}

		public void DeleteUnusefulEvents()
		{
			try
			{
				if(m_queueEvents != null)
				{
					bool bReleaseMutex = m_safeAccess.WaitOne();
				
					if(bReleaseMutex)
						m_safeAccess.ReleaseMutex();
				}
			}catch(ObjectDisposedException)
			{
			}catch(Exception e)
			{
				Console.WriteLine(e);
			}
		}

		public IEveEvent PeekEvent()
		{
			IEveEvent evt = null;

			try
			{
				if(m_queueEvents != null)
				{
					bool bReleaseMutex = m_safeAccess.WaitOne();
				
					if(m_queueEvents.Count > 0)
						evt = m_queueEvents.Peek();
					if(bReleaseMutex)
						m_safeAccess.ReleaseMutex();
				}
			}catch(Exception e)
			{
				Console.WriteLine(e);
			}
			return(evt);
		}

		public string Dump()
		{
			return m_command.Dump() + "\n" + m_monitor.Dump();
		}

		/**
		 * @brief Privete TcpClientEve
		 * @privatesection
		 */

		private void on_command_completed_callback(ITcpClient sender, Object info)
		{
			m_state = sender.state;
			if(sender.state == TcpClient.EState.Opened)
			{
				m_monitor.Start(sender.host, sender.port, sender.user, sender.password, sender.addressFamily);
				m_lastDateTime = DateTime.Now;
			} else
			{
				m_eventConnecting.Reset();
				if(m_onCompletedCallback != null)
					m_onCompletedCallback(this, sender.state, info);
				m_eventReconnect.Set();
			}
		}

		private void on_monitor_completed_callback(ITcpClient sender, Object info)
		{
			if(sender.state == TcpClient.EState.Opened)
			{
				try
				{
					m_lastDateTime = DateTime.Now;
					if(m_useRelations)
					{
						Frame iFrame = new Frame();
				
						iFrame.SetFrameScope(EProtocolDataFrameScope.Write);
						iFrame.SetParameterID(EEdenSystemParameters.Relation);
						iFrame.SetAsULong(m_monitor.uid);
						m_command.AddFrameToQueue(iFrame);
					}
				}catch(Exception e)
				{
					Console.WriteLine(e);
				}finally
				{
					if(m_command.state == TcpClient.EState.Opened && m_monitor.state == TcpClient.EState.Opened)
						m_state = TcpClient.EState.Opened;
					else
						m_state = TcpClient.EState.StreamError;
					m_eventConnecting.Reset();
					if(m_onCompletedCallback != null)
						this.m_onCompletedCallback(this, sender.state, info);
					if(m_state == TcpClient.EState.Opened)
						m_eventReconnect.Reset();
					else
						m_eventReconnect.Set();
				}
			} else
			{
				m_eventConnecting.Reset();
				if(m_onCompletedCallback != null)
					this.m_onCompletedCallback(this, sender.state, info);
				m_eventReconnect.Set();
			}
		}

		private void on_monitor_frame_callback(ITcpClient sender, IFrame iFrame)
		{
			bool bDontCallbackFrame = false;

			m_lastDateTime = DateTime.Now;
			if(m_oDownloadConfiguration.bInProcess)
			{
				update_download_configuration(iFrame);
				if(m_oDownloadConfiguration.bInterpretFrame)
				{
					if(m_onDonwloadConfigurationCallback != null)
						this.m_onDonwloadConfigurationCallback(this, m_oDownloadConfiguration);
					bDontCallbackFrame = true;
				}
			}
			if(!bDontCallbackFrame)
			{
				if(m_onFrameCallback != null)
					this.m_onFrameCallback(this, iFrame);
			}
		}

		private void on_command_ipv6_callback(ITcpClient sender)
		{
			if(m_onIPv6Callback != null)
				this.m_onIPv6Callback(this);
		}

		private void on_command_error_callback(ITcpClient sender, Object info)
		{
			if(m_onErrorCallback != null)
				this.m_onErrorCallback(this, sender.type, sender.state, info);
			m_eventReconnect.Set();
		}

		private void on_monitor_error_callback(ITcpClient sender, Object info)
		{
			if(m_onErrorCallback != null)
				this.m_onErrorCallback(this, sender.type, sender.state, info);
			m_eventReconnect.Set();
		}

		private void update_download_configuration(IFrame iFrame)
		{
			this.m_oDownloadConfiguration.bInterpretFrame = true;
			this.m_oDownloadConfiguration.bInProcess = true;
			try
			{
				switch(iFrame.parameterID)
				{
					case 1010006:
					m_oDownloadConfiguration.strError = "Donwload Data";
					switch(iFrame.typeValue)
					{
						case EValue.BinaryData:
						m_oDownloadConfiguration.ulReceivedBytes += iFrame.dataSize;
						try
						{
							FileStream stream = new FileStream(this.m_oDownloadConfiguration.strClientDbFile, FileMode.Append, FileAccess.Write, FileShare.None);
							BinaryWriter oWriter = new BinaryWriter(stream);

							oWriter.Write(iFrame.bufferPtr, (int)iFrame.dataPtrIndex, (int)iFrame.dataSize);
							m_oDownloadConfiguration.fPercentage = (float)m_oDownloadConfiguration.ulReceivedBytes / (float)m_oDownloadConfiguration.ulServerDbBytes;
							oWriter.Close();
							stream.Close();
						}catch(Exception)
						{
							throw new syvelinException(EError.StdError, "Can not write db in " + this.m_oDownloadConfiguration.strClientDbFile);
						}
						break;
						case EValue.ULong:
						m_oDownloadConfiguration.strError = "Get Length of file to donwload";
						try
						{
							FileStream stream = System.IO.File.OpenWrite(this.m_oDownloadConfiguration.strClientDbFile);

							stream.Close();
							m_oDownloadConfiguration.ulServerDbBytes = iFrame.GetAsULong();
							m_oDownloadConfiguration.fPercentage = 0;
						}catch(Exception)
						{
							throw new syvelinException(EError.Failed, "Can not write db in " + this.m_oDownloadConfiguration.strClientDbFile);
						}
						break;
						case EValue.UChar:
						{
							m_oDownloadConfiguration.strError = "Donwload End";
							m_oDownloadConfiguration.bInProcess = false;
							try
							{
								switch(iFrame.GetAsUChar())
								{
									case 0:
									m_oDownloadConfiguration.fPercentage = 1;
									string strMd5 = Utility.GetMD5File(this.m_oDownloadConfiguration.strClientDbFile);
									if(strMd5 == m_oDownloadConfiguration.strServerMd5)
										m_oDownloadConfiguration.strClientMd5 = m_oDownloadConfiguration.strServerMd5 = strMd5;
									else
									{
										m_oDownloadConfiguration.eError = EError.Failed;
										m_oDownloadConfiguration.strError = "Md5 do not match, you must download database again";
									}
									break;
									case 1:
									m_oDownloadConfiguration.eError = EError.NoError;
									m_oDownloadConfiguration.strError = "Database is synced, no need to update it";
									break;
									case 2:
									m_oDownloadConfiguration.eError = EError.Failed;
									m_oDownloadConfiguration.strError = "No resources available in the server to send configuration file";
									break;
									case 3:
									m_oDownloadConfiguration.eError = EError.Failed;
									m_oDownloadConfiguration.strError = "Error reading the server configuration file";
									break;
									case 4:
									m_oDownloadConfiguration.eError = EError.Failed;
									m_oDownloadConfiguration.strError = "Can not finish download because server is shutdown";
									break;
								}
							}catch(Exception)
							{
								throw new syvelinException(EError.Failed, "Computing Md5");
							}
						}
						break;
					}
					break;
					case 1010007:
					if(iFrame.scope == EProtocolDataFrameScope.Response)
					{
						m_oDownloadConfiguration.strError = "Save Server MD5";
						m_oDownloadConfiguration.strServerMd5 = iFrame.GetAsString();
						m_oDownloadConfiguration.strServerMd5 = m_oDownloadConfiguration.strServerMd5.ToLower();
					}
					break;
					default:
					m_oDownloadConfiguration.bInterpretFrame = false;
					break;
				}
			}catch(syvelinException e)
			{
				this.m_oDownloadConfiguration.eError = e.errorNumber;
				this.m_oDownloadConfiguration.strError = e.Message;
				this.m_oDownloadConfiguration.bInProcess = false;
			}catch(Exception e)
			{
				this.m_oDownloadConfiguration.bInProcess = false;
				this.m_oDownloadConfiguration.eError = EError.Failed;
				this.m_oDownloadConfiguration.strError = e.ToString();
				Console.WriteLine(e);
			}
		}

		private void _stop()
		{
			try
			{
				m_monitor.Stop();
				m_command.Stop();
				m_oDownloadConfiguration = null;
				m_oUploadConfiguration = null;
				m_state = TcpClient.EState.Closed;
			}catch(Exception e)
			{
				Console.WriteLine("Stop");
				Console.WriteLine(e);
			}
		}

		private void _start()
		{
			try
			{
				m_oDownloadConfiguration = new DownloadConfiguration();
				m_oUploadConfiguration = new UploadConfiguration();
				m_lastDateTime = DateTime.Now;
				m_eventConnecting.Set();
				m_command.Start(m_command.host, m_command.port, m_command.user, m_command.password, AddressFamily.InterNetwork);
			}catch(Exception e)
			{
				Console.WriteLine("Start");
				Console.WriteLine(e);
			}
		}

		private void start_keepalive()
		{
			try
			{
				if(m_threadKeepAlive == null)
				{
					m_eventExit.Reset();
					m_threadKeepAlive = new Thread(thread_keepalive);
					m_threadKeepAlive.Name = "keep_alive";
					m_lastDateTime = DateTime.Now;
					m_threadKeepAlive.Start();
				}
			}catch(Exception e)
			{
				Console.WriteLine("start_keepalive");
				Console.WriteLine(e);
			}
		}

		private void stop_keepalive()
		{
			try
			{
				Console.WriteLine("stop_keepalive");
				m_eventExit.Set();
				if(m_threadKeepAlive != null)
				{
					m_threadKeepAlive.Join();
					m_threadKeepAlive = null;
				}
			}catch(ObjectDisposedException)
			{
			}catch(Exception e)
			{
				Console.WriteLine("stop_keepalive");
				Console.WriteLine(e);
			}
		}

		private void thread_keepalive()
		{
			DateTime lastReconnect = DateTime.Now;
			int msWait = 5000;

			do
			{
				try
				{
					if(!m_command.isReady && !m_monitor.isReady)
					{
						if(m_eventConnecting.WaitOne(0))
						{
							if(((TimeSpan)(DateTime.Now - lastReconnect)).TotalMilliseconds > 5000)
							{
								lastReconnect = DateTime.Now;
								m_state = TcpClient.EState.ConnectionError;
								if(m_onCompletedCallback != null)
									this.m_onCompletedCallback(this, TcpClient.EState.CanNotReachTheHost, "Keep Alive Reconnect");
								_stop();
								_start();
							}
						}
					}
					if(m_eventReconnect.WaitOne(0))
					{
						if(!m_eventConnecting.WaitOne(0))
						{
							switch(m_state)
							{
								case TcpClient.EState.CanNotReachTheHost:
								case TcpClient.EState.ConnectionError:
								msWait = 10000;
								break;
								default:
								msWait = 2500;
								break;
							}
							if(m_onReconnectCallback != null)
								m_onReconnectCallback(this);
							_stop();
							_start();
						}
					} else
					{
						if(!m_eventConnecting.WaitOne(0))
						{
							if(!m_eventPause.WaitOne(0))
							{
								if(isReady)
								{
									msWait = m_msKeepAliveheartBeat;
									double fTotalMilliseconds = (DateTime.Now - m_lastDateTime).TotalMilliseconds;

									if(fTotalMilliseconds > msWait)
										QueryServerTimeStamp();
									if(fTotalMilliseconds > m_msKeepAliveTimeout)
									{
										msWait = 2000;
										if(m_onErrorCallback != null)
											this.m_onErrorCallback(this, TcpClient.EType.Monitor, TcpClient.EState.StreamError, "Keep Alive Timeout");
										m_eventReconnect.Set();
									}
								}
							}
						} else
						{
							msWait = 2000;
						}
					}
				}catch(Exception e)
				{
					Console.WriteLine(e);
				}
			} while(!m_eventExit.WaitOne(msWait));
		}
	};
}
