/*
 * Drives a room display from a calendar feed. configure() chooses a msCalendarService constructor
 * from serviceType and from which credential fields are filled, hooks onCalendarRefresh to the
 * service's refresh callback and starts its thread, so every property must be set before
 * configure() runs. On each refresh, the matching calendar's appointments are sorted by start. The
 * earliest one feeds the title, begin, end, duration, busy switch and guest-list components, and
 * they are cleared when there is none. _currentStart and _currentEnd remember that appointment, so
 * the one-shot scene timers armed by initSceneryTimer are only rebuilt when its times change.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GarvoTix;

namespace RoomBooking
{
    //#################################

    public class widgetFunction
    {
        /// <summary>
        /// Start and end of the earliest appointment seen at the last refresh. They are MinValue at
        /// first, so the first appointment always counts as changed and drops any pending scene
        /// timer.
        /// </summary>
        DateTime _currentStart = DateTime.MinValue;
        DateTime _currentEnd = DateTime.MinValue;
        /// <summary>
        /// Refresh period in milliseconds (5 * 1000 = 5000). It is exposed as updateTime and passed
        /// to each service constructor.
        /// </summary>
        int _refreshTime = 5 * 1000;
        /// <summary>
        /// One-shot timers that fire scenarioBefore and scenarioAfter. Null means no timer is
        /// pending; initSceneryTimer checks this before arming a new one, and each Elapsed handler
        /// sets its field back to null.
        /// </summary>
        System.Timers.Timer _scenarioBeforeTimer = null;
        System.Timers.Timer _scenarioAfterTimer = null;

        Logic.Components.EVE.EVEInfo _mainComponent = null;
        msCalendarService _calendarService = null;

        public Logic.Components.EVE.EVEInfo mainComponent
        {
            get { return _mainComponent; }
            set { _mainComponent = value; }
        }

        RoomBooking_Plugin.RoomBooking_Base _baseObject = null;
        public RoomBooking_Plugin.RoomBooking_Base baseObject
        {
            get { return _baseObject; }
            set { _baseObject = value; }
        }


        string _calendarName = "";
        public string calendarName
        {
            get { return _calendarName; }
            set { _calendarName = value; }
        }

        string _vacantText = "";
        public string vacantText
        {
            get { return _vacantText; }
            set { _vacantText = value; }
        }

        string _domain = "";
        public string domain
        {
            get { return _domain; }
            set { _domain = value; }
        }

        string _username = "";
        public string username
        {
            get { return _username; }
            set { _username = value; }
        }

        string _email = "";
        public string email
        {
            get { return _email; }
            set { _email = value; }
        }

        string _password = "";
        public string password
        {
            get { return _password; }
            set { _password = value; }
        }

        string _locale = "en-us";
        public string locale
        {
            get { return _locale; }
            set { _locale = value; }
        }

        string _proxy = "";
        public string proxy
        {
            get { return _proxy; }
            set { _proxy = value; }
        }

        string _clientID = "";
        public string clientID
        {
            get { return _clientID; }
            set { _clientID = value; }
        }

        public int updateTime
        {
            get { return _refreshTime; }
            set { _refreshTime = value; }
        }

        /// <summary>
        /// Time offset handed to every msCalendarService constructor. A non-zero value alone is
        /// enough to get past the all-empty check in configure.
        /// </summary>
        TimeSpan _offset = TimeSpan.Zero;
        Logic.Components.EVE.EVEInfo _eventName = null;
        public Logic.Components.EVE.EVEInfo eventName
        {
            get { return _eventName; }
            set { _eventName = value; }
        }

        Logic.Components.EVE.EVEInfo _beginEvent = null;
        public Logic.Components.EVE.EVEInfo beginEvent
        {
            get { return _beginEvent; }
            set { _beginEvent = value; }
        }

        Logic.Components.EVE.EVEInfo _endEvent = null;
        public Logic.Components.EVE.EVEInfo endEvent
        {
            get { return _endEvent; }
            set { _endEvent = value; }
        }

        Logic.Components.EVE.EVEInfo _eventDuration = null;
        public Logic.Components.EVE.EVEInfo eventDuration
        {
            get { return _eventDuration; }
            set { _eventDuration = value; }
        }

        Logic.Components.EVE.EVEInfo _title = null;
        public Logic.Components.EVE.EVEInfo title
        {
            get { return _title; }
            set { _title = value; }
        }


        Logic.Components.EVE.EVEInfo _guestsList = null;
        public Logic.Components.EVE.EVEInfo guestsList
        {
            get { return _guestsList; }
            set { _guestsList = value; }
        }

        Logic.Components.EVE.EVEVRScene _scenarioBefore = null;
        public Logic.Components.EVE.EVEVRScene scenarioBefore
        {
            get { return _scenarioBefore; }
            set { _scenarioBefore = value; }
        }

        /// <summary>
        /// How long before the appointment start scenarioBefore fires. A negative value disables
        /// that timer in initSceneryTimer.
        /// </summary>
        TimeSpan _startSceneryOffset = System.TimeSpan.Zero;
        public TimeSpan startSceneryOffset
        {
            get { return _startSceneryOffset; }
            set { _startSceneryOffset = value; }
        }

        Logic.Components.EVE.EVEVRScene _scenarioAfter = null;
        public Logic.Components.EVE.EVEVRScene scenarioAfter
        {
            get { return _scenarioAfter; }
            set { _scenarioAfter = value; }
        }

        /// <summary>
        /// How long after the appointment end scenarioAfter fires. A negative value disables that
        /// timer as well.
        /// </summary>
        TimeSpan _endSceneryOffset = System.TimeSpan.Zero;
        public TimeSpan endSceneryOffset
        {
            get { return _endSceneryOffset; }
            set { _endSceneryOffset = value; }
        }

        Logic.Components.EVE.EVESwitch _meetingInProgress = null;
        public Logic.Components.EVE.EVESwitch meetingInProgress
        {
            get { return _meetingInProgress; }
            set { _meetingInProgress = value; }
        }

        public TimeSpan offset
        {
            get { return _offset; }
            set { _offset = value; }
       
        }
        /// <summary>
        /// Server version passed only by the two Exchange constructors that take the email and
        /// username together.
        /// </summary>
        Microsoft.Exchange.WebServices.Data.ExchangeVersion _serverVersion = Microsoft.Exchange.WebServices.Data.ExchangeVersion.Exchange2007_SP1;
        public Microsoft.Exchange.WebServices.Data.ExchangeVersion serverVersion
        {
            get { return _serverVersion; }
            set { _serverVersion = value; }

        }


        /// <summary>
        /// With the default Unknown, the switch in configure matches no case and builds no service.
        /// </summary>
        ECalendarServiceType _serviceType = ECalendarServiceType.Unknown;
        public ECalendarServiceType serviceType
        {
            get { return _serviceType;  }
            set { _serviceType = value; }
        }

    /// <summary>
    /// Reads the properties once to pick a constructor. If no branch matches, no service is built
    /// and no refresh callback will ever run.
    /// </summary>
    public void configure()
        {
            // All six checks must hold for the error path. If the type is Unknown but, for
            // example, an email is filled in, no message is printed and the switch simply builds
            // nothing.
            if (_serviceType == ECalendarServiceType.Unknown &&
           string.IsNullOrEmpty(_email) &&
            string.IsNullOrEmpty(_domain) &&
            string.IsNullOrEmpty(_password) && 
            string.IsNullOrEmpty(_username) &&
            _offset == TimeSpan.Zero
            )
            {
                Console.WriteLine("[" + DateTime.Now + "][Error : All RoomBooking parameter are empty]");
                return;
            }

            switch (_serviceType)
            {
                case ECalendarServiceType.Exchange:
                    {
                        // Exchange picks a constructor in this order: email and username (with the
                        // domain, or with an empty one when no domain is set), then email alone,
                        // then domain and username. With none of these present no service is
                        // created.
                        if (!string.IsNullOrEmpty(_email) && !string.IsNullOrEmpty(_username)) //Exchange with domain ad username email and password
                        {
                            if (!string.IsNullOrEmpty(_domain)) //With domain ad username email and password
                            {
                                _calendarService = new msCalendarService(_domain, _username, _email, _password, _offset, _serverVersion, _refreshTime, _proxy);
                            }
                            else //With username and email:
                            {
                                _calendarService = new msCalendarService("",  _username, _email, _password, _offset, _serverVersion, _refreshTime, _proxy);
                            }
                        }
                        else if (!string.IsNullOrEmpty(_email)) //With email and password
                        { 
                            _calendarService = new msCalendarService( _email, _password, _offset, _serverVersion, _refreshTime, "");
                        }
                        else if (!string.IsNullOrEmpty(_domain) && !string.IsNullOrEmpty(_username))
                        {
                            _calendarService = new msCalendarService(_domain, _username, _password, _offset, _serverVersion, _refreshTime, "");

                        }
                        break;
                    }
                case ECalendarServiceType.Google:
                    {
                        // Google only requires an email to be set, but the service is built from
                        // the calendar name, offset and refresh time.
                        if (!string.IsNullOrEmpty(_email))
                        {
                            _calendarService = new msCalendarService(_calendarName, _offset, _refreshTime);
                        }
                        break;
                    }
                case ECalendarServiceType.MicrosoftGraph:
                    {
                        // Graph needs email, password and domain; the username is passed only when
                        // it is also set. clientID is passed in both cases without being checked.
                        if (!string.IsNullOrEmpty(_email) && !string.IsNullOrEmpty(_password) && !string.IsNullOrEmpty(_domain) && !string.IsNullOrEmpty(_username))
                        {
                            _calendarService = new msCalendarService(_clientID, _email, _password, _username, _domain, _offset, _refreshTime);
                        }
                        else if (!string.IsNullOrEmpty(_email) && !string.IsNullOrEmpty(_password) && !string.IsNullOrEmpty(_domain))
                        {
                            _calendarService = new msCalendarService(_clientID, _email, _password, _domain, _offset, _refreshTime);
                        }
                        break;
                    }
                case ECalendarServiceType.BookedScheduler:
                    {
                        // BookedScheduler needs username, password and domain, and also receives
                        // calendarName.
                        if (!string.IsNullOrEmpty(_username) && !string.IsNullOrEmpty(_password) && !string.IsNullOrEmpty(_domain))
                        {
                            _calendarService = new msCalendarService(_username, _password, _domain, _offset, _refreshTime, _calendarName);
                        }
                        break;
                    }
            }

            // Only a built service is wired up. The refresh handler is set before
            // Thread_StartService is called.
            if (_calendarService != null)
            {
                _calendarService.stackTrace = false;
                // Plain assignment, not +=, so this becomes the service's only refresh handler.
                _calendarService.OnRefreshAppointments = new msCalendarAppointmentsEvent(onCalendarRefresh);
                _calendarService.Thread_StartService();
            }

        }

        /// <summary>
        /// Called by the service with its calendars. Only calendars whose name equals calendarName
        /// ignoring case are used. For Google every calendar passed in is processed, so with
        /// several calendars the last one processed decides the outputs.
        /// </summary>
        void onCalendarRefresh(List<msCalendar> calendars)
        {
            foreach (msCalendar calendar in calendars)
            {
                // && binds tighter than ||, so the Google test bypasses both the null check and
                // the name match.
                if (_calendarName != null && calendar.CalendarName.ToLower() == _calendarName.ToLower() || _serviceType == ECalendarServiceType.Google)
                {
                    Console.WriteLine("Trying to refresh --> " + calendar.CalendarName + " email " + email + " appointments " + calendar.Appointments.Count);

                    // Sorting by Start makes index 0 the earliest appointment in the list, which
                    // every output below reads.
                    calendar.Appointments = calendar.Appointments.OrderBy(x => x.Start).ToList();

                    if (calendar.Appointments.Count > 0) //If an appointment available
                    {
                        Console.WriteLine("Refresh : " + calendar.CalendarName + " "+ calendar.Appointments[0].Subject);


                        // When the earliest appointment's start moves, the pending before-timer
                        // belongs to the old time. It is dropped so initSceneryTimer can arm one
                        // for the new start.
                        if (_currentStart != calendar.Appointments[0].Start)
                        {
                            _currentStart = calendar.Appointments[0].Start;
                            if (_scenarioBeforeTimer != null)
                            {
                                _scenarioBeforeTimer.Stop();
                                _scenarioBeforeTimer.Dispose();
                                _scenarioBeforeTimer = null;

                            }
                        }

                        // The same applies to the end time and the after-timer.
                        if (_currentEnd != calendar.Appointments[0].End)
                        {
                            _currentEnd = calendar.Appointments[0].End;

                            if (_scenarioAfterTimer != null)
                            {
                                _scenarioAfterTimer.Stop();
                                _scenarioAfterTimer.Dispose();
                                _scenarioAfterTimer = null;

                            }
                        }

                        // Arms whichever timers are missing and still ahead. An unchanged
                        // appointment keeps its running timers, since their fields are not null.
                        initSceneryTimer(calendar.Appointments[0]);



                        // Each update is wrapped so that a failing component does not stop the
                        // others. A write happens only when the shown value differs.
                        if (_title != null)
                        {
                            try
                            {
                                if (calendar.Appointments[0].Subject != _title.getValueAsString())
                                    _title.updateValue(calendar.Appointments[0].Subject);
                            }
                            catch { }
                        }

                        if (_beginEvent != null)
                        {
                            try
                            {
                                // The skip test compares against Start's default string form,
                                // while the written value is the locale-formatted form from
                                // ToStringWithCulture.
                                if (calendar.Appointments[0].Start.ToString() != _beginEvent.getValueAsString())
                                    _beginEvent.updateValue(calendar.Appointments[0].Start.ToStringWithCulture(_locale, msUtility.EDateTimeCultureType.eve));
                            }
                            catch { }
                        }

                        if (_endEvent != null)
                        {
                            try { 
                                if (calendar.Appointments[0].End.ToString() != _endEvent.getValueAsString())
                                    _endEvent.updateValue(calendar.Appointments[0].End.ToStringWithCulture(_locale,msUtility.EDateTimeCultureType.eve));
                            }
                            catch { }
                        }

                        if (_eventDuration != null)
                        {
                            // Whole days are folded into hours. For example, 09:00 to 10:30 gives
                            // 1 h 30 min, written as "01:30", and a span of 1 day 2 h 5 min gives
                            // 26 hours, written as "26:05". Seconds are dropped.
                            TimeSpan ts = calendar.Appointments[0].End - calendar.Appointments[0].Start;

                            // Difference in minutes.
                            int mins = ts.Minutes;

                            // Difference in hours.
                            int hours = ts.Hours + (int)(ts.Days * 24);
                            string duration = "";
                            duration = hours.ToString("D2") + ":" + mins.ToString("D2");
                            // Unlike the other outputs, this write has no try and no changed-value
                            // check.
                            _eventDuration.updateValue(duration);
                        }



                        if (_meetingInProgress != null)
                        {
                            // refreshSwitch reads index 0 again from the already sorted list.
                            refreshSwitch(calendar);

                        }

                        if (_guestsList != null)
                        {
                            // Builds a stringlist text that alternates an index and a display name
                            // for each attendee. An attendee needs a name or an address; one with
                            // neither is skipped and uses no index.
                            int i = 0;
                            string attendees = "";
                            // With no attendees the string stays empty, and the component receives
                            // "".
                            if (calendar.Appointments[0].Attendees.Count > 0)
                            {
                                try
                                {
                                    // Example: for an attendee named Ann, then one with no name
                                    // whose address starts with first.last before the @, the
                                    // result is {  "type": "stringlist",  "data":
                                    // ["0","Ann","1","First Last "]}.
                                    attendees = "{  \"type\": \"stringlist\",  \"data\": [";
                                    foreach (msAttendee attendee in calendar.Appointments[0].Attendees)
                                    {
                                        if (!string.IsNullOrEmpty(attendee.Name) || !string.IsNullOrEmpty(attendee.Address))
                                        {
                                            if (i == 0)
                                                attendees += "\"" + i + "\",";
                                            else
                                                attendees += ",\"" + i + "\",";

                                            
                                            // The name is used unless it is empty or equal to the
                                            // address; in that case a name is derived from the
                                            // address.
                                            if (!string.IsNullOrEmpty(attendee.Name) && (attendee.Name != attendee.Address))
                                            {
                                                if(i==0) attendees += "\"" + attendee.Name + "\"";
                                                else attendees += "\"" + attendee.Name + "\"";
                                                i++;
                                            }
                                            else
                                            {
                                                // Takes the part before @, splits it on dots and
                                                // upper-cases the first letter of each piece. When
                                                // there are several pieces, a space follows each
                                                // one, so "first.last" becomes "First Last " with a
                                                // trailing space, while "admin" becomes "Admin".
                                                string u = "";
                                                string[] splitMail = attendee.Address.Split('@');
                                                if (splitMail.Length > 0)
                                                {
                                                    string[] splitDot = splitMail[0].Split('.');
                                                    foreach (string n in splitDot)
                                                    {
                                                        for (int j = 0; j < n.Length; j++)
                                                        {
                                                            if (j == 0)
                                                            {
                                                                u += n[j].ToString().ToUpper();
                                                            }
                                                            else
                                                            {
                                                                u += n[j].ToString();
                                                            }
                                                        }
                                                        if(splitDot.Length>1)u+=" ";
                                                    }

                                                }
                                                
                                                if (i == 0)
                                                    attendees += "\"" + u + "\"";
                                                else
                                                    attendees += "\"" + u + "\"";
                                                i++;
                                            }

                                        }

                                    }
                                }
                                catch (Exception e)
                                {
                                    // An exception while building is only logged, and the text
                                    // built so far still gets the closing ]} below.
                                    Console.WriteLine(e.Message);
                                }

                                attendees += "]}";
                            }

                            _guestsList.updateValue(attendees);
                        }
                    }
                    else
                    {
                        // No appointment: the title shows vacantText and the time fields are
                        // blanked, each only if its value differs.
                        if (_title != null)
                        {
                            try { if(_title.getValueAsString()!=_vacantText) _title.updateValue(_vacantText); } catch { }
                        }
                        if (_beginEvent != null)
                        {
                            try { if(_beginEvent.getValueAsString()!="") _beginEvent.updateValue(""); } catch { }
                        }

                        if (_endEvent != null)
                        {
                            try { if(_endEvent.getValueAsString()!="") _endEvent.updateValue(""); } catch { }
                        }

                        if (_eventDuration != null)
                        {
                            try { if (_eventDuration.getValueAsString() != "") _eventDuration.updateValue(""); } catch { }
                        }

                        if (_meetingInProgress != null)
                        {
                            // Passing null turns the busy switch off.
                            refreshSwitch(null);

                        }

                        if (_guestsList != null)
                        {
                            // guestsList is cleared every time, without a try.
                            _guestsList.updateValue("");
                        }

                    }


                }
            }
        }

        /// <summary>
        /// Arms a timer only when none is pending, the offset is not negative, the scene is set and
        /// the trigger moment is still ahead. The interval is the remaining time in milliseconds:
        /// for a start at 10:00 with a 15 min offset, checked at 09:40, it is 5 min = 300000 ms.
        /// </summary>
        private void initSceneryTimer(msAppointment appointment)
        {
            if (_scenarioBeforeTimer == null && System.DateTime.Now < appointment.Start - _startSceneryOffset)
            {
                if (_startSceneryOffset >= System.TimeSpan.Zero)
                {
                    if (_scenarioBefore != null)
                    {
                        try
                        {
                            // System.Timers.Timer rejects an interval of zero or above
                            // Int32.MaxValue. A trigger that is too close or too far off throws
                            // here, and the exception is only logged.
                            _scenarioBeforeTimer = new System.Timers.Timer((appointment.Start - _startSceneryOffset - System.DateTime.Now).TotalMilliseconds);
                            _scenarioBeforeTimer.Elapsed += new System.Timers.ElapsedEventHandler(_scenarioBeforeTimer_Elapsed);
                            _scenarioBeforeTimer.Start();
                        }
                        catch (Exception e)
                        {
                            Console.WriteLine(e.Message);
                        }
                    }
                }


            }

            if (_scenarioAfterTimer == null && System.DateTime.Now < appointment.End + _endSceneryOffset)
            {
                if (_endSceneryOffset >= System.TimeSpan.Zero)
                {
                    if (_scenarioAfter != null)
                    {
                        
                        try
                        {
                            // The trigger is end plus offset, with the same interval limits and
                            // logging as the before-timer.
                            _scenarioAfterTimer = new System.Timers.Timer((appointment.End + _endSceneryOffset - System.DateTime.Now).TotalMilliseconds);
                            _scenarioAfterTimer.Elapsed += new System.Timers.ElapsedEventHandler(_scenarioAfterTimer_Elapsed);
                            _scenarioAfterTimer.Start();
                        }
                        catch (Exception e)
                        {
                            Console.WriteLine(e.Message);
                        }
                    }
                }

            }

        }

        /// <summary>
        /// Fires the scene, then stops and releases the timer. Timers auto-reset by default, so
        /// Stop is what keeps it to one shot. Clearing the field lets initSceneryTimer arm it again
        /// for a later appointment.
        /// </summary>
        private void _scenarioBeforeTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            _scenarioBefore.updateValue(true);
            _scenarioBeforeTimer.Stop();
            _scenarioBeforeTimer.Dispose();
            _scenarioBeforeTimer = null;
        }

        /// <summary>
        /// Same one-shot behaviour for scenarioAfter.
        /// </summary>
        private void _scenarioAfterTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            _scenarioAfter.updateValue(true);
            _scenarioAfterTimer.Stop();
            _scenarioAfterTimer.Dispose();
            _scenarioAfterTimer = null;
        }

        /// <summary>
        /// Sets meetingInProgress true when the trimmed current time lies between the earliest
        /// appointment's start and end, both inclusive, and false for null. The component is
        /// written only when its value changes, and any exception is swallowed.
        /// </summary>
        private void refreshSwitch(msCalendar calendar)
        {
            try
            {


                bool busy = false;
                if (calendar != null)
                {
                    if (msUtility.Trim(DateTime.Now, 600000000) >= calendar.Appointments[0].Start && msUtility.Trim(DateTime.Now, 600000000) <= calendar.Appointments[0].End)

                        busy = true;
                    else
                        busy = false;

                }
                else
                {
                    busy = false;
                }

                if(_meetingInProgress.getValueAsBoolean()!=busy)
                    _meetingInProgress.updateValue(busy);
            }
            catch (Exception)
            {

            }
        }
    }

    //#################################

}
