/// <summary>
/// Who booked an appointment: display name and mail address as the calendar service reports them.
/// </summary>
public class msOrganizer
{
    public string Name { get; set; } = "";
    public string Address { get; set; } = "";
}
