namespace RadioTimeOpmlApi.com.radiotime.services
{
	using System.Xml.Serialization;

	[System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.1586.0")]
	[System.SerializableAttribute()]
	[System.Diagnostics.DebuggerStepThroughAttribute()]
	[System.ComponentModel.DesignerCategoryAttribute("code")]
	[System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://services.radiotime.com/radiotime/")]
	public class ProgramBroadcast : WebServiceObject
	{

		private ProgramListing programField;

		private int scheduleIdField;

		private TopicListing[] topicsField;

		private string startField;

		private int durationField;

		private int remainingField;

		private bool isStreamField;

		private bool isBroadcastField;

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

		public TopicListing[] Topics
		{
			get
			{
				return this.topicsField;
			}
			set
			{
				this.topicsField = value;
			}
		}

		public string Start
		{
			get
			{
				return this.startField;
			}
			set
			{
				this.startField = value;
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

		public int Remaining
		{
			get
			{
				return this.remainingField;
			}
			set
			{
				this.remainingField = value;
			}
		}

		public bool IsStream
		{
			get
			{
				return this.isStreamField;
			}
			set
			{
				this.isStreamField = value;
			}
		}

		public bool IsBroadcast
		{
			get
			{
				return this.isBroadcastField;
			}
			set
			{
				this.isBroadcastField = value;
			}
		}
	}
}
