namespace RadioTimeOpmlApi.com.radiotime.services
{
	using System.Xml.Serialization;

	[System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.1586.0")]
	[System.SerializableAttribute()]
	[System.Diagnostics.DebuggerStepThroughAttribute()]
	[System.ComponentModel.DesignerCategoryAttribute("code")]
	[System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://services.radiotime.com/radiotime/")]
	public class ListeningOption : WebServiceObject
	{

		private ScheduleCalendar scheduleField;

		private StationListing stationField;

		private Broadcast[] broadcastsField;

		private Stream[] streamsField;

		private bool isStreamField;

		private bool isBroadcastField;

		private bool isLocalField;

		public ScheduleCalendar Schedule
		{
			get
			{
				return this.scheduleField;
			}
			set
			{
				this.scheduleField = value;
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

		public Broadcast[] Broadcasts
		{
			get
			{
				return this.broadcastsField;
			}
			set
			{
				this.broadcastsField = value;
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

		public bool IsLocal
		{
			get
			{
				return this.isLocalField;
			}
			set
			{
				this.isLocalField = value;
			}
		}
	}
}
