/*
 * Builds the JSON bodies for requests to a booking service and reads attachment data from its
 * responses. msBookedRequestFactory returns a reservation request typed as msIBookedRequest.
 * msBookedResourceRequest and msBookedUserRequest take every value once, in the constructor,
 * expose them through getters, and write them out by hand in Serialize using string concatenation
 * and a local JsonEscape. msBookedRecurrenceRule puts the array from msBookedWeekDays.ToString
 * into its own JSON text. msBookedAttachments parses a JSON string, or a dictionary that is
 * already parsed, into a url and a file name, and leaves both empty when parsing fails.
 */
using System;
using System.Collections.Generic;
using System.Text;
using GarvoTix;

namespace jalrovex.booked
{
    /// <summary>
    /// Static entry point for building reservation requests, so callers depend only on the
    /// msIBookedRequest interface and not on the concrete class.
    /// </summary>
    public class msBookedRequestFactory
    {
        /// <summary>
        /// Only the user, title, main resource and the start and end times are required. Every list
        /// and object parameter defaults to null, the description defaults to an empty string, and
        /// participants may not join unless allowParticipantsToJoin is set.
        /// </summary>
        public static msIBookedRequest CreateReservationRequest(msBookedUser userId, string title, msBookedResource resourceId,
                    DateTime startDateTime, DateTime endDateTime,
                    List<msBookedResource> resourcesObject = null,
                    List<msBookedRequestAccessory> accessoriesObject = null,
                    List<string> customAttributesObject = null,
                    string description = "", msBookedRecurrenceRule recurrenceRuleObject = null,
                    List<msBookedUser> inviteesObject = null, List<msBookedUser> participantsObject = null,
                    bool allowParticipantsToJoin = false, List<string> invitedGuests = null, msBookedReminder startReminder = null, msBookedReminder endReminder = null)
        {
            // Arguments are passed by position, so this order must match the
            // msBookedReservationRequest constructor parameter for parameter. Swapping two
            // same-typed arguments, such as the invitee and participant lists, compiles without
            // error but sends the wrong data.
            return new msBookedReservationRequest(userId, title, resourceId, startDateTime, endDateTime, resourcesObject, accessoriesObject, 
                                                    customAttributesObject, description, recurrenceRuleObject, inviteesObject, 
                                                    participantsObject, allowParticipantsToJoin, invitedGuests, startReminder, endReminder);
        }
    }

    /// <summary>
    /// Holds the settings for one bookable resource. The constructor sets every field and the
    /// properties have no setters, but the custom attributes list is returned by reference, so
    /// callers can still change its contents.
    /// </summary>
    public class msBookedResourceRequest : msIBookedRequest
    {
        /// <summary>
        /// The only constructor assigns every field, so these initial values are always replaced.
        /// The constructor's own defaults take effect instead; autoAssignPermissions, for example,
        /// defaults to true there.
        /// </summary>
        private string _name = "";
        private string _location = "";
        private string _contact = "";
        private string _notes = "";
        /// <summary>
        /// TimeSpan.MinValue is just an initial value here, because the constructor requires all
        /// four TimeSpan limits as arguments.
        /// </summary>
        private TimeSpan _minLength = TimeSpan.MinValue;
        private TimeSpan _maxLength = TimeSpan.MinValue;
        private bool _requiresApproval = false;
        private bool _allowMultiday = false;
        /// <summary>
        /// The -1 initial values are replaced by constructor arguments. Serialize writes these ints
        /// as bare JSON numbers, so a -1 passed in is sent as -1.
        /// </summary>
        private int _maxParticipants = -1;
        private TimeSpan _minNotice = TimeSpan.MinValue;
        private TimeSpan _maxNotice = TimeSpan.MinValue;
        private string _description = "";
        private msBookedSchedule _schedule = null;
        private bool _autoAssignPermissions = false;
        private List<string>  _customAttributesObject = null;
        private int _sortOrder = -1;
        private msBookedStatus _status = null;
        private msBookedStatusReason _statusReason = null;
        private int _autoReleaseMinutes = -1;
        private bool _requiresCheckIn = false;
        /// <summary>
        /// The color is a free string. Serialize escapes it and places it inside quotes, so it is
        /// not checked for being a hex color.
        /// </summary>
        private string _color = "#ffffff";
        private int _creditPerSlot = -1;
        private int _peakCreditsPerSlot = -1;

        // CreateResourceRequest Overloaded Constructor
        public msBookedResourceRequest(string name, TimeSpan minLength, TimeSpan maxLength, int maxParticipants,
                                       TimeSpan minNotice, TimeSpan maxNotice, msBookedSchedule scheduler,
                                       string location = "", string contact = "", string notes = "",
                                       bool requiresApproval = false, bool allowMultiday = false,
                                       string description = "", bool autoAssignPermissions = true,
                                       List<string> customAttributesObject = null, int sortOrder = 0,
                                       msBookedStatus status = null, msBookedStatusReason statusReason = null,
                                       int autoReleaseMinutes = -1, bool requiresCheckIn = false,
                                       string color = "#ffffff", int creditPerSlot = -1, int peakCreditsPerSlot = -1)
        {
            _name                   = name;
            _location               = location;
            _contact                = contact;
            _notes                  = notes;
            _minLength              = minLength;
            _maxLength              = maxLength;
            _requiresApproval       = requiresApproval;
            _allowMultiday          = allowMultiday;
            _maxParticipants        = maxParticipants;
            _minNotice              = minNotice;
            _maxNotice              = maxNotice;
            _description            = description;
            // The constructor parameter is named scheduler and is stored in _schedule. Serialize
            // sends only its ID.
            _schedule               = scheduler;
            _autoAssignPermissions  = autoAssignPermissions;
            // The reference is stored as given and is not copied, so later changes by the caller
            // to this list are visible through customAttributesObject.
            _customAttributesObject = customAttributesObject;
            _sortOrder              = sortOrder;
            _status                 = status;
            _statusReason           = statusReason;
            _autoReleaseMinutes     = autoReleaseMinutes;
            _requiresCheckIn        = requiresCheckIn;
            _color                  = color;
            _creditPerSlot          = creditPerSlot;
            _peakCreditsPerSlot     = peakCreditsPerSlot;
        }
        // ------------------------------------------------------------
        // Getter and Setter
        public string name { get { return _name; } }
        public string location { get { return _location; } }
        public string contact { get { return _contact; } }
        public string notes { get { return _notes; } }
        public TimeSpan minLength { get { return _minLength; } }
        public TimeSpan maxLength { get { return _maxLength; } }
        public bool requiresApproval { get { return _requiresApproval; } }
        public bool allowMultiday { get { return _allowMultiday; } }
        public int maxParticipants { get { return _maxParticipants; } }
        public TimeSpan minNotice { get { return _minNotice; } }
        public TimeSpan maxNotice { get { return _maxNotice; } }
        public string description { get { return _description; } }
        public msBookedSchedule scheduler { get { return _schedule; } }
        public bool autoAssignPermissions { get { return _autoAssignPermissions; } }
        /// <summary>
        /// Returns the stored list itself, not a copy. It can also be null when no list was passed.
        /// </summary>
        public List<string> customAttributesObject { get { return _customAttributesObject; } }
        public int sortOrder { get { return _sortOrder; } }
        public msBookedStatus status { get { return _status; } }
        public msBookedStatusReason statusReason { get { return _statusReason; } }
        public int autoReleaseMinutes { get { return _autoReleaseMinutes; } }
        public bool requiresCheckIn { get { return _requiresCheckIn; } }
        public string color { get { return _color; } }
        public int creditPerSlot { get { return _creditPerSlot; } }
        public int peakCreditsPerSlot { get { return _peakCreditsPerSlot; } }

        // Escape text for use inside a JSON string literal
        private static string JsonEscape(string value)
        {
            // A null value turns into an empty string, so a null text field is still sent as ""
            // and the JSON stays well formed.
            if (value == null) return "";
            StringBuilder sb = new StringBuilder(value.Length);
            foreach (char c in value)
            {
                switch (c)
                {
                    case '"': sb.Append("\\\""); break;
                    case '\\': sb.Append("\\\\"); break;
                    case '\n': sb.Append("\\n"); break;
                    case '\r': sb.Append("\\r"); break;
                    case '\t': sb.Append("\\t"); break;
                    default:
                        if (c < 0x20 || c == '\u2028' || c == '\u2029')
                            sb.Append("\\u" + ((int)c).ToString("x4"));
                        else
                            sb.Append(c);
                        break;
                }
            }
            return sb.ToString();
        }

        // Convert Member Request data to JSON string to send in HTTP BODY
        public string Serialize()
        {
            // Builds a flat JSON object by hand. Each key/value fragment is built first, and then
            // all fragments are appended in a fixed order, separated by commas.
            StringBuilder _body = new StringBuilder();
            _body.Append("{");

            // Every free-text field goes through JsonEscape before being quoted. This keeps a
            // quote or backslash in user input from breaking the JSON.
            string _nameString = "\"name\":\"" + JsonEscape(_name) + "\"";
            string _locationString = "\"location\":\"" + JsonEscape(_location) + "\"";
            string _contactString = "\"contact\":\"" + JsonEscape(_contact) + "\"";
            string _notesString = "\"notes\":\"" + JsonEscape(_notes) + "\"";
            // Durations are sent as their total seconds inside quotes. A minLength of 90 minutes
            // becomes "minLength":"5400".
            string _minLengthString = "\"minLength\":\"" + _minLength.TotalSeconds + "\"";
            string _maxLengthString = "\"maxLength\":\"" + _maxLength.TotalSeconds + "\"";
            // bool.ToString gives "True" or "False". Lowercasing it gives the JSON literals true
            // and false, which are written without quotes.
            string _requiresApprovalString = "\"requiresApproval\":" + _requiresApproval.ToString().ToLower();
            string _allowMultidayString = "\"allowMultiday\":" + _allowMultiday.ToString().ToLower();
            // Integers are appended without quotes, so they arrive as JSON numbers.
            string _maxParticipantsString = "\"maxParticipants\":" + _maxParticipants;
            string _minNoticeString = "\"minNotice\":\"" + _minNotice.TotalSeconds + "\"";
            string _maxNoticeString = "\"maxNotice\":\"" + _maxNotice.TotalSeconds + "\"";
            string _descriptionString = "\"description\":\"" + JsonEscape(_description) + "\"";
            string _scheduleIdString = "";
            // Only the schedule's ID is sent. Without a schedule the key is still written, with
            // the value -1.
            if (_schedule != null)
                _scheduleIdString = "\"scheduleId\":" + _schedule.ID;
            else
                _scheduleIdString = "\"scheduleId\":" + -1;
            string _autoAssignPermString = "\"autoAssignPermissions\":" + _autoAssignPermissions.ToString().ToLower();
             //This variable is ignored; future consideration.
            string _customAttributesObjectString = "\"customAttributes\":[]";
            string _sortOrderString = "\"sortOrder\":" + _sortOrder;
            string _statusIdString = "";
            // Status and status reason follow the same rule as the schedule: they send their ID,
            // or -1 when the object is null.
            if (_status != null)
                _statusIdString = "\"statusId\":" + _status.ID;
            else
                _statusIdString = "\"statusId\":" + -1;
            string _statusReasonIdString = "";
            if (_statusReason != null)
                _statusReasonIdString = "\"statusReasonId\":" + _statusReason.ID;
            else
                _statusReasonIdString = "\"statusReasonId\":" + -1;
            // An int has no letters, so ToLower leaves it unchanged and the value goes out as a
            // bare number.
            string _autoReleaseMinutesString = "\"autoReleaseMinutes\":" + _autoReleaseMinutes.ToString().ToLower();
            string _requiresCheckInString = "\"requiresCheckIn\":" + _requiresCheckIn.ToString().ToLower();
            string _colorString = "\"color\":\"" + JsonEscape(_color) + "\"";
            // The JSON key is creditsPerSlot, plural, while the field is _creditPerSlot. The key
            // text is what the server receives.
            string _creditPerSlotString = "\"creditsPerSlot\":" + _creditPerSlot;
            string _peakCreditsPerSlotString = "\"peakCreditsPerSlot\":" + _peakCreditsPerSlot;

            // ------------------------------------
            _body.Append(_nameString + ",");
            _body.Append(_locationString + ",");
            _body.Append(_contactString + ",");
            _body.Append(_notesString + ",");
            _body.Append(_minLengthString + ",");
            _body.Append(_maxLengthString + ",");
            _body.Append(_requiresApprovalString + ",");
            _body.Append(_allowMultidayString + ",");
            _body.Append(_maxParticipantsString + ",");
            _body.Append(_minNoticeString + ",");
            _body.Append(_maxNoticeString + ",");
            _body.Append(_descriptionString + ",");
            _body.Append(_minLengthString + ",");
            _body.Append(_maxLengthString + ",");
            _body.Append(_scheduleIdString + ",");
            _body.Append(_autoAssignPermString + ",");
            _body.Append(_customAttributesObjectString + ",");
            _body.Append(_sortOrderString + ",");
            _body.Append(_statusIdString + ",");
            _body.Append(_statusReasonIdString + ",");
            _body.Append(_autoReleaseMinutesString + ",");
            _body.Append(_requiresCheckInString + ",");
            _body.Append(_colorString + ",");
            _body.Append(_creditPerSlotString + ",");
            // Every fragment before this one ends with a comma and this last one has none. A new
            // field must be added before this line, or this line must gain a comma, or the JSON
            // breaks.
            _body.Append(_peakCreditsPerSlotString);
            // ------------------------------------
            _body.Append("}");
            return _body.ToString();
        }
    }

    /// <summary>
    /// Holds the details of one user account. It is not declared as implementing msIBookedRequest.
    /// The constructor fixes all values and Serialize turns them into a JSON body.
    /// </summary>
    public class msBookedUserRequest
    {
        private string _password = "";
        /// <summary>
        /// The constructor parameter has the same "en_us" default, so the language is only changed
        /// when a caller passes one.
        /// </summary>
        private string _language = "en_us";
        private string _firstName = "";
        private string _lastName = "";
        private string _emailAddress = "";
        private string _username = "";
        private string _timeZone = "";
        private string _phone = "";
        private string _organization = "";
        private string _position = "";
        /// <summary>
        /// Both initial lists are replaced in the constructor. Custom attributes always become a
        /// new empty list, and groups becomes whatever the caller passed, which may be null.
        /// </summary>
        private List<string> _customAttributes = new List<string>();
        private List<msBookedGroup> _groups = new List<msBookedGroup>();

        // UserRequest Constructor
        public msBookedUserRequest(string username, string password, string email, string firstName = "",
                                   string lastName = "", string language = "en_us",
                                   string phone = "", string organization = "", string position = "",
                                   List<msBookedGroup> groups = null, string timeZone = "")
        {
            _password           = password;
            _language           = language;
            _firstName          = firstName;
            _lastName           = lastName;
            _emailAddress       = email;
            _username           = username;
            _timeZone           = timeZone;
            _phone              = phone;
            _organization       = organization;
            _position           = position;
            // The constructor takes no custom attributes, so this list always starts empty.
            _customAttributes   = new List<string>();
            // The caller's list is stored by reference, and null is allowed. Serialize treats null
            // as no groups.
            _groups             = groups;
        }
        // ------------------------------------------------------------
        // Getter and Setter
        public string password { get { return _password; } }
        public string language { get { return _language; } }
        public string firstName { get { return _firstName; } }
        public string lastName { get { return _lastName; } }
        public string emailAddress { get { return _emailAddress; } }
        public string username { get { return _username; } }
        public string timeZone { get { return _timeZone; } }
        public string phone { get { return _phone; } }
        public string organization { get { return _organization; } }
        public string position { get { return _position; } }
        public List<string> customAttributes { get { return _customAttributes; } }
        public List<msBookedGroup> groups { get { return _groups; } }

        // Escape text for use inside a JSON string literal
        private static string JsonEscape(string value)
        {
            // Identical to JsonEscape in msBookedResourceRequest. A change to the escaping rules
            // has to be made in both copies.
            if (value == null) return "";
            StringBuilder sb = new StringBuilder(value.Length);
            foreach (char c in value)
            {
                switch (c)
                {
                    case '"': sb.Append("\\\""); break;
                    case '\\': sb.Append("\\\\"); break;
                    case '\n': sb.Append("\\n"); break;
                    case '\r': sb.Append("\\r"); break;
                    case '\t': sb.Append("\\t"); break;
                    default:
                        if (c < 0x20 || c == '\u2028' || c == '\u2029')
                            sb.Append("\\u" + ((int)c).ToString("x4"));
                        else
                            sb.Append(c);
                        break;
                }
            }
            return sb.ToString();
        }

        // Convert Member Request data to JSON string to send in HTTP BODY
        public string Serialize()
        {
            // Produces a JSON object string with the account fields, an empty customAttributes
            // array and a groups array of IDs.
            StringBuilder _body = new StringBuilder();
            _body.Append("{");
            // All fragments are built before anything is appended. If building throws, for example
            // because the groups list holds a null element, the message is printed only in debug
            // mode and the result is just "{}".
            try
            {
                string _passwordString =        "\"password\":\"" + JsonEscape(_password) + "\"";
                string _languageString =        "\"language\":\"" + JsonEscape(_language) + "\"";
                string _firstNameString =       "\"firstName\":\"" + JsonEscape(_firstName) + "\"";
                string _lastNameString =        "\"lastName\":\"" + JsonEscape(_lastName) + "\"";
                string _emailAddressString =    "\"emailAddress\":\"" + JsonEscape(_emailAddress) + "\"";
                // The key names differ from the fields: userName has a capital N and timezone is
                // lowercase. These spellings are what the server receives.
                string _userNameString =        "\"userName\":\"" + JsonEscape(_username) + "\"";
                string _timeZoneString =        "\"timezone\":\"" + JsonEscape(_timeZone) + "\"";
                string _phoneString =           "\"phone\":\"" + JsonEscape(_phone) + "\"";
                string _organizationString =    "\"organization\":\"" + JsonEscape(_organization) + "\"";
                string _positionString =        "\"position\":\"" + JsonEscape(_position) + "\"";
                 //This variable is ignored, for future consideration.
                string _customAttributesString ="\"customAttributes\":[]";
                // Groups are sent as an array of bare IDs. Groups with IDs 3 and 7 give
                // "groups":[3,7], and a null or empty list gives "groups":[].
                string _groupString = "\"groups\":[";
                if (_groups != null)
                {
                    foreach (msBookedGroup _group in _groups)
                    {
                        // A comma follows each ID, and the trailing one is cut off below. That cut
                        // is guarded by Count > 0, so an empty list keeps its opening bracket.
                        _groupString += _group.ID + ",";
                    }
                    // Remove the last comma
                    if (_groups.Count > 0)
                        _groupString = _groupString.Substring(0, _groupString.Length - 1);
                }
                _groupString += "]";

                // ------------------------------------
                _body.Append(_passwordString + ",");
                _body.Append(_languageString + ",");
                _body.Append(_firstNameString + ",");
                _body.Append(_lastNameString + ",");
                _body.Append(_emailAddressString + ",");
                _body.Append(_userNameString + ",");
                _body.Append(_timeZoneString + ",");
                _body.Append(_phoneString + ",");
                _body.Append(_organizationString + ",");
                _body.Append(_positionString + ",");
                _body.Append(_customAttributesString + ",");
                // Groups is the last fragment, so it has no trailing comma. New fields must go
                // before it or add the comma.
                _body.Append(_groupString);
            }
            catch (Exception ex)
            {
                if (msUtility.debugMode)
                    Console.WriteLine(ex.Message);
            }
            // ------------------------------------
            _body.Append("}");
            return _body.ToString();
        }
    }

    /// <summary>
    /// Read-only result type that holds a url and a file name taken from a server response. Both
    /// stay empty strings when the data has no such values.
    /// </summary>
    public class msBookedAttachments
    {
        private string _url = "";
        private string _fileName = "";

        /// <summary>
        /// Takes the raw response text. Parse handles null, empty and invalid input without
        /// throwing to the caller.
        /// </summary>
        public msBookedAttachments(string json)
        {
            Parse(json);
        }

        // Message Object
        public msBookedAttachments(Dictionary<string, object> json)
        {
            Parse(json);
        }

        // Getter and Setter
        public string url { get { return _url; } }
        public string fileName { get { return _fileName; } }

        // Takes server responded data from HTTP operation and create an member object.
        private void Parse(string json)
        {
            // A null or empty string skips parsing completely, so url and fileName keep their
            // initial empty values.
            if (!string.IsNullOrEmpty(json))
            {
                try
                {
                    // Parse the response and create dictionary object
                    var _jsonObj = fastJSON.JSON.Parse(json) as Dictionary<string, object>;

                    // The as cast yields null when the top-level JSON is not an object, such as an
                    // array, and then nothing is set.
                    if (_jsonObj != null)
                    {
                        Parse(_jsonObj);
                    }
                }
                catch (Exception ex)
                {
                    // Parse errors are swallowed. The exception message is written to the console
                    // only when msUtility.debugMode is on.
                    if (msUtility.debugMode)
                        Console.WriteLine(ex.Message);
                }
            }
        }
        /// <summary>
        /// Shared by both constructors: the string overload ends here after parsing, and the
        /// dictionary overload calls it directly.
        /// </summary>
        private void Parse(Dictionary<string, object> json)
        {
            if (json != null)
            {
                try
                {
                    if (json != null)
                    {
                        // A key that is missing or holds null leaves its field as an empty string,
                        // so callers cannot tell an absent url from a blank one.
                        if (json.ContainsKey("url"))
                        {
                            if (json["url"] != null)
                            {
                                // ToString turns any value into text, so a number or nested object
                                // here is stored as its string form, not rejected.
                                _url = json["url"].ToString();
                            }
                        }
                        if (json.ContainsKey("fileName"))
                        {
                            if (json["fileName"] != null)
                            {
                                _fileName = json["fileName"].ToString();
                            }
                        }
                        
                    }
                }
                catch (Exception ex)
                {
                    if (msUtility.debugMode)
                        Console.WriteLine(ex.Message);
                }
            }
        }
    }

    /// <summary>
    /// A set of seven week days that writes out only the enabled ones, as a JSON array of their
    /// IDs. It is used for the weekdays field of a recurrence rule.
    /// </summary>
    public class msBookedWeekDays
    {
        private msBookedWeekDay _monday = null;
        private msBookedWeekDay _tuesday = null;
        private msBookedWeekDay _wednesday = null;
        private msBookedWeekDay _thursday = null;
        private msBookedWeekDay _friday = null;
        private msBookedWeekDay _saturday = null;
        private msBookedWeekDay _sunday = null;

        /// <summary>
        /// Each day is created disabled and given its position, from 0 for Monday to 6 for Sunday.
        /// A new instance therefore serializes to [].
        /// </summary>
        public msBookedWeekDays()
        {
            _monday =       new msBookedWeekDay("monday", 0, false);
            _tuesday =      new msBookedWeekDay("tuesday", 1, false);
            _wednesday =    new msBookedWeekDay("wednesday", 2, false);
            _thursday =     new msBookedWeekDay("thursday", 3, false);
            _friday =       new msBookedWeekDay("friday", 4, false);
            _saturday =     new msBookedWeekDay("saturday", 5, false);
            _sunday =       new msBookedWeekDay("sunday", 6, false);
        }

        // Getter and Setter
        public msBookedWeekDay Monday       { get { return _monday; } }
        public msBookedWeekDay Tuesday      { get { return _tuesday; } }
        public msBookedWeekDay Wednesday    { get { return _wednesday; } }
        public msBookedWeekDay Thursday     { get { return _thursday; } }
        public msBookedWeekDay Friday       { get { return _friday; } }
        public msBookedWeekDay Saturday     { get { return _saturday; } }
        public msBookedWeekDay Sunday       { get { return _sunday; } }

        // Convert to JSON string to prepare for HTTPPOST request
        public override string ToString()
        {
            // Days are checked in a fixed Monday-to-Sunday order, so the array order never depends
            // on the order in which days were enabled.
            List<int> _enableWeekDayList = new List<int>();
            if (_monday.IsEnable    == true) { _enableWeekDayList.Add(_monday.ID);      }
            if (_tuesday.IsEnable   == true) { _enableWeekDayList.Add(_tuesday.ID);     }
            if (_wednesday.IsEnable == true) { _enableWeekDayList.Add(_wednesday.ID);   }
            if (_thursday.IsEnable  == true) { _enableWeekDayList.Add(_thursday.ID);    }
            if (_friday.IsEnable    == true) { _enableWeekDayList.Add(_friday.ID);      }
            if (_saturday.IsEnable  == true) { _enableWeekDayList.Add(_saturday.ID);    }
            if (_sunday.IsEnable    == true) { _enableWeekDayList.Add(_sunday.ID);      }
            string _dayInString = "";
            // If Monday and Friday are enabled with IDs 0 and 4, the loop builds "0,4,". The
            // trailing comma is then removed, and the result is [0,4].
            foreach (int _day in _enableWeekDayList)
            {
                _dayInString = _dayInString + _day + ",";
            }
            // Remove the last comma
            if (_dayInString.Length > 0)
                _dayInString = _dayInString.Substring(0, (_dayInString.Length - 1));

            // The brackets are added after the comma is trimmed. No day enabled gives "[]".
            return "[" + _dayInString + "]";
        }
    }

    /// <summary>
    /// Describes how a reservation repeats. Its ToString gives the JSON object that a request can
    /// use as its recurrence rule.
    /// </summary>
    public class msBookedRecurrenceRule
    {
        private int _interval = -1;
        private EmsMonthlyType _monthlyType = EmsMonthlyType.Null;
        private EmsRecurrenceRuleType _type = EmsRecurrenceRuleType.none;
        /// <summary>
        /// DateTime.Now is only an initial value, because the constructor always sets the
        /// termination date.
        /// </summary>
        private DateTime _repeatTerminationDate = DateTime.Now;
        private msBookedWeekDays _weekDays = null;

        public msBookedRecurrenceRule(int interval, EmsMonthlyType monthlyType, EmsRecurrenceRuleType type,
                        DateTime repeatTerminationDate, msBookedWeekDays weekDays)
        {
            _interval               = interval;
            _monthlyType            = monthlyType;
            _type                   = type;
            _repeatTerminationDate  = repeatTerminationDate;
            _weekDays               = weekDays;
        }

        // Convert to JSON string to prepare for HTTPPOST request
        public override string ToString()
        {
            // Type and monthlyType are sent as quoted enum member names, so
            // EmsRecurrenceRuleType.none becomes "none". Interval is a bare number, and weekdays
            // is included as a raw array, not a string. The colons are escaped so they come out as
            // ':' in every culture; a time of 14:05:00 is written as T14:05:00.
            string _recurrenceRuleObject =
                    "{" +
                         "\"type\":\"" + _type.ToString() + "\"," + 
                         "\"interval\":" + _interval + "," +
                         "\"monthlyType\":\"" + _monthlyType.ToString() + "\"," +
                         "\"repeatTerminationDate\":\"" + _repeatTerminationDate.ToString("yyyy-MM-ddTHH\\:mm\\:ss") + "\"," +
                         "\"weekdays\":" + _weekDays.ToString() + 
                    "}";
            // The returned text is a complete JSON object meant to be embedded as a value, not a
            // full request body.
            return _recurrenceRuleObject;
        }
    }
}
