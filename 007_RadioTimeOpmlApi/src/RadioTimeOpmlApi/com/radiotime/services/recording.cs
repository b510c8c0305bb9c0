namespace RadioTimeOpmlApi.com.radiotime.services
{
	using System.Xml.Serialization;

	[System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.1586.0")]
	[System.SerializableAttribute()]
	[System.Diagnostics.DebuggerStepThroughAttribute()]
	[System.ComponentModel.DesignerCategoryAttribute("code")]
	[System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://services.radiotime.com/radiotime/")]
	public class Recording : WebServiceObject
	{

		private int recordingIdField;

		private int recordingScheduleIdField;

		private int recorderIdField;

		private string startDateField;

		private int durationField;

		private RecordingType typeField;

		private int percentCompleteField;

		private RecordingStatusType statusField;

		private bool topicsAvailableField;

		private Stream introductionField;

		private RecordingTarget targetField;

		private RecordingSource[] sourcesField;

		private RecordingConfiguration configurationField;

		public int RecordingId
		{
			get
			{
				return this.recordingIdField;
			}
			set
			{
				this.recordingIdField = value;
			}
		}

		public int RecordingScheduleId
		{
			get
			{
				return this.recordingScheduleIdField;
			}
			set
			{
				this.recordingScheduleIdField = value;
			}
		}

		public int RecorderId
		{
			get
			{
				return this.recorderIdField;
			}
			set
			{
				this.recorderIdField = value;
			}
		}

		public string StartDate
		{
			get
			{
				return this.startDateField;
			}
			set
			{
				this.startDateField = value;
			}
		}

		public int Duration
		{
			get
			{
				return this.durationField;
			}
			set
			{
				this.durationField = value;
			}
		}

		public RecordingType Type
		{
			get
			{
				return this.typeField;
			}
			set
			{
				this.typeField = value;
			}
		}

		public int PercentComplete
		{
			get
			{
				return this.percentCompleteField;
			}
			set
			{
				this.percentCompleteField = value;
			}
		}

		public RecordingStatusType Status
		{
			get
			{
				return this.statusField;
			}
			set
			{
				this.statusField = value;
			}
		}

		public bool TopicsAvailable
		{
			get
			{
				return this.topicsAvailableField;
			}
			set
			{
				this.topicsAvailableField = value;
			}
		}

		public Stream Introduction
		{
			get
			{
				return this.introductionField;
			}
			set
			{
				this.introductionField = value;
			}
		}

		public RecordingTarget Target
		{
			get
			{
				return this.targetField;
			}
			set
			{
				this.targetField = value;
			}
		}

		public RecordingSource[] Sources
		{
			get
			{
				return this.sourcesField;
			}
			set
			{
				this.sourcesField = value;
			}
		}

		public RecordingConfiguration Configuration
		{
			get
			{
				return this.configurationField;
			}
			set
			{
				this.configurationField = value;
			}
		}
	}
}
