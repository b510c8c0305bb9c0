/*
 * Event of kind Completed that carries a TcpClient.EState and an arbitrary data object;
 * eventCompleted returns the instance while the other typed accessors stay null.
 */
namespace syvelin.Eden
{
    public class EveEventCompleted : EveEvent
    {
        public override EveEventCompleted eventCompleted { get => this; }
        public override EveEventError eventError { get => null; }
        public override EveEventFrame eventFrame { get => null; }
        public override EveEventDownloadConfiguration eventDownloadConfiguration { get => null; }
        public override EveEventReconnect eventReconnect { get => null; }
        public override EveEventFound eventFound { get => null; }

        private TcpClient.EState m_eState = default;
        private object m_oData = null;

        public TcpClient.EState eState { get => m_eState; }
        public object data { get => m_oData; }

        public EveEventCompleted(TcpClient.EState eState, object data) : base(EveEvent.EType.Completed)
        {
            m_eState = eState;
            m_oData = data;
        }

        public override string ToString()
        {
            // The null-conditional turns a null data object into an empty last field, e.g.
            // [time][Completed][state][], rather than throwing.
            return base.ToString() + "[" + m_eState.ToString() + "][" + m_oData?.ToString() + "]";
        }
    }
}
