/*
 * Sits between an IEveCommands link and an EdenLogicParser. The parser builds the outgoing
 * messages, and its send callbacks push the resulting text frames out through
 * SendParameterValueAsString. Incoming frames reach the parser only through Parse. The keys of
 * m_mapParameters are the set of parameter IDs this object listens on: AddReference and
 * SendMessage add an ID, RemoveReference and ClearAllParameters drop it, and Parse discards frames
 * for any other ID. Acknowledgements and decoded commands go back to the owner through the
 * onAckCallback and onCommandCallback delegates. Every method catches its own exceptions, prints
 * them unless they are a syvelinException carrying EError.NoError, and returns normally.
 */
using System;
using System.Collections.Generic;


namespace syvelin
{
	namespace Eden
	{
		public class EdenLogic : IEdenLogic
		{
			/// <summary>
			/// Registers reference as a listened-to parameter ID with a null value; registering the
			/// same ID again changes nothing.
			/// </summary>
			public void AddReference(uint reference)
			{
				try
				{
					if(this.m_mapParameters.ContainsKey(reference) == false)
					{
						this.m_mapParameters.Add(reference, null);
					}
				}
				catch(syvelinException e)
				{
					if(e.errorNumber != EError.NoError) { Console.WriteLine(e); }
				}
				catch(Exception e)
				{
					Console.WriteLine(e);
				}
			}
			/// <summary>
			/// Unregisters the ID so that Parse drops later frames for it; an ID that was never
			/// registered is ignored.
			/// </summary>
			public void RemoveReference(uint reference)
			{
				try
				{
					if(this.m_mapParameters.ContainsKey(reference) == true)
					{
						this.m_mapParameters[reference] = null;
						this.m_mapParameters.Remove(reference);
					}
				}
				catch(syvelinException e)
				{
					if(e.errorNumber != EError.NoError) { Console.WriteLine(e); }
				}
				catch(Exception e)
				{
					Console.WriteLine(e);
				}
			}
			/// <summary>
			/// Delegates to the parser only; the set of registered parameter IDs is left as it is.
			/// </summary>
			public void ClearAllMessages()
			{
				try
				{
					this.m_parser.ClearAllMessages();
				}
				catch(syvelinException e)
				{
					if(e.errorNumber != EError.NoError) { Console.WriteLine(e); }
				}
				catch(Exception e)
				{
					Console.WriteLine(e);
				}
			}
			/// <summary>
			/// Empties any non-null inner dictionary, then drops every registered ID, after which
			/// Parse forwards no frame until an ID is registered again.
			/// </summary>
			public void ClearAllParameters()
			{
				try
				{
					foreach(var prm in this.m_mapParameters)
					{
						// The shown methods only ever store null as the value, so such entries are
						// skipped.
						if(prm.Value == null) { continue; }
						prm.Value.Clear();
					}
					this.m_mapParameters.Clear();
				}
				catch(syvelinException e)
				{
					if(e.errorNumber != EError.NoError) { Console.WriteLine(e); }
				}
				catch(Exception e)
				{
					Console.WriteLine(e);
				}
			}
			/// <summary>
			/// Registers id first so that frames arriving later on the same parameter pass the
			/// filter in Parse, then asks the parser to build the message; the result is null when
			/// either step throws.
			/// </summary>
			public IEdenLogicFrame SendMessage(uint id, string strCmdName, string jsonArgs, bool bWantsReturn = false, string tag = "", int msExpiringFrameTime = 0)
			{
				IEdenLogicFrame iRes = null;
				try
				{
					if(this.m_mapParameters.ContainsKey(id) == false)
					{
						this.m_mapParameters.Add(id, null);
					}
					iRes = this.m_parser.BuildMessage(id, strCmdName, jsonArgs, bWantsReturn, tag, msExpiringFrameTime);
				}
				catch(syvelinException e)
				{
					if(e.errorNumber != EError.NoError) { Console.WriteLine(e); }
				}
				catch(Exception e)
				{
					Console.WriteLine(e);
				}
				return iRes;
			}
			/// <summary>
			/// Read from the parser on each access; nothing is cached here.
			/// </summary>
			public int framesCount {
				get { return this.m_parser.framesCount; }
			}
			public EdenLogicParser.PtrOnAckMessageCallback onAckCallback {
				get { return m_onAckCallback; }
				set	{ m_onAckCallback = value; }
			}
			public EdenLogicParser.PtrOnCommandCallback onCommandCallback {
				get { return m_onCommandCallback; }
				set	{ m_onCommandCallback = value; }
			}

			// Object Interface Methodes
			private EdenLogicParser m_parser = new EdenLogicParser();
			/// <summary>
			/// Outer keys are the registered parameter IDs, and Parse looks only at key presence.
			/// </summary>
			private Dictionary<uint, Dictionary<uint, List<object>>> m_mapParameters = new Dictionary<uint, Dictionary<uint, List<object>>>();
			/// <summary>
			/// May be null; the send handlers then drop outgoing frames without any message.
			/// </summary>
			private IEveCommands m_eve = null;
			/// <summary>
			/// Owner-supplied delegates; while they are null, acknowledgements and commands are not
			/// reported to anyone.
			/// </summary>
			private EdenLogicParser.PtrOnAckMessageCallback m_onAckCallback = null;
			private EdenLogicParser.PtrOnCommandCallback m_onCommandCallback = null;
			// Constructor & Destructor & Memory Operators & Comparators
			public EdenLogic(IEveCommands eve)
			{
				try
				{
					this.m_eve = eve;
					// 25000 ms, that is 25 seconds.
					this.m_parser.msExpiringFrameTime = 25000;
					// The send-ack and send-message callbacks are bound to handlers that write the
					// frame text to m_eve in the same way, so acknowledgements and messages share
					// one output path.
					this.m_parser.onSendAckMessageCallback = this.onLogicSendAckCallback;
					this.m_parser.onAckMessageCallback = this.onLogicAckCallback;
					this.m_parser.onSendMessageCallback = this.onLogicSendMessageCallback;
					this.m_parser.onCommandCallback = this.onLogicCommandCallback;
					this.m_parser.onCommandReturnCallback = this.onLogicCommandReturnCallback;
					this.m_parser.onZombieCallback = this.onLogicZombieCallback;
				}
				catch(syvelinException e)
				{
					if(e.errorNumber != EError.NoError) { Console.WriteLine(e); }
				}
				catch(Exception e)
				{
					Console.WriteLine(e);
				}
			}
			// Implements IFrame
			public void Parse(IFrame iFrame)
			{
				try
				{
					// Frames on unregistered IDs are dropped without logging; a null iFrame throws
					// here and is printed by the generic catch.
					if(this.m_mapParameters.ContainsKey(iFrame.parameterID) == true)
					{
						this.m_parser.Parse(iFrame);
					}
				}
				catch(syvelinException e)
				{
					if(e.errorNumber != EError.NoError) { Console.WriteLine(e); }
				}
				catch(Exception e)
				{
					Console.WriteLine(e);
				}
			}
			/// <summary>
			/// Command-name strings for the timer, navigator and remote-scenario commands; nothing
			/// in this class checks strCmdName against them.
			/// </summary>
			public const string CmdTimerGet = "timer_get";
			public const string CmdTimerSet = "timer_set";
			public const string CmdTimerGetAll = "timer_getall";
			public const string CmdNavigatorChange = "navigator_change";
			public const string CmdRemoteScenarioSet = "remotescenario_set";
			public const string CmdRemoteScenarioGet = "remotescenario_get";
			public const string CmdRemoteScenarioValueGet = "remotescenario_value_get";
			public const string CmdRemoteScenarioValueSet = "remotescenario_value_set";
			// Interface Object Methodes
			private void onLogicSendAckCallback(IEdenLogicParser sender, IEdenLogicFrame source, uint parameterID, string strFrame)
			{
				try
				{
					if(this.m_eve != null)
					{
						this.m_eve.SendParameterValueAsString(parameterID, strFrame, false);
					}
				}
				catch(syvelinException e)
				{
					if(e.errorNumber != EError.NoError) { Console.WriteLine(e); }
				}
				catch(Exception e)
				{
					Console.WriteLine(e);
				}
			}
			/// <summary>
			/// Relays to the owner's delegate with the frame ID fid unchanged.
			/// </summary>
			private void onLogicAckCallback(IEdenLogicParser sender, IEdenLogicFrame source, uint parameterID, int fid)
			{
				try
				{
					if(this.m_onAckCallback != null)
					{
						this.m_onAckCallback(sender, source, parameterID, fid);
					}
				}
				catch(syvelinException e)
				{
					if(e.errorNumber != EError.NoError) { Console.WriteLine(e); }
				}
				catch(Exception e)
				{
					Console.WriteLine(e);
				}
			}
			private void onLogicSendMessageCallback(IEdenLogicParser sender, IEdenLogicFrame source, uint parameterID, string strFrame)
			{
				try
				{
					if(this.m_eve != null)
					{
						this.m_eve.SendParameterValueAsString(parameterID, strFrame, false);
					}
				}
				catch(syvelinException e)
				{
					if(e.errorNumber != EError.NoError) { Console.WriteLine(e); }
				}
				catch(Exception e)
				{
					Console.WriteLine(e);
				}
			}
			private void onLogicCommandCallback(IEdenLogicParser sender, IEdenLogicFrame source, string senderCommand, uint parameterID, int mid, string strCommandType, Dictionary<string, object> jsonArgs)
			{
				try
				{
					if(this.m_onCommandCallback != null)
					{
						this.m_onCommandCallback(sender, source, senderCommand, parameterID, mid, strCommandType, jsonArgs);
					}
				}
				catch(syvelinException e)
				{
					if(e.errorNumber != EError.NoError) { Console.WriteLine(e); }
				}
				catch(Exception e)
				{
					Console.WriteLine(e);
				}
			}
			/// <summary>
			/// Command returns are reported through the same onCommandCallback as incoming
			/// commands, so the owner can tell them apart only from the arguments it receives.
			/// </summary>
			private void onLogicCommandReturnCallback(IEdenLogicParser sender, IEdenLogicFrame source, string senderCommand, uint parameterID, int mid, string strCommandType, Dictionary<string, object> jsonArgs)
			{
				try
				{
					if(this.m_onCommandCallback != null)
					{
						this.m_onCommandCallback(sender, source, senderCommand, parameterID, mid, strCommandType, jsonArgs);
					}
				}
				catch(syvelinException e)
				{
					if(e.errorNumber != EError.NoError) { Console.WriteLine(e); }
				}
				catch(Exception e)
				{
					Console.WriteLine(e);
				}
			}
			/// <summary>
			/// Only logs the frame by its ToString text; nothing else is done with a zombie frame
			/// here.
			/// </summary>
			private void onLogicZombieCallback(IEdenLogicParser sender, IEdenLogicFrame source)
			{
				try
				{
					Console.WriteLine("[Zombie]" + source);
				}
				catch(syvelinException e)
				{
					if(e.errorNumber != EError.NoError) { Console.WriteLine(e); }
				}
				catch(Exception e)
				{
					Console.WriteLine(e);
				}
			}
		}
	}
}
