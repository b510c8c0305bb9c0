using System;

/// <summary>
/// The mailbox owner's answer to an appointment and when it was given.
/// </summary>
public class msResponseStatus
{
    public msEResponseStatus Response { get; set; } = msEResponseStatus.Unknown;
    public DateTimeOffset Time { get; set; }
}
