// Stand-in for the Google Calendar API client (Google.Apis.Calendar.v3 with GoogleCredential and
// BaseClientService.Initializer), not served here: only the members the program calls. The credential
// is read from its file as the real one is; a request needs Google's sign-in and calendar servers,
// which can't be reached here, so Execute fails as the real client does without a network.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;

namespace Google.Apis.Auth.OAuth2
{
    public class GoogleCredential
    {
        private GoogleCredential(string json, string[] scopes)
        {
            Json = json;
            Scopes = scopes;
        }

        /// <summary>The credential file's JSON text.</summary>
        public string Json { get; private set; }
        public string[] Scopes { get; private set; }

        public static GoogleCredential FromFile(string path)
        {
            return new GoogleCredential(File.ReadAllText(path), new string[0]);
        }

        public GoogleCredential CreateScoped(params string[] scopes)
        {
            return new GoogleCredential(Json, scopes);
        }
    }
}

namespace Google.Apis.Services
{
    public class BaseClientService
    {
        public class Initializer
        {
            public object HttpClientInitializer { get; set; }
            public string ApplicationName { get; set; }
        }
    }
}

namespace Google.Apis.Calendar.v3
{
    using Google.Apis.Calendar.v3.Data;
    using Google.Apis.Services;

    public class CalendarService
    {
        public CalendarService(BaseClientService.Initializer initializer)
        {
            CalendarList = new CalendarListResource();
            Events = new EventsResource();
        }

        public CalendarListResource CalendarList { get; private set; }
        public EventsResource Events { get; private set; }

        public static class Scope
        {
            public const string CalendarReadonly = "https://www.googleapis.com/auth/calendar.readonly";
        }

        internal static HttpRequestException Unreachable()
        {
            return new HttpRequestException("Google sign-in and Calendar servers can't be reached.");
        }
    }

    public class CalendarListResource
    {
        public ListRequest List()
        {
            return new ListRequest();
        }

        public class ListRequest
        {
            public CalendarList Execute()
            {
                throw CalendarService.Unreachable();
            }
        }
    }

    public class EventsResource
    {
        public ListRequest List(string calendarId)
        {
            return new ListRequest(calendarId);
        }

        public class ListRequest
        {
            public ListRequest(string calendarId)
            {
                CalendarId = calendarId;
            }

            public string CalendarId { get; private set; }
            public DateTime? TimeMin { get; set; }
            public DateTime? TimeMax { get; set; }
            public bool? SingleEvents { get; set; }

            public Events Execute()
            {
                throw CalendarService.Unreachable();
            }
        }
    }
}

namespace Google.Apis.Calendar.v3.Data
{
    public class CalendarList
    {
        public IList<CalendarListEntry> Items { get; set; }
    }

    public class CalendarListEntry
    {
        public string Id { get; set; }
        public string Summary { get; set; }
    }

    public class Events
    {
        public IList<Event> Items { get; set; }
    }

    public class Event
    {
        public string Id { get; set; }
        public string Summary { get; set; }
        public string Description { get; set; }
        public string Location { get; set; }
        public EventDateTime Start { get; set; }
        public EventDateTime End { get; set; }
        public OrganizerData Organizer { get; set; }
        public IList<EventAttendee> Attendees { get; set; }

        public class OrganizerData
        {
            public string DisplayName { get; set; }
            public string Email { get; set; }
        }
    }

    public class EventDateTime
    {
        /// <summary>Start or end of a timed event.</summary>
        public DateTime? DateTime { get; set; }
        /// <summary>Day (yyyy-MM-dd) of an all-day event.</summary>
        public string Date { get; set; }
    }

    public class EventAttendee
    {
        public string DisplayName { get; set; }
        public string Email { get; set; }
    }
}
