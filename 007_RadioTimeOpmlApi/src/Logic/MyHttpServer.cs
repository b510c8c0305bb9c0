/*
 * Runs a small threaded HTTP server that maps GET and POST URLs to operations on components in
 * LogicManager.componentList. It also holds a one-shot TCP client for sending debug text to a
 * remote host. HttpServer.listen accepts connections in a loop and gives each connection, together
 * with this server, to an HttpProcessor on its own thread. The abstract handlers take that
 * processor and write their replies to its outputStream. RemoteDebug.send starts LogClient, which
 * connects, sends the message once, waits for the send to finish and closes the socket.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using GarvoTix;
using System.Xml.Serialization;

namespace Logic
{
    /// <summary>
    /// Carries one asynchronous receive: the socket, a 256-byte chunk buffer reused for every read,
    /// and a StringBuilder that collects the decoded text across chained ReceiveCallback calls.
    /// </summary>
    public class StateObject
    {
        public const int BufferSize = 256;
        public Socket workSocket = null;
        public byte[] buffer = new byte[BufferSize];
        public StringBuilder sb = new StringBuilder();
    }

    /// <summary>
    /// All members are static, so every RemoteDebug instance shares the same message slot and wait
    /// handles. StartClient stores the text in _msg and ConnectCallback reads it later on a pool
    /// thread, so the text sent is whatever was stored last when the connect completes.
    /// </summary>
    public class LogClient
    {
        /// <summary>
        /// The wait handles start unsignalled; the callbacks Set them so a waiting thread can go
        /// on, and ConnectCallback blocks on sendDone only.
        /// </summary>
        private static ManualResetEvent connectDone = new ManualResetEvent(false);
        private static ManualResetEvent sendDone = new ManualResetEvent(false);
        private static ManualResetEvent receiveDone = new ManualResetEvent(false);
        /// <summary>
        /// Filled by ReceiveCallback once the remote side closes, and only if more than one
        /// character arrived.
        /// </summary>
        private static String response = String.Empty;
        private static string _msg;
        /// <summary>
        /// Returns as soon as the connect has started. A malformed ip makes IPAddress.Parse throw,
        /// and that exception is only printed. Only IPv4 addresses work because the socket uses
        /// AddressFamily.InterNetwork.
        /// </summary>
        public static void StartClient(string ip, int port, string msg)
        {
            // Connect to a remote device.
            try
            {
                _msg = msg;
                IPAddress serverAddress = IPAddress.Parse(ip);
                IPEndPoint remoteEP = new IPEndPoint(serverAddress, port);
                Socket client = new Socket(AddressFamily.InterNetwork, SocketType.Stream,
             ProtocolType.Tcp);

                // Connect to the remote endpoint.
                client.BeginConnect(remoteEP, new AsyncCallback(ConnectCallback), client);
            }
            catch (Exception e)
            {
                Console.WriteLine(e.ToString());
            }
        }

        /// <summary>
        /// Runs on a pool thread once the connect finishes. It sends _msg, blocks that thread until
        /// SendCallback signals sendDone, then closes the socket, so each message uses its own
        /// connection.
        /// </summary>
        private static void ConnectCallback(IAsyncResult ar)
        {
            try
            {
                // Retrieve the socket from the state object.
                Socket client = (Socket)ar.AsyncState;

                Send(client, _msg);
                sendDone.WaitOne();

                client.Close();
            }
            catch (Exception e)
            {
                Console.WriteLine(e.ToString());
            }
        }

        /// <summary>
        /// Starts a read chain: ReceiveCallback keeps issuing BeginReceive on the same StateObject
        /// until the remote side closes.
        /// </summary>
        private static void Receive(Socket client)
        {
            try
            {
                // Create the state object.
                StateObject state = new StateObject();
                state.workSocket = client;

                // Begin receiving the data from the remote device.
                client.BeginReceive(state.buffer, 0, StateObject.BufferSize, SocketFlags.None, new AsyncCallback(ReceiveCallback), state);
            }
            catch (Exception e)
            {
                Console.WriteLine(e.ToString());
            }
        }

        private static void ReceiveCallback(IAsyncResult ar)
        {
            try
            {
                // Retrieve the state object and the client socket 
                // from the asynchronous state object.
                StateObject state = (StateObject)ar.AsyncState;
                Socket client = state.workSocket;

                // Read data from the remote device.
                int bytesRead = client.EndReceive(ar);

                // A read of 0 bytes means the peer closed the connection; any positive count is
                // one chunk of at most 256 bytes. For example, a 600-byte reply arrives as 256,
                // 256 and 88 before the closing 0.
                if (bytesRead > 0)
                {
                    // There might be more data, so store the data received so far.
                    state.sb.Append(Encoding.ASCII.GetString(state.buffer, 0, bytesRead));

                    // Get the rest of the data.
                    client.BeginReceive(state.buffer, 0, StateObject.BufferSize, SocketFlags.None, new AsyncCallback(ReceiveCallback), state);
                }
                else
                {
                    // All the data has arrived; put it in response.
                    if (state.sb.Length > 1)
                    {
                        // A reply of 0 or 1 character leaves response as it was.
                        response = state.sb.ToString();
                    }
                    // Signal that all bytes have been received.
                    receiveDone.Set();
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e.ToString());
            }
        }

        /// <summary>
        /// Encoding.ASCII turns any character above 127 into '?', so accented text reaches the
        /// server altered.
        /// </summary>
        private static void Send(Socket client, String data)
        {
            // Convert the string data to byte data using ASCII encoding.
            byte[] byteData = Encoding.ASCII.GetBytes(data);

            // Begin sending the data to the remote device.
            client.BeginSend(byteData, 0, byteData.Length, 0, new AsyncCallback(SendCallback), client);
        }

        /// <summary>
        /// Completes the send, logs the byte count and signals sendDone, which releases
        /// ConnectCallback to close the socket.
        /// </summary>
        private static void SendCallback(IAsyncResult ar)
        {
            try
            {
                // Retrieve the socket from the state object.
                Socket client = (Socket)ar.AsyncState;

                // Complete sending the data to the remote device.
                int bytesSent = client.EndSend(ar);
                Console.WriteLine("Sent {0} bytes to server.", bytesSent);

                // Signal that all bytes have been sent.
                sendDone.Set();
            }
            catch (Exception e)
            {
                Console.WriteLine(e.ToString());
            }
        }
    }

    /// <summary>
    /// Keeps the target address and port; each send opens its own short-lived TCP connection
    /// through LogClient.
    /// </summary>
    public class RemoteDebug
    {
        private string _ip;
        private int _port;

        public RemoteDebug(string ip, int port)
        {
            _ip = ip;
            _port = port;
        }

        public void send(string msg)
        {
            LogClient.StartClient(_ip, _port, msg);
        }
    }

    /// <summary>
    /// Base server: listen accepts connections, and subclasses supply the GET and POST handlers,
    /// which receive the HttpProcessor for the connection.
    /// </summary>
    public abstract class HttpServer
    {
        protected int port;
        TcpListener listener;
        bool is_active = true;

        public HttpServer(int port)
        {
            this.port = port;
        }

        /// <summary>
        /// Blocks the calling thread for as long as is_active stays true, starting one new thread
        /// per accepted client with the processor's process method. An exception such as the port
        /// already being in use ends the loop and is printed, not rethrown.
        /// </summary>
        public void listen()
        {
            try
            {
                listener = new TcpListener(IPAddress.Any, port);
                listener.Start();
                while (is_active)
                {
                    TcpClient s = listener.AcceptTcpClient();
                    HttpProcessor processor = new HttpProcessor(s, this);
                    Thread thread = new Thread(new ThreadStart(processor.process));
                    thread.Start();
                    Thread.Sleep(1);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }

        public abstract void handleGETRequest(HttpProcessor p);
        public abstract void handlePOSTRequest(HttpProcessor p, StreamReader inputData);
    }

    public class MyHttpServer : HttpServer
    {
        public MyHttpServer(int port)
            : base(port)
        {
        }
        /// <summary>
        /// Every block below is a separate if that looks for a keyword anywhere in the lowercased
        /// URL, query included. One URL can therefore run several blocks in turn, each writing its
        /// own header and body to the same stream; for example, "/getinfo?id=plugins" runs both the
        /// getinfo and the plugins blocks.
        /// </summary>
        public override void handleGETRequest(HttpProcessor p)
        {
            Console.WriteLine("HTTP Request received " + p.http_url);
            if (p.http_url.ToLower().Contains("export"))
            {
                Console.WriteLine(p.http_url);
                // Unescaping happens before splitting, so an encoded '&' or '?' inside a value
                // becomes a separator.
                string http = System.Uri.UnescapeDataString(p.http_url);

                    
                    // Example: "/export?id=abc&x=1" splits into "/export", "id=abc" and "x=1",
                    // giving id "abc"; only the first pair is read.
                    string[] parametri = http.Split('?', '&');
                    if (parametri.Length > 1)
                    {

                        // A first pair without '=' makes IndexOf return -1, so Substring(0, -1)
                        // throws ArgumentOutOfRangeException, which leaves this method.
                        if (parametri[1].Substring(0, parametri[1].IndexOf("=")) == "id")
                        {
                            // The value is everything after the first '=', so "id=a=b" yields
                            // "a=b".
                            string id = parametri[1].Substring(parametri[1].IndexOf("=") + 1, (parametri[1].Length - parametri[1].IndexOf("=") - 1));

                            // Looked up first by current UID, then by original UID; when neither
                            // matches, nothing is written to the response.
                            Component c = LogicManager.componentList.searchUID(id);
                            if (c == null)
                                c = LogicManager.componentList.searchOriginalUID(id);
                            if (c != null)
                            {
                                // The component writes its reply directly to the stream; this
                                // branch writes no success header of its own.
                                c.webPageCommandReply("export", http, p.outputStream);

                            }
                        }

                    }
                    else
                    {
                        // With no query string, the export URL returns the JSON of all plugins
                        // followed by a newline.
                        string json = Plugins.pluginsToJSON();
                        string ris_uni = json + "\n";
                        byte[] c_uni = System.Text.Encoding.UTF8.GetBytes(ris_uni);
                        p.writeSuccess("application/json");
                        p.outputStream.Write(c_uni);
                    }
                
                
            }


            if (p.http_url.ToLower().Contains("debuglevel"))
            {
                // The success header goes out before the query is parsed, so a request with no or
                // unknown parameters still gets a header and an empty body.
                p.writeSuccess("text/html");
                Console.WriteLine(p.http_url);
                string http = System.Uri.UnescapeDataString(p.http_url);
                string[] parametri = http.Split('?', '&');

               
                if (parametri.Length > 1)
                {

                    if (parametri[1].Substring(0, parametri[1].IndexOf("=")) == "debuglevel")
                    {
                        string debuglevel = parametri[1].Substring(parametri[1].IndexOf("=") + 1, (parametri[1].Length - parametri[1].IndexOf("=") - 1));
                        // Convert.ToInt16 throws FormatException for a non-number and
                        // OverflowException outside -32768 to 32767; the level is echoed only
                        // after it has been set.
                        LogicDebug.setDebugLevel(Convert.ToInt16(debuglevel));
                        p.outputStream.Write(System.Text.Encoding.UTF8.GetBytes(debuglevel));
                    }
                    // The type is read only as the third pair. For example,
                    // "/debuglevel?debuglevel=3&type=all" sets level 3 and type "all" and writes
                    // "3all" followed by a newline.
                    if(parametri.Length > 2)
                    if (parametri[2].Substring(0, parametri[2].IndexOf("=")) == "type")
                    {
                        string debugtype = parametri[2].Substring(parametri[2].IndexOf("=") + 1, (parametri[2].Length - parametri[2].IndexOf("=") - 1));
                        LogicDebug.setDebugType(debugtype, "");
                        p.outputStream.Write(System.Text.Encoding.UTF8.GetBytes(debugtype + "\n"));
                    }

                }


            }
            if (p.http_url.ToLower().Contains("componentlist"))
            {
                p.writeSuccess("text/html");
                string risposta = "";
                // The JSON envelope is built by string concatenation around the serialized array:
                // {"error":0,"description":"","response":[...]}.
                risposta += "{\"error\":0,\"description\":\"\",\"response\":";

                // The array is sized from one toList call and filled from another, so the
                // component list must keep the same count in between or pindex runs past the end.
                var pluginList = new object[LogicManager.componentList.toList().Count];
                int pindex = 0;
                // I- list the plugins
                foreach (var pluginDef in LogicManager.componentList.toList())
                {
                    // collect component's components' names
                    var ourComponentsList = new object[pluginDef.subComponents.toList().Count];

                    // name and components of plugin
                    var thisPlugin = new { plugin = pluginDef.uid, pluginName = pluginDef.title, pluginNameAtt = pluginDef.name, parameterName = pluginDef.name, subComponent = new object[pluginDef.subComponents.toList().Count] };
                    // The plugin object is stored before its subComponent array is filled. Because
                    // the array is a reference, the entries added in the inner loop still appear
                    // when pluginList is serialized.
                    pluginList[pindex++] = thisPlugin;

                    // II- each plugin lists its own components
                    int compIndex = 0;
                    foreach (var componentName in pluginDef.subComponents.toList())
                    {
                        // Tags are serialized on their own, so in the final JSON componentTags is
                        // a string holding JSON text rather than a nested array.
                        var thisPluginJsComponents = new { componentUID = componentName.uid, componentParname = componentName.parameterName, componentTitle = componentName.title, componentTitleAtt = componentName.customData, componentName = componentName.name, componentTitleUID = componentName.customDataUid, componentTags = Newtonsoft.Json.JsonConvert.SerializeObject(componentName.tags) };
                        thisPlugin.subComponent[compIndex++] = thisPluginJsComponents;
                    }

                }


                var serialisedObject = Newtonsoft.Json.JsonConvert.SerializeObject(pluginList);


                risposta += serialisedObject;
                risposta += "}";

                p.outputStream.Write(System.Text.Encoding.UTF8.GetBytes(risposta));
                p.outputStream.Flush();
            }



            if (p.http_url.ToLower().Contains("getlogiccomponents"))
            {
                // Unlike the plugins block below, this one unescapes the URL before splitting it.
                p.writeSuccess("text/html");
                Console.WriteLine(p.http_url);
                string http = System.Uri.UnescapeDataString(p.http_url);
                string[] parametri = http.Split('?', '&');


                if (parametri.Length > 1)
                {

                    // A first pair whose key is not "plugin" gets nothing written after the
                    // header.
                    if (parametri[1].Substring(0, parametri[1].IndexOf("=")) == "plugin")
                    {
                        // The value after '=' goes to pluginsToJSON, so
                        // "/getlogiccomponents?plugin=x" returns only what pluginsToJSON gives for
                        // "x".
                        string plugin = parametri[1].Substring(parametri[1].IndexOf("=") + 1, (parametri[1].Length - parametri[1].IndexOf("=") - 1));
                        string ris_uni = Plugins.pluginsToJSON(plugin);
                        p.outputStream.Write(System.Text.Encoding.UTF8.GetBytes(ris_uni));
                    }
                    

                }
                else
                {
                    string ris_uni = Plugins.pluginsToJSON();
                    p.outputStream.Write(System.Text.Encoding.UTF8.GetBytes(ris_uni));
                }
                p.outputStream.BaseStream.Flush();


            }
            if (p.http_url.ToLower().Contains("getinfo"))
            {
                Console.WriteLine(p.http_url);
                // No unescape here: the URL is split raw and riga[1] is the first query pair.
                // Without a query string riga has one element, and riga[1] throws
                // IndexOutOfRangeException.
                string[] riga = p.http_url.Split('?', '&');
                Console.WriteLine(riga[0]);
                // Substring(3) drops the first three characters, a two-letter key and '=', so
                // "/getinfo?id=Luce+Sala" yields "Luce Sala". Both '+' and "%20" become spaces,
                // but other escapes stay as they are.
                string cmp = riga[1].Substring(3);
                cmp = cmp.Replace("+", " ");
                cmp = cmp.Replace("%20", " ");
                p.writeSuccess("text/html");
                Component cc = LogicManager.componentList.searchUID(cmp);
                if (cc == null)
                    cc = LogicManager.componentList.searchOriginalUID(cmp);
                if (cc != null)
                {
                    p.outputStream.Write(System.Text.Encoding.UTF8.GetBytes(cc.getInfo()));
                }
                p.outputStream.BaseStream.Flush();
            }
            if (p.http_url.ToLower().Contains("getevents"))
            {
                Console.WriteLine(p.http_url);
                string[] riga = p.http_url.Split('?', '&');
                Console.WriteLine(riga[0]);
                // Same parsing as getinfo, except that only '+' is turned into a space.
                string cmp = riga[1].Substring(3);
                cmp = cmp.Replace("+", " ");

                p.writeSuccess("text/html");
                Component cc = LogicManager.componentList.searchUID(cmp);
                if (cc == null)
                    cc = LogicManager.componentList.searchOriginalUID(cmp);
                if (cc != null)
                {
                    // The third pair, with "params=" removed, goes to getEvents; a URL with fewer
                    // than three parts throws here after the header was already written.
                    p.outputStream.Write(System.Text.Encoding.UTF8.GetBytes(cc.getEvents(riga[2].Replace("params=", ""))));
                }
                p.outputStream.BaseStream.Flush();
            }
            if (p.http_url.ToLower().Contains("getdata"))
            {
                Console.WriteLine(p.http_url);
                string[] riga = p.http_url.Split('?', '&');
                Console.WriteLine(riga[0]);
                string cmp = riga[1].Substring(3);
                cmp = cmp.Replace("+", " ");

                p.writeSuccess("text/html");
                Component cc = LogicManager.componentList.searchUID(cmp);
                if (cc == null)
                    cc = LogicManager.componentList.searchOriginalUID(cmp);
                if (cc != null)
                {
                    // Same pattern as getevents: the second pair names the component and the third
                    // pair's params value goes to getData.
                    p.outputStream.Write(System.Text.Encoding.UTF8.GetBytes(cc.getData(riga[2].Replace("params=", ""))));
                }
                p.outputStream.BaseStream.Flush();
            }
            if (p.http_url.ToLower().Contains("execute"))
            {
                Console.WriteLine(p.http_url);
                string[] riga = p.http_url.Split('?', '&');
                Console.WriteLine(riga[0]);
                // The first pair's value names the component, not a command; for example,
                // "/execute?id=X&params=on" calls execute("on") on component X.
                string cmd = riga[1].Substring(3);
                cmd = cmd.Replace("+", " ");

                p.writeSuccess("text/html");
                Component cc = LogicManager.componentList.searchUID(cmd);
                if (cc == null)
                    cc = LogicManager.componentList.searchOriginalUID(cmd);
                if (cc != null)
                {
                    p.outputStream.Write(System.Text.Encoding.UTF8.GetBytes(cc.execute(riga[2].Replace("params=", ""))));
                }
                p.outputStream.BaseStream.Flush();
            }
            
            if (p.http_url.ToLower().Contains("plugins"))
            {
                
                p.writeSuccess("text/html");
                Console.WriteLine(p.http_url);
                // The raw URL is split without unescaping, so an encoded plugin name reaches
                // pluginsToJSON still escaped.
                string[] parametri = p.http_url.Split('?', '&');


                if (parametri.Length > 1)
                {

                    if (parametri[1].Substring(0, parametri[1].IndexOf("=")) == "plugin")
                    {
                        string plugin = parametri[1].Substring(parametri[1].IndexOf("=") + 1, (parametri[1].Length - parametri[1].IndexOf("=") - 1));
                        string ris_uni = Plugins.pluginsToJSON(plugin);
                        p.outputStream.Write(System.Text.Encoding.UTF8.GetBytes(ris_uni));
                    }
                }
                else
                {
                    string ris_uni = Plugins.pluginsToJSON();
                    p.outputStream.Write(System.Text.Encoding.UTF8.GetBytes(ris_uni));
                }
               
                p.outputStream.BaseStream.Flush();
            }
            // Exact, case-sensitive match on the path. The file is opened relative to the process
            // working directory, and a missing file makes File.Open throw.
            if (p.http_url.Equals("/Test.png"))
            {
                using (Stream fs = File.Open("../../Test.png", FileMode.Open))
                {
                    p.writeSuccess("image/png");
                    fs.CopyTo(p.outputStream.BaseStream);
                    p.outputStream.BaseStream.Flush();
                }
            }

            Console.WriteLine("request: {0}", p.http_url);
        }

        /// <summary>
        /// Each POST block reads the whole body with ReadToEnd. When one URL matches several
        /// keywords, the first matching block consumes the body and later ones read an empty
        /// string.
        /// </summary>
        public override void handlePOSTRequest(HttpProcessor p, StreamReader inputData)
        {
            Console.WriteLine("POST request: {0}", p.http_url);
            

          
                if (p.http_url.ToLower().Contains("export"))
                {
                    Console.WriteLine(p.http_url);
                    string dati = inputData.ReadToEnd();
                    dati = System.Uri.UnescapeDataString(dati);
                    Console.WriteLine("Dati= " + dati);
                    // The unescaped body is split at its first '&': the left part is the component
                    // UID and the rest is the payload. A body with no '&' makes IndexOf return -1
                    // and Substring throw.
                    string id = dati.Substring(0, dati.IndexOf("&"));
                    string tabella = dati.Substring(dati.IndexOf("&") + 1);

                
                    Component c = LogicManager.componentList.searchUID(id);
                    if (c == null)
                        c = LogicManager.componentList.searchOriginalUID(id);
                    if (c != null)
                    {
                        // The file is looked up in the directory of the entry assembly, not the
                        // working directory.
                        string fileName = @"Matrix.xls";
                        try
                        {
                            string executable = Path.GetDirectoryName(System.Reflection.Assembly.GetEntryAssembly().Location);
                            string filename = Path.Combine(executable, fileName);

                            MemoryStream ms = new MemoryStream();
                            using (FileStream fs = File.OpenRead(filename))
                            {
                                fs.CopyTo(ms);
                                
                            }
                            byte[] content = File.ReadAllBytes(filename);

                            string risposta = "";

                            // The status line and header are written by hand instead of through
                            // writeSuccess, with no Content-Type, and the raw file bytes follow
                            // the blank line.
                            risposta += "HTTP/1.0 200 OK\n";
                            risposta += "Server: host-a.example\n";
                            risposta += "\n";
                            Byte[] bytesToSend2 = ASCIIEncoding.ASCII.GetBytes(risposta);
                            p.outputStream.Write(bytesToSend2);
                            p.outputStream.Write(content);
                        }
                        catch
                        {
                        }

                    }
                    // If reading the file fails, the catch swallows it before anything is written,
                    // so this block sends nothing before the flush.
                    p.outputStream.BaseStream.Flush();
                }
            if (p.http_url.ToLower().Contains("pluginconfig"))
            {
                Console.WriteLine(p.http_url);
                string dati1 = inputData.ReadToEnd();
                dati1 = System.Uri.UnescapeDataString(dati1);
               Console.WriteLine("Dati1= " + dati1);
               Console.WriteLine(dati1.IndexOf("&"));
               // Example: the body "Pompa1&mode=2" gives the UID "Pompa1" and the payload "mode=2"
               // for updateInfo, whose returned string is written back.
               string pluginUID = dati1.Substring(0, dati1.IndexOf("&"));
               Console.WriteLine("-->" + pluginUID);
               string dati = dati1.Substring(dati1.IndexOf("&") + 1);
               Console.WriteLine("-->" + dati);
               p.writeSuccess("text/html");
               Component c = LogicManager.componentList.searchUID(pluginUID);
               if (c == null)
                   c = LogicManager.componentList.searchOriginalUID(pluginUID);
               if (c != null)
               {
                   p.outputStream.Write(System.Text.Encoding.UTF8.GetBytes(c.updateInfo(dati)));
               }
               p.outputStream.BaseStream.Flush();
            }
            // Same body split as export, with the payload handed to getData and its result written
            // after the header.
            if (p.http_url.ToLower().Contains("getdata"))
            {
                Console.WriteLine(p.http_url);
                string dati = inputData.ReadToEnd();
                dati = System.Uri.UnescapeDataString(dati);
                Console.WriteLine("Dati= " + dati);
                string id = dati.Substring(0, dati.IndexOf("&"));
                string parametri = dati.Substring(dati.IndexOf("&") + 1);

                p.writeSuccess("text/html");
                Component c = LogicManager.componentList.searchUID(id);
                if (c == null)
                    c = LogicManager.componentList.searchOriginalUID(id);
                if (c != null)
                {
                    p.outputStream.Write(System.Text.Encoding.UTF8.GetBytes(c.getData(parametri)));
                }
                p.outputStream.Flush();
            }
            // Same split; the payload is passed to execute and its returned string becomes the
            // body.
            if (p.http_url.ToLower().Contains("execute"))
            {
                Console.WriteLine(p.http_url);
                string dati = inputData.ReadToEnd();
                dati = System.Uri.UnescapeDataString(dati);
                Console.WriteLine("Dati= " + dati);
                string id = dati.Substring(0, dati.IndexOf("&"));
                string parametri = dati.Substring(dati.IndexOf("&") + 1);

                p.writeSuccess("text/html");
                Component c = LogicManager.componentList.searchUID(id);
                if (c == null)
                    c = LogicManager.componentList.searchOriginalUID(id);
                if (c != null)
                {
                    p.outputStream.Write(System.Text.Encoding.UTF8.GetBytes(c.execute(parametri)));
                }
                p.outputStream.BaseStream.Flush();
            }
            // Same split; the payload is passed to getEvents.
            if (p.http_url.ToLower().Contains("getevents"))
            {
                Console.WriteLine(p.http_url);
                string dati = inputData.ReadToEnd();
                dati = System.Uri.UnescapeDataString(dati);
                Console.WriteLine("Dati= " + dati);
                string id = dati.Substring(0, dati.IndexOf("&"));
                string parametri = dati.Substring(dati.IndexOf("&") + 1);

                p.writeSuccess("text/html");
                Component c = LogicManager.componentList.searchUID(id);
                if (c == null)
                    c = LogicManager.componentList.searchOriginalUID(id);
                if (c != null)
                {
                    p.outputStream.Write(System.Text.Encoding.UTF8.GetBytes(c.getEvents(parametri)));
                }
                p.outputStream.BaseStream.Flush();
            }

            
        }
    }
}
