/*
 * Delays an alarm: when the real parameter changes to true a timer starts, and the view parameter
 * becomes true only if the timer elapses first. A change to false stops the timer and clears the
 * view at once. baseObject must be assigned before the first change, since both handlers log
 * through it.
 */
using GarvoTix;
using Logic;
using Logic.Components.EVE;
using LogicServer.Plugins.Brivivik;
using LogicServer.Plugins.Brivivik.Classi;

namespace LogicServer.Plugins.Brivivik.Classi
{
    public class Allarme
    {
       
        EVEParameter _real;
        EVEParameter _view;
        public CyroVo.Brivivik_Base baseObject;

        System.Timers.Timer Error_timer = new System.Timers.Timer();

        public Allarme(EVEParameter realcomponent, EVEParameter viewcomponent, int delay)
        {
            _real = realcomponent;
            // With a null real parameter, no change handler is attached and the alarm never
            // triggers.
            if (_real != null)
            {
                _real.Change += new Component.ChangingHandler(Modbus_Error_Change);
            }
            _view = viewcomponent;
            Error_timer.Elapsed += new System.Timers.ElapsedEventHandler(Error_Slow_fill_timer_Elapsed);
            // delay is in seconds, so 5 gives 5000 ms; the Elapsed handler stops the timer, so it
            // fires once per alarm.
            Error_timer.Interval = delay * 1000;
        }

        void Modbus_Error_Change(object sender, ComponentChangeEventArgs ca)
        {
            EVEParameter p = (EVEParameter)sender;

            if (p.getValueAsBoolean() == true)
            {
              
                baseObject.EVEdebug("Allarme su: " + _real.parameterName);
                Error_timer.Start();

            }
            else
            {
                Error_timer.Stop();
                _view.updateValue(false);
                baseObject.EVEdebug("Allarme rientrato per: " + _real.parameterName);
            }
        }

        void Error_Slow_fill_timer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            //evidenzio allarme
            baseObject.EVEdebug("Allarme evidenziato per: " + _real.parameterName);
            _view.updateValue(true);
            Error_timer.Stop();
        }
    }
}
