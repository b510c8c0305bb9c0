namespace RadioTimeOpmlApi.com.radiotime.services
{
	using System.Xml.Serialization;

	[System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.1586.0")]
	[System.SerializableAttribute()]
	[System.Diagnostics.DebuggerStepThroughAttribute()]
	[System.ComponentModel.DesignerCategoryAttribute("code")]
	[System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://services.radiotime.com/radiotime/")]
	public class RecordingSchedule : WebServiceObject
	{

		private int recordingScheduleIdField;

		private int recorderIdField;

		private int userIdField;

		private bool onDemandField;

		private bool isRecurringField;

		private DaysType recurDaysField;

		private RecordingType recordingTypeField;

		private TimeSelectionType timeSelectionTypeField;

		private SourceSelectionType sourceTypeField;

		private string startTimeField;

		private int durationField;

		private string fileNameField;

		private string artistField;

		private string albumField;

		private string titleField;

		private string genreField;

		private RecordingSaveCycleType saveCycleField;

		private RecordingTarget targetField;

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

		public int UserId
		{
			get
			{
				return this.userIdField;
			}
			set
			{
				this.userIdField = value;
			}
		}

		public bool OnDemand
		{
			get
			{
				return this.onDemandField;
			}
			set
			{
				this.onDemandField = value;
			}
		}

		public bool IsRecurring
		{
			get
			{
				return this.isRecurringField;
			}
			set
			{
				this.isRecurringField = value;
			}
		}

		public DaysType RecurDays
		{
			get
			{
				return this.recurDaysField;
			}
			set
			{
				this.recurDaysField = value;
			}
		}

		public RecordingType RecordingType
		{
			get
			{
				return this.recordingTypeField;
			}
			set
			{
				this.recordingTypeField = value;
			}
		}

		public TimeSelectionType TimeSelectionType
		{
			get
			{
				return this.timeSelectionTypeField;
			}
			set
			{
				this.timeSelectionTypeField = value;
			}
		}

		public SourceSelectionType SourceType
		{
			get
			{
				return this.sourceTypeField;
			}
			set
			{
				this.sourceTypeField = value;
			}
		}

		public string StartTime
		{
			get
			{
				return this.startTimeField;
			}
			set
			{
				this.startTimeField = value;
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

		public string FileName
		{
			get
			{
				return this.fileNameField;
			}
			set
			{
				this.fileNameField = value;
			}
		}

		public string Artist
		{
			get
			{
				return this.artistField;
			}
			set
			{
				this.artistField = value;
			}
		}

		public string Album
		{
			get
			{
				return this.albumField;
			}
			set
			{
				this.albumField = value;
			}
		}

		public string Title
		{
			get
			{
				return this.titleField;
			}
			set
			{
				this.titleField = value;
			}
		}

		public string Genre
		{
			get
			{
				return this.genreField;
			}
			set
			{
				this.genreField = value;
			}
		}

		public RecordingSaveCycleType SaveCycle
		{
			get
			{
				return this.saveCycleField;
			}
			set
			{
				this.saveCycleField = value;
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
	}
}
