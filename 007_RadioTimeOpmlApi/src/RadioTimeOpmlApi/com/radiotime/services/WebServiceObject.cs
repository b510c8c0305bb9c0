using System;

namespace RadioTimeOpmlApi.com.radiotime.services
{
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.1586.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(TunerResponseXmlView))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(SearchCategory))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(MimeHandler))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(Recorder))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(RecorderAction))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(RecordingTrack))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(RecordingConfiguration))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(RecordingSource))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(Recording))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(RecordingTarget))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(RecordingSchedule))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(Channel))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(Broadcast))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(Recurrence))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(ScheduleCalendar))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(ListeningOption))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(ProgramTopicListing))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(StationLineup))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(TopicListing))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(ProgramBroadcast))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(StationBroadcast))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(SearchResult))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(ProgramListing))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(Availability))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(Stream))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(StationListing))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(FavoriteFolder))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(Affiliate))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(StateProvince))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(Genre))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(Language))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(Skin))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(TimeZone))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(ListenFilter))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(DisplaySettings))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(Country))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(Location))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(User))]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://services.radiotime.com/radiotime/")]
    public abstract class WebServiceObject
    {
        
        private Customization[] customizationsField;

        public Customization[] Customizations
        {
            get { return this.customizationsField; }
            set { this.customizationsField = value; }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.1586.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://services.radiotime.com/radiotime/")]
    public class Customization
    {
        
        private string keyField;
        
        private string valueField;

        public string Key
        {
            get { return this.keyField; }
            set { this.keyField = value; }
        }

        public string Value
        {
            get { return this.valueField; }
            set { this.valueField = value; }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.1586.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://services.radiotime.com/radiotime/")]
    public class SearchCategory : WebServiceObject
    {
        
        private int categoryIdField;
        
        private int parentIdField;
        
        private string nameField;
        
        private SearchCategoryType typeField;

        public int CategoryId
        {
            get { return this.categoryIdField; }
            set { this.categoryIdField = value; }
        }

        public int ParentId
        {
            get { return this.parentIdField; }
            set { this.parentIdField = value; }
        }

        public string Name
        {
            get { return this.nameField; }
            set { this.nameField = value; }
        }

        public SearchCategoryType Type
        {
            get { return this.typeField; }
            set { this.typeField = value; }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.1586.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://services.radiotime.com/radiotime/")]
    public class MimeHandler : WebServiceObject {

        private string mimeNameField;

        private string versionField;

        private string playerField;

        public string MimeName
        {
            get { return this.mimeNameField; }
            set { this.mimeNameField = value; }
        }

        public string Version
        {
            get { return this.versionField; }
            set { this.versionField = value; }
        }

        public string Player
        {
            get { return this.playerField; }
            set { this.playerField = value; }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.1586.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://services.radiotime.com/radiotime/")]
    public class Recorder : WebServiceObject
    {
        
        private int recorderIdField;
        
        private string recorderNameField;
        
        private string operatingSystemField;
        
        private string recorderVersionField;
        
        private int platformMemoryField;
        
        private BroadcastBandType supportedBandsField;
        
        private StreamMediaType supportedStreamsField;
        
        private RecordingConfiguration configurationField;

        public int RecorderId
        {
            get { return this.recorderIdField; }
            set { this.recorderIdField = value; }
        }

        public string RecorderName
        {
            get { return this.recorderNameField; }
            set { this.recorderNameField = value; }
        }

        public string OperatingSystem
        {
            get { return this.operatingSystemField; }
            set { this.operatingSystemField = value; }
        }

        public string RecorderVersion
        {
            get { return this.recorderVersionField; }
            set { this.recorderVersionField = value; }
        }

        public int PlatformMemory
        {
            get { return this.platformMemoryField; }
            set { this.platformMemoryField = value; }
        }

        public BroadcastBandType SupportedBands
        {
            get { return this.supportedBandsField; }
            set { this.supportedBandsField = value; }
        }

        public StreamMediaType SupportedStreams
        {
            get { return this.supportedStreamsField; }
            set { this.supportedStreamsField = value; }
        }

        public RecordingConfiguration Configuration
        {
            get { return this.configurationField; }
            set { this.configurationField = value; }
        }
    }
}
