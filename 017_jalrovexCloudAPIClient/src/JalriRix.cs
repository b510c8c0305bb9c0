/*
 * Sends every HTTP call the client makes to the cloud API and wraps the outcome in a
 * JalriRixResponse. The API wrapper classes build a JalriRixRequest holding a path relative to
 * ServerURL and an optional JSON body. They then call the GET, POST, PUT or DELETE method here
 * with a TokenAPI whose Token goes into a Bearer Authorization header. GetJWTToken and
 * GetAccessToken exchange a credential through the "token" and "accesstoken" paths. Each method
 * blocks until the reply arrives and returns either a response with a status code or null, instead
 * of throwing.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;

namespace jalrovex.Cloud.API.Client
{
    public class JalriRix
    {
        public const string serverURL = "https://localhost:44379/api/";
        /// <summary>
        /// Every request path is joined to this base by plain string concatenation, so it must end
        /// with "/"; a path of "logger" becomes ServerURL followed by "logger". The property is
        /// static, so changing it at runtime affects all later calls.
        /// </summary>
        public static string ServerURL { get; set; } = "https://localhost:44379/api/";

        /// <summary>
        /// Sends a GET without a body and blocks on the async calls with GetAwaiter().GetResult().
        /// The protocol assignment above changes ServicePointManager for the whole process, not
        /// just this call. A null request returns null.
        /// </summary>
        public static JalriRixResponse GetRequest(JalriRixRequest request, TokenAPI authToken)
        {
            // Set the allowed protocols
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;

            JalriRixResponse response = null;

            try
            {
                if (request != null)
                {
                    string bodyresponse = "";
                    using (var httpClient = new HttpClient())
                    {
                        // authToken must not be null here. A null token throws at this line, the
                        // general catch swallows the exception, and the method returns null.
                        httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", authToken.Token);
                        var httpresponse = httpClient.GetAsync(ServerURL + request.ApiURL).GetAwaiter().GetResult();
                        // HttpClient does not throw on error statuses, so a non-200 reply still
                        // produces a response that carries its status with an empty body. The body
                        // is read only for 200.
                        if (httpresponse.StatusCode == HttpStatusCode.OK)
                        {
                            bodyresponse = httpresponse.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                        }
                        response = new JalriRixResponse()
                        {
                            ApiURL = request.ApiURL,
                            Body = bodyresponse,
                            StatusCode = httpresponse.StatusCode
                        };
                    }
                }
            }
            catch (WebException ex)
            {
                // A WebException with an attached HTTP reply keeps that reply's status code; one
                // without a reply is reported as InternalServerError with an empty body.
                var httpResponse = ex.Response as HttpWebResponse;
                if (httpResponse != null)
                {
                    response = new JalriRixResponse()
                    {
                        ApiURL = request.ApiURL,
                        Body = "",
                        StatusCode = httpResponse.StatusCode
                    };
                }
                else
                {
                    response = new JalriRixResponse()
                    {
                        ApiURL = request.ApiURL,
                        Body = "",
                        StatusCode = HttpStatusCode.InternalServerError
                    };
                }
            }
            catch (Exception ex)
            {
            }
            // Any other exception leaves response as null, so callers must treat null as a failure
            // of any kind.
            return response;
        }

        /// <summary>
        /// Follows the same flow as GetRequest but sends request.Body as UTF-8 JSON. A null request
        /// or an empty body returns null without contacting the server. A null authToken is allowed
        /// and just sends no Authorization header, which PublishMessage relies on.
        /// </summary>
        public static JalriRixResponse PostRequest(JalriRixRequest request, TokenAPI authToken)
        {
            string bodyresponse = "";

            // Set the allowed protocols
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;

            JalriRixResponse response = null;

            try
            {
                if (request != null && !String.IsNullOrEmpty(request.Body))
                {

                    using (var httpClient = new HttpClient())
                    {
                        if (authToken != null)
                        {
                            httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", authToken.Token);
                        }
                        var content = new StringContent(request.Body, Encoding.UTF8, "application/json");
                        var httpresponse = httpClient.PostAsync(ServerURL + request.ApiURL, content).GetAwaiter().GetResult();
                        if (httpresponse.StatusCode == HttpStatusCode.OK)
                        {
                            bodyresponse = httpresponse.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                        }
                        response = new JalriRixResponse()
                        {
                            ApiURL = request.ApiURL,
                            Body = bodyresponse,
                            StatusCode = httpresponse.StatusCode
                        };
                    }
                }
            }
            catch (WebException ex)
            {
                var httpResponse = ex.Response as HttpWebResponse;
                if (httpResponse != null)
                {
                    response = new JalriRixResponse()
                    {
                        ApiURL = request.ApiURL,
                        Body = "",
                        StatusCode = httpResponse.StatusCode
                    };
                }
                else
                {
                    response = new JalriRixResponse()
                    {
                        ApiURL = request.ApiURL,
                        Body = "",
                        StatusCode = HttpStatusCode.InternalServerError
                    };
                }
            }
            catch (Exception ex)
            {
            }
            return response;
        }

        /// <summary>
        /// Mirrors PostRequest with the PUT verb: the body is required, the token is optional, and
        /// only a 200 reply has its body read.
        /// </summary>
        public static JalriRixResponse PutRequest(JalriRixRequest request, TokenAPI authToken)
        {
            // Set the allowed protocols
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;

            JalriRixResponse response = null;

            try
            {
                if (request != null && !String.IsNullOrEmpty(request.Body))
                {
                    using (var httpClient = new HttpClient())
                    {
                        string bodyresponse = "";
                        if (authToken != null)
                        {
                            httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", authToken.Token);
                        }
                        var content = new StringContent(request.Body, Encoding.UTF8, "application/json");
                        var httpresponse = httpClient.PutAsync(ServerURL + request.ApiURL, content).GetAwaiter().GetResult();
                        if (httpresponse.StatusCode == HttpStatusCode.OK)
                        {
                            bodyresponse = httpresponse.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                        }
                        response = new JalriRixResponse()
                        {
                            ApiURL = request.ApiURL,
                            Body = bodyresponse,
                            StatusCode = httpresponse.StatusCode
                        };
                    }
                }
            }
            catch (WebException ex)
            {
                var httpResponse = ex.Response as HttpWebResponse;
                if (httpResponse != null)
                {
                    response = new JalriRixResponse()
                    {
                        ApiURL = request.ApiURL,
                        Body = "",
                        StatusCode = httpResponse.StatusCode
                    };
                }
                else
                {
                    response = new JalriRixResponse()
                    {
                        ApiURL = request.ApiURL,
                        Body = "",
                        StatusCode = HttpStatusCode.InternalServerError
                    };
                }
            }
            catch (Exception ex)
            {
            }
            return response;
        }

        /// <summary>
        /// Uses HttpWebRequest rather than HttpClient so that a DELETE can carry a JSON body, and
        /// an empty body returns null without sending. Unlike POST and PUT, this method requires
        /// authToken, because its Token is read unconditionally.
        /// </summary>
        public static JalriRixResponse DeleteRequest(JalriRixRequest request, TokenAPI authToken)
        {
            // Set the allowed protocols
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;

            JalriRixResponse response = null;

            try
            {
                if (request != null && !String.IsNullOrEmpty(request.Body))
                {
                    byte[] bytes = Encoding.UTF8.GetBytes(request.Body);

                    var url = ServerURL + request.ApiURL;
                    var httpWebRequest = (HttpWebRequest)WebRequest.Create(url);
                    string bodyresponse = "";
                    httpWebRequest.Method = "DELETE";
                    httpWebRequest.ContentType = "application/json";
                    // ContentLength must be the UTF-8 byte count, not the string length: a body of
                    // "é" is one character but two bytes.
                    httpWebRequest.ContentLength = bytes.Length;
                    httpWebRequest.Expect = "application/json";
                    httpWebRequest.Headers.Add("Authorization", "Bearer " + authToken.Token);

                    // The body has to be written and the stream closed before GetResponse is
                    // called, because GetResponse is what completes and sends the request.
                    Stream stream = httpWebRequest.GetRequestStream();
                    stream.Write(bytes, 0, bytes.Length);
                    stream.Close();


                    // GetResponse throws WebException for non-success statuses such as 404. Those
                    // replies reach the catch below, which keeps the status from ex.Response and
                    // leaves the body empty.
                    var httpresponse = (HttpWebResponse)httpWebRequest.GetResponse();

                    using (var responseStream = httpresponse.GetResponseStream())
                    {
                        using (var reader = new StreamReader(responseStream))
                        {
                            // Only success statuses reach this line, and their body is always
                            // read, including 2xx codes other than 200.
                            bodyresponse = reader.ReadToEnd();
                        }
                    }

                    response = new JalriRixResponse()
                    {
                        ApiURL = request.ApiURL,
                        Body = bodyresponse,
                        StatusCode = httpresponse.StatusCode
                    };
                }
            }
            catch (WebException ex)
            {
                var httpResponse = ex.Response as HttpWebResponse;
                if (httpResponse != null)
                {
                    response = new JalriRixResponse()
                    {
                        ApiURL = request.ApiURL,
                        Body = "",
                        StatusCode = httpResponse.StatusCode
                    };
                }
                else
                {
                    response = new JalriRixResponse()
                    {
                        ApiURL = request.ApiURL,
                        Body = "",
                        StatusCode = HttpStatusCode.InternalServerError
                    };
                }
            }
            catch (Exception ex)
            {
            }
            return response;
        }

        /// <summary>
        /// Derives the credential from the username and password: they are concatenated with no
        /// separator and hashed with MD5, and the hex digest is then exchanged for a token.
        /// </summary>
        public static JalriRixResponse GetJWTToken(string username, string password)
        {
            return GetJWTToken(MD5(username + password));
        }

        public static JalriRixResponse GetJWTToken(string accessToken)
        {
            JalriRixResponse response = null;
            try
            {
                if (!String.IsNullOrEmpty(accessToken))
                {
                    // Set the allowed protocols
                    ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
                    string bodyresponse = "";
                    using (var httpClient = new HttpClient())
                    {

                        // The credential itself goes in the Bearer header. The reply body is
                        // returned unparsed, so the caller extracts the token from it.
                        httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);

                        // .Result blocks like GetAwaiter().GetResult() but wraps failures in
                        // AggregateException. Either way, the general catch turns them into a null
                        // result.
                        var httpresponse = httpClient.GetAsync(ServerURL + "token").Result;
                        if (httpresponse.StatusCode == HttpStatusCode.OK)
                        {
                            bodyresponse = httpresponse.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                        }
                        response = new JalriRixResponse()
                        {
                            ApiURL = "token",
                            Body = bodyresponse,
                            StatusCode = httpresponse.StatusCode
                        };
                    }
                }
            }
            catch (Exception ex)
            {
            }
            return response;
        }
        /// <summary>
        /// Requests the "accesstoken" path with HttpWebRequest. GetResponse throws for non-success
        /// statuses and the bare catch swallows everything, so any error status, network failure or
        /// unparsable body returns null instead of a response.
        /// </summary>
        public static JalriRixResponse GetAccessToken(string accessToken)
        {
            JalriRixResponse response = null;
            try
            {
                if (!String.IsNullOrEmpty(accessToken))
                {
                    // Set the allowed protocols
                    ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;

                    //Create request for API
                    var url = ServerURL + "accesstoken";
                    var httpWebRequest = (HttpWebRequest)WebRequest.Create(url);
                    string bodyresponse = "";
                    httpWebRequest.Method = "GET";
                    httpWebRequest.Headers.Add(HttpRequestHeader.Authorization, "Bearer " + accessToken);

                    var httpresponse = (HttpWebResponse)httpWebRequest.GetResponse();
                    using (var responseStream = httpresponse.GetResponseStream())
                    {
                        using (var reader = new StreamReader(responseStream))
                        {
                            bodyresponse = reader.ReadToEnd();
                        }
                    }
                    if (!String.IsNullOrEmpty(bodyresponse))
                    {
                        // The body must be a JSON object. A JSON array or malformed text throws
                        // here, and the method returns null even though the HTTP call succeeded.
                        var jsonresponse = Newtonsoft.Json.Linq.JObject.Parse(bodyresponse);
                        if (jsonresponse != null && jsonresponse.ContainsKey("token"))
                        {
                            var serverToken = jsonresponse["token"].ToString();
                        }
                    }

                    response = new JalriRixResponse()
                    {
                        ApiURL = "accesstoken",
                        Body = bodyresponse,
                        StatusCode = httpresponse.StatusCode
                    };
                }
            }
            catch
            {
            }
            return response;
        }

        /// <summary>
        /// Hashes the ASCII bytes of input and returns the 16-byte digest as 32 uppercase hex
        /// characters. BitConverter.ToString gives pairs like "9E-10-7D", and removing the dashes
        /// leaves "9E107D". ASCII encoding turns each non-ASCII character into '?', so two inputs
        /// that differ only in such characters hash alike.
        /// </summary>
        public static string MD5(string input)
        {
            // Use input string to calculate MD5 hash
            using (System.Security.Cryptography.MD5 md5 = System.Security.Cryptography.MD5.Create())
            {
                return BitConverter.ToString(md5.ComputeHash(System.Text.Encoding.ASCII.GetBytes(input))).Replace("-", string.Empty);
            }
        }
    }

    /// <summary>
    /// Describes one call. ApiURL is relative to JalriRix.ServerURL, and Body holds the JSON
    /// payload, which POST, PUT and DELETE require to be non-empty. TimeStamp records the local
    /// creation time and cannot be changed.
    /// </summary>
    public class JalriRixRequest
    {
        public string ApiURL { set; get; } = "";
        public string Body { set; get; }
        public DateTime TimeStamp { get; } = DateTime.Now;
    }

    public class JalriRixResponse
    {
        public string ApiURL { set; get; } = "";
        public string Body { set; get; }
        public DateTime TimeStamp { get; } = DateTime.Now;

        /// <summary>
        /// The default is InternalServerError, so a response built without an explicit status reads
        /// as a failure.
        /// </summary>
        public HttpStatusCode StatusCode { set; get; } = HttpStatusCode.InternalServerError;
    }
}
