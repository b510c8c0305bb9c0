using System.Xml.Serialization;

namespace RadioTimeOpmlApi.com.radiotime.services
{
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.1586.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(FeedbackAddRequest))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(TuneRequest))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(StationNowPlayingListGetRequest))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(StationRatingUpdateRequest))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(StationGetRequest))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(StationLineupGetRequest))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(SearchByProximityRequest))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(SearchByQueryRequest))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(SearchByCategoryRequest))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(CategoryGetByCategoryRequest))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(CategoryGetByTypeRequest))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(RecorderUpdateRequest))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(RecorderGetRequest))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(RecorderActionGetRequest))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(RecordingConfigurationUpdateRequest))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(RecordingStatusUpdateRequest))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(RecordingTopicGetRequest))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(RecordingGetRequest))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(RecordingScheduleGetRequest))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(RecordingScheduleCancelRequest))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(RecordingScheduleRequest))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(CandidateScheduleGetRequest))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(ChannelGetRequest))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(ProgramAvailabilityListGetRequest))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(StationAvailabilityListGetRequest))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(ProgramRatingUpdateRequest))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(ProgramListeningOptionGetRequest))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(ProgramTopicGetRequest))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(ProgramGetRequest))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(FavoritePresetSetRequest))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(FavoriteMoveRequest))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(FavoriteFolderUpdateRequest))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(FavoriteFolderRenameRequest))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(FavoriteFolderAddRequest))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(FavoriteStationLineupGetRequest))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(FavoriteFolderRequest))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(DomainGetRequest))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(AccountUserUpdateListenFilterRequest))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(AccountUserUpdateTimeZoneRequest))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(AccountUserUpdateLocationRequest))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(AccountUserUpdateEmailRequest))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(AccountUserUpdateNameRequest))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(AccountUserAddRequest))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(AccountActivateRequest))]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://services.radiotime.com/radiotime/")]
    public class WebServiceRequest {
        
        private Identification identificationField;
        
        private Settings settingsField;
        
        private Tracking trackingField;

        public Identification Identification
        {
            get { return this.identificationField; }
            set { this.identificationField = value; }
        }

        public Settings Settings
        {
            get { return this.settingsField; }
            set { this.settingsField = value; }
        }

        public Tracking Tracking
        {
            get { return this.trackingField; }
            set { this.trackingField = value; }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.1586.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://services.radiotime.com/radiotime/")]
    public class Identification {
        
        private string partnerIdField;

        private string partnerKeyField;

        private string userNameField;

        private string passwordKeyField;

        private string deviceClassField;

        private string deviceModelField;

        private string deviceSerialField;

        private string deviceRevisionField;

        public string PartnerId {
            get { return this.partnerIdField; }
            set { this.partnerIdField = value; }
        }

        public string PartnerKey {
            get { return this.partnerKeyField; }
            set { this.partnerKeyField = value; }
        }

        public string UserName {
            get { return this.userNameField; }
            set { this.userNameField = value; }
        }

        public string PasswordKey {
            get { return this.passwordKeyField; }
            set { this.passwordKeyField = value; }
        }

        public string DeviceClass
        {
            get { return this.deviceClassField; }
            set { this.deviceClassField = value; }
        }

        public string DeviceModel
        {
            get { return this.deviceModelField; }
            set { this.deviceModelField = value; }
        }

        public string DeviceSerial
        {
            get { return this.deviceSerialField; }
            set { this.deviceSerialField = value; }
        }

        public string DeviceRevision
        {
            get { return this.deviceRevisionField; }
            set { this.deviceRevisionField = value; }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.1586.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://services.radiotime.com/radiotime/")]
    public class Message {
        
        private string nameField;
        
        private string message1Field;

        public string Name {
            get { return this.nameField; }
            set { this.nameField = value; }
        }

        [System.Xml.Serialization.XmlElementAttribute("Message")]
        public string Message1 {
            get { return this.message1Field; }
            set { this.message1Field = value; }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.1586.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://services.radiotime.com/radiotime/")]
    public class Diagnostics {
        
        private string processorField;
        
        private int processingTimeField;
        
        private string serverTimeField;

        public string Processor {
            get { return this.processorField; }
            set { this.processorField = value; }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int ProcessingTime {
            get { return this.processingTimeField; }
            set { this.processingTimeField = value; }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string ServerTime {
            get { return this.serverTimeField; }
            set { this.serverTimeField = value; }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.1586.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://services.radiotime.com/radiotime/")]
    public class Version {
        
        private string buildField;
        
        private string tokenField;
        
        private string idField;

        public string Build
        {
            get { return this.buildField; }
            set { this.buildField = value; }
        }

        public string Token
        {
            get { return this.tokenField; }
            set { this.tokenField = value; }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string id
        {
            get { return this.idField; }
            set { this.idField = value; }
        }
    }
}
