using System.Xml.Serialization;

namespace RadioTimeOpmlApi.com.radiotime.services
{
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.1586.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(TuneResponse))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(StationNowPlayingListGetResponse))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(StationGetResponse))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(CategoryGetResponse))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(RecorderGetResponse))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(RecorderActionGetResponse))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(RecordingTopicGetResponse))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(ScheduledRecordingResponse))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(RecordingScheduleResponse))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(ChannelGetResponse))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(ProgramAvailabilityListGetResponse))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(StationAvailabilityListGetResponse))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(ProgramListeningOptionGetResponse))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(ProgramTopicGetResponse))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(ProgramGetResponse))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(FavoriteFolderAddResponse))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(StationLineupGetResponse))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(SearchResponse))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(FavoriteFolderGetResponse))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(DomainLocationGetResponse))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(DomainAffiliateGetResponse))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(DomainStateProvinceGetResponse))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(DomainGenreGetResponse))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(DomainLanguageGetResponse))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(DomainSkinGetResponse))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(DomainTimeZoneGetResponse))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(DomainCountryGetResponse))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(AccountUserResponse))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(AccountActivateResponse))]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://services.radiotime.com/radiotime/")]
    public class WebServiceResponse {
        
        private Version versionField;
        
        private Diagnostics diagnosticsField;
        
        private Tracking trackingField;
        
        private Message[] messagesField;

        public Version Version {
            get { return this.versionField; }
            set { this.versionField = value; }
        }

        public Diagnostics Diagnostics {
            get { return this.diagnosticsField; }
            set { this.diagnosticsField = value; }
        }

        public Tracking Tracking {
            get { return this.trackingField; }
            set { this.trackingField = value; }
        }

        public Message[] Messages {
            get { return this.messagesField; }
            set { this.messagesField = value; }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.1586.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://services.radiotime.com/radiotime/")]
    public class Tracking {
        
        private string echoTextField;
        
        private string correlationIdField;

        public string EchoText {
            get { return this.echoTextField; }
            set { this.echoTextField = value; }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string CorrelationId {
            get { return this.correlationIdField; }
            set { this.correlationIdField = value; }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.1586.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://services.radiotime.com/radiotime/")]
    public class TuneResponse : WebServiceResponse {
        
        private TunerResponseXmlView tunerResponseXmlViewField;

        public TunerResponseXmlView TunerResponseXmlView {
            get { return this.tunerResponseXmlViewField; }
            set { this.tunerResponseXmlViewField = value; }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.1586.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://services.radiotime.com/radiotime/")]
    public class TunerResponseXmlView : WebServiceObject
    {
        
        private StationListing stationField;
        
        private ProgramBroadcast programField;
        
        private TopicListing topicField;
        
        private Stream[] streamsField;
        
        private Broadcast broadcastField;
        
        private bool tunableField;
        
        private bool needPlayerField;
        
        private bool localBroadcastAvailableField;
        
        private bool programAvailableSometimeField;
        
        private bool stationPlayableField;
        
        private bool listenableLiveOnOtherStationField;
        
        private bool archiveAvailableField;
        
        private StreamMediaType availableMediaField;
        
        private bool programLiveOnStationField;
        
        private StationBroadcast nextInstanceField;
        
        private ProgramBroadcast nextInstanceOnStationField;
        
        private TunerResponseXmlView programTunerResponseField;

        public StationListing Station
        {
            get { return this.stationField; }
            set { this.stationField = value; }
        }

        public ProgramBroadcast Program
        {
            get { return this.programField; }
            set { this.programField = value; }
        }

        public TopicListing Topic
        {
            get { return this.topicField; }
            set { this.topicField = value; }
        }

        public Stream[] Streams
        {
            get { return this.streamsField; }
            set { this.streamsField = value; }
        }

        public Broadcast Broadcast
        {
            get { return this.broadcastField; }
            set { this.broadcastField = value; }
        }

        public bool Tunable
        {
            get { return this.tunableField; }
            set { this.tunableField = value; }
        }

        public bool NeedPlayer
        {
            get { return this.needPlayerField; }
            set { this.needPlayerField = value; }
        }

        public bool LocalBroadcastAvailable
        {
            get { return this.localBroadcastAvailableField; }
            set { this.localBroadcastAvailableField = value; }
        }

        public bool ProgramAvailableSometime
        {
            get { return this.programAvailableSometimeField; }
            set { this.programAvailableSometimeField = value; }
        }

        public bool StationPlayable
        {
            get { return this.stationPlayableField; }
            set { this.stationPlayableField = value; }
        }

        public bool ListenableLiveOnOtherStation
        {
            get { return this.listenableLiveOnOtherStationField; }
            set { this.listenableLiveOnOtherStationField = value; }
        }

        public bool ArchiveAvailable
        {
            get { return this.archiveAvailableField; }
            set { this.archiveAvailableField = value; }
        }

        public StreamMediaType AvailableMedia
        {
            get { return this.availableMediaField; }
            set { this.availableMediaField = value; }
        }

        public bool ProgramLiveOnStation
        {
            get { return this.programLiveOnStationField; }
            set { this.programLiveOnStationField = value; }
        }

        public StationBroadcast NextInstance
        {
            get { return this.nextInstanceField; }
            set { this.nextInstanceField = value; }
        }

        public ProgramBroadcast NextInstanceOnStation
        {
            get { return this.nextInstanceOnStationField; }
            set { this.nextInstanceOnStationField = value; }
        }

        public TunerResponseXmlView ProgramTunerResponse
        {
            get { return this.programTunerResponseField; }
            set { this.programTunerResponseField = value; }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.1586.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://services.radiotime.com/radiotime/")]
    public class StationListing : WebServiceObject
    {
        
        private int stationIdField;
        
        private string stationNameField;
        
        private string callSignField;
        
        private string descriptionField;
        
        private string sloganField;
        
        private string languageField;
        
        private string webUrlField;
        
        private string cityField;
        
        private string stateField;
        
        private string countryField;
        
        private string logoField;
        
        private string bandField;
        
        private int timeZoneField;
        
        private string frequencyField;
        
        private double ratingField;
        
        private int parentStationIdField;
        
        private bool highDefinitionField;
        
        private bool isRepeaterField;
        
        private int strengthField;
        
        private bool isLocalField;
        
        private bool isFavoriteField;
        
        private int presetIdField;

        private Genre[] genresField;
        private Stream[] streamsField;
        private Availability stationAvailabilityField;

        public int StationId
        {
            get { return this.stationIdField; }
            set { this.stationIdField = value; }
        }

        public string StationName
        {
            get { return this.stationNameField; }
            set { this.stationNameField = value; }
        }

        public string CallSign
        {
            get { return this.callSignField; }
            set { this.callSignField = value; }
        }

        public string Description
        {
            get { return this.descriptionField; }
            set { this.descriptionField = value; }
        }

        public string Slogan
        {
            get { return this.sloganField; }
            set { this.sloganField = value; }
        }

        public string Language
        {
            get { return this.languageField; }
            set { this.languageField = value; }
        }

        public string WebUrl
        {
            get { return this.webUrlField; }
            set { this.webUrlField = value; }
        }

        public string City
        {
            get { return this.cityField; }
            set { this.cityField = value; }
        }

        public string State
        {
            get { return this.stateField; }
            set { this.stateField = value; }
        }

        public string Country
        {
            get { return this.countryField; }
            set { this.countryField = value; }
        }

        public string Logo
        {
            get { return this.logoField; }
            set { this.logoField = value; }
        }

        public string Band
        {
            get { return this.bandField; }
            set { this.bandField = value; }
        }

        public int TimeZone
        {
            get { return this.timeZoneField; }
            set { this.timeZoneField = value; }
        }

        public string Frequency
        {
            get { return this.frequencyField; }
            set { this.frequencyField = value; }
        }

        public double Rating
        {
            get { return this.ratingField; }
            set { this.ratingField = value; }
        }

        public int ParentStationId
        {
            get { return this.parentStationIdField; }
            set { this.parentStationIdField = value; }
        }

        public bool HighDefinition
        {
            get { return this.highDefinitionField; }
            set { this.highDefinitionField = value; }
        }

        public bool IsRepeater
        {
            get { return this.isRepeaterField; }
            set { this.isRepeaterField = value; }
        }

        public int Strength
        {
            get { return this.strengthField; }
            set { this.strengthField = value; }
        }

        public bool IsLocal
        {
            get { return this.isLocalField; }
            set { this.isLocalField = value; }
        }

        public bool IsFavorite
        {
            get { return this.isFavoriteField; }
            set { this.isFavoriteField = value; }
        }

        public int PresetId
        {
            get { return this.presetIdField; }
            set { this.presetIdField = value; }
        }

        public Genre[] Genres
        {
            get { return this.genresField; }
            set { this.genresField = value; }
        }

        public Stream[] Streams
        {
            get { return this.streamsField; }
            set { this.streamsField = value; }
        }

        public Availability StationAvailability
        {
            get { return this.stationAvailabilityField; }
            set { this.stationAvailabilityField = value; }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.1586.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://services.radiotime.com/radiotime/")]
    public class Genre : WebServiceObject
    {
        
        private string nameField;
        
        private int genreIdField;
        
        private int parentGenreIdField;

        public string Name
        {
            get { return this.nameField; }
            set { this.nameField = value; }
        }

        public int GenreId
        {
            get { return this.genreIdField; }
            set { this.genreIdField = value; }
        }

        public int ParentGenreId
        {
            get { return this.parentGenreIdField; }
            set { this.parentGenreIdField = value; }
        }
    }
}
