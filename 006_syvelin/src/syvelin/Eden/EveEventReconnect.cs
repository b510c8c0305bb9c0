/*
 * Event of kind Reconnect with no payload beyond the base kind and timestamp; only eventReconnect
 * returns the instance, so consumers can detect it by a non-null test or by eType.
 */
namespace syvelin.Eden
{
    public class EveEventReconnect : EveEvent
    {
        public override EveEventCompleted eventCompleted { get => null; }
        public override EveEventError eventError { get => null; }
        public override EveEventFrame eventFrame { get => null; }
        public override EveEventDownloadConfiguration eventDownloadConfiguration { get => null; }
        public override EveEventReconnect eventReconnect { get => this; }
        public override EveEventFound eventFound { get => null; }

        public EveEventReconnect() : base(EveEvent.EType.Reconnect)
        {
        }

        public override string ToString()
        {
            return base.ToString();
        }
    }
}
