namespace RadioTimeOpmlApi.com.radiotime.services
{
	using System.Xml.Serialization;

	[System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.1586.0")]
	[System.SerializableAttribute()]
	[System.Diagnostics.DebuggerStepThroughAttribute()]
	[System.ComponentModel.DesignerCategoryAttribute("code")]
	[System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://services.radiotime.com/radiotime/")]
	public class Stream : WebServiceObject
	{

		private int streamIdField;

		private int stationIdField;

		private string urlField;

		private double reliabilityField;

		private int bandwidthField;

		private string familyField;

		private string providerField;

		private string codecField;

		private string protocolField;

		private StreamMediaType mediaTypeField;

		private StreamType typeField;

		private string iconField;

		private bool manualField;

		public int StreamId
		{
			get
			{
				return this.streamIdField;
			}
			set
			{
				this.streamIdField = value;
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

		public string Url
		{
			get
			{
				return this.urlField;
			}
			set
			{
				this.urlField = value;
			}
		}

		public double Reliability
		{
			get
			{
				return this.reliabilityField;
			}
			set
			{
				this.reliabilityField = value;
			}
		}

		public int Bandwidth
		{
			get
			{
				return this.bandwidthField;
			}
			set
			{
				this.bandwidthField = value;
			}
		}

		public string Family
		{
			get
			{
				return this.familyField;
			}
			set
			{
				this.familyField = value;
			}
		}

		public string Provider
		{
			get
			{
				return this.providerField;
			}
			set
			{
				this.providerField = value;
			}
		}

		public string Codec
		{
			get
			{
				return this.codecField;
			}
			set
			{
				this.codecField = value;
			}
		}

		public string Protocol
		{
			get
			{
				return this.protocolField;
			}
			set
			{
				this.protocolField = value;
			}
		}

		public StreamMediaType MediaType
		{
			get
			{
				return this.mediaTypeField;
			}
			set
			{
				this.mediaTypeField = value;
			}
		}

		public StreamType Type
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

		public string Icon
		{
			get
			{
				return this.iconField;
			}
			set
			{
				this.iconField = value;
			}
		}

		public bool Manual
		{
			get
			{
				return this.manualField;
			}
			set
			{
				this.manualField = value;
			}
		}
	}
}
