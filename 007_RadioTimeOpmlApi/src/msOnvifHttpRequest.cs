/*
 * Sends one HTTP request carrying an ASCII-encoded body and returns the response text. Any failure
 * is printed to the console and yields an empty string.
 */
using System;
using System.Text;
using System.Net;

internal class msOnvifHttpRequest
{
    public string Request(string method, string strRequest, string address)
    {
        string result = "";
        HttpWebRequest request = null;
        HttpWebResponse response = null;

        try
        {
            byte[] buffer = System.Text.Encoding.ASCII.GetBytes(strRequest);

            request = (HttpWebRequest)WebRequest.Create(address);
            request.Method = method.ToUpper();
            request.ContentLength = buffer.Length;

            // The body is written only when the argument is exactly "POST"; ContentLength is set
            // in every case.
            if (method.Equals("POST"))
            {
                using (var stream = request.GetRequestStream())
                {
                    stream.Write(buffer, 0, buffer.Length);
                }
            }

            response = (HttpWebResponse)request.GetResponse();
            result = new System.IO.StreamReader(response.GetResponseStream()).ReadToEnd().ToString();
        }
        catch (Exception ex)
        {
            System.Console.WriteLine(ex);
        }
        finally
        {
            request = null;
            // Disposing the response releases the underlying connection even when reading the
            // response threw.
            if (response != null)
                response.Dispose();
            response = null;

        }
        return (result);
    }
}
