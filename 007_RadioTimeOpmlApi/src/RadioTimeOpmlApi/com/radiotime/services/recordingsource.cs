namespace RadioTimeOpmlApi.com.radiotime.services
{
	using System.Xml.Serialization;

	[System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.1586.0")]
	[System.SerializableAttribute()]
	[System.Diagnostics.DebuggerStepThroughAttribute()]
	[System.ComponentModel.DesignerCategoryAttribute("code")]
	[System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://services.radiotime.com/radiotime/")]
	public class RecordingSource : WebServiceObject
	{

		private RecordingSourceType sourceTypeField;

		private BroadcastBandType bandTypeField;

		private Stream streamField;

		private int stationIdField;

		private string frequencyField;

		public RecordingSourceType SourceType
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

		public BroadcastBandType BandType
		{
			get
			{
				return this.bandTypeField;
			}
			set
			{
				this.bandTypeField = value;
			}
		}

		public Stream Stream
		{
			get
			{
				return this.streamField;
			}
			set
			{
				this.streamField = value;
			}
		}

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
	}
}
