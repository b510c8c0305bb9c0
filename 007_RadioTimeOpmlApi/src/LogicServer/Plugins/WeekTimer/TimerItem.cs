using Logic.Components.EVE;

namespace LogicServer.Plugins.WeekTimer
{
    /// <summary>
    /// One event of a week timer: at hour:minutes, on the days of the mask (Monday bit 0 ... Sunday bit 6),
    /// value goes to component.
    /// </summary>
    public class TimerItem
    {
        public EVEParameter component;
        public string componentUID;
        public string value;
        public bool enabled;
        public int hour;
        public int minutes;
        public int days;
        // "HHmm", set by the widget for enabled events
        public string stringTime = "";
        // "HHmm" of the minute the widget last ran this event in
        public string lastRun = "";
    }
}
