using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using GarvoTix;
using fastJSON;

namespace syvelin.Eden
{
	public class TcpClientEveConnector : ITcpClientEveConnector
	{
		#region Public Types
		public class CloudEveInfo : ICloudEveInfo
		{
			private string _licenseID = "";
			private string _localIP = "";
			private string _remoteIP = "";
			private Exception _error = null;

			#region Constructors
			public CloudEveInfo()
			{
				_licenseID = "";
				_localIP = "";
				_remoteIP = "";
				_error = null;
			}

			public CloudEveInfo(CloudEveInfo source)
			{
				_licenseID = source._licenseID;
				_localIP = source._localIP;
				_remoteIP = source._remoteIP;
				_error = source._error;
			}

			public CloudEveInfo(ICloudEveInfo source)
			{
				_licenseID = source.licenseID;
				_localIP = source.localIP;
				_remoteIP = source.remoteIP;
				_error = source.error;
			}
			#endregion

			#region Public Methods
			public void SetLicenseID(string val)
			{
				_licenseID = val;
			}

			public void SetLocalIP(string val)
			{
				_localIP = val;
			}

			public void SetRemoteIP(string val)
			{
				_remoteIP = val;
			}

			public void SetError(Exception val)
			{
				_error = val;
			}
			#endregion
			#region Interface ICloudEveInfo
			public string licenseID { get { return _licenseID; } }
			public string localIP { get { return _localIP; } }
			public string remoteIP { get { return _remoteIP; } }
			public Exception error { get { return _error; } }
			#endregion
			public override string ToString()
			{
				return string.Format("[ResponseData: licenseID={0}, localIP={1}, remoteIP={2}, error={3}]", licenseID, localIP, remoteIP, error);
			}
		}

		public interface ICloudEveInfo
		{
			string licenseID { get; }
			string localIP { get; }
			string remoteIP { get; }
			Exception error { get; }
		}
		#endregion

		#region Public Delegates
		public delegate void PtrOnCloudEveInfoCallback(ITcpClientEveConnector sender, ICloudEveInfo data);
		public delegate void PtrOnEveConnectionCallback(ITcpClientEveConnector sender, string data);
		#endregion

		#region Private Properties and Fields
		private Mutex m_safeAccess = new Mutex();
		private WebClient m_webClient = null;
		private CloudEveInfo m_cloudEveInfoResponse = null;
		private Queue<ICloudEveInfo> m_queueCloudEvents = null;
		private string m_eveConnectionResponse = null;
		private Queue<string> m_queueEveConnectionEvents = null;
		private ManualResetEvent m_eventWebClient = null;
		private ManualResetEvent m_eventEveConnection = null;
		private int m_remainingAddress = 0;
		private Dictionary<TcpClient, TcpClient> m_eveMapClients = null;
		private PtrOnCloudEveInfoCallback m_onCloudEveInfoCallback = null;
		private PtrOnEveConnectionCallback m_onEveConnectionCallback = null;
		#endregion

		#region Constructor
		/** TcpClientEveConnector Constructor
		 * 
		 * Are you using an external event mechanic ?, if it's false you must use event callbacks
		 * else use Queue to extract events with delay and control external loop
		 * and cancel async request
		 * 
		 */
		public TcpClientEveConnector(bool useQueueEvents = false)
		{
			//Events
			m_eventWebClient = new ManualResetEvent(false);
			m_eventEveConnection = new ManualResetEvent(false);

			//Server Cloud info
			m_cloudEveInfoResponse = new CloudEveInfo();

			//Local network info
			m_eveMapClients = new Dictionary<TcpClient, TcpClient>();

			//Result
			m_eveConnectionResponse = "";

			//Events
			if (useQueueEvents)
			{
				//Queue Cloud Events
				m_queueCloudEvents = new Queue<ICloudEveInfo>();
				// In queue mode each cloud result is copied before it is queued, so a later
				// request that overwrites the shared response object does not change entries
				// already in the queue.
				onCloudEveInfoCallback += (ITcpClientEveConnector sender, ICloudEveInfo data) =>
				{
					// WaitOne returns true here, and the mutex is released only when it was taken,
					// so a failed wait cannot release a mutex this thread does not own.
					bool taked = m_safeAccess.WaitOne();
					m_queueCloudEvents.Enqueue(new CloudEveInfo(data));
					if (taked)
						m_safeAccess.ReleaseMutex();
				};

				//Queue Eve Events
				m_queueEveConnectionEvents = new Queue<string>();
				onEveConnectionCallback += (ITcpClientEveConnector sender, string data) =>
				{
					bool taked = m_safeAccess.WaitOne();
					m_queueEveConnectionEvents.Enqueue(data);
					if (taked)
						m_safeAccess.ReleaseMutex();
				};
			}
		}
		#endregion

		#region Interface ITcpClientEveConnector
		public ICloudEveInfo cloudEveInfoResponse { get { return m_cloudEveInfoResponse; } }
		public PtrOnCloudEveInfoCallback onCloudEveInfoCallback { get { return m_onCloudEveInfoCallback; } set { m_onCloudEveInfoCallback = value; } }
		public string eveConnectionResponse { get { return m_eveConnectionResponse; } }
		public PtrOnEveConnectionCallback onEveConnectionCallback { get { return m_onEveConnectionCallback; } set { m_onEveConnectionCallback = value; } }

		public void QueryCloudEveInfoAsync(string serial)
		{
			try
			{
				//Ensure cancel previously started async request
				CancelCloudEveInfoAsync();

				//Configure new request
				m_webClient = new WebClient();

				//Add the call back C#
				m_webClient.UploadValuesCompleted += 
					new System.Net.UploadValuesCompletedEventHandler(
					delegate (object sender, UploadValuesCompletedEventArgs e)
					{
						try
						{
							// The error is recorded before the branches run, so a successful reply
							// clears an error left by an earlier request.
							m_cloudEveInfoResponse.SetError(e.Error);
							// A cancelled request neither sets the wait handle nor raises the
							// callback, so waiters time out instead of seeing a result.
							if (e.Cancelled)
							{
							}
							else if (e.Error != null)
							{
								m_eventWebClient.Set();
								if (m_onCloudEveInfoCallback != null)
								{
									m_onCloudEveInfoCallback(this, m_cloudEveInfoResponse);
								}
							}
							else
							{
								Dictionary<string, object> obj = null;
								
								// A reply that is not valid JSON or not a JSON object leaves obj
								// null, and the fields already held are kept.
								try { obj = fastJSON.JSON.Parse(Encoding.UTF8.GetString(e.Result)) as Dictionary<string, object>; } catch { }

								if(obj != null)
                                {
									if (obj.ContainsKey("localip"))
										m_cloudEveInfoResponse.SetLocalIP(obj["localip"].ToString());
									if (obj.ContainsKey("remoteip"))
										m_cloudEveInfoResponse.SetRemoteIP(obj["remoteip"].ToString());
									if (obj.ContainsKey("license"))
										m_cloudEveInfoResponse.SetLicenseID(obj["license"].ToString());
								}

								// The wait handle is set before the callback runs, so a thread
								// blocked in WaitCloudEveInfoResponse may read the response while
								// the callback is still running.
								m_eventWebClient.Set();
								if (m_onCloudEveInfoCallback != null)
								{
									m_onCloudEveInfoCallback(this, m_cloudEveInfoResponse);
								}

								obj = null;
							}
						}
						catch (Exception ex)
						{
							Console.WriteLine(ex);
						}
					});

				//Add header and callback http original
				m_webClient.Headers.Add("user-agent", "Mozilla/4.0 (compatible; MSIE 6.0; Windows NT 5.2; .NET CLR 1.0.3705;)");
				m_webClient.Headers[HttpRequestHeader.ContentType] = "application/x-www-form-urlencoded";

				//Serialize the physical resolver data
				NameValueCollection postData = new NameValueCollection();
				// The serial is inserted into the JSON text without escaping, so it must not
				// contain quote or backslash characters.
				postData.Add("data", ("{\"serial\":\"" + serial + "\"}"));

				//Async Post to the url with the collection of parameters
				m_webClient.UploadValuesAsync(new System.Uri("http://www.cloud-service.example/info/eve.php"), "POST", postData);
			}
			catch (Exception exc)
			{
				Console.WriteLine(exc);
			}
		}

		public void CancelCloudEveInfoAsync()
		{
			try
			{
				if (m_webClient != null)
				{
					m_webClient.CancelAsync();
					m_webClient.Dispose();
					m_webClient = null;

					if(m_queueCloudEvents != null)
                    {
						bool taked = m_safeAccess.WaitOne();
						m_queueCloudEvents.Clear();
                        if (taked)
							m_safeAccess.ReleaseMutex();
					}
				}
				// Resetting the handle on every call means WaitCloudEveInfoResponse waits only for
				// the request that follows.
				m_eventWebClient.Reset();
			}
			catch (Exception ex)
			{
				Console.WriteLine(ex);
			}
		}

		public bool WaitCloudEveInfoResponse(int ms = 5000)
		{
			bool ret = false;

			try
			{
				ret = m_eventWebClient.WaitOne(ms);
			}
			catch (Exception ex)
			{
				Console.WriteLine(ex);
			}

			return ret;
		}

		/// <summary>
		/// Returns null when queue mode is off or when no event is waiting.
		/// </summary>
		public ICloudEveInfo DequeueCloudEvent()
		{
			ICloudEveInfo info = null;

			//Only in PostInvoke mode, in OnCallBack mode the event PrtOnCompletedCallback is triggered.
			try
			{
				if (m_queueCloudEvents != null)
				{
					bool taked = m_safeAccess.WaitOne();

					if (m_queueCloudEvents.Count > 0)
					{
						info = m_queueCloudEvents.Dequeue();
					}
					
					if (taked)
						m_safeAccess.ReleaseMutex();
				}
			}
			catch (Exception ex)
			{
				Console.WriteLine(ex);
			}

			return info;
		}

		public void QueryEveConnectionAddressAsync(string user, string password, ushort port, IList<string> addressess, AddressFamily addressFamily = AddressFamily.InterNetwork, string licenseID = "")
		{
			try
			{
				//Normalice licenseID
				if (licenseID == null) { licenseID = ""; }

				//Ensure cancel previously started async request
				CancelEveConnectionAddressAsync();

				//Reset Response
				m_eveConnectionResponse = "";
				// Counts down once per completed command channel, so the "no controller found"
				// answer is given only after every address has finished.
				m_remainingAddress = 0;
				foreach (string address in addressess)
				{
					if (!string.IsNullOrEmpty(address))
						++m_remainingAddress;
				}

				//Create a tcp connections to settle addressess
				for (int i = 0; i < addressess.Count; ++i)
				{
					//Prepare the connection pair
					TcpClient eveCommand = new TcpClient(TcpClient.EType.Command);
					TcpClient eveMonitor = new TcpClient(TcpClient.EType.Monitor);

					//EVE has two connections, the first a socket server connection, the second connection 
					//prepared to receive events from the server.
					m_eveMapClients.Add(eveCommand, eveMonitor);

					//Wait for first connection confirmation until connection is settled
					eveCommand.onCompletedCallback += (ITcpClient senderCommand, object infoCommand) =>
					{
						//One more connection
						--m_remainingAddress;
						
						//The first channel: Check for error
						if (senderCommand.state == TcpClient.EState.ConnectionStartError)
						{
							//If is the last address used and this return an error the main thread can't wait anymore
							if (m_remainingAddress < 1 && m_eventEveConnection.WaitOne(0) == false)
							{
								m_eveConnectionResponse = "0.0.0.0";
								m_eventEveConnection.Set();

								//This callback is used without queues.
								if (m_onEveConnectionCallback != null)
								{
									m_onEveConnectionCallback(this, m_eveConnectionResponse);
								}
							}
							return;
						}
						else if (m_remainingAddress < 1 && senderCommand.state != TcpClient.EState.Opened && m_eventEveConnection.WaitOne(0) == false)
                        {
							m_eveConnectionResponse = "0.0.0.0";
							m_eventEveConnection.Set();

							//This callback is used without queues.
							if (m_onEveConnectionCallback != null)
							{
								m_onEveConnectionCallback(this, m_eveConnectionResponse);
							}
						}

						//The first channel: Check if is readed to request remote information
						if (senderCommand.state == TcpClient.EState.Opened)
						{
							//Establish a tcp server established
							TcpClient _eveCommand = senderCommand as TcpClient;

							//the second channel
							TcpClient _eveMonitor = m_eveMapClients[eveCommand];

							//Setting up the second channel information detector without socket errors detection
							//it's suppose the first channel have connected to the same EVE.
							//WARNING: This alghoritm found the first answer, maybe is possible found more answers in secondary addressess.
							_eveMonitor.onCompletedCallback += (ITcpClient senderMonitor, object infoMonitor) =>
							{
								//The second channel connection detection, only send info request
								if (senderMonitor.state == TcpClient.EState.Opened)
								{
									Frame eveLocalCloudServerRequestFrame = new Frame();
									eveLocalCloudServerRequestFrame.SetAsUChar(0);
									eveLocalCloudServerRequestFrame.SetFrameScope(EProtocolDataFrameScope.Read);
									eveLocalCloudServerRequestFrame.SetParameterID(1010032);
									// The request goes out on the command channel and the reply is
									// read on the monitor channel.
									_eveCommand.AddFrameToQueue(eveLocalCloudServerRequestFrame);
								}
							};

							//The second channel information response
							_eveMonitor.onFrameCallback += (ITcpClient senderMonitor, IFrame frameMonitor) =>
							{
								//The second channel licenseID
								if (frameMonitor.parameterID == 1010032)
								{
									// The licence is compared as an exact, case-sensitive string.
									if (frameMonitor.GetAsString() == licenseID)
									{
										//Ready ?
										if (m_eventEveConnection.WaitOne(0) == false && string.IsNullOrEmpty(m_eveConnectionResponse))
										{
											m_eveConnectionResponse = _eveMonitor.remoteAddress + ":" + _eveMonitor.remotePort.ToString();
											m_eventEveConnection.Set();

											//This callback is used without queues.
											if(m_onEveConnectionCallback != null)
											{
												m_onEveConnectionCallback(this, m_eveConnectionResponse);
											}
										}
									}
								}
								
								//The second channel remoteAddressResponse
								if (frameMonitor.parameterID == 1010022)
								{
									Console.WriteLine(frameMonitor.GetAsString());
								}
							};

							// With no licence to match, the first command channel that opens is
							// taken as the controller and the monitor is never started.
							if (string.IsNullOrEmpty(licenseID))
							{
								//Execution without License ID detection
								if (m_eventEveConnection.WaitOne(0) == false)
								{
									m_eveConnectionResponse = senderCommand.remoteAddress + ":" + senderCommand.remotePort.ToString();
									m_eventEveConnection.Set();

									//This callback is used without queues.
									if(m_onEveConnectionCallback != null)
									{
										m_onEveConnectionCallback(this, m_eveConnectionResponse);
									}
								}
							}
							else
							{
								//Start second channel
								_eveMonitor.Start(_eveCommand.host, _eveCommand.port, _eveCommand.user, _eveCommand.password, _eveCommand.addressFamily);
							}
						}
						else
						{
							Console.WriteLine("Info " + (infoCommand != null ? infoCommand.ToString() : null));
						}
					};

					//Start first channel async with each address, 
					//only one channel can be readed, because EVE only can have one active socket server at once by port.
					if (!string.IsNullOrEmpty(addressess[i]))
					{
						eveCommand.Start(addressess[i], port, user, password, addressFamily);
					}
				}
			}
			catch (Exception ex)
            {
				Console.WriteLine(ex);
            }
		}

		/// <summary>
		/// Stops both channels of every pair, then empties the map, so the next query starts from
		/// an empty set.
		/// </summary>
		public void CancelEveConnectionAddressAsync()
        {
			try
			{
				//Destroy current requests
				foreach (KeyValuePair<TcpClient, TcpClient> tcpPair in m_eveMapClients)
				{
					tcpPair.Value.Stop();
					tcpPair.Key.Stop();
				}

				if (m_queueEveConnectionEvents != null)
				{
					bool taked = m_safeAccess.WaitOne();
					
					m_queueEveConnectionEvents.Clear();

					if (taked)
						m_safeAccess.ReleaseMutex();
				}

				//Reset to start other request
				m_eveMapClients.Clear();
				m_eventEveConnection.Reset();
				// Set after the clients are stopped, so a late completion from the old query
				// brings the count below zero instead of ending the new one.
				m_remainingAddress = 0;
			}
			catch (Exception ex)
			{
				Console.WriteLine(ex);
			}
		}

		public bool WaitEveConnectionAddressResponse(int ms = 5000)
		{
			bool ret = false;

			try
			{
				ret = m_eventEveConnection.WaitOne(ms);
			}
			catch (Exception ex)
			{
				Console.WriteLine(ex);
			}

			return ret;
		}

		public string DequeueEveConnectionEvent()
		{
			string info = null;

			//Only in PostInvoke mode, in OnCallBack mode the event PrtOnCompletedCallback is triggered.
			try
			{
				// The queue-mode test uses the cloud queue. Both queues are created together, so
				// either reference shows that the mode is on.
				if (m_queueCloudEvents != null)
				{
					bool taked = m_safeAccess.WaitOne();

					if (m_queueEveConnectionEvents.Count > 0)
					{
						info = m_queueEveConnectionEvents.Dequeue();
					}

					if (taked)
						m_safeAccess.ReleaseMutex();
				}
			}
			catch (Exception ex)
			{
				Console.WriteLine(ex);
			}

			return info;
		}
		#endregion

		#region Public methods
		/**
		 * 
		 * Cancel All Request. Used to close or cancel pending request
		 * 
		 */
		public void CancelAsync()
		{
			try
			{
				//Close threads
				CancelCloudEveInfoAsync();
				CancelEveConnectionAddressAsync();
			}
			catch(Exception ex)
            {
				Console.WriteLine(ex);
            }
		}
		#endregion
	}
}
