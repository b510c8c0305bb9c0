/// <summary>
/// How an appointment repeats: the pattern (type and interval) and the kind of range it runs over.
/// </summary>
public class msPatternedRecurrence
{
    public msERecurrenceType Type { get; set; } = msERecurrenceType.Unknown;
    public int Interval { get; set; } = 0;
    public msERepeatRecurrenceType RangeType { get; set; } = msERepeatRecurrenceType.Unknown;
}
