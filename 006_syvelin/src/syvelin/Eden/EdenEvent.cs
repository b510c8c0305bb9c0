using System;

namespace syvelin.Eden
{
    public class EdenEvent : IEdenEvent
    {
        public enum EType
        {
            UnKnown = 0,
            Completed = 1,
            Error = 2,
            Frame = 3,
            DownloadConfiguration = 4,
            Reconnect = 5,
        }



        public virtual EdenEvent.EType eType { get { return m_eType; } }
        public virtual System.DateTime dateTime { get { return m_dateTime; } }
        public virtual EdenEventCompleted eventCompleted { get { return null; } }
        public virtual EdenEventError eventError { get { return null; } }
        public virtual EdenEventFrame eventFrame { get { return null; } }
        public virtual EdenEventDownloadConfiguration eventDownloadConfiguration { get { return null; } }
        public virtual EdenEventReconnect eventReconnect { get { return null; } }
        
        
        private EdenEvent.EType m_eType = EdenEvent.EType.UnKnown;
        private System.DateTime m_dateTime = DateTime.Now;

        public EdenEvent(EdenEvent.EType eType) 
        {
            m_eType = eType;
            m_dateTime = System.DateTime.Now;
        }

        public override string ToString()
        {
            return "[" + m_dateTime + "][" + m_eType + "]";
        }

    }
    public class EdenEventCompleted : EdenEvent
    {
        public override EdenEventCompleted eventCompleted { get { return this; } }
        public override EdenEventError eventError { get { return null; } }
        public override EdenEventFrame eventFrame { get { return null; } }
        public override EdenEventDownloadConfiguration eventDownloadConfiguration { get { return null; } }
        public override EdenEventReconnect eventReconnect { get { return null; } }

        public TcpClient.EState eState { get { return m_eState; } }
        public object data { get { return m_oData; } }

        private TcpClient.EState m_eState;
        private object m_oData;

        public EdenEventCompleted(TcpClient.EState eState, object data)
            :   base(EdenEvent.EType.Completed)
        {
            m_eState = eState;
            m_oData = data;
        }

        public override string ToString()
        {
            return base.ToString() + "[" + m_eState + "][" + m_oData + "]";
        }
    }
    public class EdenEventError : EdenEvent
    {
        public override EdenEventCompleted eventCompleted { get { return null; } }
        public override EdenEventError eventError { get { return this; } }
        public override EdenEventFrame eventFrame { get { return null; } }
        public override EdenEventDownloadConfiguration eventDownloadConfiguration { get { return null; } }
        public override EdenEventReconnect eventReconnect { get { return null; } }

        public TcpClient.EType eClientType { get { return m_eClientType; } }
        public TcpClient.EState eState { get { return m_eState; } }
        public object data  { get { return m_oData; } }

        private TcpClient.EType m_eClientType;
        private TcpClient.EState m_eState;
        private object m_oData;

        public EdenEventError(TcpClient.EType eType, TcpClient.EState eState, object data)
            : base(EdenEvent.EType.Error)
        {
            m_eClientType = eType;
            m_eState = eState;
            m_oData = data;
        }

        public override string ToString()
        {
            return base.ToString() + "[" + m_eClientType + "][" + m_eState + "][" + m_oData + "]";
        }
    }
    public class EdenEventFrame : EdenEvent
    {
        public override EdenEventCompleted eventCompleted { get { return null; } }
        public override EdenEventError eventError { get { return null; } }
        public override EdenEventFrame eventFrame { get { return this; } }
        public override EdenEventDownloadConfiguration eventDownloadConfiguration { get { return null; } }
        public override EdenEventReconnect eventReconnect { get { return null; } }

        public IFrame frame { get { return m_iFrame; } }

        private IFrame m_iFrame = null;
        public EdenEventFrame(IFrame iFrame)
            : base(EdenEvent.EType.Frame)
        {
            m_iFrame = iFrame;
        }

        public override string ToString()
        {
            return base.ToString() + m_iFrame.Dump(32);
        }
    }
    public class EdenEventDownloadConfiguration : EdenEvent
    {
        public override EdenEventCompleted eventCompleted { get { return null; } }
        public override EdenEventError eventError { get { return null; } }
        public override EdenEventFrame eventFrame { get { return null; } }
        public override EdenEventDownloadConfiguration eventDownloadConfiguration { get { return this; } }
        public override EdenEventReconnect eventReconnect { get { return null; } }

        public TcpClientEve.IDownloadConfiguration downloadData { get { return m_iDownloadData; } }

        private TcpClientEve.IDownloadConfiguration m_iDownloadData = null;

        public EdenEventDownloadConfiguration(TcpClientEve.IDownloadConfiguration pDownload)
            : base(EdenEvent.EType.DownloadConfiguration)
        {
            m_iDownloadData = pDownload.Clone(); ;
        }

        public override string ToString()
        {
            return  base.ToString() + 
                    "[" + (m_iDownloadData.isEnd ? "true" : "false") + "]" +
                    "[" + m_iDownloadData.error + "]" +
                    "[" + m_iDownloadData.errorInfo + "]" +
                    "[" + m_iDownloadData.serverBytes + "]" +
                    "[" + m_iDownloadData.receivedBytes + "]" +
                    "[" + m_iDownloadData.percentage + "]" +
                    "[" + m_iDownloadData.clientFile + "]" +
                    "[" + m_iDownloadData.clientMd5File + "]" +
                    "[" + m_iDownloadData.serverMd5File + "]";
        }
    }
    public class EdenEventReconnect : EdenEvent
    {
        public override EdenEventCompleted eventCompleted { get { return null; } }
        public override EdenEventError eventError { get { return null; } }
        public override EdenEventFrame eventFrame { get { return null; } }
        public override EdenEventDownloadConfiguration eventDownloadConfiguration { get { return null; } }
        public override EdenEventReconnect eventReconnect { get { return this; } }

        public EdenEventReconnect()
            : base(EdenEvent.EType.Reconnect)
        {

        }

        public override string ToString()
        {
            return base.ToString() ;
        }
    }
}
