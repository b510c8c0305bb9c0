// Stand-in for a Booked Scheduler server's REST API (<base>/Web/Services/index.php/...), which RoomBooking's
// calendar service reads through jalrovex.booked.msBooked. An HttpListener on 127.0.0.1 holding users,
// resources and reservations in memory: Authentication/Authenticate and SignOut hand out and drop session
// tokens; Resources/, Reservations/, Users/{id} and Users/{id}/Password (a POST sets it) answer only with a
// valid X-Booked-SessionToken and X-Booked-UserId (else 401), in the JSON shapes msBooked reads.
// Dates go out as "yyyy-MM-ddTHH:mm:ss+hhmm".
// Run by hand: mono BookedServer.exe [PORT [USER PASSWORD]], then type lines on standard input:
//   resource NAME | reserve RESOURCE START END TITLE... (START/END as yyyy-MM-ddTHH:mm) | cancel REFERENCE | list
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace BookedServer
{
    public class Server : IDisposable
    {
        public const string ServicePath = "/Web/Services/index.php";

        public class User
        {
            public int Id;
            public string UserName;
            public string Password;
            public string FirstName;
            public string LastName;
            public string Email;
        }

        public class Resource
        {
            public int Id;
            public string Name;
        }

        public class Reservation
        {
            public string ReferenceNumber;
            public int ResourceId;
            public int OwnerId;
            public string Title;
            public string Description = "";
            public DateTime Start;
            public DateTime End;
            public List<int> Participants = new List<int>();
            public List<string> Guests = new List<string>();
        }

        private class Session
        {
            public int UserId;
            public DateTime Expires;
        }

        private readonly object sync = new object();
        private readonly List<User> users = new List<User>();
        private readonly List<Resource> resources = new List<Resource>();
        private readonly List<Reservation> reservations = new List<Reservation>();
        private readonly Dictionary<string, Session> sessions = new Dictionary<string, Session>();
        private int nextReference = 1;
        private HttpListener listener;

        public int Port { get; private set; }

        /// <summary>How long a session token lasts.</summary>
        public TimeSpan SessionLength = TimeSpan.FromMinutes(30);

        /// <summary>Sign-ins that got a token.</summary>
        public int SignIns { get; private set; }

        /// <summary>The address to give the client: http://127.0.0.1:PORT (the service path is added by it).</summary>
        public string Address { get { return "http://127.0.0.1:" + Port; } }

        /// <summary>Listens on 127.0.0.1; port 0 takes a free one.</summary>
        public void Start(int port = 0)
        {
            if (port == 0)
            {
                TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
            }
            Port = port;
            listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + Port + "/");
            listener.Start();
            Thread thread = new Thread(Loop) { IsBackground = true };
            thread.Start();
        }

        public void Stop()
        {
            try { listener?.Stop(); listener?.Close(); } catch { }
            listener = null;
        }

        public void Dispose() => Stop();

        public int AddUser(string userName, string password, string firstName, string lastName, string email)
        {
            lock (sync)
            {
                User u = new User { Id = users.Count + 1, UserName = userName, Password = password, FirstName = firstName, LastName = lastName, Email = email };
                users.Add(u);
                return u.Id;
            }
        }

        public int AddResource(string name)
        {
            lock (sync)
            {
                Resource r = new Resource { Id = resources.Count + 1, Name = name };
                resources.Add(r);
                return r.Id;
            }
        }

        /// <summary>Books the resource; returns the reference number.</summary>
        public string Reserve(int resourceId, int ownerId, string title, DateTime start, DateTime end, IEnumerable<int> participants = null, IEnumerable<string> guests = null)
        {
            lock (sync)
            {
                Reservation r = new Reservation { ReferenceNumber = "ref" + nextReference++, ResourceId = resourceId, OwnerId = ownerId, Title = title, Start = start, End = end };
                if (participants != null) r.Participants.AddRange(participants);
                if (guests != null) r.Guests.AddRange(guests);
                reservations.Add(r);
                return r.ReferenceNumber;
            }
        }

        public bool Cancel(string referenceNumber)
        {
            lock (sync)
                return reservations.RemoveAll(r => r.ReferenceNumber == referenceNumber) > 0;
        }

        public static int Main(string[] args)
        {
            using (Server server = new Server())
            {
                server.Start(args.Length > 0 ? int.Parse(args[0]) : 0);
                if (args.Length > 2)
                    server.AddUser(args[1], args[2], args[1], "", args[1] + "@localhost");
                Console.WriteLine("Booked stand-in on " + server.Address + ServicePath + " (end of input stops)");
                string line;
                while ((line = Console.ReadLine()) != null)
                    Console.WriteLine(server.Command(line));
            }
            return 0;
        }

        /// <summary>One typed line (see the file's head); returns the answer to print.</summary>
        public string Command(string line)
        {
            string[] w = line.Trim().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            try
            {
                if (w.Length == 2 && w[0] == "resource")
                    return "resource " + AddResource(w[1]);
                if (w.Length >= 5 && w[0] == "reserve")
                {
                    Resource r;
                    lock (sync) r = resources.First(x => string.Equals(x.Name, w[1], StringComparison.OrdinalIgnoreCase));
                    DateTime start = DateTime.ParseExact(w[2], "yyyy-MM-ddTHH:mm", CultureInfo.InvariantCulture);
                    DateTime end = DateTime.ParseExact(w[3], "yyyy-MM-ddTHH:mm", CultureInfo.InvariantCulture);
                    return "reservation " + Reserve(r.Id, users.Count > 0 ? 1 : 0, string.Join(" ", w.Skip(4)), start, end);
                }
                if (w.Length == 2 && w[0] == "cancel")
                    return Cancel(w[1]) ? "cancelled" : "no such reservation";
                if (w.Length == 1 && w[0] == "list")
                    lock (sync)
                        return string.Join(Environment.NewLine, reservations.Select(x => x.ReferenceNumber + " " + x.ResourceId + " " + x.Start.ToString("s") + " " + x.End.ToString("s") + " " + x.Title));
            }
            catch (Exception e)
            {
                return "error: " + e.Message;
            }
            return "commands: resource NAME | reserve RESOURCE START END TITLE... | cancel REFERENCE | list";
        }

        private void Loop()
        {
            HttpListener l = listener;
            while (l != null && l.IsListening)
            {
                HttpListenerContext ctx;
                try { ctx = l.GetContext(); }
                catch { return; }
                try { Answer(ctx); }
                catch { }
            }
        }

        private static string BookedDate(DateTime d)
        {
            TimeSpan offset = TimeZoneInfo.Local.GetUtcOffset(d);
            return d.ToString("yyyy-MM-dd'T'HH:mm:ss", CultureInfo.InvariantCulture) + (offset < TimeSpan.Zero ? "-" : "+") + offset.ToString("hhmm", CultureInfo.InvariantCulture);
        }

        private void Answer(HttpListenerContext ctx)
        {
            int status = 200;
            JToken body;
            string path = ctx.Request.Url.AbsolutePath;
            int at = path.IndexOf(ServicePath, StringComparison.Ordinal);
            string route = at < 0 ? "" : path.Substring(at + ServicePath.Length).TrimEnd('/');
            string method = ctx.Request.HttpMethod;
            string request = new StreamReader(ctx.Request.InputStream, Encoding.UTF8).ReadToEnd();

            lock (sync)
            {
                if (method == "POST" && route == "/Authentication/Authenticate")
                    body = Authenticate(request);
                else if (method == "POST" && route == "/Authentication/SignOut")
                {
                    JObject o = JObject.Parse(request);
                    sessions.Remove((string)o["sessionToken"] ?? "");
                    body = new JObject();
                }
                else if (at < 0)
                {
                    status = 404;
                    body = new JObject { ["message"] = "not found" };
                }
                else if (!Authorized(ctx.Request))
                {
                    status = 401;
                    body = new JObject { ["message"] = "You must be authenticated in order to access this service." };
                }
                else if (method == "GET" && route == "/Resources")
                    body = new JObject { ["resources"] = new JArray(resources.Select(r => new JObject { ["resourceId"] = r.Id, ["name"] = r.Name })) };
                else if (method == "GET" && route == "/Reservations")
                    body = new JObject { ["reservations"] = new JArray(reservations.Select(ReservationJson)) };
                else if (method == "GET" && route.StartsWith("/Users/", StringComparison.Ordinal) && users.Any(u => "/Users/" + u.Id == route))
                    body = UserJson(users.First(u => "/Users/" + u.Id == route));
                else if (method == "POST" && users.Any(u => "/Users/" + u.Id + "/Password" == route))
                {
                    users.First(u => "/Users/" + u.Id + "/Password" == route).Password = (string)JObject.Parse(request)["password"];
                    body = new JObject();
                }
                else
                {
                    status = 404;
                    body = new JObject { ["message"] = "not found" };
                }
            }

            byte[] bytes = Encoding.UTF8.GetBytes(body.ToString(Formatting.None));
            ctx.Response.StatusCode = status;
            ctx.Response.ContentType = "application/json";
            ctx.Response.ContentLength64 = bytes.Length;
            ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
            ctx.Response.Close();
        }

        private JObject Authenticate(string request)
        {
            JObject o = JObject.Parse(request);
            User user = users.FirstOrDefault(u => u.UserName == (string)o["username"] && u.Password == (string)o["password"]);
            if (user == null)
                return new JObject { ["sessionToken"] = null, ["sessionExpires"] = null, ["userId"] = null, ["isAuthenticated"] = false, ["message"] = "Invalid username or password." };
            string token = Guid.NewGuid().ToString("N");
            DateTime expires = DateTime.Now + SessionLength;
            sessions[token] = new Session { UserId = user.Id, Expires = expires };
            SignIns++;
            return new JObject { ["sessionToken"] = token, ["sessionExpires"] = BookedDate(expires), ["userId"] = user.Id, ["isAuthenticated"] = true };
        }

        private bool Authorized(HttpListenerRequest request)
        {
            Session session;
            return sessions.TryGetValue(request.Headers["X-Booked-SessionToken"] ?? "", out session)
                && session.UserId.ToString() == request.Headers["X-Booked-UserId"]
                && session.Expires > DateTime.Now;
        }

        private JObject ReservationJson(Reservation r)
        {
            User owner = users.FirstOrDefault(u => u.Id == r.OwnerId);
            Resource resource = resources.FirstOrDefault(x => x.Id == r.ResourceId);
            JObject participants = new JObject();
            foreach (User u in users.Where(u => r.Participants.Contains(u.Id)))
                participants[u.Id.ToString()] = (u.FirstName + " " + u.LastName).Trim();
            return new JObject
            {
                ["referenceNumber"] = r.ReferenceNumber,
                ["startDate"] = BookedDate(r.Start),
                ["endDate"] = BookedDate(r.End),
                ["firstName"] = owner == null ? "" : owner.FirstName,
                ["lastName"] = owner == null ? "" : owner.LastName,
                ["resourceName"] = resource == null ? "" : resource.Name,
                ["title"] = r.Title,
                ["description"] = r.Description,
                ["userId"] = r.OwnerId,
                ["resourceId"] = r.ResourceId,
                ["participants"] = participants,
                ["participatingGuests"] = new JArray(r.Guests)
            };
        }

        private static JObject UserJson(User u)
        {
            return new JObject
            {
                ["id"] = u.Id,
                ["userName"] = u.UserName,
                ["firstName"] = u.FirstName,
                ["lastName"] = u.LastName,
                ["emailAddress"] = u.Email
            };
        }
    }
}
