/// <summary>
/// Holds one attendee's address and display name as plain settable strings, which are null until
/// assigned and have no format check.
/// </summary>
public class msAttendee
{
    private string _address;
    private string _name;

    public string Address
    {
        get
        {
            return _address;
        }
        set
        {
            _address = value;
        }
    }

    public string Name
    {
        get
        {
            return _name;
        }
        set
        {
            _name = value;
        }
    }
}
