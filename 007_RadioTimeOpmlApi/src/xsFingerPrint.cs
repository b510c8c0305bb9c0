/*
 * Drives a fingerprint device over TCP on port 21, sending fixed-layout command frames and
 * decoding its reply frames on a background thread. Start opens the socket, begins an asynchronous
 * connect and starts a listener that calls ReceiveResponse about once a second; Stop shuts the
 * socket and the listener down. Outgoing frames share one layout: 30, 1, 0, 1, command, data
 * length, data, checksum, 23. Incoming frames are located by scanning for 30, then reported
 * through onLogged or onResponse. Socket errors are caught and dropped throughout, so results
 * reach callers only through the callbacks.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.IO;

public delegate void xsFingerPrintResponseEvent(ExsFingerMethod method, ExsFingerResponseStatus status);
public delegate void xsFingerPrintLoggedEvent(int index);

public class xsFingerPrint
{
	//
	//	EVENTS
	//
	private xsFingerPrintEvent _onConnectedCallback = null;
	public xsFingerPrintEvent onConnectedCallback
	{
		get { return _onConnectedCallback; }
		set { _onConnectedCallback = value; }
	}
	private xsFingerPrintResponseEvent _onResponse = null;
	public xsFingerPrintResponseEvent onResponse
	{
		get { return _onResponse; }
		set { _onResponse = value; }
	}
	private xsFingerPrintLoggedEvent _onLogged = null;
	public xsFingerPrintLoggedEvent onLogged
	{
		get { return _onLogged; }
		set { _onLogged = value; }
	}
	
	// CONSTANT
	private int _port = 21;
	
	// ATTRIBUTES
	private syvelinThread _thread_response_listner;
	private string _ip;
	
	private IPEndPoint _iep;
	private Socket _client;
	
	/// <summary>
	/// Shared receive buffer of 136 bytes, reused for every frame header and payload.
	/// </summary>
	private byte[] receive;

	public xsFingerPrint(string ip)
	{
		_ip = ip;
	}

	public string IP
	{
		get { return _ip; }
	}
	
	public int Port
	{
		get { return _port; }
	}
	
	/// <summary>
	/// Start returns before the connection exists: the connect completes in ConnectCallback, while
	/// the listener thread starts at once. If setup throws, the socket is disposed, the endpoint
	/// and buffer are cleared, and the listener is not started.
	/// </summary>
	public void Start()
	{
		try
		{
			_thread_response_listner = new syvelinThread(thread_response_listner);
			
			_client 	= new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
			_iep 		= new IPEndPoint(IPAddress.Parse(_ip), _port);
			receive 	= new byte[136];
			
			Connect();
			
			_thread_response_listner.Start();
		}
		catch(Exception e)
		{
			if (_client != null)
			{
				_client.Dispose();
				_client = null;	
			}
			_iep 		= null;
			receive 	= null;	
		}
	}
	
	/// <summary>
	/// Shuts the socket down in both directions before closing it, then stops the listener thread.
	/// </summary>
	public void Stop()
	{
		if (_client != null)
		{
			_client.Shutdown(SocketShutdown.Both);
			_client.Close();
			_client.Dispose();
			_client = null;
		}
		_thread_response_listner.Stop();
	}

	//
	//	CONNECT FUNCTION
	private void Connect()
	{
		try
		{
			if ((_client != null)&&(_iep != null))
			{	
				// The socket is passed as the state object, but ConnectCallback reads _client
				// instead.
				_client.BeginConnect(_iep, new AsyncCallback(ConnectCallback), _client);
			}
		}
		catch (SocketException ex)
		{
		}
		catch(ObjectDisposedException obd)
		{
		}
		catch(Exception e)
		{
			
		}
	}
	
	private void ConnectCallback(IAsyncResult iar)
	{
		try
		{
			if ((_client != null)&&(iar!=null))
			{
				// EndConnect throws if the connect failed; the catch below then ends the attempt
				// without calling onConnectedCallback, and no new attempt is made.
				_client.EndConnect(iar);

				// From here on, each Receive waits at most 2500 ms, so a silent device makes
				// ReceiveResponse throw and return instead of blocking indefinitely.
				_client.ReceiveTimeout = 2500;
				
				if (_onConnectedCallback != null)
				{
					_onConnectedCallback();
				}
			}
		}
		catch (SocketException ex)
		{
			
		}
		catch(ObjectDisposedException obd)
		{
			
		}
		catch(Exception e)
		{
			
		}
	}
	/// <summary>
	/// Each pass reads at most one frame, then waits up to 1000 ms for an exit request. Before the
	/// connect completes, Receive throws on the unconnected socket and the pass ends in the catch.
	/// </summary>
	private void thread_response_listner(syvelinThread thread)
	{
		do
		{
			ReceiveResponse();
		}	while(!thread.WaitForExit(1000));
	}

	/// <summary>
	/// Writes every outgoing byte as hex to the console, then sends; a send failure is ignored.
	/// </summary>
	private void SendData(byte[] fileBytes)
	{
		Console.Write("SEND DATA: ");
		for(int i = 0; i < fileBytes.Length; ++i)
		{
			Console.Write(fileBytes[i].ToString("X2") + " ");
		}
		Console.Write("\n\n");
		
		
		try
		{
			_client.Send(fileBytes);
		}
		catch (Exception e)
		{
		}
	}
	
	private void ReceiveResponse()
	{
		try
		{
			//
			//	REVISING FRAME HEADER
			//
			int len = _client.Receive(receive, 1, SocketFlags.None);
			// Discards bytes until the start value 30 arrives; a read that returns anything other
			// than one byte also ends the scan.
			while((len == 1)&&(receive[0] != 30))
			{
				len = _client.Receive(receive, 1, SocketFlags.None);
			}
			//CMD
			len = _client.Receive(receive, 5, SocketFlags.None);
			// The five bytes after the start value mirror offsets 1 to 5 of the outgoing frames,
			// ending with the operation and the data length.
			if (len != 5) throw new Exception("To do receive all bytes from socket...");
			
			byte mode 		= receive[0];
			byte state 		= receive[1];
			byte type 		= receive[2];
			byte opermode 	= receive[3];
			byte lenData 	= receive[4];
			
			// Two bytes beyond the data match the checksum and end byte the send methods place
			// after their data; a single Receive that returns fewer throws, and the frame is
			// dropped.
			int lendata 	= lenData+2;
			//DATA+ETX
			len  = _client.Receive(receive, lendata, SocketFlags.None);
			if (len != lendata) throw new Exception("To do receive all bytes from socket...");
			
			// Values 105 and 104 match the FingerEvent and FingerResponse codes in the method
			// table below; other values are read and ignored.
			switch (opermode)
			{
				case 105:
					
					int index = -1;

					byte[] bytesIndex = new byte[0];

					// Copies the first lenData bytes of the payload into a fresh array, one
					// element at a time.
					for(int i = 0; i < lenData; ++i)
					{
						Array.Resize(ref bytesIndex, bytesIndex.Length + 1);
						bytesIndex[i] 		+= receive[i];
					}

					// Only a two-byte payload yields an index, and onLogged fires only for 1
					// through 400.
					if (bytesIndex.Length == 2)
					{
						index 				= bytesIndex[bytesIndex.Length -1] + bytesIndex[bytesIndex.Length -2];
						Console.WriteLine("Logged received of index: " + index);
						if ((_onLogged != null) && (index > 0) && (index <= 400))
						{
							_onLogged(index);
						}
					}
					
					break;
				
				case 104:
					
					int indexResponse 										= -1;
					ExsFingerMethod 		method 							= ExsFingerMethod.Unknown;
					ExsFingerResponseStatus status 							= ExsFingerResponseStatus.Unknown;
					
					byte[] bytesResponse 									= new byte[0];
					
					for(int i = 0; i < lenData; ++i)
					{
						Array.Resize(ref bytesResponse, bytesResponse.Length + 1);
						bytesResponse[i] 	+= receive[i];
					}
					// A result payload must be exactly four bytes: a status code, the command it
					// answers, then two index bytes.
					if (bytesResponse.Length == 4)
					{
						indexResponse 	= bytesResponse[bytesResponse.Length -1] + bytesResponse[bytesResponse.Length -2];
						
						switch (bytesResponse[0])
						{
							case 0: 					status = ExsFingerResponseStatus.FP_OK; 					break;
							case 1:	 					status = ExsFingerResponseStatus.FP_FAIL;					break;
							case 2:	 					status = ExsFingerResponseStatus.FP_BUSY; 					break;
							case 3:						status = ExsFingerResponseStatus.FP_TIMEOUT;				break;
							case 4: 					status = ExsFingerResponseStatus.FP_ERR_FINGER_INDEX;		break;
							case 5:						status = ExsFingerResponseStatus.FP_ERR_FINGER_TYPE;		break;
							case 6:						status = ExsFingerResponseStatus.FP_MALFORMED_COMMAND;		break;
							case 7:						status = ExsFingerResponseStatus.FP_DATABASE_EMPTY;			break;
							default:					status = ExsFingerResponseStatus.Unknown;					break;
						}
					
						// These command codes are the same values the send methods put at offset
						// 4; for example, 103 from DeleteAll maps to FingerDeleteAll.
						switch (bytesResponse[1])
						{
							case 105:			method = ExsFingerMethod.FingerEvent; 		break;
							case 104:			method = ExsFingerMethod.FingerResponse; 	break;
							case 103:			method = ExsFingerMethod.FingerDeleteAll;	break;
							case 102:			method = ExsFingerMethod.FingerDelete;		break;
							case 101:			method = ExsFingerMethod.FingerEnroll;		break;
							default:			method = ExsFingerMethod.Unknown;			break;
						}
					}
					// onResponse fires only when both the command and the status were recognised.
					if ((method != ExsFingerMethod.Unknown)&&(status != ExsFingerResponseStatus.Unknown))
					{
						if (_onResponse != null)
						{
							_onResponse(method, status);
						}
						Console.WriteLine("Registratation of index " + indexResponse +" is: " + status);
					}
					
					
					break;
			}
		}
		catch (Exception e)
		{
		}
	}
	
	//
	//	HANDLING FINGER OPERATION
	//
	public void DeleteAll()
	{
		byte[] deleteBytes 					= new byte[8/*sizeof 8BYTES*/];
		deleteBytes[0] 						= 30;
		deleteBytes[1] 						= 1;
		deleteBytes[2] 						= 0;
		deleteBytes[3] 						= 1;
		deleteBytes[4] 						= 103;
		deleteBytes[5] 						= (byte) 0x00; //NUM DATA
		// The checksum starts at 5 and adds bytes 1 through 5 modulo 256, here 5+1+0+1+103+0 =
		// 110; byte 7 closes the frame.
		deleteBytes[6] 						= 5;
		for(int i = 1; i < 6; ++i)
		{
			deleteBytes[6] 					= (byte) (deleteBytes[i] + deleteBytes[6]);
		}
		deleteBytes[7] 						= 23;
		SendData(deleteBytes);
	}
	/// <summary>
	/// Builds a 12-byte enroll frame with command 101 and four data bytes: a flag of 1 (0 in
	/// FingerEnrollUser), the index low byte first, and the relay number. For index 300 and relay 2
	/// the data is 1, 44, 1, 2 and the checksum is 5+1+0+1+101+4+1+44+1+2 = 160.
	/// </summary>
	public void FingerEnrollAdmin(int index, int releAssociated = 0)
	{
		byte[] enrollAdminBytes 			= new byte[12/*sizeof 12BYTES*/];
		enrollAdminBytes[0] 				= 30;
		enrollAdminBytes[1] 				= 1;
		enrollAdminBytes[2] 				= 0;
		enrollAdminBytes[3] 				= 1;
		
		enrollAdminBytes[4] 				= 101;
		enrollAdminBytes[5] 				= (byte) 4; //NUM DATA
		
		enrollAdminBytes[6] 				= 1;
		// Only the low 16 bits of index are sent; each byte cast keeps the low eight bits of its
		// shift.
		enrollAdminBytes[7] 				= (byte) index;
		enrollAdminBytes[8] 				= (byte) (index >> 8);
		enrollAdminBytes[9] 				= (byte) releAssociated; //releay index 0 -15
		enrollAdminBytes[10] 				= 5;
		
		for(int i = 1; i < 10; ++i)
		{
			enrollAdminBytes[10] 			= (byte) (enrollAdminBytes[i] + enrollAdminBytes[10]);
		}
		enrollAdminBytes[11] = 23;

		SendData(enrollAdminBytes);
	}
	/// <summary>
	/// Same frame as FingerEnrollAdmin except that data byte 6 is 0.
	/// </summary>
	public void FingerEnrollUser(int index, int releAssociated = 0)
	{
		byte[] enrollUserBytes 				= new byte[12/*sizeof 12BYTES*/];
		enrollUserBytes[0] 					= 30;
		enrollUserBytes[1] 					= 1;
		enrollUserBytes[2] 					= 0;
		enrollUserBytes[3] 					= 1;

		enrollUserBytes[4] 					= 101;
		enrollUserBytes[5] 					= (byte) 4; //NUM DATA
		
		enrollUserBytes[6] 					= 0;
		enrollUserBytes[7] 					= (byte) index;
		enrollUserBytes[8] 					= (byte) (index >> 8);
		enrollUserBytes[9] 					= (byte) releAssociated; //releay index 0 -15
		enrollUserBytes[10] 				= 5;
		
		for(int i = 1; i < 10; ++i)
		{
			enrollUserBytes[10] 			= (byte) (enrollUserBytes[i] + enrollUserBytes[10]);
		}
		enrollUserBytes[11] 				= 23;

		SendData(enrollUserBytes);
	}
	/// <summary>
	/// Command 102 with two data bytes carrying input low byte first; the checksum is 5 plus bytes
	/// 1 to 7, followed by 23.
	/// </summary>
	public void DeleteUser(int input)
	{
		byte[] deleteUserBytes  			= new byte[10/*sizeof 10BYTES*/];
		deleteUserBytes[0]					= 30;
		deleteUserBytes[1] 					= 1;
		deleteUserBytes[2] 					= 0;
		deleteUserBytes[3] 					= 1;
		deleteUserBytes[4] 					= 102;
		deleteUserBytes[5] 					= (byte) 2; //NUM DATA
		deleteUserBytes[6] 					= (byte) input;
		deleteUserBytes[7] 					= (byte) (input >> 8);
		deleteUserBytes[8] 					= 5;
		
		for(int i = 1; i < 8; ++i)
		{
			deleteUserBytes[8] 				= (byte) (deleteUserBytes[i] + deleteUserBytes[8]);
		}
		deleteUserBytes[9] 					= 23;
		
		SendData(deleteUserBytes);
	}
}
