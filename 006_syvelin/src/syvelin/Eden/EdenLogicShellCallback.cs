namespace syvelin.Eden
{
    public class EdenLogicShellCallback : IEdenLogicCommandsCallback
    {
        public uint uid { get { return m_uid; } }
        public string typeName { get { return "EdenLogicShellCallback"; } }
        public void CallbackRead(uint parameterID, uint referenceID) 
        {
        }

        public EdenLogicShellCallback.PtrOnCommandCallback onCommandCallback { get { return m_onCommandCallback; } set { m_onCommandCallback = value; } }
        public void CallbackCommand(IEdenLogicFrame source, string senderCommand, uint parameterID, uint referenceID, string strCommandType, JSONNode jsonArgs)
        {
            if(m_onCommandCallback != null)
            {
                m_onCommandCallback(source, senderCommand, parameterID, referenceID, strCommandType, jsonArgs);
            }
        }

        public EdenLogicShellCallback.PtrOnAckCallback onAckCallback { get { return m_onAckCallback; } set { m_onAckCallback = value; } }
        public void CallbackAck(IEdenLogicFrame source, uint parameterID, uint referenceID, string strCommandType, JSONNode jsonArgs)
        {
            if (m_onAckCallback != null)
            {
                m_onAckCallback(source, parameterID, referenceID, strCommandType, jsonArgs);
            }
        }

        private uint m_uid = 0;

        private EdenLogicShellCallback.PtrOnCommandCallback m_onCommandCallback = null;
        public delegate void PtrOnCommandCallback(IEdenLogicFrame source, string senderCommand, uint parameterID, uint referenceID, string strCommandType, JSONNode jsonArgs);

        private EdenLogicShellCallback.PtrOnAckCallback m_onAckCallback = null;
        public delegate void PtrOnAckCallback(IEdenLogicFrame source, uint parameterID, uint referenceID, string strCommandType, JSONNode jsonArgs);

        public EdenLogicShellCallback(uint parameterID)
        {
            m_uid = parameterID;
        }
    }
}
