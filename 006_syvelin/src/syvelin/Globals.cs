/*
 * Gathers process-wide helpers: version and UTF-8 encoding, byte packing, a console logger that
 * can mirror messages to a UDP endpoint, a one-block stopwatch, an exception carrying an EError
 * code, and thin JSON and XML readers. The logger keeps its forwarding socket in static fields
 * that ForwardTo replaces and WriteLine reads. The JSON and XML wrappers log failures through that
 * logger and return null or an empty string instead of throwing, so callers must check results.
 */
using fastJSON;
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Security.Cryptography;
using System.Xml;

namespace syvelin
{
    public static class Globals
    {
        static string _S_VERSION = "3.2.0";
        static public string version { get { return _S_VERSION; } }
        static UTF8Encoding _S_ENCODING = new UTF8Encoding();
        static public UTF8Encoding encoding { get { return _S_ENCODING; } }

        static public char DirectorySeparatorChar { get { return Path.DirectorySeparatorChar; } }
        /// <summary>
        /// Resolves to the folder of the entry executable, falling back to the application domain's
        /// base directory when there is no entry assembly, as when hosted by unmanaged code.
        /// </summary>
        static public string DirectoryUserData { get { Assembly entry = Assembly.GetEntryAssembly(); return entry != null ? Path.GetDirectoryName(entry.Location) : AppDomain.CurrentDomain.BaseDirectory; } }

        /// <summary>
        /// Packs two bytes with l as the low byte: l = 0x34, h = 0x12 gives 0x1234.
        /// </summary>
        static public ushort MakeWord(byte l, byte h)
        {
            return (ushort)((((l) & 0xff)) | (((h) & 0xff) << 8));
        }

        /// <summary>
        /// Same packing for 16-bit halves: l = 0x5678, h = 0x1234 gives 0x12345678.
        /// </summary>
        static public uint MakeDWord(ushort l, ushort h)
        {
            return (uint)((((l) & 0xffff)) | (((h) & 0xffff) << 16));
        }
    }
}

namespace syvelin
{
    static public class Console
    {
        static string m_udpHost = "127.0.0.1";
        static ushort m_udpPort = 10000;

        /// <summary>
        /// Both are null while forwarding is off; messages are sent only when both are set.
        /// </summary>
        static Socket m_so = null;
        static IPEndPoint m_endPoint = null;

        public static string udpHost { get { return m_udpHost; } }
        public static ushort udpPort { get { return m_udpPort; } }

        /// <summary>
        /// A null or empty host closes the current socket and stops forwarding; any other host
        /// replaces it with a fresh UDP socket. IPAddress.Parse accepts only a literal address, so
        /// if parsing fails the new socket keeps a null endpoint, nothing is sent, and udpHost and
        /// udpPort keep their old values.
        /// </summary>
        public static void ForwardTo(string udpHost, ushort udpPort)
        {
            if(string.IsNullOrEmpty(udpHost))
            {
                try
                {
                    if(m_so != null)
                    {
                        m_so.Shutdown(SocketShutdown.Both);
                        m_so.Close();
                        m_so = null;
                        m_endPoint = null;
                    }
                }
                catch (SocketException) { }
                catch (ObjectDisposedException) { }
                catch (Exception e) { System.Console.WriteLine(e); }
            }
            else
            {
                try
                {
                    if (m_so != null)
                    {
                        m_so.Shutdown(SocketShutdown.Both);
                        m_so.Close();
                        m_so = null;
                        m_endPoint = null;
                    }

                    m_so = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
                    m_endPoint = new IPEndPoint(IPAddress.Parse(udpHost), udpPort);

                    m_udpHost = udpHost;
                    m_udpPort = udpPort;
                }
                catch(Exception exp)
                {
                    System.Console.WriteLine(exp);
                }
            }
        }

        /// <summary>
        /// The console copy is prefixed with the local time, while the UDP datagram carries only
        /// obj.ToString() as UTF-8. A null obj prints an empty message but makes ToString throw,
        /// which the inner catch prints. Anything reaching the outer catch overwrites catch.txt in
        /// the working directory with the message, then appends the stack trace.
        /// </summary>
        static public void WriteLine(object obj)
        {
            try
            {
                System.Console.WriteLine("[" + DateTime.Now.ToString() + "] " + obj);

                if(m_so != null && m_endPoint != null)
                {
                    try
                    {
                        m_so.SendTo(Globals.encoding.GetBytes(obj.ToString()), m_endPoint);
                    }
                    catch(Exception e)
                    {
                        System.Console.WriteLine(e);
                    }
                }
            }
            catch(Exception exp)
            {
                File.WriteAllText("catch.txt", exp.Message);
                File.AppendAllText("catch.txt", exp.StackTrace);                
            }
        }

        /// <summary>
        /// Same as WriteLine without the timestamp or newline; being private, only this class can
        /// call it.
        /// </summary>
        static void Write(object obj)
        {
            System.Console.Write(obj);

            if (m_so != null && m_endPoint != null)
            {
                try
                {
                    m_so.SendTo(Globals.encoding.GetBytes(obj.ToString()), m_endPoint);
                }
                catch (Exception e)
                {
                    System.Console.Write(e);
                }
            }
        }
    }

    static public class Profiler
    {
        static DateTime m_dateTime;
        static string m_strBlockName;

        /// <summary>
        /// Overwrites the single shared block name and start time, so Begin and End must be paired,
        /// and a second Begin restarts the measurement.
        /// </summary>
        static public void Begin(string strBlock, bool bLog = true)
        {
            m_strBlockName = strBlock;
            m_dateTime = DateTime.Now;

            if (bLog)
            {
                Console.WriteLine("[Profile][" + m_strBlockName + "]");
            }
        }

        /// <summary>
        /// Formats the minutes, seconds and milliseconds components without padding: 75.05 s
        /// elapsed gives "name : 1:15:50", and whole hours are not shown.
        /// </summary>
        static public string End(bool bLog = true)
        {
            TimeSpan ts = DateTime.Now - m_dateTime;
            string strResult = m_strBlockName + " : " + ts.Minutes.ToString() + ":" + ts.Seconds.ToString() + ":" + ts.Milliseconds.ToString();

            if (bLog)
            {
                Console.WriteLine("[Profile][" + strResult + "]");
            }

            return strResult;
        }
    }

    /// <summary>
    /// Carries an EError code alongside the message so callers can branch on the code rather than
    /// the text.
    /// </summary>
    public class syvelinException : Exception
    {
        EError _errorNumber = EError.NoError;
        public EError errorNumber { get { return _errorNumber; } }

        public syvelinException(EError errorNumber, string message = "") : base(message)
        {
            _errorNumber = errorNumber;
        }
    }

    static public class syvelinJson
    {
        /// <summary>
        /// Returns null both when parsing throws and when the root is not an object, so a top-level
        /// array yields null here; ParseAsArray covers that case.
        /// </summary>
        static public Dictionary<string, object> Parse(string jsonData)
        {
            Dictionary<string, object> jsonNode = null;

            try
            {
                jsonNode = fastJSON.JSON.Parse(jsonData) as Dictionary<string, object>;
            }
            catch(Exception exp)
            {
                Console.WriteLine("Json Parse " + exp.ToString());
            }

            return jsonNode;
        }

        static public List<object> ParseAsArray(string jsonData)
        {
            List<object> jsonNode = null;

            try
            {
                jsonNode = fastJSON.JSON.Parse(jsonData) as List<object>;
            }
            catch (Exception exp)
            {
                Console.WriteLine("Json Parse " + exp.ToString());
            }

            return jsonNode;
        }

        /// <summary>
        /// Throws ArgumentOutOfRangeException for a bad index and returns null when the element is
        /// not an object.
        /// </summary>
        static public Dictionary<string, object> GetNodeAt(List<object> array, int index)
        {
            return array[index] as Dictionary<string, object>;
        }

        static public string GetValueAsString(object value)
        {
            return value.ToString();
        }

        static public Dictionary<string, object> GetNode(object value)
        {
            return value as Dictionary<string, object>;
        }

        static public List<object> GetArray(object node)
        {
            return node as List<object>;
        }
    }

    static public class syvelinXml
    {
        /// <summary>
        /// Returns null after logging for malformed or empty input, never a partly loaded document.
        /// </summary>
        static public XmlDocument Parse(string xmlData)
        {
            XmlDocument xDoc = new XmlDocument();

            try
            {
                xDoc.LoadXml(xmlData);
            }
            catch(Exception exp)
            {
                xDoc = null;
                Console.WriteLine("Xml Parse " + exp.ToString());
            }
            
            return xDoc;
        }

        static public string GetNodeName(XmlNode node)
        {
            string strNodeName = "";

            try
            {
                strNodeName = node.Name;
            }
            catch (Exception exp)
            {
                Console.WriteLine("Xml Node " + exp.ToString());
            }

            return strNodeName;
        }

        /// <summary>
        /// A missing attribute makes the indexer return null, so .Value throws; that is caught and
        /// logged, and an empty string comes back.
        /// </summary>
        static public string GetAttributeValue(XmlNode node, string attribute)
        {
            string strValue = "";

            try
            {
                strValue = node.Attributes[attribute].Value;
            }
            catch (Exception exp)
            {
                Console.WriteLine("Xml Attribute " + exp.ToString());
            }

            return strValue;
        }

        /// <summary>
        /// Element and document nodes have a null Value without raising, so this returns null for
        /// them; the empty default applies only when node itself is null.
        /// </summary>
        static public string GetNodeValue(XmlNode node)
        {
            string strValue = "";

            try
            {
                strValue = node.Value;
            }
            catch (Exception exp)
            {
                Console.WriteLine("Xml Node " + exp.ToString());
            }

            return strValue;
        }
    }
}
