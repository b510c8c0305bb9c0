/*
 * Holds one user record under the JSON key names the users endpoint uses, plus static methods that
 * call that endpoint through JalriRix. Every call builds a JalriRixRequest with a relative ApiURL
 * and a body, returns early when the token or its Token string is missing, then sends GET, PUT,
 * POST or DELETE. Reads deserialize the response body and return null when anything is absent or
 * unparsable, while writes return true only on HTTP 200. The helper methods download the full list
 * through GetUsers and filter it locally.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace jalrovex.Cloud.API.Client
{
    public class UserAPI
    {
        

        [JsonProperty(PropertyName = "UUID")]
        public string UUID { get; set; }
        [JsonProperty(PropertyName = "firstName")]
        public string FirstName { get; set; }
        [JsonProperty(PropertyName = "lastName")]
        public string LastName { get; set; }
        [JsonProperty(PropertyName = "email")]
        public string Email { get; set; }
        /// <summary>
        /// GetUserByMD5 matches its argument against this field by exact string equality, and
        /// ToJSON sends it in every write body.
        /// </summary>
        [JsonProperty(PropertyName = "password")]
        public string Password { get; set; }
        [JsonProperty(PropertyName = "subID")]
        public int SubID { get; set; }        
        [JsonProperty(PropertyName = "descriptionTags")]
        public string DescriptionTags { get; set; }
        [JsonProperty(PropertyName = "apiType")]
        public EAPIType APIType { get; set; }
  
        /// <summary>
        /// Starts as an empty list so a new user serializes an empty array instead of null.
        /// </summary>
        [JsonProperty(PropertyName = "linkedAccounts")]
        public List<LinkedAccountAPI> LinkedAccounts { get; set; } = new List<LinkedAccountAPI>();
        /// <summary>
        /// Excluded from ToJSON and FromJSON, and nothing in this class assigns it.
        /// </summary>
        [JsonIgnore]
        public ResponseAPI Response { get; set; }

        #region CRUD

        /// <summary>
        /// Get a list of all users
        /// </summary>
        /// <param name="token">The admin token obtained by authenticating the API</param>
        /// <returns>A list of UserAPIs</returns>
        public static List<UserAPI> GetUsers(TokenAPI token)
        {
            JalriRixRequest request = new JalriRixRequest();
            request.ApiURL = "users";
            request.Body = "";
            // A missing token or an empty Token string returns null before any request is sent.
            if (token == null || string.IsNullOrEmpty(token.Token)){ return null; }

            // This call sits outside the try, so an exception it throws reaches the caller; only
            // parsing failures below are turned into null.
            JalriRixResponse response = JalriRix.GetRequest(request, token);
            try
            {
                if (response != null && !string.IsNullOrEmpty(response.Body))
                {
                    return UserAPI.UsersFromJSON(response.Body);                    
                }
                else
                {
                    return null;
                }

            }
            catch (Exception)
            {
                // Malformed JSON ends here, so null covers a missing token, no response, an empty
                // body and a parse failure alike.
                return null;
            }
        }
        public static UserAPI GetUser(TokenAPI token, string UUID)
        {            
            // A null or empty UUID returns null at once; otherwise it is appended as is, so UUID
            // abc requests users/abc.
            if (!string.IsNullOrEmpty(UUID))
            {
                JalriRixRequest request = new JalriRixRequest();
                request.ApiURL = "users/" + UUID;
                request.Body = "";
                if (token == null || string.IsNullOrEmpty(token.Token)) { return null; }

                JalriRixResponse response = JalriRix.GetRequest(request, token);
                try
                {

                    if (response != null && !string.IsNullOrEmpty(response.Body))
                    {
                        return UserAPI.FromJSON(response.Body);
                    }
                    else
                    {
                        return null;
                    }

                }
                catch (Exception)
                {
                    return null;
                }
            }
            else
            {
                return null;
            }
            
        }

        public static UserAPI GetUserBySubID(TokenAPI token, int subID)
        {
            // Zero is accepted and negatives return null; subID 42 requests users/subid/42.
            if(subID >= 0)
            {
                JalriRixRequest request = new JalriRixRequest();
                request.ApiURL = "users/subid/" + subID.ToString();
                request.Body = "";
                if (token == null || string.IsNullOrEmpty(token.Token)) { return null; }

                JalriRixResponse response = JalriRix.GetRequest(request, token);
                try
                {

                    if (response != null && !string.IsNullOrEmpty(response.Body))
                    {
                        return UserAPI.FromJSON(response.Body);
                    }
                    else
                    {
                        return null;
                    }

                }
                catch (Exception)
                {
                    return null;
                }
            }
            else
            {
                return null;
            }
            
        }

        public static bool AddUser(TokenAPI token, UserAPI user)
        {
            if(user != null)
            {
                JalriRixRequest request = new JalriRixRequest();
                request.ApiURL = "users";
                request.Body = user.ToJSON();
                if (token == null || string.IsNullOrEmpty(token.Token)) { return false; }

                // A new user is sent with PUT to users, and any status other than 200, including
                // 201, gives false.
                JalriRixResponse response = JalriRix.PutRequest(request, token);
                return (response != null && response.StatusCode == System.Net.HttpStatusCode.OK);
            }
            else
            {
                return false;
            }
            
        }

        public static bool UpdateUser(TokenAPI token, string UUID, UserAPI newUser)
        {
            if (newUser != null)
            {
                JalriRixRequest request = new JalriRixRequest();
                // UUID is not checked, and a null UUID concatenates as empty, giving users/.
                request.ApiURL = "users/"+UUID;
                request.Body = newUser.ToJSON();
                if (token == null || string.IsNullOrEmpty(token.Token)) { return false; }

                JalriRixResponse response = JalriRix.PostRequest(request, token);                
                return (response != null && response.StatusCode == System.Net.HttpStatusCode.OK);
            }
            else
            {
                return false;
            }

        }

        public static bool DeleteUser(TokenAPI token, UserAPI user)
        {
            if (user != null)
            {
                JalriRixRequest request = new JalriRixRequest();
                request.ApiURL = "users";
                request.Body = user.ToJSON();
                if (token == null || string.IsNullOrEmpty(token.Token)) { return false; }

                // Deletion sends the whole serialized user as the DELETE body to users, not its
                // UUID in the path.
                JalriRixResponse response = JalriRix.DeleteRequest(request, token);
                return (response != null && response.StatusCode == System.Net.HttpStatusCode.OK);
            }
            else
            {
                return false;
            }

        }
        
        #endregion
        #region Helpers

        public static bool CheckEmail(TokenAPI token, string email)
        {
            // Load users from API
            List<UserAPI> users = UserAPI.GetUsers(token);
            // Email match uses ordinal, case-sensitive string equality, so a stored a@x does not
            // block A@x; a failed load returns false, the same as an address already in use.
            if(users != null && ( (users.Where(x=> x.Email == email)).Count()==0 ) )
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        public static UserAPI GetUserByMD5(TokenAPI token, string MD5)
        {
            // Load users from API
            List<UserAPI> users = UserAPI.GetUsers(token);
            if(users != null)
            {
                try
                {
                    // First throws when no Password matches, and the catch turns that into null;
                    // with several matches the earliest in the list wins.
                    UserAPI user = (users.Where(x => x.Password == MD5)).First();
                    return user;
                }
                catch (Exception)
                {
                    return null;
                }
                                
            }
            else
            {
                return null;
            }
        }

        #endregion
        #region JSON

        public static UserAPI FromJSON(string json)
        {
            // Malformed input throws; the GetUser methods catch that, but direct callers must
            // handle it themselves.
            return JsonConvert.DeserializeObject<UserAPI>(json);
        }
        public static List<UserAPI> UsersFromJSON(string json)
        {
            // Expects a JSON array; an object body makes this throw.
            return JsonConvert.DeserializeObject<List<UserAPI>>(json);
        }
        public string ToJSON()
        {
            // Writes every property except Response under its JsonProperty name, with enums as
            // integers unless the default settings change that.
            return JsonConvert.SerializeObject(this);

        }

        #endregion
    }


    
}
