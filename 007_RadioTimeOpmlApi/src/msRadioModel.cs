/// <summary>
/// Summary description for msRadioModel
/// </summary>
public class msRadioModel
{

    private string _name = "";
    private string _url = "";
    private string _iconURL = "";
    private bool _isStreamingURL = false;

    /// <summary>
    /// isStreamingURL defaults to false, so listing entries do not need to pass it.
    /// </summary>
    public msRadioModel(string name, string url, string iconURL, bool isStreamingURL = false)
    {
        _name = name;
        _url = url;
        _iconURL = iconURL;
        _isStreamingURL = isStreamingURL;
    }

    public string name
    {
        get { return _name; }
    }

    public string url
    {
        get { return _url; }
    }

    public string iconURL
    {
        get { return _iconURL; }
    }

    public bool isStreamingURL
    {
        get { return _isStreamingURL; }
    }

    /// <summary>
    /// isStreamingURL is written as a quoted bool.ToString() value, "True" or "False", not as a
    /// JSON boolean.
    /// </summary>
    public override string ToString()
    {
        return "{\"name\":\"" + _name + "\",\"url\":\"" + _url + "\",\"iconURL\":\"" + _iconURL + "\" , \"isStreamingURL\" : \"" + _isStreamingURL.ToString() + "\"}";
    }
}
