/*
 * Finds ONVIF video transmitters on the local network by multicasting WS-Discovery Probe messages
 * and recording each device that answers. Start opens a listening socket and a sending socket,
 * then launches a background thread that calls Send once per timeout period until Stop signals it.
 * Each round sends one probe and handles at most one reply. The camera's display name is taken
 * from the "name" scope in the reply, and the camera is stored under its sender IP. On a camera's
 * first discovery, the onMessage callback receives the camera's serialized form. GetCameras hands
 * out snapshots of the collection, and Stop releases every resource.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Net;
using System.Net.Sockets;

internal class msOnvifDiscovery
{
	/// <summary>
	/// Invoked on the background send thread, not on the thread that called Start, with the result
	/// of msOnvifCamera.Serialize for each newly found camera.
	/// </summary>
	public DiscoveryEvent onMessage
	{
		get { return this._onMessagge; }
		set { this._onMessagge = value; }
	}

	/// <summary>
	/// The timeout serves both as the pause between probes and as the longest wait for a reply in
	/// each round, so one round can take up to twice this value.
	/// </summary>
	public msOnvifDiscovery(int millisecondTimeout = 1000)
	{
		this._timeout = millisecondTimeout;
	}

	private volatile int _timeout = 1000;
	/// <summary>
	/// Keyed by the responder's IP address string; null before Start and after Stop. Replacement
	/// and additions happen under _camerasLock.
	/// </summary>
	Dictionary<string, msOnvifCamera> _cameras;
	readonly object _camerasLock = new object();
	UdpClient _client = null;
	UdpClient _server = null;
	IPEndPoint _localep = null;
	DiscoveryEvent _onMessagge = null;
	IPAddress _multicastAddressClient = null;
	IPAddress _multicastAddressServer = null;
	IPEndPoint _remoteEP = null;
	/// <summary>
	/// Holds a receive that was started in an earlier round but got no reply in time, so the next
	/// round waits on that same operation rather than starting another.
	/// </summary>
	IAsyncResult _pendingReceive = null;
	Thread _threadSend = null;
	Thread _threadReceive = null;
	ManualResetEvent _exitSend = null;
	ManualResetEvent _exitReceive = null;

	/// <summary>
	/// Metodo que inicializa todo el ambiente para descubrimiento de Media Asincronico
	/// </summary>
	public void Start()
	{


		try
		{
			// Calling Stop first lets Start be called again on a running instance: the old thread
			// is joined and the old sockets are closed before new ones are made.
			Stop();

			// Activa servidor para escuchar el descubrimiento
			_server = new UdpClient();

			_server.MulticastLoopback = false;

			// ReuseAddress lets this socket bind port 3702 even when another process on the host
			// already listens on it.
			_server.ExclusiveAddressUse = false;
			_server.Client.SetSocketOption
								(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);

			_server.ExclusiveAddressUse = false;

			_localep = new IPEndPoint(IPAddress.Any, 3702);
			_server.Client.Bind(_localep);

			_multicastAddressServer = IPAddress.Parse("239.255.255.250");
			_server.JoinMulticastGroup(_multicastAddressServer);

			_exitReceive = new ManualResetEvent(false);;

			_cameras = new Dictionary<string, msOnvifCamera>();

			// Crea Cliente para emitir mensajes
			_client = new UdpClient();
			_client.MulticastLoopback = false;
			// A TTL of 5 lets the probe cross up to five router hops.
			_client.Ttl = 5;
			_multicastAddressClient = IPAddress.Parse("239.255.255.250");
			_client.JoinMulticastGroup(_multicastAddressClient);
			_remoteEP = new IPEndPoint(_multicastAddressClient, 3702);

			_threadSend = new Thread(thread_send);
			_exitSend = new ManualResetEvent(false);
			_threadSend.Start();
		}
		catch (Exception ex)
		{
			Console.WriteLine("[EX in " + GetType().Name + "][" + ex.Message + "]");
		}
	}

	/// <summary>
	/// Permite obtener la coleccion de Videos descubiertos
	/// </summary>
	public Dictionary<string, msOnvifCamera> GetCameras()
	{
		// Returns null between Stop and the next Start; otherwise a copy taken under the lock, so
		// callers can enumerate it while the send thread adds cameras.
		lock (_camerasLock)
		{
			if (_cameras != null)
			{
				return new Dictionary<string, msOnvifCamera>(this._cameras);
			}
			else
			{
				return null;
			}
		}
	}

	/// <summary>
	/// Metodo que Termina la configuracion
	/// </summary>
	public void Stop()
	{
		// The order matters: the send thread is signalled and joined before _client is closed, so
		// Send is never using a socket that is being closed.
		try
		{
			// Primero todos los signals
			if (_exitSend != null)
			{
				_exitSend.Set();
			}

			// Ahora los threads
			if (_threadSend != null)
			{
				_threadSend.Join();
			}


			// Ahora clientes y sockets
			if (_client != null)
			{
				_client.Close();
			}

			if (_client != null)
			{
				_exitReceive.Set();
			}

			if (_server != null)
			{
				_server.Close();
			}

			// Ahora threads y signals
			if (_threadReceive != null)
			{
				_threadReceive.Join();
			}

			// Anula todo
			_client = null;
			_server = null;
			_localep = null;
			_multicastAddressClient = null;
			_multicastAddressServer = null;
			_remoteEP = null;
			_pendingReceive = null;
			_threadSend = null;
			_threadReceive = null;
			_exitSend = null;
			_exitReceive = null;
			// Taken under the lock so that GetCameras returns either a full copy or null, never a
			// collection being torn down.
			lock (_camerasLock)
			{
				_cameras = null;
			}

		}
		catch (Exception ex)
		{
			Console.WriteLine("[EX in " + GetType().Name + "][" + ex.Message + "]");
		}
	}

	/// <summary>
	/// Metodo que solicita mensajes multimedia de descubrimiento
	/// </summary>
	public void Send()
	{
		string datagram = "";
		try
		{
			if (_client != null)
			{
				// WSD request to discover devices that implement the ONVIF standard
				byte[] tosendData = Encoding.UTF8.GetBytes("<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n<e:Envelope xmlns:e=\"http://www.w3.org/2003/05/soap-envelope\"\n xmlns:w=\"http://schemas.xmlsoap.org/ws/2004/08/addressing\"\n xmlns:d=\"http://schemas.xmlsoap.org/ws/2005/04/discovery\"\n xmlns:dn=\"http://www.onvif.org/ver10/network/wsdl\">\n <e:Header>\n <w:MessageID>uuid:84ede3de-7dec-11d0-c360-f01234567890</w:MessageID>\n <w:To e:mustUnderstand=\"true\">urn:schemas-xmlsoap-org:ws:2005:04:discovery</w:To>\n <w:Action e:mustUnderstand=\"true\">http://schemas.xmlsoap.org/ws/2005/04/discovery/Probe</w:Action>\n </e:Header>\n <e:Body>\n <d:Probe>\n <d:Types>dn:NetworkVideoTransmitter</d:Types>\n </d:Probe>\n </e:Body>\n</e:Envelope>");
				_client.Send(tosendData, tosendData.Length, _remoteEP);

				IAsyncResult ressult = _pendingReceive ?? _client.BeginReceive(null, null);
				_pendingReceive = ressult;
				// If no reply comes within the timeout, the pending receive is kept and waited on
				// again by the next round.
				ressult.AsyncWaitHandle.WaitOne(_timeout);

				if (ressult.IsCompleted)
				{
					_pendingReceive = null;
					// EndReceive overwrites _localep with the sender's endpoint, so from here on
					// it holds the responding camera's address.
					byte[] received = _client.EndReceive(ressult, ref this._localep);
					datagram = Encoding.UTF8.GetString(received);

					string ipAddress = this._localep.Address.ToString();
					string name = this.Scopes(datagram);


					if (!string.IsNullOrEmpty(name))
					{
						Uri ScopeUri = new Uri(name);
						if (ScopeUri.Segments.Length > 0)
						{
							name = ScopeUri.Segments[ScopeUri.Segments.Length - 1];
						}
						else
						{
							name = "Unknown";
						}
					}
					else
					{
						name = "Unknown";
					}

					// Only one entry is kept per IP address, so repeated replies from a known
					// camera are ignored and the callback is not raised again.
					if ((!this._cameras.ContainsKey(this._localep.Address.ToString()))
						&& (!string.IsNullOrEmpty(ipAddress))
						&& (!string.IsNullOrEmpty(name)))
					{

						// Create Video
						msOnvifCamera tVideo = new msOnvifCamera(name, ipAddress);
						lock (_camerasLock)
						{
							this._cameras.Add(ipAddress, tVideo);
						}

						string resultado = tVideo.Serialize();
						if (this._onMessagge != null)
						{
							this._onMessagge.Invoke(resultado);
						}
					}
				}
			}
		}
		catch (Exception ex)
		{
			Console.WriteLine("[EX in " + GetType().Name + "][" + ex.Message + "]");
		}
	}

	/// <summary>
	/// Walks the reply through Body, ProbeMatches, ProbeMatch and Scopes, matching node names by
	/// substring so that any namespace prefix works. It then splits the space-separated scope list
	/// and returns the first token containing "name", or null if none does.
	/// </summary>
	private string Scopes(string xml)
	{
		string Envelope = null;
		string ProbeMatches = null;
		string ProbeMatch = null;
		string Scopes = null;

		NanoXMLDocument document = new NanoXMLDocument(xml);
		IEnumerable<NanoXMLNode> list = document.RootNode.SubNodes;
		Envelope = GetField(list, "Body");

		list = document.RootNode[Envelope].SubNodes;
		ProbeMatches = GetField(list, "ProbeMatches");

		list = document.RootNode[Envelope][ProbeMatches].SubNodes;
		ProbeMatch = GetField(list, "ProbeMatch");

		list = document.RootNode[Envelope][ProbeMatches][ProbeMatch].SubNodes;
		Scopes = GetField(list, "Scopes");

		string scopesret = document.RootNode[Envelope][ProbeMatches][ProbeMatch][Scopes].Value;

		char[] delimiters = { ' ' };
		string[] parts = scopesret.Split(delimiters);

		for (int i = 0; i < parts.Length; i++)
		{
			if (parts[i].Contains("name"))
			{
				return parts[i];
			}
		}
		return null;
	}

	/// <summary>
	/// Returns the full name of the last node whose name contains the field text, or null when no
	/// node matches.
	/// </summary>
	private string GetField(IEnumerable<NanoXMLNode> list, string field)
	{
		string str = null;

		foreach (NanoXMLNode item in list)
		{
			if (item.Name.ToString().Contains(field))
			{
				str = item.Name.ToString();
			}
		}

		return str;
	}

	private void thread_send()
	{
		// WaitOne returns true once Stop sets _exitSend, which ends the loop; otherwise a probe
		// round runs after each timeout period.
		while (!this._exitSend.WaitOne(_timeout))
		{
			try
			{
				this.Send();
			}
			catch (Exception ex)
			{
				Console.WriteLine("[EX in " + GetType().Name + "][" + ex.Message + "]");
			}
		}
	}

}
