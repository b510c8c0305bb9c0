using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Newtonsoft.Json;
using syvelin.Eden;

namespace syvelin
{
	/// <summary>
	/// One socket to the EVE server: a Command connection (the client sends) or a Monitor connection
	/// (the server sends). Start connects on its own thread, logs in, then reads frames on that
	/// thread and writes queued frames on a writer thread.
	///
	/// Login (the first frame on every connection, the same in the EVE server stand-in):
	/// client -> Write, CharString, EEdenSystemParameters.Login, {"user":..,"password":..,"type":"command"|"monitor"};
	/// server -> Response, EEdenSystemParameters.Login, ULong connection uid (accepted) or UChar error (refused).
	/// </summary>
	public class TcpClient : ITcpClient
	{
		public enum EState
		{
			Closed,
			Opened,
			Disconnected,
			ConnectionError,
			ConnectionStartError,
			StreamError,
			CanNotReachTheHost,
			Failed,
			ERecovery
		}

		public enum EType
		{
			Command,
			Monitor
		}

		public delegate void PrtOnCompletedCallback(ITcpClient sender, object info);
		public delegate void PtrOnErrorCallback(ITcpClient sender, object info);
		public delegate void PrtOnIPv6Callback(ITcpClient sender);
		public delegate void PtrOnFrameCallback(ITcpClient sender, IFrame iFrame);

		public event PrtOnCompletedCallback onCompletedCallback;
		public event PtrOnErrorCallback onErrorCallback;
		public event PrtOnIPv6Callback onIPv6Callbask;
		public event PtrOnFrameCallback onFrameCallback;

		public static int msConnectTimeout = 5000;

		private readonly EType m_type;
		private volatile EState m_state = EState.Closed;
		private string m_user = "";
		private string m_password = "";
		private string m_host = "";
		private UInt16 m_port = 0;
		private uint m_uid = 0;
		private AddressFamily m_addressFamily = AddressFamily.InterNetwork;
		private Socket m_socket = null;
		private IPEndPoint m_local = null;
		private IPEndPoint m_remote = null;
		private readonly Queue<IFrame> m_queue = new Queue<IFrame>();
		private readonly object m_sync = new object();
		private int m_session = 0;

		public TcpClient(EType eType)
		{
			m_type = eType;
		}

		public EType type { get { return m_type; } }
		public String user { get { return m_user; } }
		public String password { get { return m_password; } }
		public String host { get { return m_host; } }
		public UInt16 port { get { return m_port; } }
		public EState state { get { return m_state; } }
		public uint uid { get { return m_uid; } }
		public String localAddress { get { return m_local == null ? "" : m_local.Address.ToString(); } }
		public UInt16 localPort { get { return m_local == null ? (UInt16)0 : (UInt16)m_local.Port; } }
		public String remoteAddress { get { return m_remote == null ? "" : m_remote.Address.ToString(); } }
		public UInt16 remotePort { get { return m_remote == null ? (UInt16)0 : (UInt16)m_remote.Port; } }
		public AddressFamily addressFamily { get { return m_addressFamily; } }

		public bool isReady { get { return m_state == EState.Opened; } }

		/// <summary>
		/// Connects and logs in asynchronously; the result comes through onCompletedCallback.
		/// </summary>
		public void Start(string strHost, UInt16 usPort, string strUser, string strPassword, AddressFamily family = AddressFamily.InterNetwork)
		{
			Stop();
			int session;
			lock (m_sync)
			{
				m_host = strHost;
				m_port = usPort;
				m_user = strUser ?? "";
				m_password = strPassword ?? "";
				m_addressFamily = family;
				session = ++m_session;
			}
			Thread t = new Thread(() => run(session));
			t.IsBackground = true;
			t.Name = "eve_" + m_type.ToString().ToLower();
			t.Start();
		}

		/// <summary>
		/// Closes the socket. Queued frames stay queued for the next Start.
		/// </summary>
		public void Stop()
		{
			Socket so;
			lock (m_sync)
			{
				++m_session;
				so = m_socket;
				m_socket = null;
				m_state = EState.Closed;
				Monitor.PulseAll(m_sync);
			}
			close(so);
		}

		/// <summary>
		/// Queues a frame; it is sent once the connection is open.
		/// </summary>
		public void AddFrameToQueue(IFrame iFrame)
		{
			if (iFrame == null) { return; }
			lock (m_sync)
			{
				m_queue.Enqueue(iFrame);
				Monitor.PulseAll(m_sync);
			}
		}

		public string Dump()
		{
			int queued;
			lock (m_sync) { queued = m_queue.Count; }
			return "[" + m_type + "][" + m_state + "][uid " + m_uid + "][" + m_user + "@" + m_host + ":" + m_port + "][local " + localAddress + ":" + localPort + "][queued " + queued + "]";
		}

		private bool current(int session)
		{
			return session == m_session;
		}

		private void run(int session)
		{
			Socket so = null;
			try
			{
				so = connect();
			}
			catch (Exception e)
			{
				finish(session, EState.ConnectionStartError, e.Message, false);
				return;
			}
			lock (m_sync)
			{
				if (!current(session)) { close(so); return; }
				m_socket = so;
				m_local = so.LocalEndPoint as IPEndPoint;
				m_remote = so.RemoteEndPoint as IPEndPoint;
			}
			if (so.AddressFamily == AddressFamily.InterNetworkV6)
			{
				m_addressFamily = AddressFamily.InterNetworkV6;
				if (onIPv6Callbask != null) { onIPv6Callbask(this); }
			}

			try
			{
				Frame login = new Frame();
				login.SetAsString(JsonConvert.SerializeObject(new { user = m_user, password = m_password, type = m_type == EType.Command ? "command" : "monitor" }));
				login.SetFrameScope(EProtocolDataFrameScope.Write);
				login.SetParameterID(EEdenSystemParameters.Login);
				send(so, login);
				Frame answer = read(so);
				if (answer == null || answer.parameterID != (uint)EEdenSystemParameters.Login || (answer.typeValue != EValue.ULong && answer.typeValue != EValue.UInt))
				{
					finish(session, EState.Failed, "Login refused", true);
					return;
				}
				m_uid = (uint)answer.GetAsULong();
			}
			catch (Exception e)
			{
				finish(session, EState.Failed, e.Message, true);
				return;
			}

			lock (m_sync)
			{
				if (!current(session)) { return; }
				m_state = EState.Opened;
			}
			Thread writer = new Thread(() => write_loop(session, so));
			writer.IsBackground = true;
			writer.Name = "eve_" + m_type.ToString().ToLower() + "_writer";
			writer.Start();
			if (onCompletedCallback != null) { onCompletedCallback(this, "Opened"); }

			// Reader
			try
			{
				while (current(session))
				{
					Frame f = read(so);
					if (f == null) { break; }
					if (onFrameCallback != null) { onFrameCallback(this, f); }
				}
			}
			catch (Exception e)
			{
				if (current(session)) { System.Console.WriteLine("[TcpClient][" + m_type + "] " + e.Message); }
			}
			finish(session, EState.StreamError, "Connection lost", true, true);
		}

		private Socket connect()
		{
			IPAddress[] addresses;
			IPAddress ip;
			if (IPAddress.TryParse(m_host, out ip))
				addresses = new IPAddress[] { ip };
			else
				addresses = Dns.GetHostAddresses(m_host);
			// The requested family first, then the others.
			List<IPAddress> ordered = new List<IPAddress>();
			foreach (IPAddress a in addresses) { if (a.AddressFamily == m_addressFamily) ordered.Add(a); }
			foreach (IPAddress a in addresses) { if (a.AddressFamily != m_addressFamily) ordered.Add(a); }
			Exception last = new SocketException((int)SocketError.HostNotFound);
			foreach (IPAddress a in ordered)
			{
				Socket so = new Socket(a.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
				try
				{
					IAsyncResult ar = so.BeginConnect(new IPEndPoint(a, m_port), null, null);
					if (!ar.AsyncWaitHandle.WaitOne(msConnectTimeout))
						throw new SocketException((int)SocketError.TimedOut);
					so.EndConnect(ar);
					so.NoDelay = true;
					return so;
				}
				catch (Exception e)
				{
					last = e;
					close(so);
				}
			}
			throw last;
		}

		private void write_loop(int session, Socket so)
		{
			try
			{
				while (true)
				{
					IFrame f;
					lock (m_sync)
					{
						while (current(session) && m_queue.Count == 0) { Monitor.Wait(m_sync); }
						if (!current(session)) { return; }
						f = m_queue.Peek();
					}
					send(so, f);
					lock (m_sync)
					{
						if (m_queue.Count > 0 && ReferenceEquals(m_queue.Peek(), f)) { m_queue.Dequeue(); }
					}
				}
			}
			catch (Exception e)
			{
				if (current(session)) { System.Console.WriteLine("[TcpClient][" + m_type + "] " + e.Message); }
				close(so);
			}
		}

		private void finish(int session, EState eState, string info, bool closeSocket, bool isError = false)
		{
			Socket so = null;
			lock (m_sync)
			{
				if (!current(session)) { return; }
				m_state = eState;
				if (closeSocket) { so = m_socket; m_socket = null; }
				Monitor.PulseAll(m_sync);
			}
			close(so);
			if (isError)
			{
				if (onErrorCallback != null) { onErrorCallback(this, info); }
			}
			else if (onCompletedCallback != null)
			{
				onCompletedCallback(this, info);
			}
		}

		private static void send(Socket so, IFrame f)
		{
			byte[] b = f.bufferPtr;
			int sent = 0;
			while (sent < b.Length)
			{
				sent += so.Send(b, sent, b.Length - sent, SocketFlags.None);
			}
		}

		/// <summary>
		/// Reads one frame: the 9-byte header, then the data of a big value. Null when the peer closed.
		/// </summary>
		private static Frame read(Socket so)
		{
			byte[] header = new byte[Frame.headerSize];
			if (!read_all(so, header, 0, header.Length)) { return null; }
			Frame f = new Frame();
			if (f.SetFromHeader(header) != 0) { throw new syvelinException(EError.Failed, "Invalid frame header"); }
			if (!f.isSmall && f.dataSize > 0)
			{
				if (!read_all(so, f.bufferPtr, (int)Frame.headerSize, (int)f.dataSize)) { return null; }
			}
			return f;
		}

		private static bool read_all(Socket so, byte[] buffer, int offset, int count)
		{
			while (count > 0)
			{
				int n = so.Receive(buffer, offset, count, SocketFlags.None);
				if (n <= 0) { return false; }
				offset += n;
				count -= n;
			}
			return true;
		}

		private static void close(Socket so)
		{
			if (so == null) { return; }
			try { so.Shutdown(SocketShutdown.Both); } catch (Exception) { }
			try { so.Close(); } catch (Exception) { }
		}
	}
}
