/*
 * Event of kind Frame that wraps an IFrame; eventFrame returns the instance and the other typed
 * accessors return null.
 */
namespace syvelin.Eden
{
    public class EveEventFrame : EveEvent
    {
        public override EveEventCompleted eventCompleted { get => null; }
        public override EveEventError eventError { get => null; }
        public override EveEventFrame eventFrame { get => this; }
        public override EveEventDownloadConfiguration eventDownloadConfiguration { get => null; }
        public override EveEventReconnect eventReconnect { get => null; }
        public override EveEventFound eventFound { get => null; }

        private IFrame m_iFrame = null;

        public IFrame frame { get => m_iFrame; }

        public EveEventFrame(IFrame iFrame) : base(EveEvent.EType.Frame)
        {
            m_iFrame = iFrame;
        }

        public override string ToString()
        {
            // Appends the Dump(32) output directly after the base prefix, with no brackets; a null
            // frame makes this throw.
            return base.ToString() + m_iFrame.Dump(32);
        }
    }
}
