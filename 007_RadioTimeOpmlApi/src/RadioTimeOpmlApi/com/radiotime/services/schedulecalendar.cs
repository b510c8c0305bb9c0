namespace RadioTimeOpmlApi.com.radiotime.services
{
	using System.Xml.Serialization;

	[System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.1586.0")]
	[System.SerializableAttribute()]
	[System.Diagnostics.DebuggerStepThroughAttribute()]
	[System.ComponentModel.DesignerCategoryAttribute("code")]
	[System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://services.radiotime.com/radiotime/")]
	public class ScheduleCalendar : WebServiceObject
	{

		private string scheduleStartField;

		private string scheduleEndField;

		private string localStartTimeField;

		private string adjustedStartTimeField;

		private int durationField;

		private int timeZoneField;

		private Recurrence recurrenceField;

		public string ScheduleStart
		{
			get
			{
				return this.scheduleStartField;
			}
			set
			{
				this.scheduleStartField = value;
			}
		}

		public string ScheduleEnd
		{
			get
			{
				return this.scheduleEndField;
			}
			set
			{
				this.scheduleEndField = value;
			}
		}

		public string LocalStartTime
		{
			get
			{
				return this.localStartTimeField;
			}
			set
			{
				this.localStartTimeField = value;
			}
		}

		public string AdjustedStartTime
		{
			get
			{
				return this.adjustedStartTimeField;
			}
			set
			{
				this.adjustedStartTimeField = value;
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

		public int TimeZone
		{
			get
			{
				return this.timeZoneField;
			}
			set
			{
				this.timeZoneField = value;
			}
		}

		public Recurrence Recurrence
		{
			get
			{
				return this.recurrenceField;
			}
			set
			{
				this.recurrenceField = value;
			}
		}
	}
}
