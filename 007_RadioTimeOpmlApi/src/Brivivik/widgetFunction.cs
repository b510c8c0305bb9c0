/*
 * Groups the controls of one climate unit into public fields: a power switch, a temperature
 * reading, a thermostat, byte settings for mode, fan speed, vane positions and season, a weekly
 * timed thermostat, working status and speed, and on and off scenes.
 */
using Logic.Components.EVE;
using CyroVo;
using Brivivik;

namespace Brivivik {
    public class widgetFunction
    {
        public EVEInfo            mainComponent;
        public EVEParameter       source;
        public Brivivik_Base        baseObject;
        public EVESwitch          onoff;
        public EVEInfo            temperature;
        public EVEThermo          thermostat;
        public EVEByte            mode;
        public EVEByte            fanspeed;
        public EVEByte            hvanepos;
        public EVEByte            vvanepos;
        public EVEByte            season;
        public EVEThermoChronoWeek timedthermostat;
        public EVESwitch          workingstatus;
        public EVEInfo            workingspeed;
        public EVEVRScene         on;
        public EVEVRScene         off;

        /// <summary>
        /// The body is empty, so calling this leaves every field as the caller set it.
        /// </summary>
        public void configure()
        {
        }
    }
}
