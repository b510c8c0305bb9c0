/*
 * Holds one calendar appointment as a plain data object. Every field has a get/set property with
 * no validation, and the only logic is in Start and End, which convert to local time when the
 * constructor flag asks for it. Strings start empty, lists start empty, nested objects and the
 * credential start null, and enums start at Unknown, so the reference-typed members need a null
 * check before use. The list getters hand out the stored list itself, so changes a caller makes
 * through them change the appointment.
 */
using System;
using System.Collections.Generic;

public class msAppointment
{


    /// <summary>
    /// Stored as given with no range check, so zero or negative values pass through unchanged.
    /// </summary>
    private int _reminderMinutesBeforeStart = 0;
    private string _subject = "";
    private string _id = "";
    private string _changeKey = "";
    private string _originalEndTimeZone = "";
    private string _originalStartTimeZone = "";
    private string _iCalUId = "";
    private string _seriesMasterId = "";
    private string _webLink = "";
    private string _culture = "";
    private string _timeZone = "";
    /// <summary>
    /// Starts as an empty list, but the setter accepts null, after which the getter returns null.
    /// </summary>
    private List<string> _categories = new List<string>();
    private bool _hasAttachment = false;
    private bool _isAllDay = false;
    private bool _isCancelled = false;
    private bool isOrganizer = false;
    private bool _isReminderOn = false;
    private bool _responseRequested = false;
    /// <summary>
    /// Set only by the constructor and exposed by no property, so the Start/End conversion mode is
    /// fixed for the object's lifetime.
    /// </summary>
    private bool _convertTimeToLocalTime = false;

    /// <summary>
    /// Defaults to the moment of construction with Kind Local, so the getter's ToLocalTime returns
    /// it unchanged.
    /// </summary>
    private DateTime _start = DateTime.Now;
    private DateTime _end = DateTime.Now;

    /// <summary>
    /// These have no initializer and hold default(DateTimeOffset), which is DateTimeOffset.MinValue
    /// with a zero offset, until set.
    /// </summary>
    private DateTimeOffset _createDateTime;
    private DateTimeOffset _lastModifiedDateTime;
    private DateTimeOffset _originalStart;

    private List<msAttendee> _attendees = new List<msAttendee>();
    private List<msAttachment> _attachment = new List<msAttachment>();

    /// <summary>
    /// Nested objects start null and stay null unless a caller assigns them.
    /// </summary>
    private msBody _body = null;
    private msLocation _location = null;
    private msOrganizer _organizer = null;
    private msPatternedRecurrence _recurrence = null;
    private msResponseStatus _responseStatus = null;


    /// <summary>
    /// Each enum member starts at Unknown, which marks a value that has not been set yet.
    /// </summary>
    private msEImportance _importance = msEImportance.Unknown;
    private msESensitivity _sensitivity = msESensitivity.Unknown;
    private msEShowAs _showAs = msEShowAs.Unknown;
    private msEAppointmentType _type = msEAppointmentType.Unknown;
    private msCredential _credential = null;

/// <summary>
/// Passing true makes Start and End store and return local time, and the default false keeps values
/// exactly as given.
/// </summary>
public msAppointment(bool convertTimeToLocalTime = false)
{
        _convertTimeToLocalTime = convertTimeToLocalTime;
}

    public string Subject
    {
        get
        {
            return _subject;
        }
        set
        {
            _subject = value;
        }
    }

    public string ChangeKey
    {
        get
        {
            return _changeKey;
        }
        set
        {
            _changeKey = value;
        }
    }

    public string ID
    {
        get
        {
            return this._id;
        }
        set
        {
            this._id = value;
        }
    }
    public string OriginalEndTimeZone
    {
        get
        {
            return this._originalEndTimeZone;
        }
        set
        {
            _originalEndTimeZone = value;
        }
    }

    public string OriginalStartTimeZone
    {
        get
        {
            return this._originalStartTimeZone;
        }
        set
        {
            _originalStartTimeZone = value;
        }
    }

    public string ICalUId
    {
        get
        {
            return _iCalUId;
        }
        set
        {
            _iCalUId = value;
        }
    }

    public string SeriesMasterId
    {
        get
        {
            return _seriesMasterId;
        }
        set
        {
            _seriesMasterId = value;
        }
    }

    public string WebLink
    {
        get
        {
            return _webLink;
        }
        set
        {
            _webLink = value;
        }
    }

    public string Culture
    {
        get
        {
            return _culture;
        }
        set
        {
            _culture = value;
        }
    }

    public string TimeZone
    {
        get
        {
            return _timeZone;
        }
        set
        {
            _timeZone = value;
        }
    }
    public List<string> Categories
    {
        get
        {
            return _categories;
        }
        set
        {
            _categories = value;
        }
    }

    /// <summary>
    /// With conversion on, the setter follows DateTime.ToLocalTime: a Utc or Unspecified value is
    /// taken as UTC and shifted, and a Local value is kept. For example, 12:00 Utc set in a UTC+2
    /// zone is stored as 14:00 Local. The getter's second ToLocalTime then returns 14:00 unchanged,
    /// because the stored Kind is already Local.
    /// </summary>
    public DateTime Start
    {
        get
        {
            if (_convertTimeToLocalTime)
            {
                return _start.ToLocalTime();
            }
            else
            {
                return _start;
            }
        }
        set
        {
            if(_convertTimeToLocalTime)
            {
                _start = value.ToLocalTime();
            }
            else
            {
                _start = value;
            }
        }
    }

    /// <summary>
    /// Follows the same conversion rule as Start, and nothing checks that End falls after Start.
    /// </summary>
    public DateTime End
    {
        get
        {
            if (_convertTimeToLocalTime)
            {
                return _end.ToLocalTime();
            }
            else
            {
                return _end;
            }
        }
        set
        {
            if (_convertTimeToLocalTime)
            {
                _end = value.ToLocalTime();
            }
            else
            {
                _end = value;
            }
        }
    }

    public DateTimeOffset CreateDateTime
    {
        get
        {
            return _createDateTime;
        }
        set
        {
            _createDateTime = value;
        }
    }

    public DateTimeOffset LastModifiedDateTime
    {
        get
        {
            return _lastModifiedDateTime;
        }
        set
        {
            _lastModifiedDateTime = value;
        }
    }

    public DateTimeOffset OriginalStart
    {
        get
        {
            return _originalStart;
        }
        set
        {
            _originalStart = value;
        }
    }


    /// <summary>
    /// Returns the stored list itself, so adding to it changes this appointment.
    /// </summary>
    public List<msAttendee> Attendees
    {
        get
        {
            return _attendees;
        }
        set
        {
            _attendees = value;
        }
    }

    public List<msAttachment> Attachment
    {
        get
        {
            return _attachment;
        }
        set
        {
            _attachment = value;
        }
    }

    public bool IsAllDay
    {
        get
        {
            return this._isAllDay;
        }
        set
        {
            this._isAllDay = value;
        }
    }

    public bool IsCancelled
    {
        get
        {
            return this._isCancelled;
        }
        set
        {
            this._isCancelled = value;
        }
    }

    public bool IsOrganizer
    {
        get
        {
            return this.isOrganizer;
        }
        set
        {
            this.isOrganizer = value;
        }
    }

    public bool IsReminderOn
    {
        get
        {
            return this._isReminderOn;
        }
        set
        {
            this._isReminderOn = value;
        }
    }

    public bool ResponseRequested
    {
        get
        {
            return _responseRequested;
        }
        set
        {
            this._responseRequested = value;
        }
    }

    /// <summary>
    /// Nothing here ties this flag to the Attachment list or its count, so the two can disagree.
    /// </summary>
    public bool HasAttachment
    {
        get
        {
            return _hasAttachment;

        }
        set
        {
            _hasAttachment = value;
        }
    }

    public msLocation Location
    {
        get
        {
            return _location;
        }
        set
        {
            _location = value;
        }
    }
    public msOrganizer Organizer
    {
        get
        {
            return _organizer;
        }
        set
        {
            this._organizer = value;
        }
    }
    public msBody Body
    {
        get
        {
            return _body;
        }
        set
        {
            _body = value;
        }
    }
    public msPatternedRecurrence Recurrence
    {
        get
        {
            return _recurrence;
        }
        set
        {
            _recurrence = value;
        }
    }

    public msResponseStatus ResponseStatus
    {
        get
        {
            return _responseStatus;
        }
        set
        {
            this._responseStatus = value;
        }
    }

    public int ReminderMinutesBeforeStart
    {
        get
        {
            return _reminderMinutesBeforeStart;
        }
        set
        {
            _reminderMinutesBeforeStart = value;
        }
    }

    public msESensitivity Sensitivity
    {
        get
        {
            return _sensitivity;
        }
        set
        {
            this._sensitivity = value;
        }
    }

    public msEShowAs ShowAs
    {
        get
        {
            return _showAs;
        }
        set
        {
            this._showAs = value;
        }
    }
    public msEImportance Importance
    {
        get
        {
            return _importance;
        }
        set
        {
            this._importance = value;
        }
    }

    public msEAppointmentType Type
    {
        get
        {
            return _type;
        }
        set
        {
            _type = value;
        }
    }

    /// <summary>
    /// Kept alongside the appointment data but never read by any code in this class.
    /// </summary>
    public msCredential Credential
    {
        get
        {
            return _credential;
        }
        set
        {
            this._credential = value;
        }
    }
}
