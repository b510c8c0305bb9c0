/*
 * Week-timer event handler that only holds a timer parameter; timerChanged has an empty body, so
 * changes reported to it do nothing.
 */
using System.Timers;
using Logic.Components.EVE;
using GarvoTix;
using LogicServer.Plugins.Brivivik;
using LogicServer.Plugins.WeekTimer;

namespace LogicServer.Plugins.Brivivik.Classi
{
    class TimerStagionali : WeekTimerEventBase
    {
        public EVEParameter weekTimerComponent;
      

     

        public override void timerChanged(string componentUID)
        {
            
        }
    }
}
