/*
 * Tracks outgoing frames in a queue and matches each incoming text frame against them, dispatching
 * to caller-set callbacks. BuildMessage and BuildMessageReturn create a frame, hand its raw text
 * to the send callback and then queue it. Parse first swallows echoes of our own queued frames. It
 * then reads the JSON: a frame with no "msg" is an ack matched by fid, and a frame whose "msg" has
 * a "mid" is either a return for a queued command or a new incoming command. Expired queued frames
 * are removed and reported through the zombie callback during these scans. Early exits are done by
 * throwing a syvelinException with EError.NoError, which every catch here treats as silent.
 */
namespace syvelin.Eden
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Eden Logic Parser 
    /// </summary>
    public class EdenLogicParser : IEdenLogicParser
    {
        #region PtrOnCallback's

        /// <summary>
        /// Receives the raw text of a frame built by BuildMessage or BuildMessageReturn;
        /// parameterID is the id argument given to that build call.
        /// </summary>
        public delegate void PtrOnSendMessageCallback(IEdenLogicParser sender, IEdenLogicFrame source, uint parameterID, string strFrame);

        /// <summary>
        /// Receives an ack frame built from an incoming frame's fid, so the caller can transmit it
        /// back; parameterID is the one passed to Parse.
        /// </summary>
        public delegate void PtrOnSendAckMessageCallback(IEdenLogicParser sender, IEdenLogicFrame source, uint parameterID, string strFrame);

        /// <summary>
        /// source is the queued frame whose fid matched the incoming ack.
        /// </summary>
        public delegate void PtrOnAckMessageCallback(IEdenLogicParser sender, IEdenLogicFrame source, uint parameterID, int fid);

        /// <summary>
        /// cmdSender is the incoming "src" value or an empty string; jsonArgs is null when the
        /// message has no "args" node.
        /// </summary>
        public delegate void PtrOnCommandCallback(IEdenLogicParser sender, IEdenLogicFrame source, string cmdSender, uint parameterID, int mid, string strCommandType, Dictionary<string, object> jsonArgs);

        /// <summary>
        /// source is a queued frame found expired during a Parse scan; it has already been removed
        /// from the queue when this runs.
        /// </summary>
        public delegate void PtrOnZombieCallback(IEdenLogicParser sender, IEdenLogicFrame source);

        #endregion

        #region Variables

        private string m_strVersion = "1.2.5";

        /// <summary>
        /// Expiry used by the build methods when they receive 0, and for frames created for
        /// unmatched incoming commands.
        /// </summary>
        private int m_msExpiringFrameTime = (25000);

        /// <summary>
        /// Frames sent and still waiting for an echo, ack or return; entries leave it on completion
        /// or when found expired during Parse.
        /// </summary>
        private List<EdenLogicFrame> m_queue = new List<EdenLogicFrame>();

        private PtrOnSendMessageCallback m_onSendMessageCallback = null;

        private PtrOnSendAckMessageCallback m_onSendAckMessageCallback = null;

        /// <summary>
        /// Callback when parse a message with fid == EdenLogicFrame.fid
        /// </summary>
        private PtrOnAckMessageCallback m_onAckMessageCallback = null;

        /// <summary>
        /// Callback when parse a command with mid == EdenLogicFrame.mid
        /// </summary>
        private PtrOnCommandCallback m_onCommandReturnCallback = null;

        /// <summary>
        /// Callback when parse a commanc with mid != EdenLogicFrame.mid and queueCommand == null
        /// </summary>
        private PtrOnCommandCallback m_onCommandCallback = null;

        private PtrOnZombieCallback m_onZombieCallback = null;

        #endregion

        #region Properties

        public PtrOnSendMessageCallback onSendMessageCallback
        {
            get
            {
                return m_onSendMessageCallback;
            }

            set
            {
                m_onSendMessageCallback = value;
            }
        }

        public PtrOnSendAckMessageCallback onSendAckMessageCallback
        {
            get
            {
                return m_onSendAckMessageCallback;
            }

            set
            {
                m_onSendAckMessageCallback = value;
            }
        }

        public PtrOnAckMessageCallback onAckMessageCallback
        {
            get
            {
                return m_onAckMessageCallback;
            }

            set
            {
                m_onAckMessageCallback = value;
            }
        }

        public PtrOnCommandCallback onCommandReturnCallback
        {
            get
            {
                return m_onCommandReturnCallback;
            }

            set
            {
                m_onCommandReturnCallback = value;
            }
        }

        public PtrOnCommandCallback onCommandCallback
        {
            get
            {
                return m_onCommandCallback;
            }

            set
            {
                m_onCommandCallback = value;
            }
        }

        public PtrOnZombieCallback onZombieCallback
        {
            get
            {
                return m_onZombieCallback;
            }
            set
            {
                m_onZombieCallback = value;
            }
        }

        public string version { get { return m_strVersion; } }

        /// <summary>
        /// Count of frames still pending in the queue, including expired ones not yet found by a
        /// Parse call.
        /// </summary>
        public int framesCount { get { return m_queue.Count; } }

        public int msExpiringFrameTime
        {
            get
            {
                return m_msExpiringFrameTime;
            }
            set
            {
                m_msExpiringFrameTime = value;
            }
        }

        #endregion

        /// <summary>
        /// Drops every pending frame without invoking the zombie callback.
        /// </summary>
        public void ClearAllMessages()
        {
            m_queue.Clear();
        }

        /// <summary>
        /// Creates a new outgoing command frame, passes its raw text to the send callback and
        /// queues it so later acks, returns and echoes can be matched.
        /// </summary>
        public IEdenLogicFrame BuildMessage(uint id, string strCmdName, string jsonArgs, bool bWantsReturn = false, string tag = "", int msExpiringTime = 0)
        {
            EdenLogicFrame queueCommand_r = null;
            try
            {
                // A zero msExpiringTime means the parser-wide default; any other value is used as
                // is.
                queueCommand_r = new EdenLogicFrame(strCmdName, jsonArgs, bWantsReturn, tag, msExpiringTime == 0 ? m_msExpiringFrameTime : msExpiringTime);

                // The send callback runs before the frame is queued, so a frame echoed back
                // synchronously from inside the callback will not be recognised as an echo.
                if (m_onSendMessageCallback != null)
                {
                    m_onSendMessageCallback(this, queueCommand_r, id, queueCommand_r.rawCommand);
                }

                m_queue.Add(queueCommand_r);
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
            }
            // Stays null if construction or the callback threw; the exception is only printed.
            return queueCommand_r;
        }

        /// <summary>
        /// Builds a reply that reuses the mid of the command being answered, so the peer's Parse
        /// can match it against its queued command.
        /// </summary>
        public IEdenLogicFrame BuildMessageReturn(uint id, int mid, string strCmdName, string jsonArgs, string tag = "", int msExpiringTime = 0)
        {
            EdenLogicFrame queueCommand_r = null;
            try
            {
                queueCommand_r = new EdenLogicFrame(mid, strCmdName, jsonArgs, tag, msExpiringTime == 0 ? m_msExpiringFrameTime : msExpiringTime);

                if (m_onSendMessageCallback != null)
                {
                    m_onSendMessageCallback(this, queueCommand_r, id, queueCommand_r.rawCommand);
                }

                m_queue.Add(queueCommand_r);
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
            }

            return queueCommand_r;
        }

        /// <summary>
        /// Handles one received text frame; parameterID is passed unchanged to every callback fired
        /// from here.
        /// </summary>
        public void Parse(uint parameterID, string strFrame)
        {
            List<EdenLogicFrame> zombieList = new List<EdenLogicFrame>();

            try
            {
                // An empty frame leaves silently: NoError exceptions are caught below and not
                // printed.
                if (string.IsNullOrEmpty(strFrame)) throw new syvelinException(EError.NoError, "");

                // Remove zombie
                for (int ii = 0; ii < m_queue.Count; ++ii)
                {
                    var queueCommand = m_queue[ii];

                    if (queueCommand == null) continue;

                    // Expired frames are only collected during the scan and removed afterwards, so
                    // the indices of the running loop stay valid.
                    if (queueCommand.isExpired)
                    {
                        zombieList.Add(queueCommand);
                        continue;
                    }

                    // A frame equal to one we sent is our own echo. The first match marks it Echo,
                    // later matches do not change it, and both stop all further processing.
                    if (!queueCommand.HasStatus(EdenLogicFrame.EStatus.Echo))
                    {
                        if (queueCommand.rawCommand == strFrame)
                        {
                            queueCommand.AddStatus(EdenLogicFrame.EStatus.Echo);
                            throw new syvelinException(EError.NoError, "");
                        }
                    }
                    else
                    {
                        if (queueCommand.rawCommand == strFrame) throw new syvelinException(EError.NoError, "");
                    }
                }

                // Removes the expired frames collected above and reports each through the zombie
                // callback.
                for (int ii = 0; ii < zombieList.Count; ++ii)
                {
                    var queueCommand = zombieList[ii];
                    if (queueCommand == null) continue;

                    m_queue.Remove(queueCommand);
                    m_onZombieCallback?.Invoke(this, queueCommand);
                }

                Dictionary<string, object> jsonRoot = null, jsonMsg = null;
                int fid = 0, mid = 0;
                string strCmdSender = "", strCmdType = "";

                try
                {
                    try
                    {
                        // Try to parse
                        jsonRoot = syvelinJson.Parse(strFrame);
                    }
                    catch { }

                    // Any parse error is swallowed above, so a null root is the single signal of
                    // unreadable JSON.
                    if (jsonRoot == null) throw new syvelinException(EError.Failed, "Invalid json root " + strFrame);

                    if (jsonRoot.ContainsKey("src")) strCmdSender = jsonRoot["src"].ToString();

                    // Root
                    if (!jsonRoot.ContainsKey("fid")) throw new syvelinException(EError.Failed, "fid variable not found");
                    // fid is read through ToString and int.TryParse because the protocol writes it
                    // as a JSON string, for example "fid":"123".
                    if (!int.TryParse(jsonRoot["fid"].ToString(), out fid)) throw new syvelinException(EError.Failed, "fid variable not valid");

                    // Msg
                    if (jsonRoot.ContainsKey("msg")) jsonMsg = syvelinJson.GetNode(jsonRoot["msg"]);
                }
                catch (Exception e)
                {
                    // Every failure in this block, including the NoError-free ones above, becomes
                    // a Failed error, printed by the outer catch.
                    throw new syvelinException(EError.Failed, e.ToString());
                }

                try
                {
                    try
                    {
                        // With no "msg" node the frame has the ack shape {"src":…,"fid":…}, so its
                        // fid is matched against queued frames.
                        if (jsonMsg == null)
                        {
                            // Starts a fresh zombie list for this scan; the earlier one has
                            // already been processed.
                            zombieList.Clear();

                            // Is an Ack frame
                            for (int ii = 0; ii < m_queue.Count; ++ii)
                            {
                                var queueCommand = m_queue[ii];

                                if (queueCommand == null) continue;

                                if (queueCommand.isExpired)
                                {
                                    zombieList.Add(queueCommand);
                                    continue;
                                }

                                // Only frames not yet marked Ack can fire the ack callback; a
                                // matching fid on an Ack-marked frame just ends processing.
                                if (!queueCommand.HasStatus(EdenLogicFrame.EStatus.Ack))
                                {
                                    if (fid == queueCommand.fid)
                                    {
                                        // A frame that expects a return stays queued after its
                                        // ack, so the later return message can still be matched by
                                        // mid.
                                        if (!queueCommand.wantsReturn)
                                        {
                                            queueCommand.AddStatus(EdenLogicFrame.EStatus.End);
                                            m_queue.Remove(queueCommand);
                                        }

                                        // Fired with the queued frame after the removal above, so
                                        // the callback sees the final queue state.
                                        if (m_onAckMessageCallback != null) m_onAckMessageCallback(this, queueCommand, parameterID, fid);
                                        throw new syvelinException(EError.NoError, "");
                                    }
                                }
                                else
                                {
                                    if (fid == queueCommand.fid) throw new syvelinException(EError.NoError, "");
                                }
                            }

                            for (int ii = 0; ii < zombieList.Count; ++ii)
                            {
                                var queueCommand = zombieList[ii];
                                if (queueCommand == null) continue;

                                m_queue.Remove(queueCommand);
                                m_onZombieCallback?.Invoke(this, queueCommand);
                            }
                        }
                        else
                        {
                            // A "msg" without "mid" falls through and is ignored.
                            if (jsonMsg.ContainsKey("mid"))
                            {
                                // Example: "msg":{"mid":"42","cmd":"x"} gives mid 42 and command
                                // type "x"; a missing "cmd" is an error once "mid" exists.
                                if (!int.TryParse(jsonMsg["mid"].ToString(), out mid)) throw new syvelinException(EError.Failed, "mid variable not valid");
                                if (!jsonMsg.ContainsKey("cmd")) throw new syvelinException(EError.Failed, "cmd variable not found");

                                strCmdType = jsonMsg["cmd"].ToString();

                                Dictionary<string, object> jsonArgs = null;
                                // jsonArgs stays null when "args" is absent.
                                if (jsonMsg.ContainsKey("args")) jsonArgs = syvelinJson.GetNode(jsonMsg["args"]);

                                // Resets the zombie list before this branch's own scan.
                                zombieList.Clear();

                                // Checks is fid as a return message
                                for (int ii = 0; ii < m_queue.Count; ++ii)
                                {
                                    var queueCommand = m_queue[ii];

                                    if (queueCommand == null) continue;

                                    if (queueCommand.isExpired)
                                    {
                                        zombieList.Add(queueCommand);
                                        continue;
                                    }

                                    // A queued frame with the same mid means the incoming message
                                    // is the return for our command: the queued frame is ended and
                                    // removed, an ack for the incoming fid is offered for sending,
                                    // and the return callback runs. Example: we queued mid 42, and
                                    // {"fid":"7","msg":{"mid":"42",…}} arrives, so an ack carrying
                                    // fid 7 is built.
                                    if (mid == queueCommand.mid)
                                    {
                                        queueCommand.AddStatus(EdenLogicFrame.EStatus.End);
                                        m_queue.Remove(queueCommand);

                                        if (m_onSendAckMessageCallback != null)
                                        {
                                            string frame = EdenLogicProtocol.BuildMessageAck(fid);
                                            m_onSendAckMessageCallback(this, queueCommand, parameterID, frame);
                                        }

                                        m_onCommandReturnCallback?.Invoke(this, queueCommand, strCmdSender, parameterID, mid, strCmdType, jsonArgs);
                                        // Stops here so the matched return is not also treated as
                                        // a new command below.
                                        throw new syvelinException(EError.NoError, "");
                                    }
                                }

                                // Reached only when no queued frame matched, so expired frames
                                // found in this scan are reported before the new command is
                                // handled.
                                for (int ii = 0; ii < zombieList.Count; ++ii)
                                {
                                    var queueCommand = zombieList[ii];
                                    if (queueCommand == null) continue;

                                    m_queue.Remove(queueCommand);
                                    m_onZombieCallback?.Invoke(this, queueCommand);
                                }

                                // Unknown Command, let user deal with it!
                                var queue = new EdenLogicFrame(mid, strCmdType, jsonArgs != null ? Newtonsoft.Json.JsonConvert.SerializeObject(jsonArgs) : "{}", "", m_msExpiringFrameTime);

                                // No queued frame matched, so a frame is built for the incoming
                                // command, with its args reserialized or "{}" when absent. It is
                                // not queued. The sender is acked with the incoming fid before the
                                // command callback runs.
                                if (m_onSendAckMessageCallback != null)
                                {
                                    string frame = EdenLogicProtocol.BuildMessageAck(fid);
                                    m_onSendAckMessageCallback(this, queue, parameterID, frame);
                                }
                                m_onCommandCallback?.Invoke(this, queue, strCmdSender, parameterID, mid, strCmdType, jsonArgs);
                            }
                        }
                    }
                    catch (syvelinException exc)
                    {
                        // NoError marks a normal early exit and is dropped here; any real error is
                        // rethrown as Failed to the next catch, which prints it.
                        if (exc.errorNumber != EError.NoError) throw new syvelinException(EError.Failed, exc.ToString());
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine(e);
                    }
                    finally
                    {
                        if (jsonRoot != null) jsonRoot = null;
                        if (jsonMsg != null) jsonMsg = null;
                    }
                }
                catch (syvelinException exc)
                {
                    // Real errors are only printed; Parse never lets an exception reach the
                    // caller.
                    if (exc.errorNumber != EError.NoError) Console.WriteLine(exc);
                }
                catch (Exception e)
                {
                    Console.WriteLine(e);
                }
            }
            catch (syvelinException exc)
            {
                if (exc.errorNumber != EError.NoError) Console.WriteLine(exc);
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
            }
            finally
            {
                // Runs on every exit path, including the early NoError throws. It removes and
                // reports whatever the zombie list still holds, so frames found expired before an
                // exit are still dropped from the queue.
                for (int ii = 0; ii < zombieList.Count; ++ii)
                {
                    var queueCommand = zombieList[ii];
                    if (queueCommand == null) continue;

                    m_queue.Remove(queueCommand);
                    m_onZombieCallback?.Invoke(this, queueCommand);
                }

                zombieList.Clear();
                zombieList = null;
            }
        }

        /// <summary>
        /// Accepts only character-string frames, logging details of any other type, and skips
        /// frames whose scope is Read before passing the text to the text Parse.
        /// </summary>
        public void Parse(IFrame iFrame)
        {
            try
            {
                // Check type
                if (iFrame.typeValue != EValue.CharString)
                {
                    // Diagnostic dump of the rejected frame before it is refused as an invalid
                    // argument.
                    Console.WriteLine(iFrame.Dump(32));
                    Console.WriteLine(iFrame.typeValue);
                    Console.WriteLine(iFrame.parameterID);
                    Console.WriteLine(iFrame.GetAsString());
                    throw new syvelinException(EError.InvalidArgument, "Invalid frame format");
                }

                // Read-scope frames are dropped silently through the NoError exit.
                if (iFrame.scope == EProtocolDataFrameScope.Read) throw new syvelinException(EError.NoError, "");

                Parse(iFrame.parameterID, iFrame.GetAsString());
            }
            catch (syvelinException exc)
            {
                if (exc.errorNumber != EError.NoError) Console.WriteLine(exc);
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
            }
        }

        /// <summary>
        /// Stateless variant that extracts sender, mid, command and args without touching any queue
        /// or callback. Outputs are reset first, so on any failure the caller gets empty strings,
        /// zero and null, and the error is only printed.
        /// </summary>
        public static void Parse(string strFrame, out string strCmdSender, out int mid, out string strCommand, out Dictionary<string, object> jsonArgs)
        {
            mid = 0;
            strCmdSender = "";
            strCommand = "";
            jsonArgs = null;

            try
            {
                Dictionary<string, object> jsonRoot = null, jsonMsg = null;
                int fid = 0;

                try
                {
                    // Try to parse
                    jsonRoot = syvelinJson.Parse(strFrame);
                }
                catch { }

                if (jsonRoot == null) throw new syvelinException(EError.Failed, "Invalid json root " + strFrame);

                if (jsonRoot.ContainsKey("src")) strCmdSender = jsonRoot["src"].ToString();

                // Root
                if (!jsonRoot.ContainsKey("fid")) throw new syvelinException(EError.Failed, "fid variable not found");
                if (!int.TryParse(jsonRoot["fid"].ToString(), out fid)) throw new syvelinException(EError.Failed, "fid variable not valid");

                // Msg
                if (jsonRoot.ContainsKey("msg")) jsonMsg = syvelinJson.GetNode(jsonRoot["msg"]);
                else throw new syvelinException(EError.Failed, "message not found");

                // Unlike the instance Parse, a missing "msg" is an error here, thrown just above;
                // a "msg" without "mid" still leaves the outputs at their defaults.
                if (jsonMsg.ContainsKey("mid"))
                {
                    if (!int.TryParse(jsonMsg["mid"].ToString(), out mid)) throw new syvelinException(EError.Failed, "mid variable not valid");
                    if (!jsonMsg.ContainsKey("cmd")) throw new syvelinException(EError.Failed, "cmd variable not found");

                    strCommand = jsonMsg["cmd"].ToString();

                    if (jsonMsg.ContainsKey("args")) jsonArgs = syvelinJson.GetNode(jsonMsg["args"]);
                }
            }
            catch (Exception e)
            {
                // The fid is validated but not returned.
                Console.WriteLine(e);
            }
        }

    }
}
