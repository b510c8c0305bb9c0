using System;
using Logic.Components.EVE;
using Newtonsoft.Json;

namespace GarvoTix.Objects.Components
{
    /// <summary>
    /// Week calendar read by the AreaLightController: a parameter of the WeekCalendar plug-in, whose
    /// customData "weekData" holds 168 characters, one per hour from Monday 00:00, "0" meaning off.
    /// </summary>
    public class WeekCalendar
    {
        public EVEParameter component;

        public WeekCalendar(EVEParameter c)
        {
            component = c;
        }

        public bool getState(DateTime d)
        {
            dynamic data = JsonConvert.DeserializeObject(component.customData);
            string settimana = (string)data["weekData"];
            int ora = (((int)d.DayOfWeek + 6) % 7) * 24 + d.Hour;
            return settimana.Substring(ora, 1) != "0";
        }
    }
}
