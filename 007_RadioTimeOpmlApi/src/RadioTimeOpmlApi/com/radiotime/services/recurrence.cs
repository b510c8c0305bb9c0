namespace RadioTimeOpmlApi.com.radiotime.services
{
	using System.Xml.Serialization;

	[System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.1586.0")]
	[System.SerializableAttribute()]
	[System.Diagnostics.DebuggerStepThroughAttribute()]
	[System.ComponentModel.DesignerCategoryAttribute("code")]
	[System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://services.radiotime.com/radiotime/")]
	public class Recurrence : WebServiceObject
	{

		private bool isRecurringField;

		private DaysType daysOfRecurrenceField;

		private int everyNWeeksField;

		private DaysOfMonthType daysOfMonthRecurrenceField;

		public bool IsRecurring
		{
			get
			{
				return this.isRecurringField;
			}
			set
			{
				this.isRecurringField = value;
			}
		}

		public DaysType DaysOfRecurrence
		{
			get
			{
				return this.daysOfRecurrenceField;
			}
			set
			{
				this.daysOfRecurrenceField = value;
			}
		}

		public int EveryNWeeks
		{
			get
			{
				return this.everyNWeeksField;
			}
			set
			{
				this.everyNWeeksField = value;
			}
		}

		public DaysOfMonthType DaysOfMonthRecurrence
		{
			get
			{
				return this.daysOfMonthRecurrenceField;
			}
			set
			{
				this.daysOfMonthRecurrenceField = value;
			}
		}
	}
}
