using System;
using System.Timers;
using GarvoTix;
using Mono.Data.Sqlite;
using Logic.Components;
using Logic.Components.EVE;

namespace WeekCalendar
{
	/// <summary>
	/// One widget per calendar component. The timer fires every minute but acts only at minute 0.
	/// </summary>
	public class widgetFunction : WidgetBase , IDisposable
	{
		
		public WeekCalendar_Plugin.WeekCalendar_Base baseObject;
		public EVESwitch change;
		public string calendarioSettimanale;
		private Timer hour = new Timer();
		public void Dispose()
		{
			hour.Dispose();
		}
		public void configure ()
		{
			hour.Interval = 60000;
			hour.Elapsed += new ElapsedEventHandler (hour_Elapsed);
			hour.Start ();
		}
		void hour_Elapsed(object sender, ElapsedEventArgs e)
		{
			DateTime n=DateTime.Now;
			if(n.Minute==0) //se il minuto = 0
			{
				int d=(int)n.DayOfWeek;
				// DayOfWeek counts Sunday as 0, so this shift makes Monday 0 and Sunday 6. For
				// example, Wednesday 14:00 gives d=2 and index 2*24+14=62.
				d=(d+6)%7;
				int h = n.Hour;  //prendo l'ora
				int oraSettimanale = (d*24) + h;
				string z = calendarioSettimanale.Substring(oraSettimanale,1); //vedo il valore della casella nel calendario settimanale per l'ora corrente
				Console.WriteLine(z);
				
				// The output changes only when a switch is linked. "0" means off and any other
				// character means on.
				if(change != null) //se non ho un segnalatore collegato non faccio niente
				{
					if(z=="0") //se in calendario è abilitata la regola spengo
					{
						mainComponent.updateValue("OFF");
						change.updateValue("FALSE");
					}
					else  //altrimenti la accendo 
					{
						mainComponent.updateValue("ON");	
						change.updateValue("TRUE");
					}
				} 

			}
		}
	}

}	
