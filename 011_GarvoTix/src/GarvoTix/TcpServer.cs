using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace GarvoTix
{
    /// <summary>
    /// The channel of the logic editor: TCP, one command per line ("&lt;&lt;COMMAND&gt;&gt;payload"),
    /// each line is handed to Logic.LogicManager.ClientRequest; sendMessage writes a line back
    /// to every connected editor.
    /// </summary>
    public class TcpServer
    {
        public const int DEFAULT_PORT = 7071;

        static List<StreamWriter> clients = new List<StreamWriter>();

        TcpListener listener;
        public int port;

        public TcpServer(int port = DEFAULT_PORT)
        {
            try
            {
                listener = new TcpListener(IPAddress.Any, port);
                listener.Start();
                this.port = ((IPEndPoint)listener.LocalEndpoint).Port;
                Thread t = new Thread(acceptClients);
                t.IsBackground = true;
                t.Name = "TcpServer";
                t.Start();
                Console.WriteLine("Editor channel listening on port " + this.port);
            }
            catch (Exception e)
            {
                listener = null;
                Console.WriteLine("Editor channel not started on port " + port + ": " + e.Message);
            }
        }

        public void Stop()
        {
            if (listener != null) listener.Stop();
            listener = null;
        }

        void acceptClients()
        {
            while (listener != null)
            {
                TcpClient client;
                try
                {
                    client = listener.AcceptTcpClient();
                }
                catch (Exception)
                {
                    return;
                }
                Thread t = new Thread(() => serveClient(client));
                t.IsBackground = true;
                t.Start();
            }
        }

        void serveClient(TcpClient client)
        {
            StreamWriter writer = null;
            try
            {
                NetworkStream stream = client.GetStream();
                StreamReader reader = new StreamReader(stream, new UTF8Encoding(false));
                writer = new StreamWriter(stream, new UTF8Encoding(false));
                writer.AutoFlush = true;
                lock (clients) clients.Add(writer);
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    if (line.Trim() == "") continue;
                    try
                    {
                        global::Logic.LogicManager.ClientRequest(line);
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine(e.Message);
                        Console.WriteLine(e.StackTrace);
                    }
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("Editor channel: " + e.Message);
            }
            finally
            {
                if (writer != null) lock (clients) clients.Remove(writer);
                client.Close();
            }
        }

        /// <summary>
        /// Send a line to every connected editor
        /// </summary>
        public static void sendMessage(string message)
        {
            // the framing is one line per message
            string line = message.Replace("\r", "").Replace("\n", " ");
            lock (clients)
            {
                foreach (StreamWriter w in clients.ToArray())
                {
                    try
                    {
                        w.WriteLine(line);
                    }
                    catch (Exception)
                    {
                        clients.Remove(w);
                    }
                }
            }
        }
    }
}
