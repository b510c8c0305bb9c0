namespace LogicServer.Plugins.WeekTimer
{
    /// <summary>
    /// Base of the objects registered with WeekTimer_Base.Subscribe: WeekTimer_Base.sendEvents calls
    /// timerChanged with the uid of the component whose timer was set.
    /// </summary>
    public abstract class WeekTimerEventBase
    {
        public virtual void timerChanged(string componentUID)
        {
        }
    }
}
