/// <summary>
/// command EVECommands
/// </summary>
public class EVEUPnPCommand
{
    /// <summary>
    /// Both defaults are replaced in the constructor, which is the only constructor, so they hold
    /// only during construction.
    /// </summary>
    private string _command = "";
    private EEVEComponentType _componentType = EEVEComponentType.Unknown;

    /// <summary>
    /// Constructor
    /// </summary>
    public EVEUPnPCommand(string command , EEVEComponentType componentType)
    {
        // Values are stored as given with no null check; both properties stay writable afterwards,
        // so a command can be retargeted later.
        _command = command;
        _componentType = componentType;
    }

    /// <summary>
    /// command
    /// </summary>
    public string command
    {
        set { _command = value; }
        get { return _command; }
    }

    /// <summary>
    /// componentType
    /// </summary>
    public EEVEComponentType componentType
    {
        set { _componentType = value; }
        get { return _componentType; }
    }
}
