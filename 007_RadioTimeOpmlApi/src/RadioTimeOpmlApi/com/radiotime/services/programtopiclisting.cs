namespace RadioTimeOpmlApi.com.radiotime.services
{
	using System.Xml.Serialization;

	[System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.1586.0")]
	[System.SerializableAttribute()]
	[System.Diagnostics.DebuggerStepThroughAttribute()]
	[System.ComponentModel.DesignerCategoryAttribute("code")]
	[System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://services.radiotime.com/radiotime/")]
	public class ProgramTopicListing : WebServiceObject
	{

		private ProgramListing programField;

		private TopicListing[] topicsField;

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
	}
}
