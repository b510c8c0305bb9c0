/*
 * Event of kind DownloadConfiguration holding a TcpClientEve.IDownloadConfiguration, exposed
 * through downloadData; only eventDownloadConfiguration returns the instance.
 */
namespace syvelin.Eden
{
    public class EveEventDownloadConfiguration : EveEvent
    {
        public override EveEventCompleted eventCompleted { get => null; }
        public override EveEventError eventError { get => null; }
        public override EveEventFrame eventFrame { get => null; }
        public override EveEventDownloadConfiguration eventDownloadConfiguration { get => this; }
        public override EveEventReconnect eventReconnect { get => null; }
        public override EveEventFound eventFound { get => null; }

        private TcpClientEve.IDownloadConfiguration m_iDownloadData = null;

        public TcpClientEve.IDownloadConfiguration downloadData { get => m_iDownloadData; }

        public EveEventDownloadConfiguration(TcpClientEve.IDownloadConfiguration pDownload) : base(EveEvent.EType.DownloadConfiguration)
        {
            // Stores whatever Clone() returns, not the caller's object; a null argument throws
            // here.
            m_iDownloadData = pDownload.Clone();
        }

        public override string ToString()
        {
            // Fields appear in a fixed order: end flag as true or false, error, errorInfo, server
            // bytes, received bytes, percentage, client file, client MD5 file, server MD5 file.
            return base.ToString() + "[" + (m_iDownloadData.isEnd ? "true" : "false") + "][" + m_iDownloadData.error.ToString() + "][" + m_iDownloadData.errorInfo + "][" + m_iDownloadData.serverBytes.ToString() + "][" + m_iDownloadData.receivedBytes.ToString() + "][" + m_iDownloadData.percentage.ToString() + "][" + m_iDownloadData.clientFile + "][" + m_iDownloadData.clientMd5File + "][" + m_iDownloadData.serverMd5File + "]";
        }
    }
}
