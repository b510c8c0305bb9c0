/*
 * Represents a user identity record on the cloud API and wraps the calls that create, read, update
 * and disable it. Each static method checks its input and the token, builds a JalriRixRequest with
 * a path under "jalrovexID" and a JSON body from ToJSON, and sends it through JalriRix. Only HTTP
 * 200 counts as success. Deleting reuses the read and update paths: the record is fetched, marked
 * disabled and posted back.
 */
using Newtonsoft.Json;
using System.Net;

namespace jalrovex.Cloud.API.Client
{
    public class ILEVIAIDApi
    {
        /// <summary>
        /// The string fields default to empty, so a freshly built record serializes with "" rather
        /// than null. The type defaults to UNKNOWN and the record starts enabled.
        /// </summary>
        [JsonProperty("UUID")]       public string UUID { set; get; } = "";
        [JsonProperty("firstName")]  public string FirstName { set; get; } = "";
        [JsonProperty("lastName")]   public string LastName { set; get; } = "";
        [JsonProperty("email")]      public string Email { set; get; } = "";
        [JsonProperty("phone")]      public string Phone { set; get; } = "";
        [JsonProperty("jalrovexID")]   public string ILEVIAID { set; get; } = "";

        [JsonProperty("jalrovexIDType")] public EJalrovexIDType ILEVIAIDType { set; get; } = EJalrovexIDType.UNKNOWN;

        [JsonProperty("isEnable")] public bool ISEnable { set; get; } = true;

        public static ILEVIAIDApi FromJSON(string json) => JsonConvert.DeserializeObject<ILEVIAIDApi>(json);

        public string ToJSON() => JsonConvert.SerializeObject(this);

        /// <summary>
        /// Creates a record with a PUT and deserializes the 200 response body into
        /// ILEVIAIDApiAddResponse. A null record, a missing token, a failed call or any other
        /// status returns null.
        /// </summary>
        public static ILEVIAIDApiAddResponse AddILEVIAID(TokenAPI token, ILEVIAIDApi jalrovexID)
        {
            if(jalrovexID != null)
            {
                var request = new JalriRixRequest()
                {
                    ApiURL = "jalrovexID",
                    Body = jalrovexID.ToJSON(),
                };
                if (token == null || string.IsNullOrEmpty(token.Token))
                {
                    return null;
                }
                var response = JalriRix.PutRequest(request, token);
                if (response != null && response.StatusCode == HttpStatusCode.OK)
                {
                    return JsonConvert.DeserializeObject<ILEVIAIDApiAddResponse>(response.Body);
                }
                return null;
            }
            return null;
        }

        public static bool UpdateILEVIAID(TokenAPI token, string UUID, ILEVIAIDApi newILEVIAID)
        {            
            if (newILEVIAID != null)
            {
                var request = new JalriRixRequest()
                {
                    ApiURL = $"jalrovexID/{UUID}",
                    Body = newILEVIAID.ToJSON(),
                };
                if (token == null || string.IsNullOrEmpty(token.Token))
                {
                    return false;
                }
                // Updates go out as a POST to the record's UUID path, and only a 200 status counts
                // as success.
                var response = JalriRix.PostRequest(request, token);
                return response != null && response.StatusCode == HttpStatusCode.OK;
            }
            return false;
        }

        public static bool DeleteILEVIAID(TokenAPI token, string UUID)
        {
            if (!string.IsNullOrEmpty(UUID))
            {
                var request = new JalriRixRequest()
                {
                    ApiURL = $"jalrovexID/{UUID}"
                };
                // Nothing is sent with the DELETE verb. The current record is read first, its
                // ISEnable flag is cleared, and the whole record is posted back to the same path,
                // so a UUID that cannot be read returns false.
                var ILEVIAIDObj = GetILEVIAID(token, UUID);
                if (token == null || string.IsNullOrEmpty(token.Token) || ILEVIAIDObj == null)
                {
                    return false;
                }
                ILEVIAIDObj.ISEnable = false;
                request.Body = ILEVIAIDObj.ToJSON();
                var response = JalriRix.PostRequest(request, token);
                return response != null && response.StatusCode == HttpStatusCode.OK;
            }
            return false;
        }

        public static ILEVIAIDApi GetILEVIAID(TokenAPI token, string uuid)
        {
            if (!string.IsNullOrEmpty(uuid))
            {
                var request = new JalriRixRequest()
                {
                    ApiURL = $"jalrovexID/{uuid}"
                };
                if (token == null || string.IsNullOrEmpty(token.Token))
                {
                    return null;
                }
                var response = JalriRix.GetRequest(request, token);
                if (response != null)
                {
                    // Any non-200 status gives null. A 200 body that is not valid JSON makes
                    // FromJSON throw to the caller, because no try block surrounds this call.
                    if (response.StatusCode == HttpStatusCode.OK)
                    {
                        return FromJSON(response.Body);
                    }
                    return null;
                }
                return null;
            }
            return null;
        }

        /// <summary>
        /// This class has no JsonProperty names, so Newtonsoft.Json matches the response keys to
        /// Successfully and CodeID by name, ignoring case.
        /// </summary>
        public class ILEVIAIDApiAddResponse
        {
            public bool Successfully { set; get; }
            public string CodeID { get; set; } = "";
        }
    }
}
