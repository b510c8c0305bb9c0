using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using Google.Apis.Auth.OAuth2;
using Google.Apis.Calendar.v3;
using Google.Apis.Services;
using Microsoft.Exchange.WebServices.Data;
using Microsoft.Graph;
using Microsoft.Identity.Client;
using jalrovex.booked;

/// <summary>
/// Reads a mailbox's or a booking server's calendars every refresh period and hands them to
/// OnRefreshAppointments. Each calendar holds the appointments not yet ended that start before now
/// plus offset (with a zero offset, before the end of today). Backends: Exchange (EWS), Google
/// Calendar, Microsoft Graph and BookedScheduler (REST, through jalrovex.booked.msBooked). A failed
/// refresh is logged and tried again the next period.
/// </summary>
public class msCalendarService
{
    private static readonly string[] GraphScopes = new string[] { "https://graph.microsoft.com/Calendars.Read" };

    private RoomBooking.ECalendarServiceType _serviceType = RoomBooking.ECalendarServiceType.Unknown;
    private msCredential _credential = new msCredential();
    private string _clientID = "";
    private string _calendarName = "";
    private string _proxy = "";
    private TimeSpan _offset = TimeSpan.Zero;
    private int _refreshTime = 5000;
    private ExchangeVersion _serverVersion = ExchangeVersion.Exchange2007_SP1;
    private bool _stackTrace = true;
    private Thread _thread = null;

    private ExchangeService _exchange = null;
    private CalendarService _google = null;
    private GraphServiceClient _graph = null;
    private msBooked _booked = null;

    public msCalendarAppointmentsEvent OnRefreshAppointments = null;

    /// <summary>
    /// Exchange with domain, username and mailbox address (an empty domain signs in without one).
    /// </summary>
    public msCalendarService(string domain, string username, string email, string password, TimeSpan offset, ExchangeVersion serverVersion, int refreshTime, string proxy)
    {
        InitExchange(domain, username, email, password, offset, serverVersion, refreshTime, proxy);
    }

    /// <summary>
    /// Exchange with the mailbox address as user name.
    /// </summary>
    public msCalendarService(string email, string password, TimeSpan offset, ExchangeVersion serverVersion, int refreshTime, string proxy)
    {
        InitExchange("", email, email, password, offset, serverVersion, refreshTime, proxy);
    }

    /// <summary>
    /// Exchange with domain and username; the mailbox is username@domain.
    /// </summary>
    public msCalendarService(string domain, string username, string password, TimeSpan offset, ExchangeVersion serverVersion, int refreshTime, string proxy)
    {
        InitExchange(domain, username, username + "@" + domain, password, offset, serverVersion, refreshTime, proxy);
    }

    /// <summary>
    /// Google Calendar, signed in with the credential file GoogleCredentialFile; only the calendar
    /// named calendarName (all of them when empty).
    /// </summary>
    public msCalendarService(string calendarName, TimeSpan offset, int refreshTime)
    {
        _serviceType = RoomBooking.ECalendarServiceType.Google;
        _calendarName = calendarName;
        _offset = offset;
        _refreshTime = refreshTime;
    }

    /// <summary>
    /// Microsoft Graph: signs in as username in the tenant domain and reads the calendars of email.
    /// </summary>
    public msCalendarService(string clientID, string email, string password, string username, string domain, TimeSpan offset, int refreshTime)
    {
        _serviceType = RoomBooking.ECalendarServiceType.MicrosoftGraph;
        _clientID = clientID;
        _credential.Domain = domain;
        _credential.Username = username;
        _credential.Email = email;
        _credential.Password = password;
        _offset = offset;
        _refreshTime = refreshTime;
    }

    /// <summary>
    /// Microsoft Graph: signs in as email in the tenant domain and reads its calendars.
    /// </summary>
    public msCalendarService(string clientID, string email, string password, string domain, TimeSpan offset, int refreshTime)
        : this(clientID, email, password, email, domain, offset, refreshTime)
    {
    }

    /// <summary>
    /// BookedScheduler at the address domain (e.g. "http://host/booked"): one calendar per resource,
    /// only the resource named calendarName (all of them when empty).
    /// </summary>
    public msCalendarService(string username, string password, string domain, TimeSpan offset, int refreshTime, string calendarName)
    {
        _serviceType = RoomBooking.ECalendarServiceType.BookedScheduler;
        _credential.Domain = domain;
        _credential.Username = username;
        _credential.Password = password;
        _offset = offset;
        _refreshTime = refreshTime;
        _calendarName = calendarName;
    }

    private void InitExchange(string domain, string username, string email, string password, TimeSpan offset, ExchangeVersion serverVersion, int refreshTime, string proxy)
    {
        _serviceType = RoomBooking.ECalendarServiceType.Exchange;
        _credential.Domain = domain;
        _credential.Username = username;
        _credential.Email = email;
        _credential.Password = password;
        _offset = offset;
        _serverVersion = serverVersion;
        _refreshTime = refreshTime;
        _proxy = proxy;
    }

    /// <summary>
    /// When set, a failed refresh also prints its stack trace.
    /// </summary>
    public bool stackTrace
    {
        get { return _stackTrace; }
        set { _stackTrace = value; }
    }

    /// <summary>
    /// The Google service account's key file: &lt;exe dir&gt;/plugins/RoomBooking/config/google_credentials.json.
    /// </summary>
    public static string GoogleCredentialFile
    {
        get { return Path.Combine(GarvoTix.PlugIn.exeFolder(), "plugins", "RoomBooking", "config", "google_credentials.json"); }
    }

    /// <summary>
    /// Starts the background thread that refreshes the calendars now and then every refresh period.
    /// </summary>
    public void Thread_StartService()
    {
        _thread = new Thread(Thread_Service);
        _thread.IsBackground = true;
        _thread.Start();
    }

    private void Thread_Service()
    {
        while (true)
        {
            try
            {
                List<msCalendar> calendars = GetCalendars(DateTime.Now);
                if (OnRefreshAppointments != null)
                    OnRefreshAppointments(calendars);
            }
            catch (Exception e)
            {
                Exception error = e is AggregateException && e.InnerException != null ? e.InnerException : e;
                Console.WriteLine("[" + DateTime.Now + "][msCalendarService " + _serviceType + " : " + error.Message + "]");
                if (_stackTrace)
                    Console.WriteLine(error.StackTrace);

                // The next refresh signs in again (msBooked renews its own session).
                _exchange = null;
                _google = null;
                _graph = null;
            }
            Thread.Sleep(_refreshTime);
        }
    }

    /// <summary>
    /// The last moment an appointment may start to be read: now plus offset, or the end of today with a
    /// zero offset.
    /// </summary>
    public DateTime RangeEnd(DateTime now)
    {
        return _offset > TimeSpan.Zero ? now + _offset : now.Date.AddDays(1);
    }

    /// <summary>
    /// True for an appointment not yet ended that starts before the end of the range.
    /// </summary>
    public bool InRange(DateTime start, DateTime end, DateTime now)
    {
        return end > now && start < RangeEnd(now);
    }

    /// <summary>
    /// Reads the calendars once from the configured backend.
    /// </summary>
    public List<msCalendar> GetCalendars(DateTime now)
    {
        switch (_serviceType)
        {
            case RoomBooking.ECalendarServiceType.Exchange:
                return GetExchangeCalendars(now);
            case RoomBooking.ECalendarServiceType.Google:
                return GetGoogleCalendars(now);
            case RoomBooking.ECalendarServiceType.MicrosoftGraph:
                return GetGraphCalendars(now);
            case RoomBooking.ECalendarServiceType.BookedScheduler:
                return GetBookedCalendars(now);
        }
        return new List<msCalendar>();
    }

    private msAppointment NewAppointment(string id, string subject, DateTime start, DateTime end)
    {
        msAppointment appointment = new msAppointment();
        appointment.ID = id ?? "";
        appointment.Subject = subject ?? "";
        appointment.Start = start;
        appointment.End = end;
        appointment.Credential = _credential;
        return appointment;
    }

    private static msAttendee NewAttendee(string name, string address)
    {
        msAttendee attendee = new msAttendee();
        attendee.Name = name;
        attendee.Address = address;
        return attendee;
    }

    private static msOrganizer NewOrganizer(string name, string address)
    {
        msOrganizer organizer = new msOrganizer();
        organizer.Name = name ?? "";
        organizer.Address = address ?? "";
        return organizer;
    }

    private static msLocation NewLocation(string name)
    {
        msLocation location = new msLocation();
        location.DisplayName = name ?? "";
        return location;
    }

    // Exchange (EWS)

    private List<msCalendar> GetExchangeCalendars(DateTime now)
    {
        if (_exchange == null)
        {
            ExchangeService service = new ExchangeService(_serverVersion);
            if (string.IsNullOrEmpty(_credential.Domain))
                service.Credentials = new WebCredentials(_credential.Username, _credential.Password);
            else
                service.Credentials = new WebCredentials(_credential.Username, _credential.Password, _credential.Domain);
            if (!string.IsNullOrEmpty(_proxy))
                service.WebProxy = new WebProxy(_proxy);
            service.AutodiscoverUrl(_credential.Email, url => url.StartsWith("https://", StringComparison.OrdinalIgnoreCase));
            _exchange = service;
        }

        CalendarFolder folder = CalendarFolder.Bind(_exchange, WellKnownFolderName.Calendar);
        msCalendar calendar = new msCalendar();
        calendar.CalendarName = folder.DisplayName;
        foreach (Microsoft.Exchange.WebServices.Data.Appointment item in folder.FindAppointments(new CalendarView(now, RangeEnd(now))))
        {
            if (!InRange(item.Start, item.End, now))
                continue;
            item.Load();
            msAppointment appointment = NewAppointment("", item.Subject, item.Start, item.End);
            appointment.Location = NewLocation(item.Location);
            if (item.Organizer != null)
                appointment.Organizer = NewOrganizer(item.Organizer.Name, item.Organizer.Address);
            foreach (Microsoft.Exchange.WebServices.Data.Attendee attendee in item.RequiredAttendees)
                appointment.Attendees.Add(NewAttendee(attendee.Name, attendee.Address));
            calendar.Appointments.Add(appointment);
        }
        return new List<msCalendar> { calendar };
    }

    // Google Calendar

    private List<msCalendar> GetGoogleCalendars(DateTime now)
    {
        if (_google == null)
        {
            GoogleCredential credential = GoogleCredential.FromFile(GoogleCredentialFile).CreateScoped(CalendarService.Scope.CalendarReadonly);
            _google = new CalendarService(new BaseClientService.Initializer { HttpClientInitializer = credential, ApplicationName = "RoomBooking" });
        }

        List<msCalendar> calendars = new List<msCalendar>();
        foreach (Google.Apis.Calendar.v3.Data.CalendarListEntry entry in _google.CalendarList.List().Execute().Items)
        {
            if (!string.IsNullOrEmpty(_calendarName) && !string.Equals(entry.Summary, _calendarName, StringComparison.OrdinalIgnoreCase))
                continue;

            EventsResource.ListRequest request = _google.Events.List(entry.Id);
            request.TimeMin = now;
            request.TimeMax = RangeEnd(now);
            request.SingleEvents = true;

            msCalendar calendar = new msCalendar();
            calendar.CalendarName = entry.Summary;
            foreach (Google.Apis.Calendar.v3.Data.Event item in request.Execute().Items)
            {
                // An all-day event has only its day.
                DateTime start = item.Start.DateTime ?? DateTime.Parse(item.Start.Date, CultureInfo.InvariantCulture);
                DateTime end = item.End.DateTime ?? DateTime.Parse(item.End.Date, CultureInfo.InvariantCulture);
                if (!InRange(start, end, now))
                    continue;
                msAppointment appointment = NewAppointment(item.Id, item.Summary, start, end);
                appointment.IsAllDay = item.Start.DateTime == null;
                appointment.Location = NewLocation(item.Location);
                if (item.Organizer != null)
                    appointment.Organizer = NewOrganizer(item.Organizer.DisplayName, item.Organizer.Email);
                if (item.Attendees != null)
                    foreach (Google.Apis.Calendar.v3.Data.EventAttendee attendee in item.Attendees)
                        appointment.Attendees.Add(NewAttendee(attendee.DisplayName, attendee.Email));
                calendar.Appointments.Add(appointment);
            }
            calendars.Add(calendar);
        }
        return calendars;
    }

    // Microsoft Graph

    private List<msCalendar> GetGraphCalendars(DateTime now)
    {
        if (_graph == null)
        {
            IPublicClientApplication application = PublicClientApplicationBuilder.Create(_clientID).WithTenantId(_credential.Domain).Build();
            AuthenticationResult token = application.AcquireTokenByUsernamePassword(GraphScopes, _credential.Username, _credential.Password).ExecuteAsync().Result;
            _graph = new GraphServiceClient(new DelegateAuthenticationProvider(request =>
            {
                request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token.AccessToken);
                return Task.FromResult(0);
            }));
        }

        List<Option> range = new List<Option>
        {
            new QueryOption("startDateTime", now.ToUniversalTime().ToString("o")),
            new QueryOption("endDateTime", RangeEnd(now).ToUniversalTime().ToString("o"))
        };

        List<msCalendar> calendars = new List<msCalendar>();
        foreach (Microsoft.Graph.Calendar item in _graph.Users[_credential.Email].Calendars.Request().GetAsync().Result)
        {
            msCalendar calendar = new msCalendar();
            calendar.CalendarName = item.Name;
            foreach (Microsoft.Graph.Event graphEvent in _graph.Users[_credential.Email].Calendars[item.Id].CalendarView.Request(range).GetAsync().Result)
            {
                // Graph gives the times in UTC.
                DateTime start = DateTime.SpecifyKind(DateTime.Parse(graphEvent.Start.DateTime, CultureInfo.InvariantCulture), DateTimeKind.Utc).ToLocalTime();
                DateTime end = DateTime.SpecifyKind(DateTime.Parse(graphEvent.End.DateTime, CultureInfo.InvariantCulture), DateTimeKind.Utc).ToLocalTime();
                if (!InRange(start, end, now))
                    continue;
                msAppointment appointment = NewAppointment(graphEvent.Id, graphEvent.Subject, start, end);
                appointment.IsAllDay = graphEvent.IsAllDay == true;
                if (graphEvent.Body != null)
                {
                    appointment.Body = new msBody();
                    appointment.Body.Body = graphEvent.Body.Content;
                }
                if (graphEvent.Location != null)
                    appointment.Location = NewLocation(graphEvent.Location.DisplayName);
                if (graphEvent.Organizer != null && graphEvent.Organizer.EmailAddress != null)
                    appointment.Organizer = NewOrganizer(graphEvent.Organizer.EmailAddress.Name, graphEvent.Organizer.EmailAddress.Address);
                if (graphEvent.Attendees != null)
                    foreach (Microsoft.Graph.Attendee attendee in graphEvent.Attendees.Where(a => a.EmailAddress != null))
                        appointment.Attendees.Add(NewAttendee(attendee.EmailAddress.Name, attendee.EmailAddress.Address));
                if (graphEvent.ResponseStatus != null && graphEvent.ResponseStatus.Response != null)
                {
                    appointment.ResponseStatus = new msResponseStatus();
                    appointment.ResponseStatus.Response = (msEResponseStatus)Enum.Parse(typeof(msEResponseStatus), graphEvent.ResponseStatus.Response.ToString());
                    if (graphEvent.ResponseStatus.Time != null)
                        appointment.ResponseStatus.Time = graphEvent.ResponseStatus.Time.Value;
                }
                if (graphEvent.Recurrence != null && graphEvent.Recurrence.Pattern != null)
                {
                    appointment.Recurrence = new msPatternedRecurrence();
                    if (graphEvent.Recurrence.Pattern.Type != null)
                        appointment.Recurrence.Type = (msERecurrenceType)Enum.Parse(typeof(msERecurrenceType), graphEvent.Recurrence.Pattern.Type.ToString());
                    appointment.Recurrence.Interval = graphEvent.Recurrence.Pattern.Interval ?? 0;
                    if (graphEvent.Recurrence.Range != null && graphEvent.Recurrence.Range.Type != null)
                        appointment.Recurrence.RangeType = (msERepeatRecurrenceType)Enum.Parse(typeof(msERepeatRecurrenceType), graphEvent.Recurrence.Range.Type.ToString());
                }
                calendar.Appointments.Add(appointment);
            }
            calendars.Add(calendar);
        }
        return calendars;
    }

    // BookedScheduler

    private List<msCalendar> GetBookedCalendars(DateTime now)
    {
        // One client for the service's life: each msBooked adds a certificate check to the process.
        if (_booked == null)
            _booked = new msBooked(_credential.Username, _credential.Password, _credential.Domain);
        if (!_booked.IsAuthenticate && !_booked.Authenticate())
            throw new Exception("BookedScheduler sign-in refused for " + _credential.Username + " at " + _credential.Domain);

        List<msBookedResource> resources = _booked.GetResources();
        List<msBookedReservation> reservations = _booked.GetReservations();
        Dictionary<string, msBookedUser> users = new Dictionary<string, msBookedUser>();

        List<msCalendar> calendars = new List<msCalendar>();
        foreach (msBookedResource resource in resources)
        {
            if (!string.IsNullOrEmpty(_calendarName) && !string.Equals(resource.Name, _calendarName, StringComparison.OrdinalIgnoreCase))
                continue;

            msCalendar calendar = new msCalendar();
            calendar.CalendarName = resource.Name;
            foreach (msBookedReservation reservation in reservations)
            {
                if (reservation.ResourceId != resource.ResourcesID || !InRange(reservation.StartDate, reservation.EndDate, now))
                    continue;

                msAppointment appointment = NewAppointment(reservation.ReferenceNumber, reservation.Title, reservation.StartDate, reservation.EndDate);
                appointment.Body = new msBody();
                appointment.Body.Body = reservation.Description;
                appointment.Location = NewLocation(reservation.ResourceName);
                msBookedUser owner = GetBookedUser(users, reservation.UserId);
                appointment.Organizer = NewOrganizer((reservation.FirstName + " " + reservation.LastName).Trim(), owner != null ? owner.EmailAddress : "");
                foreach (string userId in reservation.Participants.Concat(reservation.Invitees))
                {
                    msBookedUser user = GetBookedUser(users, userId);
                    if (user != null)
                        appointment.Attendees.Add(NewAttendee((user.FirstName + " " + user.LastName).Trim(), user.EmailAddress));
                }
                foreach (string guest in reservation.ParticipatingGuests.Concat(reservation.InvitedGuests))
                    appointment.Attendees.Add(NewAttendee("", guest));
                calendar.Appointments.Add(appointment);
            }
            calendars.Add(calendar);
        }
        return calendars;
    }

    /// <summary>
    /// The user of that id, asked once per refresh; null when unknown.
    /// </summary>
    private msBookedUser GetBookedUser(Dictionary<string, msBookedUser> users, string userId)
    {
        int id;
        if (!int.TryParse(userId, out id))
            return null;
        if (!users.ContainsKey(userId))
            users[userId] = _booked.GetUser(id);
        return users[userId];
    }
}
