/*
 * Holds public references to the components of one climate widget: an on/off switch, temperature
 * info, thermostat, mode, fan speed, vane positions, season, weekly timed thermostat, working
 * status and speed, and on/off scenes; configure wires nothing.
 */
using Logic.Components;
using Logic.Components.EVE;

namespace Clima
{
    public class widgetFunction
    {
        public EVEInfo mainComponent;
        public EVEParameter source;
        public Clima_Plugin.Clima_Base baseObject;

        public EVESwitch onoff;

        public EVEInfo temperature;
        public EVEThermo thermostat;
        public EVEByte mode;
        public EVEByte fanspeed;
        public EVEByte hvanepos;
        public EVEByte vvanepos;

        public EVEByte season;
        public EVEThermoChronoWeek timedthermostat;

        public EVESwitch workingstatus;
        public EVEInfo workingspeed;

        public EVEVRScene on;
        public EVEVRScene off;



        public void configure()
        {

        }
    }
}
