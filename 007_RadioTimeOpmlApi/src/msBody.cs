/// <summary>
/// Holds an appointment's full body text and a shorter preview as two independent strings, both
/// empty rather than null until set.
/// </summary>
public class msBody
{
    private string _body = "";
    private string _bodyPreview = "";

    public string Body
    {
        get
        {
            return this._body;
        }
        set
        {
            this._body = value;
        }
    }
    public string BodyPreview
    {
        get
        {
            return this._bodyPreview;
        }
        set
        {
            this._bodyPreview = value;
        }
    }

}
