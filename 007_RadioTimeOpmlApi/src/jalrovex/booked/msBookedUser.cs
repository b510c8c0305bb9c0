namespace jalrovex.booked
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// One user as the booking service returns it (GET /Users/ and /Users/{id}). Fields keep their
    /// default when the key is missing or null.
    /// </summary>
    public class msBookedUser
    {
        private string _id = string.Empty;
        public string Id { get { return _id; } }

        private string _userName = string.Empty;
        public string UserName { get { return _userName; } }

        private string _firstName = string.Empty;
        public string FirstName { get { return _firstName; } }

        private string _lastName = string.Empty;
        public string LastName { get { return _lastName; } }

        private string _emailAddress = string.Empty;
        public string EmailAddress { get { return _emailAddress; } }

        public msBookedUser(Dictionary<string, object> json)
        {
            Parse(json);
        }

        private void Parse(Dictionary<string, object> json)
        {
            if (json != null)
            {
                try
                {
                    if (json.ContainsKey("id") && json["id"] != null)
                    {
                        _id = json["id"].ToString();
                    }

                    if (json.ContainsKey("userName") && json["userName"] != null)
                    {
                        _userName = json["userName"].ToString();
                    }

                    if (json.ContainsKey("firstName") && json["firstName"] != null)
                    {
                        _firstName = json["firstName"].ToString();
                    }

                    if (json.ContainsKey("lastName") && json["lastName"] != null)
                    {
                        _lastName = json["lastName"].ToString();
                    }

                    if (json.ContainsKey("emailAddress") && json["emailAddress"] != null)
                    {
                        _emailAddress = json["emailAddress"].ToString();
                    }
                }
                catch (Exception e)
                {
                    if (msUtility.debugMode)
                    {
                        Console.WriteLine(e.Message);
                    }
                }
            }
        }
    }
}
