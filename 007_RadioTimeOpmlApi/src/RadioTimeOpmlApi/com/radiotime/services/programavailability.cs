namespace RadioTimeOpmlApi.com.radiotime.services
{
	using System.Xml.Serialization;

	[System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.1586.0")]
	[System.SerializableAttribute()]
	[System.Diagnostics.DebuggerStepThroughAttribute()]
	[System.ComponentModel.DesignerCategoryAttribute("code")]
	[System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://services.radiotime.com/radiotime/")]
	public class ProgramAvailability
	{

		private Availability programField;

		private Availability topicField;

		public Availability Program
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

		public Availability Topic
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

	[System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.1586.0")]
	[System.SerializableAttribute()]
	[System.Diagnostics.DebuggerStepThroughAttribute()]
	[System.ComponentModel.DesignerCategoryAttribute("code")]
	[System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://services.radiotime.com/radiotime/")]
	public class Availability : WebServiceObject
	{

		private bool isLiveNowField;

		private AvailabilityStatusType playableField;

		private AvailabilityStatusType recordableField;

		public bool IsLiveNow
		{
			get
			{
				return this.isLiveNowField;
			}
			set
			{
				this.isLiveNowField = value;
			}
		}

		public AvailabilityStatusType Playable
		{
			get
			{
				return this.playableField;
			}
			set
			{
				this.playableField = value;
			}
		}

		public AvailabilityStatusType Recordable
		{
			get
			{
				return this.recordableField;
			}
			set
			{
				this.recordableField = value;
			}
		}
	}
}
