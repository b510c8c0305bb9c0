namespace jalrovex.booked
{
    public enum EmsBookedAttributeCategoryID
    {
        Reservation = 1,
        Resource = 4,
        ResourceType = 5,
        User = 2,
        Unknown = -1
    }
    public enum EmsBookedAttributeType
    {
        Checkbox = 4,
        MultiLine = 2,
        SelectList = 3,
        SingleLine = 1,
        Unknown = -1
    }
    public enum EmsMonthlyType
    {
        dayOfMonth,
        dayOfWeek,
        Null
    }
    public enum EmsRecurrenceRuleType
    {
        daily,
        monthly,
        none,
        weekly,
        yearly
    }
    public enum EmsReminderIntervalType
    {
        hours,
        minutes,
        days,
        unknown
    }
}
