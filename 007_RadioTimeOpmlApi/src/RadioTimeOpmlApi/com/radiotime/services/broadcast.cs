namespace RadioTimeOpmlApi.com.radiotime.services
{
	using System.Xml.Serialization;

	[System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.1586.0")]
	[System.SerializableAttribute()]
	[System.Diagnostics.DebuggerStepThroughAttribute()]
	[System.ComponentModel.DesignerCategoryAttribute("code")]
	[System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://services.radiotime.com/radiotime/")]
	public class Broadcast : WebServiceObject
	{

		private string frequencyField;

		private int powerField;

		private int strengthField;

		private BroadcastBandType bandTypeField;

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

		public int Power
		{
			get
			{
				return this.powerField;
			}
			set
			{
				this.powerField = value;
			}
		}

		public int Strength
		{
			get
			{
				return this.strengthField;
			}
			set
			{
				this.strengthField = value;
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
	}
}
