/// <summary>
/// Summary description for msRadioModel
/// </summary>
public class msRadioModel
{

    private string _name = "";
    private string _url = "";
    private string _iconURL = "";
    private bool _isStreamingURL = false;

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
    /// JSON is built by hand, and the three strings go through JsonEscape. isStreamingURL is
    /// written as a quoted string from bool.ToString, so it appears as "True" or "False" rather
    /// than a JSON boolean.
    /// </summary>
    public override string ToString()
    {
        return "{\"name\":\"" + JsonEscape(_name) + "\",\"url\":\"" + JsonEscape(_url) + "\",\"iconURL\":\"" + JsonEscape(_iconURL) + "\" , \"isStreamingURL\" : \"" + _isStreamingURL.ToString() + "\"}";
    }

    private static string JsonEscape(string s)
    {
        if (s == null) return "";
        var sb = new System.Text.StringBuilder(s.Length);
        foreach (char c in s)
        {
            if (c == '"' || c == '\\') sb.Append('\\').Append(c);
            else if (c < ' ') sb.Append("\\u").Append(((int)c).ToString("x4"));
            else sb.Append(c);
        }
        return sb.ToString();
    }
}
