/*
 * Every 1000 ms, pushes the current local date, date-time or time as text to its EVEInfo
 * component, choosing the format from type. configure only starts the timer, so the first value
 * appears after one second. A type other than "date", "datetime" or "time" publishes nothing.
 */
using System;
using System.Timers;
using GarvoTix;
using Logic.Components.EVE;

namespace TodayDate
{
  public class widgetFunction
  {
      public int updateTime = -1;
      public EVEInfo mainComponent;
      public TodayDate_Plugin.TodayDate_Base baseObject;
      public String type;
      System.Timers.Timer refresh= new System.Timers.Timer(1000);
      public void configure()
      {
        refresh.Elapsed +=refresh_Elapsed;
        refresh.Start();
      }

     void refresh_Elapsed(Object sender=null, ElapsedEventArgs e = null)
     {
      TimeZone localZone = TimeZone.CurrentTimeZone;
      TimeZone z =  TimeZone.CurrentTimeZone;
      DateTime cdt = z.ToLocalTime(DateTime.Now);
      if (type=="date")
      ((Component)mainComponent).updateValue(cdt.Date.ToString("dd/MM/yyy"), true);
      if (type=="datetime")
        ((Component)mainComponent).updateValue(cdt.ToString(), true);
      // "time" uses the 24-hour "HH:mm:ss" pattern, while "datetime" uses the culture's default
      // DateTime format.
      if (type=="time")
      ((Component)mainComponent).updateValue(cdt.ToString("HH:mm:ss"), true);
     }

  }
}
