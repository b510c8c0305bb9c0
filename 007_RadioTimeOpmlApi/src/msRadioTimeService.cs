/*
 * Turns a RadioTime OPML URL into a list of radio entries. Search fetches the URL through
 * RadioTimeOpmlApi.RadioTime and maps each outline to an msRadioModel. When the URL path is
 * /Tune.ashx it also downloads the body and appends one entry flagged as a stream. GetStreamingURL
 * returns a URL's response body unchanged.
 */
using System;
using System.Net;
using System.IO;
using System.Collections.Generic;

class msRadioTimeService
{
    public static List<msRadioModel> Search(string name)
    {
        List<msRadioModel> searchResult = new List<msRadioModel>();

        bool isStreamingContent = false;

        // An empty name falls back to the configured startup URL; if that is also empty, uri stays
        // null and the result is not treated as a stream.
        if (String.IsNullOrEmpty(name))
        {
            RadioTimeOpmlApi.RadioTimeSetting settings = new RadioTimeOpmlApi.RadioTimeSetting();
            name = settings.StartupUrl;
        }

        Uri uri = null;

        if (!String.IsNullOrEmpty(name))
        {
            // A relative or malformed name makes new Uri throw, and Search does not catch that
            // exception.
            uri = new Uri(name);

            // Matching is exact and case-sensitive on the path alone, so any URL whose path is
            // /Tune.ashx counts as a stream whatever its query string. Any other path leaves the
            // flag false.
            switch (uri.LocalPath)
            {
                case "/Index.aspx":
                    isStreamingContent = false;
                    break;
                case "/Tune.ashx":
                    isStreamingContent = true;
                    break;
                case "/Browse.ashx":
                    isStreamingContent = false;
                    break;
            }
        }

        // MP3 and WMA formats are enabled before GetData runs.
        RadioTimeOpmlApi.RadioTime radiotime = new RadioTimeOpmlApi.RadioTime();
        radiotime.Settings.Mp3 = true;
        radiotime.Settings.Wma = true;

        radiotime.GetData(name);

        string topLevelMsg = "";

        // Outlines are added in body order with isStreamingURL false; the stream entry, if any,
        // comes after them.
        foreach (RadioTimeOpmlApi.RadioTimeOutline item in radiotime.Body)
        {
            searchResult.Add(new msRadioModel(item.Text, item.Url, item.Image));
        }

        // the selected element is a streaming URL
        if (isStreamingContent)
        {
            // Network or read failures are only written to the console, and the list is returned
            // without the stream entry.
            try
            {
                WebRequest httpWebRequest_RawContentsOfRadioMediaLocations = WebRequest.Create(name);

                using (WebResponse httpWebResponse_RawContentsOfRadioMediaLocations = httpWebRequest_RawContentsOfRadioMediaLocations.GetResponse())
                {
                    using (Stream httpWebStream_RawContentsOfRadioMediaLocations = httpWebResponse_RawContentsOfRadioMediaLocations.GetResponseStream())
                    {
                        using (StreamReader reader = new StreamReader(httpWebStream_RawContentsOfRadioMediaLocations))
                        {
                            string rawContents = reader.ReadToEnd();
                            
                            // Splitting on both CRLF and LF handles either line ending. The first
                            // non-empty line that does not contain ".pls" is taken. If every line contains
                            // it, rawContents stays as the whole body. An empty body gives "".
                            string[] urls = rawContents.Split(new string[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries); 

                            foreach (string url in urls)
                            {
                                if (!url.Contains(".pls"))
                                {
                                    rawContents = url;
                                    break;
                                }
                            }
                   
                            // The stream entry has an empty name and icon and is the only entry
                            // with isStreamingURL true.
                            searchResult.Add(new msRadioModel("", rawContents, "",true));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }

        return searchResult;
    }

    // returns the streaming URL from the URL in the radiotime list
    public static string GetStreamingURL(string radioURL)
    {
        // Unlike Search, no line is picked from the body; the whole body is returned, and request
        // failures propagate to the caller.
        string streamingURL = "";

        WebRequest httpWebRequest_RawContentsOfRadioMediaLocations = WebRequest.Create(radioURL);

        using (WebResponse httpWebResponse_RawContentsOfRadioMediaLocations = httpWebRequest_RawContentsOfRadioMediaLocations.GetResponse())
        {
            using (Stream httpWebStream_RawContentsOfRadioMediaLocations = httpWebResponse_RawContentsOfRadioMediaLocations.GetResponseStream())
            {
                using (StreamReader reader = new StreamReader(httpWebStream_RawContentsOfRadioMediaLocations))
                {
                    streamingURL = reader.ReadToEnd();
                }
            }
        }

        return streamingURL;
    }
}
