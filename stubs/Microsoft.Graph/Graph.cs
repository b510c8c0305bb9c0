// Stand-in for the Microsoft Graph client (v4 request builders) and MSAL's user/password sign-in, not
// usable here: only the members the program calls. The sign-in needs Microsoft's login servers and
// Graph's servers, which can't be reached here, so ExecuteAsync and GetAsync fail as the real clients
// do without a network.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

namespace Microsoft.Identity.Client
{
    public class AuthenticationResult
    {
        public string AccessToken { get; set; }
        public DateTimeOffset ExpiresOn { get; set; }
    }

    public interface IPublicClientApplication
    {
        AcquireTokenByUsernamePasswordParameterBuilder AcquireTokenByUsernamePassword(IEnumerable<string> scopes, string username, string password);
    }

    public class AcquireTokenByUsernamePasswordParameterBuilder
    {
        internal AcquireTokenByUsernamePasswordParameterBuilder(string authority, string username)
        {
            Authority = authority;
            Username = username;
        }

        public string Authority { get; private set; }
        public string Username { get; private set; }

        public Task<AuthenticationResult> ExecuteAsync()
        {
            Task<AuthenticationResult> failed = Task.FromException<AuthenticationResult>(
                new HttpRequestException("The sign-in server " + Authority + " can't be reached for " + Username + "."));
            return failed;
        }
    }

    public class PublicClientApplicationBuilder
    {
        private readonly string clientId;
        private string tenantId = "common";

        private PublicClientApplicationBuilder(string clientId)
        {
            this.clientId = clientId;
        }

        public static PublicClientApplicationBuilder Create(string clientId)
        {
            return new PublicClientApplicationBuilder(clientId);
        }

        public PublicClientApplicationBuilder WithTenantId(string tenantId)
        {
            this.tenantId = tenantId;
            return this;
        }

        public IPublicClientApplication Build()
        {
            return new PublicClientApplication(tenantId);
        }

        private class PublicClientApplication : IPublicClientApplication
        {
            private readonly string tenantId;

            public PublicClientApplication(string tenantId)
            {
                this.tenantId = tenantId;
            }

            public AcquireTokenByUsernamePasswordParameterBuilder AcquireTokenByUsernamePassword(IEnumerable<string> scopes, string username, string password)
            {
                return new AcquireTokenByUsernamePasswordParameterBuilder("of tenant " + tenantId, username);
            }
        }
    }
}

namespace Microsoft.Graph
{
    public interface IAuthenticationProvider
    {
        Task AuthenticateRequestAsync(HttpRequestMessage request);
    }

    public class DelegateAuthenticationProvider : IAuthenticationProvider
    {
        private readonly Func<HttpRequestMessage, Task> authenticate;

        public DelegateAuthenticationProvider(Func<HttpRequestMessage, Task> authenticateRequestAsyncDelegate)
        {
            authenticate = authenticateRequestAsyncDelegate;
        }

        public Task AuthenticateRequestAsync(HttpRequestMessage request)
        {
            return authenticate(request);
        }
    }

    public class GraphServiceClient
    {
        public GraphServiceClient(IAuthenticationProvider authenticationProvider)
        {
            AuthenticationProvider = authenticationProvider;
        }

        public IAuthenticationProvider AuthenticationProvider { get; private set; }

        public UsersCollectionRequestBuilder Users { get { return new UsersCollectionRequestBuilder(); } }

        internal static Task<T> Unreachable<T>()
        {
            return Task.FromException<T>(new HttpRequestException("The Microsoft Graph server can't be reached."));
        }
    }

    public class UsersCollectionRequestBuilder
    {
        public UserRequestBuilder this[string id] { get { return new UserRequestBuilder(); } }
    }

    public class UserRequestBuilder
    {
        public UserCalendarsCollectionRequestBuilder Calendars { get { return new UserCalendarsCollectionRequestBuilder(); } }
    }

    public class UserCalendarsCollectionRequestBuilder
    {
        public CalendarRequestBuilder this[string id] { get { return new CalendarRequestBuilder(); } }

        public UserCalendarsCollectionRequest Request()
        {
            return new UserCalendarsCollectionRequest();
        }
    }

    public class UserCalendarsCollectionRequest
    {
        public Task<List<Calendar>> GetAsync()
        {
            return GraphServiceClient.Unreachable<List<Calendar>>();
        }
    }

    public class CalendarRequestBuilder
    {
        public CalendarCalendarViewCollectionRequestBuilder CalendarView { get { return new CalendarCalendarViewCollectionRequestBuilder(); } }
    }

    public class CalendarCalendarViewCollectionRequestBuilder
    {
        public CalendarCalendarViewCollectionRequest Request(IEnumerable<Option> options)
        {
            return new CalendarCalendarViewCollectionRequest();
        }
    }

    public class CalendarCalendarViewCollectionRequest
    {
        public Task<List<Event>> GetAsync()
        {
            return GraphServiceClient.Unreachable<List<Event>>();
        }
    }

    public class Option
    {
        public Option(string name, string value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; private set; }
        public string Value { get; private set; }
    }

    public class QueryOption : Option
    {
        public QueryOption(string name, string value) : base(name, value) { }
    }

    public class Calendar
    {
        public string Id { get; set; }
        public string Name { get; set; }
    }

    public class DateTimeTimeZone
    {
        public string DateTime { get; set; }
        public string TimeZone { get; set; }
    }

    public class EmailAddress
    {
        public string Name { get; set; }
        public string Address { get; set; }
    }

    public class Recipient
    {
        public EmailAddress EmailAddress { get; set; }
    }

    public class Attendee : Recipient
    {
    }

    public class Location
    {
        public string DisplayName { get; set; }
    }

    public class ItemBody
    {
        public string Content { get; set; }
    }

    public enum ResponseType
    {
        None,
        Organizer,
        TentativelyAccepted,
        Accepted,
        Declined,
        NotResponded
    }

    public class ResponseStatus
    {
        public ResponseType? Response { get; set; }
        public DateTimeOffset? Time { get; set; }
    }

    public enum RecurrencePatternType
    {
        Daily,
        Weekly,
        AbsoluteMonthly,
        RelativeMonthly,
        AbsoluteYearly,
        RelativeYearly
    }

    public enum RecurrenceRangeType
    {
        EndDate,
        NoEnd,
        Numbered
    }

    public class RecurrencePattern
    {
        public RecurrencePatternType? Type { get; set; }
        public int? Interval { get; set; }
    }

    public class RecurrenceRange
    {
        public RecurrenceRangeType? Type { get; set; }
    }

    public class PatternedRecurrence
    {
        public RecurrencePattern Pattern { get; set; }
        public RecurrenceRange Range { get; set; }
    }

    public class Event
    {
        public string Id { get; set; }
        public string Subject { get; set; }
        public ItemBody Body { get; set; }
        public DateTimeTimeZone Start { get; set; }
        public DateTimeTimeZone End { get; set; }
        public bool? IsAllDay { get; set; }
        public Location Location { get; set; }
        public Recipient Organizer { get; set; }
        public IEnumerable<Attendee> Attendees { get; set; }
        public ResponseStatus ResponseStatus { get; set; }
        public PatternedRecurrence Recurrence { get; set; }
    }
}
