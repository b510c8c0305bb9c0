/*
 * Turns JSON key messages from a UDP server into debounced key-press callbacks. Init fills a table
 * of sixteen key slots and starts a worker thread that creates the server and subscribes
 * onMessage; Term stops the server. A message with a known "code" maps to one slot. The callback
 * fires only if that slot is idle, and the slot then stays busy until a Timeout message finds its
 * UpTime has passed. The slot table is shared between Init and the message handler.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UDPClientDebugger;
using System.Net.Sockets;
using fastJSON;
using Newtonsoft.Json.Linq;

internal class msHookKeyboard
{
	//
	//	EVENTS
	private msHookKeyboardEvent _onKeyPressed = null;
	public msHookKeyboardEvent onKeyPressed
	{
		get { return _onKeyPressed; }
		set { _onKeyPressed = value; }
	}
	
	private syvelinThread  udpThread = null;
	private UDPServer _udpServer = null;
	
	/// <summary>
	/// One msKey per EmsKey; a slot whose BeginTime is DateTime.MinValue is idle and can dispatch
	/// again.
	/// </summary>
	private Dictionary<EmsKey, msKey> _keys = new Dictionary<EmsKey, msKey>();
	
	public void Init()
	{
		// The table is rebuilt on each Init, so a second Init clears every busy slot; all sixteen
		// slots use the default UpTime of 1000 ms.
		_keys = new Dictionary<EmsKey, msKey>();
		_keys.Add(EmsKey.Key1, 		new msKey());
		_keys.Add(EmsKey.Key2, 		new msKey());
		_keys.Add(EmsKey.Key3, 		new msKey());
		_keys.Add(EmsKey.Key4, 		new msKey());
		_keys.Add(EmsKey.Key5, 		new msKey());
		_keys.Add(EmsKey.Key6, 		new msKey());
		_keys.Add(EmsKey.Key7, 		new msKey());
		_keys.Add(EmsKey.Key8, 		new msKey());
		_keys.Add(EmsKey.Key9, 		new msKey());
		_keys.Add(EmsKey.Key10, 	new msKey());
		_keys.Add(EmsKey.Key11, 	new msKey());
		_keys.Add(EmsKey.Key12, 	new msKey());
		_keys.Add(EmsKey.Key13, 	new msKey());
		_keys.Add(EmsKey.Key14, 	new msKey());
		_keys.Add(EmsKey.Key15, 	new msKey());
		_keys.Add(EmsKey.Key16, 	new msKey());

		udpThread = new syvelinThread(initUDPServer);
		udpThread.Start();
	}
	public void Term()
	{
		if (_udpServer != null)
		{
			_udpServer.onMessage = null;
			_udpServer.Stop();
			_udpServer = null;
		}
	}
	
	/// <summary>
	/// Runs on udpThread: it replaces any existing server, hooks onMessage, then only blocks,
	/// checking every 100 ms whether the thread was asked to exit.
	/// </summary>
	private void initUDPServer(syvelinThread thread)
	{
		if (_udpServer != null)
		{
			_udpServer.onMessage = null;
			_udpServer.Stop();
			_udpServer = null;
		}
		
		_udpServer = new UDPServer(30000, 300);
		
		_udpServer.onMessage += onMessage;
		
		_udpServer.Start();
		
		do
		{
			
		}while (!thread.WaitForExit(100));
	}
	
	private void onMessage(string message, EUDPMessageType eMessageType)
	{
		if (eMessageType == EUDPMessageType.Message)
		{
			EmsKey hmKey = EmsKey.Unknown;
			try
			{
				
				// A payload that does not parse to a JSON object yields null and is skipped; any
				// exception from parsing, lookup or the callback lands in the empty catch and the
				// message is dropped.
				Dictionary<string, Object> jsonParsed = fastJSON.JSON.Parse(message) as Dictionary<string, Object>;
				String code 		= "";
				
				if ((jsonParsed != null)&&(jsonParsed.ContainsKey("code")))
				{
					code = jsonParsed["code"].ToString();
					
					// Codes not listed leave hmKey as Unknown, so the message has no effect.
					switch(code)
					{
						   //HOOKDATA KEY VALUES             
						case "2":		hmKey 			= EmsKey.Key1;   								break;
						case "3":		hmKey 			= EmsKey.Key2;    								break;
						case "4":		hmKey 			= EmsKey.Key3;    						 		break;
						case "5":		hmKey 			= EmsKey.Key4;  								break;
						case "6":		hmKey 			= EmsKey.Key5;    								break;
						case "7":		hmKey 			= EmsKey.Key6; 									break;
						case "8":		hmKey 			= EmsKey.Key7;   								break;
						case "9":		hmKey  			= EmsKey.Key8;     								break;
						case "10":		hmKey 			= EmsKey.Key9;     								break;
						case "11":		hmKey 			= EmsKey.Key10;   								break;
						case "28":		hmKey 			= EmsKey.Key11;  								break;
						case "14":		hmKey 			= EmsKey.Key12;    						 		break;
						case "106":		hmKey 			= EmsKey.Key13; /*kp_multiply*/  		 		break;
						case "105":		hmKey 			= EmsKey.Key14; /*kp_minus*/    				break;
						case "108":		hmKey 			= EmsKey.Key15; /*kp_divide*/ 			 		break;
						case "103":		hmKey 			= EmsKey.Key16; /*kp_plus*/   					break;
					}

					if (hmKey != EmsKey.Unknown)
					{					
						msKey msKeyValue = null;
						if (_keys.TryGetValue(hmKey, out msKeyValue))
						{
							// Debounce: a press at 0 ms dispatches and marks the slot, and a
							// repeat at 400 ms is ignored. Only after a Timeout message at or
							// beyond 1000 ms clears BeginTime does the next press dispatch again.
							if (msKeyValue.BeginTime == DateTime.MinValue)
							{
								Console.WriteLine("Dispatch key: " + hmKey);
								msKeyValue.BeginTime = DateTime.Now;
								_onKeyPressed(hmKey);
							}
						}
					}
				}
			}
			catch
			{
			
			}
		}
		else if (eMessageType == EUDPMessageType.Timeout)
		{
			// Slots are released only here, so a key stays locked until the server reports a
			// Timeout after its UpTime has passed.
			foreach(msKey key in _keys.Values)
			{
				if (key.BeginTime != DateTime.MinValue)
				{
					if ((DateTime.Now- key.BeginTime).TotalMilliseconds >= key.UpTime)
					{
						key.BeginTime = DateTime.MinValue;
						// Reverse lookup by value, used only to name the key in the log.
						Console.WriteLine("Renew key: " + _keys.FirstOrDefault(x => x.Value == key).Key);
					}
				}
			}
		}
		
	}
	
}
public class msKey
{
	private DateTime _beginTime = DateTime.MinValue;
	private int _upTime 		= 1000;
	
	/// <summary>
	/// Values below 1000 are ignored and keep the 1000 ms default, so msKey(500) gets 1000 while
	/// msKey(2500) gets 2500; the UpTime setter has no such floor.
	/// </summary>
	public msKey(int upTime = 1000)
	{
		if (upTime >= 1000)
		{
			_upTime = upTime;
		}
	}
	public DateTime BeginTime
	{
		get {return _beginTime;}
		set {_beginTime = value;}
	}
	public int UpTime
	{
		get {return _upTime;}
		set {_upTime = value;}
	}
}
