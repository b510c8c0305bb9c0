// Stand-in for the EWS Managed API (Microsoft.Exchange.WebServices.Data), not served here: only the
// members the program calls. There is no Exchange server to reach, so AutodiscoverUrl and the folder
// calls fail the way the real client fails when no server answers; FileAttachment.Load writes the
// attachment's bytes to a file.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Net;

namespace Microsoft.Exchange.WebServices.Data
{
    public enum ExchangeVersion
    {
        Exchange2007_SP1,
        Exchange2010,
        Exchange2010_SP1,
        Exchange2010_SP2,
        Exchange2013,
        Exchange2013_SP1
    }

    public enum WellKnownFolderName
    {
        Calendar
    }

    public delegate bool AutodiscoverRedirectionUrlValidationCallback(string redirectionUrl);

    public class AutodiscoverLocalException : Exception
    {
        public AutodiscoverLocalException(string message) : base(message) { }
    }

    public class ServiceRequestException : Exception
    {
        public ServiceRequestException(string message) : base(message) { }
    }

    public abstract class ExchangeCredentials
    {
    }

    public class WebCredentials : ExchangeCredentials
    {
        public WebCredentials(string username, string password) : this(username, password, "") { }

        public WebCredentials(string username, string password, string domain)
        {
            Credentials = new NetworkCredential(username, password, domain);
        }

        public NetworkCredential Credentials { get; private set; }
    }

    public class ExchangeService
    {
        public ExchangeService(ExchangeVersion requestedServerVersion)
        {
            RequestedServerVersion = requestedServerVersion;
        }

        public ExchangeVersion RequestedServerVersion { get; private set; }
        public ExchangeCredentials Credentials { get; set; }
        public IWebProxy WebProxy { get; set; }
        public Uri Url { get; set; }

        /// <summary>Looks up the EWS address of the mailbox: no Autodiscover service answers here.</summary>
        public void AutodiscoverUrl(string emailAddress, AutodiscoverRedirectionUrlValidationCallback validateRedirectionUrlCallback)
        {
            throw new AutodiscoverLocalException("The Autodiscover service couldn't be located for " + emailAddress + ".");
        }
    }

    public class CalendarView
    {
        public CalendarView(DateTime startDate, DateTime endDate)
        {
            StartDate = startDate;
            EndDate = endDate;
        }

        public DateTime StartDate { get; private set; }
        public DateTime EndDate { get; private set; }
    }

    public class CalendarFolder
    {
        public string DisplayName { get; private set; }

        /// <summary>Binds the mailbox's calendar: needs an EWS address, and none can be reached here.</summary>
        public static CalendarFolder Bind(ExchangeService service, WellKnownFolderName name)
        {
            throw new ServiceRequestException("The request failed: no Exchange server at " + (service.Url == null ? "(no address)" : service.Url.ToString()) + ".");
        }

        public FindItemsResults<Appointment> FindAppointments(CalendarView view)
        {
            throw new ServiceRequestException("The request failed: no Exchange server.");
        }
    }

    public class FindItemsResults<T> : IEnumerable<T>
    {
        private readonly List<T> items = new List<T>();

        public List<T> Items { get { return items; } }

        public IEnumerator<T> GetEnumerator() { return items.GetEnumerator(); }

        IEnumerator IEnumerable.GetEnumerator() { return items.GetEnumerator(); }
    }

    public class EmailAddress
    {
        public string Name { get; set; }
        public string Address { get; set; }
    }

    public class Attendee : EmailAddress
    {
    }

    public class AttendeeCollection : IEnumerable<Attendee>
    {
        private readonly List<Attendee> items = new List<Attendee>();

        public int Count { get { return items.Count; } }

        public IEnumerator<Attendee> GetEnumerator() { return items.GetEnumerator(); }

        IEnumerator IEnumerable.GetEnumerator() { return items.GetEnumerator(); }
    }

    public class Appointment
    {
        public Appointment()
        {
            RequiredAttendees = new AttendeeCollection();
        }

        public string Subject { get; set; }
        public DateTime Start { get; set; }
        public DateTime End { get; set; }
        public string Location { get; set; }
        public EmailAddress Organizer { get; set; }
        public AttendeeCollection RequiredAttendees { get; private set; }

        /// <summary>Loads the first-class properties (attendees among them) from the server.</summary>
        public void Load()
        {
            throw new ServiceRequestException("The request failed: no Exchange server.");
        }
    }

    public class FileAttachment
    {
        public string Name { get; set; }
        public byte[] Content { get; set; }

        /// <summary>Writes the attachment's content to the file.</summary>
        public void Load(string fileName)
        {
            File.WriteAllBytes(fileName, Content ?? new byte[0]);
        }
    }
}
