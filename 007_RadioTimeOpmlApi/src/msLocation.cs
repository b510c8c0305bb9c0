/// <summary>
/// Where an appointment takes place, as the calendar service reports it (a room or resource name).
/// </summary>
public class msLocation
{
    public string DisplayName { get; set; } = "";
}
