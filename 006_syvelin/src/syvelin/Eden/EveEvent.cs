/*
 * Base type for the events the library queues. It records an EType kind and the local time of
 * construction, and offers one accessor per event subclass. Here every accessor returns null; each
 * subclass overrides its own accessor to return itself, so callers can reach the concrete event by
 * a null test instead of a cast.
 */
using System;

namespace syvelin.Eden
{
    public class EveEvent : IEveEvent
    {
        public enum EType
        {
            UnKnown,
            Completed,
            Error,
            Frame,
            DownloadConfiguration,
            Reconnect,
            Found,
        }

        private EType m_eType = EType.UnKnown;
        private DateTime m_dateTime = DateTime.Now;

        public virtual EType eType { get => m_eType; }
        public virtual DateTime dateTime { get => m_dateTime; }
        public virtual EveEventCompleted eventCompleted { get => null; }
        public virtual EveEventError eventError { get => null; }
        public virtual EveEventFrame eventFrame { get => null; }
        public virtual EveEventDownloadConfiguration eventDownloadConfiguration { get => null; }
        public virtual EveEventReconnect eventReconnect { get => null; }
        public virtual EveEventFound eventFound { get => null; }

        public EveEvent(EType eType)
        {
            m_eType = eType;
            m_dateTime = DateTime.Now;
        }

        public override string ToString()
        {
            // Subclasses append their own bracketed fields to this prefix, e.g. a Reconnect event
            // prints as [time][Reconnect].
            return "[" + m_dateTime.ToString() + "][" + m_eType.ToString() + "]";
        }
    }
}
