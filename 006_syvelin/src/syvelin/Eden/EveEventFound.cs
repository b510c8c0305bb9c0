/*
 * Event of kind Found describing one reply to a discovery search as four strings: address, type,
 * license ID and server name. EveSearch builds one for each reply when its event queue is enabled.
 */
namespace syvelin.Eden
{
    public class EveEventFound : EveEvent
    {
        public override EveEventCompleted eventCompleted { get => null; }
        public override EveEventError eventError { get => null; }
        public override EveEventFrame eventFrame { get => null; }
        public override EveEventDownloadConfiguration eventDownloadConfiguration { get => null; }
        public override EveEventReconnect eventReconnect { get => null; }
        public override EveEventFound eventFound { get => this; }

        /// <summary>
        /// The fields start as empty strings, but the constructor assigns its arguments as given,
        /// so a null argument leaves the property null.
        /// </summary>
        private string m_address = "";
        private string m_type = "";
        private string m_licenseID = "";
        private string m_serverName = "";

        public string address { get => m_address; }
        public string type { get => m_type; }
        public string licenseID { get => m_licenseID; }
        public string serverName { get => m_serverName; }

        public EveEventFound(string strAddress, string strType, string strLicenseID, string strServerName) : base(EveEvent.EType.Found)
        {
            m_address = strAddress;
            m_type = strType;
            m_licenseID = strLicenseID;
            m_serverName = strServerName;
        }

        public override string ToString()
        {
            return base.ToString() + "[" + m_address + "][" + m_type + "]][" + m_licenseID + "][" + m_serverName + "]";
        }
    }
}
