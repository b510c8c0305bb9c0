namespace RoomBooking
{
    public enum ECalendarServiceType
    {
        Google,
        Exchange,
        MicrosoftGraph,
        BookedScheduler,
        Unknown,

    }
}
