using SoundCloud.API.Client;

class msSoundCloudService
{
    /// <summary>
    /// Returns true once DirectConnect returns. A failed connect shows up as an exception, never as
    /// false.
    /// </summary>
    public bool Init(string username, string password)
    {
        bool res = false;

        //The "Connector" class helps you keep track of Tokens
        ISoundCloudConnector connector = new SoundCloudConnector();
           
        // This gets you the SoundCloudClient object which has your token
        ISoundCloudClient client = connector.DirectConnect("clientId", "clientSecret", username, password);

        res = true;
        
        return res;
    }

}
