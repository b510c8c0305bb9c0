/*
 * Event of kind Error recording a TcpClient.EType, a TcpClient.EState and a free data object;
 * eventError returns the instance and the other typed accessors return null.
 */
namespace syvelin.Eden
{
    public class EveEventError : EveEvent
    {
        public override EveEventCompleted eventCompleted { get => null; }
        public override EveEventError eventError { get => this; }
        public override EveEventFrame eventFrame { get => null; }
        public override EveEventDownloadConfiguration eventDownloadConfiguration { get => null; }
        public override EveEventReconnect eventReconnect { get => null; }
        public override EveEventFound eventFound { get => null; }

        /// <summary>
        /// Separate from the base eType property, which is EveEvent.EType.Error for every instance;
        /// this one holds the TcpClient.EType passed in.
        /// </summary>
        private TcpClient.EType m_eClientType = default;
        private TcpClient.EState m_eState = default;
        private object m_oData = null;

        public TcpClient.EType eClientType { get => m_eClientType; }
        public TcpClient.EState eState { get => m_eState; }
        public object data { get => m_oData; }

        public EveEventError(TcpClient.EType eType, TcpClient.EState eState, object data) : base(EveEvent.EType.Error)
        {
            m_eClientType = eType;
            m_eState = eState;
            m_oData = data;
        }

        public override string ToString()
        {
            // data prints as an empty field when it is null.
            return base.ToString() + "[" + m_eClientType.ToString() + "][" + m_eState.ToString() + "][" + m_oData?.ToString() + "]";
        }
    }
}
