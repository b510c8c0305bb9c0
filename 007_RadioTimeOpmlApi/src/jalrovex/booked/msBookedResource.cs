/*
 * Builds a read-only description of a bookable resource from JSON text or a parsed key/value map.
 * Text goes through fastJSON, and only an object result is passed to the dictionary Parse. That
 * Parse walks known keys in a fixed order, storing most values as raw text, flags through
 * msUtility.TryParseBool and the participant limit as an Int32. Keys that are missing or null keep
 * their defaults, and the first exception ends parsing quietly, printing the message only in debug
 * mode.
 */
namespace jalrovex.booked
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Values are set only by Parse during construction, but the list properties return the live
    /// lists, which callers can change.
    /// </summary>
    public class msBookedResource
    {
        /// <summary>
        /// Read from the JSON key resourceId.
        /// </summary>
        private string _resourcesID = string.Empty;
        public string ResourcesID { get { return _resourcesID; } }

        private string _name = string.Empty;
        public string Name { get { return _name; } }

        private string _location = string.Empty;
        public string Location { get { return _location; } }

        private string _contact = string.Empty;
        public string Contact { get { return _contact; } }

        private string _notes = string.Empty;
        public string Notes { get { return _notes; } }

        /// <summary>
        /// Lengths and notice periods are stored as the JSON text, with no check of unit or format.
        /// </summary>
        private string _minLength = string.Empty;
        public string MinLength { get { return _minLength; } }

        private string _maxLength = string.Empty;
        public string MaxLength { get { return _maxLength; } }

        private bool _requiresApproval = false;
        public bool RequiresApproval { get { return _requiresApproval; } }

        /// <summary>
        /// -1 means the key was absent or null; otherwise the field holds the parsed integer.
        /// </summary>
        private Int32 _maxParticipants = -1;
        public Int32 MaxParticipants { get { return _maxParticipants; } }

        private string _minNotice = string.Empty;
        public string MinNotice { get { return _minNotice; } }

        private string _maxNotice = string.Empty;
        public string MaxNotice { get { return _maxNotice; } }

        private string _description = string.Empty;
        public string Description { get { return _description; } }

        private string _scheduleID = string.Empty;
        public string ScheduleID { get { return _scheduleID; } }

        private string _icsURL = string.Empty;
        public string IcsURL { get { return _icsURL; } }

        private string _statusID = string.Empty;
        public string StatusID { get { return _statusID; } }

        private string _statusReasonID = string.Empty;
        public string StatusReasonID { get { return _statusReasonID; } }

        /// <summary>
        /// Exposed as CustomAttiributes; each entry wraps one JSON object from the customAttributes
        /// array.
        /// </summary>
        private List<msBookedAttribute> _customAttributes = new List<msBookedAttribute>();
        public List<msBookedAttribute> CustomAttiributes { get { return _customAttributes; } }

        private string _typeID = string.Empty;
        public string TypeID { get { return _typeID; } }

        private List<string> _groupID = new List<string>();
        public List<string> GroupID { get { return _groupID; } }

        private string _bufferTime = string.Empty;
        public string BufferTime { get { return _bufferTime; } }

        private string _autoReleaseMinutes = string.Empty;
        public string AutoReleaseMinutes { get { return _autoReleaseMinutes; } }

        private bool _requiresCheckIn = false;
        public bool RequiresCheckIn { get { return _requiresCheckIn; } }

        private string _color = string.Empty;
        public string Color { get { return _color; } }

        /// <summary>
        /// Credit values, both normal and peak, stay as text; nothing here does arithmetic on them.
        /// </summary>
        private string _creditsPerSlot = string.Empty;
        public string CreditsPerSlot { get { return _creditsPerSlot; } }

        private string _peakCreditsPerSlot = string.Empty;
        public string PeakCreditsPerSlot { get { return _peakCreditsPerSlot; } }

        /// <summary>
        /// Set from the key allowMultiday, with a lower-case d, not from a key spelled like the
        /// field.
        /// </summary>
        private bool _allowMultiDay = false;
        public bool AllowMultiDay { get { return _allowMultiDay; } }

        private List<string> _links = new List<string>();
        public List<string> Links { get { return _links; } }

        /// <summary>
        /// Parses at once. Null, empty or malformed text leaves every field at its default, and
        /// MaxParticipants at -1.
        /// </summary>
        public msBookedResource(string json)
        {
            Parse(json);
        }

        /// <summary>
        /// Takes an object that is already parsed and skips the text step.
        /// </summary>
        public msBookedResource(Dictionary<string, object> json)
        {
            Parse(json);
        }

        // PRIVATE //////////////////////////////////////////////////////////
        private void Parse(string json)
        {
            // Null or empty text never reaches fastJSON.
            if (!String.IsNullOrEmpty(json))
            {
                try
                {
                    // The as-cast gives null for a top-level array or single value, and that input
                    // is then ignored without an error.
                    Dictionary<string, object> parsedJson = fastJSON.JSON.Parse(json) as Dictionary<string, object>;

                    if (parsedJson != null)
                    {
                        Parse(parsedJson);
                    }
                }
                catch (Exception e)
                {
                    // The exception is swallowed, and its message is printed only when
                    // msUtility.debugMode is set.
                    if (msUtility.debugMode)
                    {
                        Console.WriteLine(e.Message);
                    }
                }
            }
        }

        /// <summary>
        /// Keys are read in a fixed order inside one try block, so the first exception leaves every
        /// later key unread while earlier fields keep their values. Each key must be present and
        /// non-null to be read.
        /// </summary>
        private void Parse(Dictionary<string, object> json)
        {
            if (json != null)
            {
                try
                {
                    if (json != null)
                    {
                        if (json.ContainsKey("resourceId"))
                        {
                            if (json["resourceId"] != null)
                            {
                                _resourcesID = json["resourceId"].ToString();
                            }
                        }

                        if (json.ContainsKey("name"))
                        {
                            if (json["name"] != null)
                            {
                                _name = json["name"].ToString();
                            }
                        }

                        if (json.ContainsKey("location"))
                        {
                            if (json["location"] != null)
                            {
                                _location = json["location"].ToString();
                            }
                        }

                        if (json.ContainsKey("contact"))
                        {
                            if (json["contact"] != null)
                            {
                                _contact = json["contact"].ToString();
                            }
                        }

                        if (json.ContainsKey("notes"))
                        {
                            if (json["notes"] != null)
                            {
                                _notes = json["notes"].ToString();
                            }
                        }

                        if (json.ContainsKey("minLength"))
                        {
                            if (json["minLength"] != null)
                            {
                                _minLength = json["minLength"].ToString();
                            }
                        }

                        if (json.ContainsKey("maxLength"))
                        {
                            if (json["maxLength"] != null)
                            {
                                _maxLength = json["maxLength"].ToString();
                            }
                        }

                        if (json.ContainsKey("requiresApproval"))
                        {
                            if (json["requiresApproval"] != null)
                            {
                                // The value is turned into text before TryParseBool, so a boxed
                                // JSON true arrives as True.
                                _requiresApproval = msUtility.TryParseBool(json["requiresApproval"].ToString());
                            }
                        }

                        if (json.ContainsKey("allowMultiday"))
                        {
                            if (json["allowMultiday"] != null)
                            {
                                _allowMultiDay = msUtility.TryParseBool(json["allowMultiday"].ToString());
                            }
                        }

                        if (json.ContainsKey("maxParticipants"))
                        {
                            if (json["maxParticipants"] != null)
                            {
                                // Int32.Parse throws on text that is not a whole number within
                                // Int32 range, such as 2.5 or an empty string. The catch then
                                // stops parsing, so minNotice and every later key keep their
                                // defaults. A plain JSON number such as 10 arrives as the text 10
                                // and parses normally.
                                _maxParticipants = Int32.Parse(json["maxParticipants"].ToString());
                            }
                        }

                        if (json.ContainsKey("minNotice"))
                        {
                            if (json["minNotice"] != null)
                            {
                                _minNotice = json["minNotice"].ToString();
                            }
                        }

                        if (json.ContainsKey("maxNotice"))
                        {
                            if (json["maxNotice"] != null)
                            {
                                _maxNotice = json["maxNotice"].ToString();
                            }
                        }

                        if (json.ContainsKey("description"))
                        {
                            if (json["description"] != null)
                            {
                                _description = json["description"].ToString();
                            }
                        }

                        if (json.ContainsKey("scheduleId"))
                        {
                            if (json["scheduleId"] != null)
                            {
                                _scheduleID = json["scheduleId"].ToString();
                            }
                        }

                        if (json.ContainsKey("icsUrl"))
                        {
                            if (json["icsUrl"] != null)
                            {
                                _icsURL = json["icsUrl"].ToString();
                            }
                        }

                        if (json.ContainsKey("statusId"))
                        {
                            if (json["statusId"] != null)
                            {
                                _statusID = json["statusId"].ToString();
                            }
                        }

                        if (json.ContainsKey("statusReasonId"))
                        {
                            if (json["statusReasonId"] != null)
                            {
                                _statusReasonID = json["statusReasonId"].ToString();
                            }
                        }

                        if (json.ContainsKey("customAttributes"))
                        {
                            if (json["customAttributes"] != null)
                            {
                                // A customAttributes value that is not an array gives null here,
                                // and attributes are then skipped without an error.
                                List<Object> subjson = json["customAttributes"] as List<Object>;

                                if (subjson != null)
                                {
                                    // The foreach casts each element to a dictionary, so an
                                    // element that is not an object throws and ends parsing.
                                    foreach (Dictionary<string, object> ii in subjson)
                                    {
                                        _customAttributes.Add(new msBookedAttribute(ii));
                                    }
                                }
                            }
                        }

                        if (json.ContainsKey("typeId"))
                        {
                            if (json["typeId"] != null)
                            {
                                _typeID = json["typeId"].ToString();
                            }
                        }

                        if (json.ContainsKey("groupIds"))
                        {
                            if (json["groupIds"] != null)
                            {
                            }
                        }

                        if (json.ContainsKey("bufferTime"))
                        {
                            if (json["bufferTime"] != null)
                            {
                                _bufferTime = json["bufferTime"].ToString();
                            }
                        }

                        if (json.ContainsKey("autoReleaseMinutes"))
                        {
                            if (json["autoReleaseMinutes"] != null)
                            {
                                _autoReleaseMinutes = json["autoReleaseMinutes"].ToString();
                            }
                        }

                        if (json.ContainsKey("requiresCheckIn"))
                        {
                            if (json["requiresCheckIn"] != null)
                            {
                                // Converted the same way as requiresApproval, through its text
                                // form.
                                _requiresCheckIn = msUtility.TryParseBool(json["requiresCheckIn"].ToString());
                            }
                        }

                        if (json.ContainsKey("color"))
                        {
                            if (json["color"] != null)
                            {
                                _color = json["color"].ToString();
                            }
                        }

                        if (json.ContainsKey("creditsPerSlot"))
                        {
                            if (json["creditsPerSlot"] != null)
                            {
                                _creditsPerSlot = json["creditsPerSlot"].ToString();
                            }
                        }

                        if (json.ContainsKey("peakCreditsPerSlot"))
                        {
                            if (json["peakCreditsPerSlot"] != null)
                            {
                                _peakCreditsPerSlot = json["peakCreditsPerSlot"].ToString();
                            }
                        }

                        if (json.ContainsKey("links"))
                        {
                            if (json["links"] != null)
                            {
                                // When links is not an array, subjson is null and the foreach
                                // throws. Because links is read last, the other fields are already
                                // set.
                                List<object> subjson = json["links"] as List<object>;

                                foreach (Dictionary<string, object> i in subjson)
                                {
                                    // Every link object needs an href key; a missing one throws
                                    // and keeps only the hrefs gathered before it.
                                    _links.Add(i["href"].ToString());
                                }
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    // Same quiet handling as the string Parse, keeping whatever was parsed before
                    // the failure.
                    if (msUtility.debugMode)
                    {
                        Console.WriteLine(e.Message);
                    }
                }
            }
        }

        public override string ToString()
        {
            return "{}";
        }
    }
}
