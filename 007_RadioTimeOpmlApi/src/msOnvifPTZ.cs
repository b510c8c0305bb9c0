internal class msOnvifPTZ
{
    private string _header = "";
    private string _address = "";
    private msOnvifHttpRequest _httpRequest = new msOnvifHttpRequest();

    public msOnvifPTZ(string header, string ip)
    {
        this._header = header;
        this._address = "http://" + ip + "/onvif/ptz";
    }

    public void ContinuousMove(EmsPTZDirection direction)
    {

        // Pan is x and tilt is y, positive towards the right and up.
        switch (direction)
        {
            case EmsPTZDirection.Down:
                _httpRequest.Request("POST", this._header + "<ns1:Body><ns0:ContinuousMove><ns0:ProfileToken>Profile_1</ns0:ProfileToken><ns0:Velocity><ns2:PanTilt x='0.0' y='-1.0'/></ns0:Velocity></ns0:ContinuousMove></ns1:Body></SOAP-ENV:Envelope>", this._address);

                break;
            case EmsPTZDirection.Left:
                _httpRequest.Request("POST", this._header + "<ns1:Body><ns0:ContinuousMove><ns0:ProfileToken>Profile_1</ns0:ProfileToken><ns0:Velocity><ns2:PanTilt x='-1.0' y='0.0'/></ns0:Velocity></ns0:ContinuousMove></ns1:Body></SOAP-ENV:Envelope>", this._address);
                break;
            case EmsPTZDirection.Right:
                _httpRequest.Request("POST", this._header + "<ns1:Body><ns0:ContinuousMove><ns0:ProfileToken>Profile_1</ns0:ProfileToken><ns0:Velocity><ns2:PanTilt x='1.0' y='0.0'/></ns0:Velocity></ns0:ContinuousMove></ns1:Body></SOAP-ENV:Envelope>", this._address);
                break;
            case EmsPTZDirection.Up:

                _httpRequest.Request("POST", this._header + "<ns1:Body><ns0:ContinuousMove><ns0:ProfileToken>Profile_1</ns0:ProfileToken><ns0:Velocity><ns2:PanTilt x='0.0' y='1.0'/></ns0:Velocity></ns0:ContinuousMove></ns1:Body></SOAP-ENV:Envelope>", this._address);
                break;
            // Any other direction sends no request.
            default:
                break;
        }
    }

    public void StopMove()
    {
        // Ends the motion started by ContinuousMove or Zoom for the same profile.
        _httpRequest.Request("POST", this._header + "<ns1:Body><ns0:Stop><ns0:ProfileToken>Profile_1</ns0:ProfileToken></ns0:Stop></ns1:Body></SOAP-ENV:Envelope>", this._address);
    }

    public void Zoom(int zoom)
    {

        // Only -1, 0 and 1 are sent: -1 and 1 start zooming out or in at full speed, and 0 sends a
        // zero zoom velocity. Any other value does nothing.
        if ((zoom >= -1) && (zoom <= 1))
        {
            // Pan and tilt are sent as zero so that the zoom command does not also move the
            // camera.
            _httpRequest.Request("POST", this._header + "<ns1:Body><ns0:ContinuousMove><ns0:ProfileToken>Profile_1</ns0:ProfileToken><ns0:Velocity> <ns2:PanTilt x='0' y='0'/>" + "<ns2:Zoom x='" + zoom.ToString() + "'/></ns0:Velocity></ns0:ContinuousMove></ns1:Body></SOAP-ENV:Envelope>", this._address);
        }
    }

    public string GetConfiguration()
    {
        string response = _httpRequest.Request("POST", this._header + "<ns1:Body><ns0:GetConfigurations/></ns1:Body></SOAP-ENV:Envelope>", this._address);

        return response;
    }


}
