/*
 * Turns a controlled parameter off a set number of minutes after it is switched on.
 * TimedSwitch_Base fills the public fields and then calls configure, which subscribes to the
 * parameter's changes. The minutes come from timefield, or from timecomponent when timefield is
 * zero or not a number. Switching the parameter off stops the timer.
 */
using System;
using GarvoTix.Components;
using GarvoTix;
using Logic.Components.EVE;

namespace TimedSwitch
{
 public class widgetFunction 
 {

   /// <summary>
   /// One timer per widget is reused; every change event stops it before any restart.
   /// </summary>
   System.Timers.Timer stopTimer = new System.Timers.Timer();

   public EVEInfo mainComponent;

   public TimedSwitch_Plugin.TimedSwitch_Base baseObject;

   // Components to control
   public EVEParameter componentToControl;

   // timer from component
   public string timefield;
   public EVEParameter timecomponent;
   private int minutes = 0;
   // Timer configure
   public void configure()
    {
     // stop if component to control are null
     if (this.componentToControl == null) 
     return;
 
     if (componentToControl!= null) 
      {
         // Add function Change to component
         componentToControl.Change += new GarvoTix.Component.ChangingHandler(ComponentToControl_Change);
      }
    }

   void ComponentToControl_Change(object sender, ComponentChangeEventArgs ca)
    {

     var isOn = ca.comp.getValueAsBoolean();

     if (isOn)
     {
      stopTimer.Stop();

      int minInt;


      // A failed parse leaves minInt at 0, which triggers the fallback to timecomponent.
      Int32.TryParse(timefield, out minInt);

      if (minInt == 0)
      {
       if (timecomponent != null)
       {
        minInt = timecomponent.getValueAsInt();
       }

      }

      // With zero minutes from both sources, no timer runs and the parameter stays on. Example:
      // timefield "5" gives an interval of 5*60*1000 = 300000 ms.
      if (minInt != 0)
       {  
         // Removing the handler before adding it keeps exactly one handler across repeated "on"
         // events.
         stopTimer.Elapsed -= StopTimer_Elapsed;
         stopTimer.Elapsed += StopTimer_Elapsed;
         stopTimer.Interval = minInt * 60 * 1000;
         stopTimer.Start();
         
         baseObject.EVEdebug("Timer " + minInt.ToString() + " [m] started: " + this.componentToControl.parameterName, null);
       }
    }
    
    else
    {
      stopTimer.Stop();

      baseObject.EVEdebug("Timer Stop: " + this.componentToControl.parameterName, null);
    }
  }

    /// <summary>
    /// System.Timers raises Elapsed on a thread-pool thread, so the update below runs off the
    /// caller's thread.
    /// </summary>
    private void StopTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
    {
      baseObject.EVEdebug("Stop by timer elapsed: " + this.componentToControl.parameterName, null);
      // set to false
      this.componentToControl.updateValue(false);
    }
  }
}
