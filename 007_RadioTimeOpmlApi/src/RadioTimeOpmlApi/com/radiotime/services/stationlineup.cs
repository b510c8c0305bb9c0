namespace RadioTimeOpmlApi.com.radiotime.services
{
	using System.Xml.Serialization;

	[System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.1586.0")]
	[System.SerializableAttribute()]
	[System.Diagnostics.DebuggerStepThroughAttribute()]
	[System.ComponentModel.DesignerCategoryAttribute("code")]
	[System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://services.radiotime.com/radiotime/")]
	public class StationLineup : WebServiceObject
	{

		private StationListing stationField;

		private ProgramBroadcast[] programsField;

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

		public ProgramBroadcast[] Programs
		{
			get
			{
				return this.programsField;
			}
			set
			{
				this.programsField = value;
			}
		}
	}
}
