/*
 * Fetches a single image over HTTP from the URL kept in imagepath. Any user info embedded in that
 * URL is turned into a Basic Authorization header. getImage is the entry point: it calls
 * DownloadData, which uses GetUsername and GetPassword to split the user info and returns the
 * response body as bytes.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using GarvoTix;
using IPCameraImage_Plugin;
using System.Net;
using System.IO;
using Renci.SshNet;
using System.Runtime.CompilerServices;

namespace IPCameraImage
{
    public class widgetFunction : IDisposable
    {
        public IPCameraImage_Base baseObject;
        public Logic.Components.EVE.EVEInfo mainComponent;
        public string imagepath;



        public void Dispose()
        {
        }

        public void configure()
        {

        }

        /// <summary>
        /// The final response URL reported by DownloadData is received here but not used.
        /// </summary>
        public byte[] getImage()
        {    
            string user;


            return DownloadData(imagepath, out user);
        }


        /// <summary>
        /// Takes the part of the user info before the first colon: "admin:pw" gives "admin".
        /// </summary>
        public string GetUsername(Uri uri)
        {
            if (uri == null || string.IsNullOrWhiteSpace(uri.UserInfo))
                return string.Empty;

            var split = uri.UserInfo.Split(':');
            return split.Length > 0 ? split[0] : string.Empty;
        }

        public string GetPassword(Uri uri)
        {
            if (uri == null || string.IsNullOrWhiteSpace(uri.UserInfo))
                return string.Empty;

            var split = uri.UserInfo.Split(':');
            // Takes the second colon-separated piece only: "admin:pw" gives "pw", while
            // "admin:a:b" gives just "a".
            return split.Length > 1 ? split[1] : string.Empty;
        }


        byte[] DownloadData(string Url, out string responseUrl)
        {
            byte[] buff = new byte[0];
            try
            {
                var request = WebRequest.Create(Url);
                var uri = new Uri(Url);
                string serverUsername = GetUsername(uri);
                string serverPassword = GetPassword(uri);

                // The header value is Base64 of "user:password" encoded as ISO-8859-1.
                string credentials = Convert.ToBase64String(
                    System.Text.Encoding.GetEncoding("ISO-8859-1").GetBytes(serverUsername + ":" + serverPassword));
                request.Headers.Add("Authorization", "Basic " + credentials);
                using (var response = request.GetResponse())
                using (var stream = response.GetResponseStream())
                {

                // ResponseUri is the address that actually answered, which can differ from Url
                // after a redirect.
                responseUrl = response.ResponseUri.ToString();

                var buffer = new byte[1024];
                var total = (int)response.ContentLength;
                var memStream = new MemoryStream();

                // Reads in chunks of 1024 bytes until Read returns 0, which marks the end of the
                // stream.
                while (true)
                {
                    int size = stream.Read(buffer, 0, buffer.Length);
                    if (size == 0)
                    {
                        break;
                    }
                    memStream.Write(buffer, 0, size);
                }

                buff = memStream.ToArray();

                stream.Close();
                memStream.Close();
                }
            }
            catch
            {
                // Any exception, whether from a malformed URL, a network error or an HTTP error
                // status, yields an empty array and an empty response URL instead of propagating.
                responseUrl = string.Empty;
                return new byte[0];
            }

            return buff;
        }
    }
}
