namespace RadioTimeOpmlApi.com.radiotime.services
{
	using System.Xml.Serialization;

	[System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.1586.0")]
	[System.SerializableAttribute()]
	[System.Diagnostics.DebuggerStepThroughAttribute()]
	[System.ComponentModel.DesignerCategoryAttribute("code")]
	[System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://services.radiotime.com/radiotime/")]
	public class RecordingTarget : WebServiceObject
	{

		private int stationIdField;

		private int programIdField;

		private int scheduleIdField;

		private int topicIdField;

		private string streamUrlField;

		private string frequencyField;

		private BroadcastBandType bandField;

		private StationListing stationField;

		private ProgramListing programField;

		private TopicListing topicField;

		public int StationId
		{
			get
			{
				return this.stationIdField;
			}
			set
			{
				this.stationIdField = value;
			}
		}

		public int ProgramId
		{
			get
			{
				return this.programIdField;
			}
			set
			{
				this.programIdField = value;
			}
		}

		public int ScheduleId
		{
			get
			{
				return this.scheduleIdField;
			}
			set
			{
				this.scheduleIdField = value;
			}
		}

		public int TopicId
		{
			get
			{
				return this.topicIdField;
			}
			set
			{
				this.topicIdField = value;
			}
		}

		public string StreamUrl
		{
			get
			{
				return this.streamUrlField;
			}
			set
			{
				this.streamUrlField = value;
			}
		}

		public string Frequency
		{
			get
			{
				return this.frequencyField;
			}
			set
			{
				this.frequencyField = value;
			}
		}

		public BroadcastBandType Band
		{
			get
			{
				return this.bandField;
			}
			set
			{
				this.bandField = value;
			}
		}

		public StationListing Station
		{
			get
			{
				return this.stationField;
			}
			set
			{
				this.stationField = value;
			}
		}

		public ProgramListing Program
		{
			get
			{
				return this.programField;
			}
			set
			{
				this.programField = value;
			}
		}

		public TopicListing Topic
		{
			get
			{
				return this.topicField;
			}
			set
			{
				this.topicField = value;
			}
		}
	}
}
