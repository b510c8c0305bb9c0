namespace RadioTimeOpmlApi.com.radiotime.services
{
	using System.Xml.Serialization;

	[System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.1586.0")]
	[System.SerializableAttribute()]
	[System.Diagnostics.DebuggerStepThroughAttribute()]
	[System.ComponentModel.DesignerCategoryAttribute("code")]
	[System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://services.radiotime.com/radiotime/")]
	public class StationBroadcast : WebServiceObject
	{

		private StationListing stationListingField;

		private ProgramBroadcast programPlayingField;

		public StationListing StationListing
		{
			get
			{
				return this.stationListingField;
			}
			set
			{
				this.stationListingField = value;
			}
		}

		public ProgramBroadcast ProgramPlaying
		{
			get
			{
				return this.programPlayingField;
			}
			set
			{
				this.programPlayingField = value;
			}
		}
	}
}
