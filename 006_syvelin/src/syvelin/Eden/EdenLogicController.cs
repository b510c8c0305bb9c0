/*
 * Routes logic messages for one device between registered parameters and callback objects.
 * Outgoing commands go to an EdenLogicParser and reach the board through IEveCommands, and
 * incoming frames are handed to the same parser, whose events are wired to the private on*
 * handlers below. Registration is a two-level map from parameter ID to reference ID to a list of
 * callbacks, and SendMessage and Parse do nothing for a parameter until AddParameter or
 * AddReference has registered it. The handlers read the command type and a pid argument from JSON,
 * then choose callbacks by comparing their typeName to "EdenLogicTimersCallback" or
 * "EdenLogicGeneralCallback". Exceptions during sending, parsing and dispatch are caught and
 * printed to the console, not passed to callers.
 */
using System;
using System.Collections.Generic;

namespace syvelin.Eden
{
    /**
     * One per device.
     * ONLY ONE.
     */
    public class EdenLogicController
        : IEdenLogicController
    {
        public delegate void PtrOnLogicTimerCallback(IEdenLogicController sender, IEdenLogicFrame source, uint parameterID, uint referenceID, object referenceModel, JSONNode jsonArgs);

        /**
         * Get all HandlesValue by Board, and by ID.
         */
        private EdenLogicParser m_parser = new EdenLogicParser();

        /**
         * For SendMessage only.
         */
        private IEveCommands m_eve = null;

        /**
         * Contain the callbacks, per parameter and per reference.
         */
        private Dictionary<uint, Dictionary<uint, List<object>>> m_mapParameters = new Dictionary<uint, Dictionary<uint, List<object>>>(); // Key: ParameterID, Value: Reference callbacks


        /// <summary>
        /// Stores the command sink and subscribes this controller to the parser's events. A null
        /// eve is accepted; both send handlers then drop outgoing frames without error.
        /// </summary>
        public EdenLogicController(IEveCommands eve)
        {
            m_eve = eve;

            /* 25 seconds */
            m_parser.msExpiringFrameTime = 25000;

            /* Event */
            m_parser.onSendMessageCallback = new EdenLogicParser.PtrOnSendMessageCallback(this.onSendLogicMessage);

            // Acks and ordinary messages end in the same SendParameterValueAsString call (see
            // onSendAckLogic and onSendLogicMessage).
            m_parser.onSendAckMessageCallback = new EdenLogicParser.PtrOnSendAckMessageCallback(this.onSendAckLogic);
            // Incoming acks go to onAckLogic, which reads the command type back out of the
            // acknowledged frame's raw JSON.
            m_parser.onAckMessageCallback = new EdenLogicParser.PtrOnAckMessageCallback(this.onAckLogic);

            m_parser.onCommandCallback = new EdenLogicParser.PtrOnCommandCallback(this.onCommandLogic);
            // Command returns reuse the command delegate type, so onCommandReturnLogic has the
            // same signature as onCommandLogic and differs only in which command types it accepts.
            m_parser.onCommandReturnCallback = new EdenLogicParser.PtrOnCommandCallback(this.onCommandReturnLogic);

            // Zombie frames are only logged by onZombie.
            m_parser.onZombieCallback = new EdenLogicParser.PtrOnZombieCallback(this.onZombie);
        }


        /**
         * Pull all messages (ack int the timers case), one per parameter.
         * 
         * Pulling the data (latest known) can acceptable for the timer UI refreshing.
         */
        public void Read()
        {
            // Walks every parameter and reference and calls CallbackRead on every callback
            // whatever its typeName, so timer and general callbacks are both asked to refresh.
            foreach (KeyValuePair<uint, Dictionary<uint, List<object>>> p in m_mapParameters)
            {
                // A parameter registered with no references holds null (after AddParameter, or
                // after RemoveReference removed its last reference), so it is skipped.
                if (p.Value == null)
                    continue;

                foreach (KeyValuePair<uint, List<object>> r in p.Value)
                {
                    if (r.Value == null)
                        continue;

                    List<object> callbacks = r.Value;
                    for (int i = 0; i < callbacks.Count; i++)
                    {
                        // Lists hold object, so the as-cast skips anything that is not an
                        // IEdenLogicCommandsCallback instead of throwing.
                        IEdenLogicCommandsCallback logicCallbacks = callbacks[i] as IEdenLogicCommandsCallback;
                        if (logicCallbacks != null)
                            logicCallbacks.CallbackRead(p.Key, r.Key);
                    }
                }
            }
        }

        /**
         * Pull 'timer_getall' for all timers
         */
        public void ReadTimers(uint paramterID)
        {
            // Goes through SendMessage, so nothing is sent if paramterID was never registered;
            // args are an empty JSON object, no return is requested and the tag is empty.
            SendMessage(paramterID, "timer_getall", "{}", false, "");
        }

        /// <summary>
        /// Same walk as Read, but only callbacks whose typeName equals "EdenLogicGeneralCallback"
        /// get CallbackRead.
        /// </summary>
        public void ReadGeneral()
        {
            foreach (KeyValuePair<uint, Dictionary<uint, List<object>>> p in m_mapParameters)
            {
                if (p.Value == null)
                    continue;

                foreach (KeyValuePair<uint, List<object>> r in p.Value)
                {
                    if (r.Value == null)
                        continue;

                    List<object> callbacks = r.Value;
                    for (int i = 0; i < callbacks.Count; i++)
                    {
                        IEdenLogicCommandsCallback logicCallback = callbacks[i] as IEdenLogicCommandsCallback;
                        if (logicCallback == null)
                            continue;

                        // The literal must match what EdenLogicGeneralCallback.typeName returns
                        // exactly; on any mismatch the callback is never read.
                        if (logicCallback.typeName != "EdenLogicGeneralCallback")
                            continue;

                        logicCallback.CallbackRead(p.Key, r.Key);
                    }
                }
            }
        }

        #region IEdenLogicController

        /**
         * See IEdenLogicController
         */
        public int framesCount
        {
            get
            {
                // Forwards the parser's count; the controller keeps no frame list of its own.
                return m_parser.framesCount;
            }
        }

        /// <summary>
        /// Registers the parameter with a null reference map, which is enough for SendMessage and
        /// Parse to accept it. A second call is a no-op and keeps existing references.
        /// </summary>
        public void AddParameter(uint paramterID)
        {
            if (m_mapParameters.ContainsKey(paramterID))
                return;

            m_mapParameters.Add(paramterID, null);
        }

        /// <summary>
        /// Removes the parameter together with all its references; afterwards SendMessage and Parse
        /// ignore that ID. Unknown IDs are ignored.
        /// </summary>
        public void RemoveParameter(uint paramterID)
        {
            if (!m_mapParameters.ContainsKey(paramterID))
                return;

            m_mapParameters[paramterID] = null;
            m_mapParameters.Remove(paramterID);
        }

        /**
         * Add each callback, at the end of its list.
         */
        public void AddReference(uint paramterID, uint referenceID, IEdenLogicCommandsCallback callbacks)
        {
            // Creates the parameter entry or its reference map on demand, so calling AddParameter
            // first is not required.
            Dictionary<uint, List<object>> dReferences = null;

            /* Just check for ParameterID, no more checkers 
             */
            if (m_mapParameters.ContainsKey(paramterID))
            {
                dReferences = m_mapParameters[paramterID];
                if (dReferences == null)
                {
                    dReferences = new Dictionary<uint, List<object>>();
                    m_mapParameters[paramterID] = dReferences;
                }
            }
            else
            {
                dReferences = new Dictionary<uint, List<object>>();
                m_mapParameters.Add(paramterID, dReferences);
            }

            // A new referenceID starts its own list; an existing one gets the callback appended.
            // Duplicates are not checked, so adding the same object twice under one reference
            // makes it fire twice on every dispatch.
            if (!dReferences.ContainsKey(referenceID))
            {
                List<object> lCallbacks = new List<object>();
                lCallbacks.Add(callbacks);

                dReferences.Add(referenceID, lCallbacks);
            }
            else
            {
                List<object> lCallbacks = dReferences[referenceID];
                lCallbacks.Add(callbacks);
            }
        }

        /// <summary>
        /// Drops the whole callback list for referenceID, not a single callback. Unknown parameter
        /// or reference IDs are ignored.
        /// </summary>
        public void RemoveReference(uint paramterID, uint referenceID)
        {
            Dictionary<uint, List<object>> dReferences = null;

            if (m_mapParameters.ContainsKey(paramterID))
            {
                dReferences = m_mapParameters[paramterID];
                if (dReferences != null)
                {
                    if (dReferences.ContainsKey(referenceID))
                        dReferences.Remove(referenceID);

                    // When the last reference goes, the map is replaced by null but the parameter
                    // key stays, so the parameter remains registered for SendMessage and Parse.
                    if (dReferences.Count == 0)
                        m_mapParameters[paramterID] = null;
                }
            }
        }

        public void ClearAllMessages()
        {
            // Delegates to the parser; registrations in m_mapParameters are untouched.
            m_parser.ClearAllMessages();
        }
        /// <summary>
        /// Empties each reference map, then the outer map. Afterwards no parameter is registered,
        /// so SendMessage and Parse return without action until parameters are added again.
        /// </summary>
        public void ClearAllParameters()
        {
            foreach (KeyValuePair<uint, Dictionary<uint, List<object>>> pair in m_mapParameters)
            {
                if (pair.Value != null)
                    pair.Value.Clear();
            }
            m_mapParameters.Clear();
        }

        /// <summary>
        /// Hands the command to the parser's BuildMessage, passing every argument through
        /// unchanged. Unregistered IDs return silently. Any exception is printed to the console and
        /// not thrown to the caller.
        /// </summary>
        public void SendMessage(uint id, string strCmdName, string jsonArgs, bool bWantsReturn = false, string tag = "", int msExpiringFrameTime = 0)
        {
            try
            {
                /* State */
                if (!m_mapParameters.ContainsKey(id))
                    return;

                /* Build command */
                m_parser.BuildMessage(id, strCmdName, jsonArgs, bWantsReturn, tag, msExpiringFrameTime);
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
            }
        }
        #endregion



        /// <summary>
        /// Entry point for incoming frames. Frames whose parameterID is not registered are dropped
        /// before parsing. Any events the parser raises go to the handlers wired in the
        /// constructor.
        /// </summary>
        public void Parse(IFrame iFrame)
        {
            try
            {
                /* State */
                if (!m_mapParameters.ContainsKey(iFrame.parameterID))
                    return;

                /* Parse 
                 */
                m_parser.Parse(iFrame);
            }
            catch (syvelinException e)
            {
                // A syvelinException carrying EError.NoError serves as a silent abort; only real
                // errors are printed.
                if (e.errorNumber != EError.NoError)
                    Console.WriteLine(e);
                return;
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
                return;
            }
        }


        /// <summary>
        /// Writes the ack frame to the board as the parameter's string value, passing false
        /// unchanged to SendParameterValueAsString.
        /// </summary>
        private void onSendAckLogic(IEdenLogicParser sender, IEdenLogicFrame source, uint parameterID, string strFrame)
        {
            if (m_eve != null)
            {
                m_eve.SendParameterValueAsString(parameterID, strFrame, false);
            }
        }

        /// <summary>
        /// Same call as onSendAckLogic, so ordinary messages and acks reach the board the same way.
        /// </summary>
        private void onSendLogicMessage(IEdenLogicParser sender, IEdenLogicFrame source, uint parameterID, string strFrame)
        {
            if (m_eve != null)
            {
                m_eve.SendParameterValueAsString(parameterID, strFrame, false);
            }
        }

        /**
         * Ack by Message
         */
        private void onAckLogic(IEdenLogicParser sender, IEdenLogicFrame source, uint parameterID, int fid)
        {
            try
            {
                uint referenceID = 0;
                string strCommandType = "";
                JSONNode jsonArgs = null;

                // Re-parses the acknowledged frame's rawCommand and expects the shape
                // {"msg":{"cmd":...,"args":...}}. If cmd is missing, the type stays empty, no case
                // below matches and the ack is dropped.
                JSONNode json = JSON.Parse(source.rawCommand);
                if (json != null)
                {
                    JSONNode jsonMessage = json["msg"];
                    if (jsonMessage != null)
                    {
                        JSONNode jsonCommand = jsonMessage["cmd"];
                        if (jsonCommand != null)
                            strCommandType = (string)jsonCommand;
                    }
                    jsonArgs = jsonMessage["args"];
                }

                /* Require valid args */
                switch (strCommandType)
                {
                    /* TIMER ACK can be origined by
                     * - remote ack
                     * - device error
                     */
                    case "timer_set":
                    case "timer_get":
                        {
                            if (jsonArgs != null)
                            {
                                // For timer acks the pid argument is the reference ID. For
                                // example, args {"pid":3} on parameter 10 reach only the
                                // EdenLogicTimersCallback objects registered under (10, 3).
                                JSONNode jsonPid = jsonArgs["pid"];
                                if (jsonPid != null)
                                {
                                    /* Read info */
                                    referenceID = (uint)jsonPid.AsInt;


                                    Dictionary<uint, List<object>> dReferences = m_mapParameters[parameterID];
                                    if (dReferences != null)
                                    {
                                        // The indexer throws KeyNotFoundException if pid names a
                                        // reference that is not registered; the generic catch
                                        // below prints it.
                                        List<object> callbacks = dReferences[referenceID];
                                        for (int i = 0; i < callbacks.Count; i++)
                                        {
                                            IEdenLogicCommandsCallback logicCallback = callbacks[i] as IEdenLogicCommandsCallback;
                                            if (logicCallback == null)
                                                continue;

                                            if (logicCallback.typeName != "EdenLogicTimersCallback")
                                                continue;

                                            logicCallback.CallbackAck(source, parameterID, referenceID, strCommandType, jsonArgs);
                                        }
                                    }
                                }
                            }
                            break;
                        }
                    /* SCENARIO ACK can be origined by
                     * - remote ack
                     * - device error
                     */
                    case "remotescenario_set":
                    case "remotescenario_value_set":    /* Nothing returned*/
                    case "remotescenario_value_get":    /* When value is returned */
                        {
                            // Scenario acks carry no pid. General callbacks are looked up under a
                            // reference key equal to the parameter ID, so they are found only if
                            // registered as AddReference(id, id, ...), and that ID is passed as
                            // both parameter and reference.
                            Dictionary<uint, List<object>> dReferences = m_mapParameters[parameterID];
                            if (dReferences != null)
                            {
                                List<object> callbacks = dReferences[parameterID];
                                for (int i = 0; i < callbacks.Count; i++)
                                {
                                    IEdenLogicCommandsCallback logicCallback = callbacks[i] as IEdenLogicCommandsCallback;
                                    if (logicCallback == null)
                                        continue;

                                    if (logicCallback.typeName != "EdenLogicGeneralCallback")
                                        continue;

                                    logicCallback.CallbackAck(source, parameterID, parameterID, strCommandType, jsonArgs);
                                }
                            }
                            break;
                        }
                }
            }
            catch (syvelinException e)
            {
                if (e.errorNumber != EError.NoError)
                    Console.WriteLine(e);
                return;
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
                return;
            }
        }


        /**
         * Ack by Command
         */
        private void onCommandLogic(IEdenLogicParser sender, IEdenLogicFrame source, string senderCommand, uint parameterID, int mid, string strCommandType, Dictionary<string, object> dictArgs)
        {
            // Args arrive as a dictionary. Serialising them with Newtonsoft and re-parsing with
            // JSON.Parse gives callbacks the same JSONNode form that onAckLogic passes.
            JSONNode jsonArgs = dictArgs != null ? JSON.Parse(Newtonsoft.Json.JsonConvert.SerializeObject(dictArgs)) : null;
            try
            {
                /* Require valid args */
                switch (strCommandType)
                {
                    case "timer_set":
                    case "timer_get":
                        {
                            // A missing pid throws with NoError, which the catch swallows without
                            // printing. The checks below throw with Failed, so an unknown timer or
                            // reference ID is printed.
                            JSONNode jsonRef = jsonArgs["pid"];
                            if (jsonRef == null)
                                throw new syvelinException(EError.NoError, "");

                            uint referenceID;

                            /* Read info */
                            referenceID = (uint)jsonRef.AsInt;


                            /* Valid TimerID ? */
                            if (!m_mapParameters.ContainsKey(parameterID))
                                throw new syvelinException(EError.Failed, "TimerID " + parameterID + " not found");

                            /* Valid ReferenceID ? */
                            Dictionary<uint, List<object>> dReferences = m_mapParameters[parameterID];
                            if (dReferences == null)
                                throw new syvelinException(EError.Failed, "References not found");

                            if (!dReferences.ContainsKey(referenceID))
                                throw new syvelinException(EError.Failed, "ReferenceID " + referenceID + " not found");


                            /* Pass all timer callbacks */
                            List<object> callbacks = dReferences[referenceID];
                            for (int i = 0; i < callbacks.Count; i++)
                            {
                                IEdenLogicCommandsCallback logicCallback = callbacks[i] as IEdenLogicCommandsCallback;
                                if (logicCallback == null)
                                    continue;

                                if (logicCallback.typeName != "EdenLogicTimersCallback")
                                    continue;

                                // Only callbacks whose typeName is "EdenLogicTimersCallback"
                                // receive the command; general callbacks under the same reference
                                // are skipped.
                                logicCallback.CallbackCommand(source, senderCommand, parameterID, referenceID, strCommandType, jsonArgs);
                            }
                            break;
                        }
                    case "remotescenario_value_set":    /* Nothing returned*/
                    case "remotescenario_value_get":    /* When value is returned */
                        {
                            // Unlike the timer branch, this one skips dispatch on null args and
                            // passes over a null reference map without reporting it.
                            if (jsonArgs != null)
                            {
                                Dictionary<uint, List<object>> dReferences = m_mapParameters[parameterID];
                                if (dReferences != null)
                                {
                                    // Keyed by parameterID, as in onAckLogic, so general callbacks
                                    // must be registered with referenceID equal to parameterID.
                                    List<object> callbacks = dReferences[parameterID];
                                    for (int i = 0; i < callbacks.Count; i++)
                                    {
                                        IEdenLogicCommandsCallback logicCallback = callbacks[i] as IEdenLogicCommandsCallback;
                                        if (logicCallback == null)
                                            continue;

                                        if (logicCallback.typeName != "EdenLogicGeneralCallback")
                                            continue;

                                        logicCallback.CallbackCommand(source, senderCommand, parameterID, parameterID, strCommandType, jsonArgs);
                                    }
                                }
                            }
                            break;
                        }
                }
            }
            catch (syvelinException e)
            {
                if (e.errorNumber != EError.NoError)
                    Console.WriteLine(e);
                return;
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
                return;
            }
        }

        /**
         * Ack by Command
         */
        private void onCommandReturnLogic(IEdenLogicParser sender, IEdenLogicFrame source, string senderCommand, uint parameterID, int mid, string strCommandType, Dictionary<string, object> dictArgs)
        {
            // Same conversion and dispatch as onCommandLogic, but timer returns are accepted only
            // for timer_get; a timer_set return matches no case and is ignored.
            JSONNode jsonArgs = dictArgs != null ? JSON.Parse(Newtonsoft.Json.JsonConvert.SerializeObject(dictArgs)) : null;
            try
            {
                /* Require valid args */
                switch (strCommandType)
                {
                    case "timer_get":
                        {
                            // Same silent NoError abort on a missing pid as in onCommandLogic.
                            JSONNode jsonRef = jsonArgs["pid"];
                            if (jsonRef == null)
                                throw new syvelinException(EError.NoError, "");

                            uint referenceID;

                            /* Read info */
                            referenceID = (uint)jsonRef.AsInt;


                            /* Valid TimerID ? */
                            if (!m_mapParameters.ContainsKey(parameterID))
                                throw new syvelinException(EError.Failed, "TimerID " + parameterID + " not found");

                            /* Valid ReferenceID ? */
                            Dictionary<uint, List<object>> dReferences = m_mapParameters[parameterID];
                            if (dReferences == null)
                                throw new syvelinException(EError.Failed, "References not found");

                            if (!dReferences.ContainsKey(referenceID))
                                throw new syvelinException(EError.Failed, "ReferenceID " + referenceID + " not found");


                            /* Pass all timer callbacks */
                            List<object> callbacks = dReferences[referenceID];
                            for (int i = 0; i < callbacks.Count; i++)
                            {
                                IEdenLogicCommandsCallback logicCallback = callbacks[i] as IEdenLogicCommandsCallback;
                                if (logicCallback == null)
                                    continue;

                                if (logicCallback.typeName != "EdenLogicTimersCallback")
                                    continue;

                                logicCallback.CallbackCommand(source, senderCommand, parameterID, referenceID, strCommandType, jsonArgs);
                            }
                            break;
                        }
                    case "remotescenario_value_set":    /* Nothing returned*/
                    case "remotescenario_value_get":    /* When value is returned */
                        {
                            if (jsonArgs != null)
                            {
                                Dictionary<uint, List<object>> dReferences = m_mapParameters[parameterID];
                                if (dReferences != null)
                                {
                                    // Same parameterID-as-reference lookup as in the command and
                                    // ack handlers.
                                    List<object> callbacks = dReferences[parameterID];
                                    for (int i = 0; i < callbacks.Count; i++)
                                    {
                                        IEdenLogicCommandsCallback logicCallback = callbacks[i] as IEdenLogicCommandsCallback;
                                        if (logicCallback == null)
                                            continue;

                                        if (logicCallback.typeName != "EdenLogicGeneralCallback")
                                            continue;

                                        logicCallback.CallbackCommand(source, senderCommand, parameterID, parameterID, strCommandType, jsonArgs);
                                    }
                                }
                            }
                            break;
                        }
                }
            }
            catch (syvelinException e)
            {
                if (e.errorNumber != EError.NoError)
                    Console.WriteLine(e);
                return;
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
                return;
            }
        }


        /// <summary>
        /// Frames the parser reports as zombies are only printed through their ToString; no
        /// callback is notified.
        /// </summary>
        private void onZombie(IEdenLogicParser sender, IEdenLogicFrame source)
        {
            Console.WriteLine("[Zombie]" + source);
        }
    }
}
