namespace RadioTimeOpmlApi.com.radiotime.services
{
	using System.Xml.Serialization;

	[System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.1586.0")]
	[System.SerializableAttribute()]
	[System.Diagnostics.DebuggerStepThroughAttribute()]
	[System.ComponentModel.DesignerCategoryAttribute("code")]
	[System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://services.radiotime.com/radiotime/")]
	public class TopicListing : WebServiceObject
	{

		private string titleField;

		private int topicIdField;

		private int programIdField;

		private string topicDateField;

		private string descriptionField;

		private string webUrlField;

		private string guestField;

		private Stream[] streamsField;

		private int startTimeOffsetField;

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

		public string TopicDate
		{
			get
			{
				return this.topicDateField;
			}
			set
			{
				this.topicDateField = value;
			}
		}

		public string Description
		{
			get
			{
				return this.descriptionField;
			}
			set
			{
				this.descriptionField = value;
			}
		}

		public string WebUrl
		{
			get
			{
				return this.webUrlField;
			}
			set
			{
				this.webUrlField = value;
			}
		}

		public string Guest
		{
			get
			{
				return this.guestField;
			}
			set
			{
				this.guestField = value;
			}
		}

		public Stream[] Streams
		{
			get
			{
				return this.streamsField;
			}
			set
			{
				this.streamsField = value;
			}
		}

		public int StartTimeOffset
		{
			get
			{
				return this.startTimeOffsetField;
			}
			set
			{
				this.startTimeOffsetField = value;
			}
		}
	}
}
