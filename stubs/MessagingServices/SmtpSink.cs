// Stand-in for a mail server: an SMTP sink on 127.0.0.1 that accepts every message (EHLO/HELO,
// MAIL, RCPT, DATA, RSET, NOOP, QUIT; no AUTH, no STARTTLS) and keeps it in Messages instead of
// delivering it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace MessagingServices
{
    public class MailReceived
    {
        public string From;
        public List<string> To = new List<string>();
        /// <summary>The message as sent (headers and MIME body), dot-stuffing removed.</summary>
        public string Data;
    }

    public class SmtpSink : IDisposable
    {
        private TcpListener listener;

        public int Port { get; private set; }
        public readonly List<MailReceived> Messages = new List<MailReceived>();
        public bool Verbose = true;

        public void Start(int port = 0)
        {
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            Thread t = new Thread(accept);
            t.IsBackground = true;
            t.Start();
        }

        /// <summary>Waits for a message that matches; null on timeout.</summary>
        public MailReceived WaitFor(Func<MailReceived, bool> match = null, int ms = 10000)
        {
            DateTime end = DateTime.Now.AddMilliseconds(ms);
            do
            {
                lock (Messages)
                {
                    MailReceived m = Messages.FirstOrDefault(x => match == null || match(x));
                    if (m != null)
                        return m;
                }
                Thread.Sleep(50);
            } while (DateTime.Now < end);
            return null;
        }

        private void accept()
        {
            while (listener != null)
            {
                TcpClient client;
                try { client = listener.AcceptTcpClient(); }
                catch (Exception) { return; }
                Thread t = new Thread(() => session(client));
                t.IsBackground = true;
                t.Start();
            }
        }

        private void session(TcpClient client)
        {
            using (client)
            {
                try
                {
                    NetworkStream ns = client.GetStream();
                    StreamReader r = new StreamReader(ns, Encoding.UTF8);
                    StreamWriter w = new StreamWriter(ns, new UTF8Encoding(false)) { NewLine = "\r\n", AutoFlush = true };
                    w.WriteLine("220 127.0.0.1 SMTP sink");
                    MailReceived m = new MailReceived();
                    string line;
                    while ((line = r.ReadLine()) != null)
                    {
                        string cmd = line.Length >= 4 ? line.Substring(0, 4).ToUpperInvariant() : line.ToUpperInvariant();
                        if (cmd == "EHLO")
                        {
                            w.WriteLine("250-127.0.0.1");
                            w.WriteLine("250 8BITMIME");
                        }
                        else if (cmd == "HELO" || cmd == "NOOP")
                            w.WriteLine("250 OK");
                        else if (cmd == "RSET")
                        {
                            m = new MailReceived();
                            w.WriteLine("250 OK");
                        }
                        else if (cmd == "MAIL")
                        {
                            m = new MailReceived { From = Address(line) };
                            w.WriteLine("250 OK");
                        }
                        else if (cmd == "RCPT")
                        {
                            m.To.Add(Address(line));
                            w.WriteLine("250 OK");
                        }
                        else if (cmd == "DATA")
                        {
                            w.WriteLine("354 End data with <CR><LF>.<CR><LF>");
                            StringBuilder data = new StringBuilder();
                            while ((line = r.ReadLine()) != null && line != ".")
                                data.Append(line.StartsWith(".") ? line.Substring(1) : line).Append("\r\n");
                            m.Data = data.ToString();
                            lock (Messages)
                                Messages.Add(m);
                            if (Verbose)
                                Console.WriteLine("[SmtpSink] mail from " + m.From + " to " + string.Join(", ", m.To) + ", " + m.Data.Length + " bytes");
                            m = new MailReceived();
                            w.WriteLine("250 OK queued");
                        }
                        else if (cmd == "QUIT")
                        {
                            w.WriteLine("221 Bye");
                            return;
                        }
                        else
                            w.WriteLine("502 Command not implemented");
                    }
                }
                catch (Exception) { }
            }
        }

        /// <summary>The address between angle brackets of "MAIL FROM:&lt;a@b&gt;".</summary>
        private static string Address(string line)
        {
            int a = line.IndexOf('<'), b = line.LastIndexOf('>');
            return a >= 0 && b > a ? line.Substring(a + 1, b - a - 1) : line.Substring(line.IndexOf(':') + 1).Trim();
        }

        public void Dispose()
        {
            if (listener != null)
            {
                TcpListener l = listener;
                listener = null;
                try { l.Stop(); } catch (Exception) { }
            }
        }
    }
}
