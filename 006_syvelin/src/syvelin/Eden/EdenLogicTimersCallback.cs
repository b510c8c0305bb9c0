/*
 * Holds the three optional delegates the controller invokes for timer traffic. Each Callback
 * method forwards its arguments and does nothing while its delegate is null. EdenLogicController
 * picks this class out by its exact typeName literal when dispatching timer_set and timer_get acks
 * and commands. Read also reaches it, while ReadGeneral skips it.
 */
namespace syvelin.Eden
{
    public class EdenLogicTimersCallback
        : IEdenLogicCommandsCallback
    {
        #region IEdenLogicCommandsCallback

        /// <summary>
        /// This must equal the literal the controller compares against, or timer acks and commands
        /// are never delivered here.
        /// </summary>
        public string typeName
        {
            get
            {
                return "EdenLogicTimersCallback";
            }
        }

        #region Read

        public delegate void PtrOnReadCallback(uint parameterID, uint referenceID);

        private PtrOnReadCallback m_onReadCallback = null;
        public PtrOnReadCallback onReadCallback
        {
            get
            {
                return m_onReadCallback;
            }
            set
            {
                m_onReadCallback = value;
            }
        }

        public void CallbackRead(uint parameterID, uint referenceID)
        {
            if (m_onReadCallback != null)
                m_onReadCallback(parameterID, referenceID);
        }
        #endregion

        #region Command

        public delegate void PtrOnCommandCallback(IEdenLogicFrame source, string senderCommand, uint parameterID, uint referenceID, string strCommandType, JSONNode jsonArgs);

        private PtrOnCommandCallback m_onCommandCallback = null;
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

        public void CallbackCommand(IEdenLogicFrame source, string senderCommand, uint parameterID, uint referenceID, string strCommandType, JSONNode jsonArgs)
        {
            if (m_onCommandCallback != null)
                m_onCommandCallback(source, senderCommand, parameterID, referenceID, strCommandType, jsonArgs);
        }
        #endregion

        #region Ack

        public delegate void PtrOnAckCallback(IEdenLogicFrame source, uint parameterID, uint referenceID, string strCommandType, JSONNode jsonArgs);

        private PtrOnAckCallback m_onAckCallback = null;
        public PtrOnAckCallback onAckCallback
        {
            get
            {
                return m_onAckCallback;
            }
            set
            {
                m_onAckCallback = value;
            }
        }

        /// <summary>
        /// referenceID is the pid taken from the message args, so one object registered under
        /// several references can tell them apart.
        /// </summary>
        public void CallbackAck(IEdenLogicFrame source, uint parameterID, uint referenceID, string strCommandType, JSONNode jsonArgs)
        {
            if (m_onAckCallback != null)
                m_onAckCallback(source, parameterID, referenceID, strCommandType, jsonArgs);
        }
        #endregion
        #endregion
    }
}
