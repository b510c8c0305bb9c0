/*
 * Builds a read-only reservation record from JSON, given either as text or as an already parsed
 * key/value map. Both constructors lead to the dictionary Parse; the string form first runs
 * fastJSON and goes on only when the top level is an object. That Parse reads each known key in a
 * fixed order. It copies text as it is, reads dates with invariant-culture TryParse, sends flags
 * and the duration through msUtility helpers, and gathers nested arrays or objects into lists.
 * Keys that are absent or null keep the field's default, and the first exception ends parsing
 * quietly, printing a message only when msUtility.debugMode is set.
 */
namespace jalrovex.booked
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;

    /// <summary>
    /// Every property is get-only and is set only by Parse during construction, but the list
    /// properties return the live List instances, so callers can still change their contents.
    /// </summary>
    public class msBookedReservation
    {
        /// <summary>
        /// Text fields start as empty strings, so a key that is absent or null reads back as an
        /// empty string, never as null.
        /// </summary>
        private string _referenceNumber = string.Empty;
        public string ReferenceNumber { get { return _referenceNumber; } }

        /// <summary>
        /// DateTime.MinValue means the date was absent, null or could not be parsed, because
        /// TryParse also writes MinValue when it fails.
        /// </summary>
        private DateTime _startDate = DateTime.MinValue;
        public DateTime StartDate { get { return _startDate; } }

        private DateTime _endDate = DateTime.MinValue;
        public DateTime EndDate { get { return _endDate; } }

        private string _firstName = string.Empty;
        public string FirstName { get { return _firstName; } }

        private string _lastName = string.Empty;
        public string LastName { get { return _lastName; } }

        private string _resourceName = string.Empty;
        public string ResourceName { get { return _resourceName; } }

        private string _title = string.Empty;
        public string Title { get { return _title; } }

        private string _description = string.Empty;
        public string Description { get { return _description; } }

        /// <summary>
        /// Flags default to false, so a missing key and an explicit false look the same.
        /// </summary>
        private bool _requiresApproval = false;
        public bool RequiresApproval { get { return _requiresApproval; } }

        private bool _isRecurring = false;
        public bool IsRecurring { get { return _isRecurring; } }

        private string _scheduleId = string.Empty;
        public string ScheduleId { get { return _scheduleId; } }

        private string _userId = string.Empty;
        public string UserId { get { return _userId; } }

        private string _resourceId = string.Empty;
        public string ResourceId { get { return _resourceId; } }

        /// <summary>
        /// The unset marker is TimeSpan.MinValue rather than Zero, so a duration that parses to
        /// zero can be told apart from a missing or null duration key.
        /// </summary>
        private TimeSpan _duration = TimeSpan.MinValue;
        public TimeSpan Duration { get { return _duration; } }

        /// <summary>
        /// Buffer time and both buffered dates are kept as the raw JSON text; they are not parsed
        /// into TimeSpan or DateTime values.
        /// </summary>
        private string _bufferTime = string.Empty;
        public string BufferTime { get { return _bufferTime; } }

        private string _bufferedStartDate = string.Empty;
        public string BufferedStartDate { get { return _bufferedStartDate; } }

        private string _bufferedEndDate = string.Empty;
        public string BufferedEndDate { get { return _bufferedEndDate; } }

        /// <summary>
        /// Filled from the keys of a JSON object, not from an array, and the values under those
        /// keys are dropped; Invitees, by contrast, reads an array.
        /// </summary>
        private List<string> _participants = new List<string>();
        public List<String> Participants { get { return _participants; } }

        /// <summary>
        /// Filled from a JSON array whose elements must each be strings.
        /// </summary>
        private List<string> _invitees = new List<string>();
        public List<String> Invitees { get { return _invitees; } }

        /// <summary>
        /// Each entry wraps one JSON object taken from the customAttributes array.
        /// </summary>
        private List<msBookedAttribute> _customAttributes = new List<msBookedAttribute>();
        public List<msBookedAttribute> CustomAttributes { get { return _customAttributes; } }

        private List<msBookedAttachments> _attachments = new List<msBookedAttachments>();
        public List<msBookedAttachments> Attachments { get { return _attachments; } }

        /// <summary>
        /// Read from an array, like Invitees, while InvitedGuests below is read from the keys of an
        /// object.
        /// </summary>
        private List<string> _participatingGuests = new List<string>();
        public List<string> ParticipatingGuests { get { return _participatingGuests; } }

        /// <summary>
        /// Read from the keys of a JSON object, like Participants; the values are discarded.
        /// </summary>
        private List<string> _invitedGuests = new List<string>();
        public List<string> InvitedGuests { get { return _invitedGuests; } }

        private DateTime _startReminder = DateTime.MinValue;
        public DateTime StartReminder { get { return _startReminder; } }

        private DateTime _endReminder = DateTime.MinValue;
        public DateTime EndReminder { get { return _endReminder; } }

        private string _color = string.Empty;
        public string Color { get { return _color; } }

        private string _textColor = string.Empty;
        public string TextColor { get { return _textColor; } }

        private DateTime _checkInDate = DateTime.MinValue;
        public DateTime CheckInDate { get { return _checkInDate; } }

        private DateTime _checkOutDate = DateTime.MinValue;
        public DateTime CheckOutDate { get { return _checkOutDate; } }

        private DateTime _originalEndDate = DateTime.MinValue;
        public DateTime OriginalEndDate { get { return _originalEndDate; } }

        private bool _isCheckInEnabled = false;
        public bool IsCheckInEnabled { get { return _isCheckInEnabled; } }

        /// <summary>
        /// Kept as the JSON text; no number of minutes is parsed from it.
        /// </summary>
        private string _autoReleaseMinutes = string.Empty;
        public string AutoReleaseMinutes { get { return _autoReleaseMinutes; } }

        private string _resourceStatusId = string.Empty;
        public string ResourceStatusId { get { return _resourceStatusId; } }

        private string _creditsConsumed = string.Empty;
        public string CreditsConsumed { get { return _creditsConsumed; } }

        /// <summary>
        /// Holds only the href string of each link object; every other property of a link is
        /// discarded.
        /// </summary>
        private List<string> _links = new List<string>();
        public List<string> Links { get { return _links; } }

        /// <summary>
        /// Parses at once. A null, empty or malformed string gives an instance with its fields at
        /// their defaults instead of throwing.
        /// </summary>
        public msBookedReservation(string json)
        {
            Parse(json);
        }

        /// <summary>
        /// Lets a caller that already holds a parsed object pass it in directly, without turning it
        /// back into text.
        /// </summary>
        public msBookedReservation(Dictionary<string, object> json)
        {
            Parse(json);
        }

        // PRIVATE //////////////////////////////////////////////////////////
        private void Parse(string json)
        {
            // Null and empty strings are skipped here, so fastJSON is never called with them.
            if (!String.IsNullOrEmpty(json))
            {
                try
                {
                    // The as-cast gives null when the top-level JSON is an array or a single value
                    // rather than an object, and that input is then ignored.
                    Dictionary<string, object> parsedJson = fastJSON.JSON.Parse(json) as Dictionary<string, object>;

                    if (parsedJson != null)
                    {
                        Parse(parsedJson);
                    }
                }
                catch (Exception e)
                {
                    // The failure is swallowed. The message goes to the console only in debug
                    // mode, and the instance keeps its defaults.
                    if (msUtility.debugMode)
                    {
                        Console.WriteLine(e.Message);
                    }
                }
            }
        }

        /// <summary>
        /// Reads keys in a fixed order inside one try block, so an exception on one key stops every
        /// key after it, while fields already assigned keep their values. A key is read only when
        /// it is present and its value is not null.
        /// </summary>
        private void Parse(Dictionary<string, object> json)
        {
            if (json != null)
            {
                try
                {
                    if (json != null)
                    {
                        if (json.ContainsKey("referenceNumber"))
                        {
                            if (json["referenceNumber"] != null)
                            {
                                _referenceNumber = json["referenceNumber"].ToString();
                            }
                        }

                        if (json.ContainsKey("startDate"))
                        {
                            if (json["startDate"] != null)
                            {
                                // TryParse writes the field even when it fails, setting it to
                                // DateTime.MinValue. With DateTimeStyles.None, text that carries a
                                // UTC offset or a Z suffix is converted to local time with Kind
                                // Local, and text without one keeps Kind Unspecified.
                                DateTime.TryParse(json["startDate"].ToString(), CultureInfo.InvariantCulture, DateTimeStyles.None, out _startDate);
                            }
                        }

                        if (json.ContainsKey("endDate"))
                        {
                            if (json["endDate"] != null)
                            {
                                // Follows the same rules as startDate; nothing here checks that
                                // the end comes after the start.
                                DateTime.TryParse(json["endDate"].ToString(), CultureInfo.InvariantCulture, DateTimeStyles.None, out _endDate);
                            }
                        }

                        if (json.ContainsKey("firstName"))
                        {
                            if (json["firstName"] != null)
                            {
                                _firstName = json["firstName"].ToString();
                            }
                        }

                        if (json.ContainsKey("lastName"))
                        {
                            if (json["lastName"] != null)
                            {
                                _lastName = json["lastName"].ToString();
                            }
                        }

                        if (json.ContainsKey("resourceName"))
                        {
                            if (json["resourceName"] != null)
                            {
                                _resourceName = json["resourceName"].ToString();
                            }
                        }

                        if (json.ContainsKey("title"))
                        {
                            if (json["title"] != null)
                            {
                                _title = json["title"].ToString();
                            }
                        }

                        if (json.ContainsKey("description"))
                        {
                            if (json["description"] != null)
                            {
                                _description = json["description"].ToString();
                            }
                        }

                        if (json.ContainsKey("requiresApproval"))
                        {
                            if (json["requiresApproval"] != null)
                            {
                                // The value is turned into text first, so a JSON true that arrives
                                // as a boxed bool reaches TryParseBool as the string True.
                                _requiresApproval = msUtility.TryParseBool(json["requiresApproval"].ToString());
                            }
                        }

                        if (json.ContainsKey("isRecurring"))
                        {
                            if (json["isRecurring"] != null)
                            {
                                _isRecurring = msUtility.TryParseBool(json["isRecurring"].ToString());
                            }
                        }

                        if (json.ContainsKey("scheduleId"))
                        {
                            if (json["scheduleId"] != null)
                            {
                                _scheduleId = json["scheduleId"].ToString();
                            }
                        }

                        if (json.ContainsKey("userId"))
                        {
                            if (json["userId"] != null)
                            {
                                _userId = json["userId"].ToString();
                            }
                        }

                        if (json.ContainsKey("resourceId"))
                        {
                            if (json["resourceId"] != null)
                            {
                                _resourceId = json["resourceId"].ToString();
                            }
                        }

                        if (json.ContainsKey("duration"))
                        {
                            if (json["duration"] != null)
                            {
                                // The duration text goes to msUtility.TryParseDuration, and its
                                // result replaces the TimeSpan.MinValue default whenever the key
                                // holds a non-null value.
                                _duration = msUtility.TryParseDuration(json["duration"].ToString());
                            }
                        }

                        if (json.ContainsKey("bufferTime"))
                        {
                            if (json["bufferTime"] != null)
                            {
                                _bufferTime = json["bufferTime"].ToString();
                            }
                        }

                        if (json.ContainsKey("bufferedStartDate"))
                        {
                            if (json["bufferedStartDate"] != null)
                            {
                                _bufferedStartDate = json["bufferedStartDate"].ToString();
                            }
                        }

                        if (json.ContainsKey("bufferedEndDate"))
                        {
                            if (json["bufferedEndDate"] != null)
                            {
                                _bufferedEndDate = json["bufferedEndDate"].ToString();
                            }
                        }

                        if (json.ContainsKey("participants"))
                        {
                            if (json["participants"] != null)
                            {
                                // If participants is not an object, for example an array, the
                                // as-cast gives null and the list stays empty without an error.
                                Dictionary<string, object> subjson = json["participants"] as Dictionary<string, object>;

                                if (subjson != null)
                                {
                                    // Only the keys are kept, in the order the dictionary
                                    // enumerates them; for example, an object with keys 12 and 15
                                    // gives Participants 12, 15.
                                    foreach (string id in subjson.Keys)
                                    {
                                        _participants.Add(id);
                                    }
                                }
                            }
                        }

                        if (json.ContainsKey("invitees"))
                        {
                            if (json["invitees"] != null)
                            {
                                List<object> subjson = json["invitees"] as List<object>;

                                if (subjson != null)
                                {
                                    // The foreach casts each element to string, so a number or
                                    // nested object in the array throws InvalidCastException. The
                                    // catch below then stops parsing, and keys after invitees are
                                    // never read.
                                    foreach (string id in subjson)
                                    {
                                        _invitees.Add(id);
                                    }
                                }
                            }
                        }

                        if (json.ContainsKey("customAttributes"))
                        {
                            if (json["customAttributes"] != null)
                            {
                                List<object> subjson = json["customAttributes"] as List<object>;

                                if (subjson != null)
                                {
                                    // Each element must be a JSON object, which is passed whole to
                                    // msBookedAttribute; an element of any other type throws and
                                    // ends parsing here.
                                    foreach (Dictionary<string, object> i in subjson)
                                    {
                                        _customAttributes.Add(new msBookedAttribute(i));
                                    }
                                }
                            }
                        }

                        if (json.ContainsKey("attachments"))
                        {
                            if (json["attachments"] != null)
                            {
                                List<object> subjson = json["attachments"] as List<object>;

                                if (subjson != null)
                                {
                                    // Has the same shape as customAttributes: each object becomes
                                    // one msBookedAttachments.
                                    foreach (Dictionary<string, object> i in subjson)
                                    {
                                        _attachments.Add(new msBookedAttachments(i));
                                    }
                                }
                            }
                        }

                        if (json.ContainsKey("participatingGuests"))
                        {
                            if (json["participatingGuests"] != null)
                            {
                                List<object> subjson = json["participatingGuests"] as List<object>;

                                if (subjson != null)
                                {
                                    // An array of strings, read the same way as invitees, with the
                                    // same cast on each element.
                                    foreach (string i in subjson)
                                    {
                                        _participatingGuests.Add(i);
                                    }
                                }
                            }
                        }

                        if (json.ContainsKey("invitedGuests"))
                        {
                            if (json["invitedGuests"] != null)
                            {
                                Dictionary<string, object> subjson = json["invitedGuests"] as Dictionary<string, object>;

                                if (subjson != null)
                                {
                                    // The object form again, keeping only the keys, as for
                                    // participants.
                                    foreach (string id in subjson.Keys)
                                    {
                                        _invitedGuests.Add(id);
                                    }
                                }
                            }
                        }

                        if (json.ContainsKey("startReminder"))
                        {
                            if (json["startReminder"] != null)
                            {
                                // Reminder values are parsed as full dates with the same
                                // invariant-culture rules as startDate, and a failed parse leaves
                                // DateTime.MinValue.
                                DateTime.TryParse(json["startReminder"].ToString(), CultureInfo.InvariantCulture, DateTimeStyles.None, out _startReminder);
                            }
                        }

                        if (json.ContainsKey("endReminder"))
                        {
                            if (json["endReminder"] != null)
                            {
                                DateTime.TryParse(json["endReminder"].ToString(), CultureInfo.InvariantCulture, DateTimeStyles.None, out _endReminder);
                            }
                        }

                        if (json.ContainsKey("color"))
                        {
                            if (json["color"] != null)
                            {
                                _color = json["color"].ToString();
                            }
                        }

                        if (json.ContainsKey("textColor"))
                        {
                            if (json["textColor"] != null)
                            {
                                _textColor = json["textColor"].ToString();
                            }
                        }

                        if (json.ContainsKey("checkInDate"))
                        {
                            if (json["checkInDate"] != null)
                            {
                                // Check-in, check-out and original end dates follow the same
                                // TryParse rules; a value that cannot be read becomes
                                // DateTime.MinValue without an error.
                                DateTime.TryParse(json["checkInDate"].ToString(), CultureInfo.InvariantCulture, DateTimeStyles.None, out _checkInDate);
                            }
                        }

                        if (json.ContainsKey("checkOutDate"))
                        {
                            if (json["checkOutDate"] != null)
                            {
                                DateTime.TryParse(json["checkOutDate"].ToString(), CultureInfo.InvariantCulture, DateTimeStyles.None, out _checkOutDate);
                            }
                        }

                        if (json.ContainsKey("originalEndDate"))
                        {
                            if (json["originalEndDate"] != null)
                            {
                                DateTime.TryParse(json["originalEndDate"].ToString(), CultureInfo.InvariantCulture, DateTimeStyles.None, out _originalEndDate);
                            }
                        }

                        if (json.ContainsKey("isCheckInEnabled"))
                        {
                            if (json["isCheckInEnabled"] != null)
                            {
                                // Converted the same way as requiresApproval: boxed to text, then
                                // passed to msUtility.TryParseBool.
                                _isCheckInEnabled = msUtility.TryParseBool(json["isCheckInEnabled"].ToString());
                            }
                        }

                        if (json.ContainsKey("autoReleaseMinutes"))
                        {
                            if (json["autoReleaseMinutes"] != null)
                            {
                                _autoReleaseMinutes = json["autoReleaseMinutes"].ToString();
                            }
                        }

                        if (json.ContainsKey("resourceStatusId"))
                        {
                            if (json["resourceStatusId"] != null)
                            {
                                _resourceStatusId = json["resourceStatusId"].ToString();
                            }
                        }

                        if (json.ContainsKey("creditsConsumed"))
                        {
                            if (json["creditsConsumed"] != null)
                            {
                                // Credits are stored as the text the JSON held, with no numeric
                                // conversion.
                                _creditsConsumed = json["creditsConsumed"].ToString();
                            }
                        }

                        if (json.ContainsKey("links"))
                        {
                            if (json["links"] != null)
                            {
                                // When links is not an array, subjson is null and the foreach
                                // below throws. Because links is read last, every other field is
                                // already set by the time the catch runs.
                                List<object> subjson = json["links"] as List<object>;

                                foreach (Dictionary<string, object> i in subjson)
                                {
                                    // Each link object must have an href key. A missing one throws
                                    // KeyNotFoundException, and only the links collected before it
                                    // remain.
                                    _links.Add(i["href"].ToString());
                                }
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    // Same quiet handling as the string Parse: the message is printed only in
                    // debug mode, and the fields parsed so far are kept.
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
