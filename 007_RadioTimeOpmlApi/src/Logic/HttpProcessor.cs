using System;
using System.Collections;
using System.IO;
using System.Net.Sockets;
using System.Text;

namespace Logic
{
    /// <summary>
    /// One HTTP/1.0 exchange of HttpServer: reads the request line and the headers, hands GET to
    /// handleGETRequest and POST (body of exactly Content-Length bytes) to handlePOSTRequest, then
    /// closes the connection. The handlers write the reply through outputStream.
    /// </summary>
    public class HttpProcessor
    {
        const int MAX_POST_SIZE = 10 * 1024 * 1024;

        public TcpClient socket;
        public HttpServer srv;

        Stream inputStream;
        public BinaryWriter outputStream;

        public string http_method;
        public string http_url;
        public string http_protocol_versionstring;
        public Hashtable httpHeaders = new Hashtable();

        public HttpProcessor(TcpClient s, HttpServer srv)
        {
            this.socket = s;
            this.srv = srv;
        }

        /// <summary>
        /// Reads a line of the request head (ASCII, ending with \n, \r dropped)
        /// </summary>
        string streamReadLine(Stream stream)
        {
            StringBuilder data = new StringBuilder();
            while (true)
            {
                int next = stream.ReadByte();
                if (next == '\n') break;
                if (next == '\r') continue;
                if (next == -1)
                {
                    if (data.Length == 0) return null;
                    break;
                }
                data.Append(Convert.ToChar(next));
            }
            return data.ToString();
        }

        public void process()
        {
            try
            {
                inputStream = new BufferedStream(socket.GetStream());
                outputStream = new BinaryWriter(new BufferedStream(socket.GetStream()));
                try
                {
                    if (parseRequest())
                    {
                        readHeaders();
                        if (http_method.Equals("GET", StringComparison.OrdinalIgnoreCase))
                            srv.handleGETRequest(this);
                        else if (http_method.Equals("POST", StringComparison.OrdinalIgnoreCase))
                            handlePOSTRequest();
                        else
                            writeFailure();
                    }
                }
                catch (Exception e)
                {
                    Console.WriteLine("HTTP request error: " + e.Message);
                }
                try
                {
                    outputStream.Flush();
                }
                catch (Exception)
                {
                }
            }
            finally
            {
                socket.Close();
            }
        }

        bool parseRequest()
        {
            string request = streamReadLine(inputStream);
            if (request == null) return false;
            string[] tokens = request.Split(' ');
            if (tokens.Length != 3) throw new Exception("invalid http request line");
            http_method = tokens[0].ToUpper();
            http_url = tokens[1];
            http_protocol_versionstring = tokens[2];
            return true;
        }

        void readHeaders()
        {
            string line;
            while ((line = streamReadLine(inputStream)) != null)
            {
                if (line.Equals("")) return;
                int separator = line.IndexOf(':');
                if (separator == -1) throw new Exception("invalid http header line: " + line);
                string name = line.Substring(0, separator);
                string value = line.Substring(separator + 1).Trim();
                httpHeaders[name.ToLower()] = value;
            }
        }

        void handlePOSTRequest()
        {
            MemoryStream ms = new MemoryStream();
            if (httpHeaders.ContainsKey("content-length"))
            {
                int content_len = Convert.ToInt32(httpHeaders["content-length"]);
                if (content_len > MAX_POST_SIZE) throw new Exception("POST Content-Length too big: " + content_len);
                byte[] buf = new byte[4096];
                int to_read = content_len;
                while (to_read > 0)
                {
                    int numread = inputStream.Read(buf, 0, Math.Min(buf.Length, to_read));
                    if (numread == 0) break;
                    to_read -= numread;
                    ms.Write(buf, 0, numread);
                }
                ms.Seek(0, SeekOrigin.Begin);
            }
            srv.handlePOSTRequest(this, new StreamReader(ms, Encoding.UTF8));
        }

        /// <summary>
        /// Writes the status line and the headers of a successful reply
        /// </summary>
        public void writeSuccess(string content_type = "text/html")
        {
            outputStream.Write(Encoding.ASCII.GetBytes("HTTP/1.0 200 OK\r\nContent-Type: " + content_type + "\r\nConnection: close\r\n\r\n"));
        }

        public void writeFailure()
        {
            outputStream.Write(Encoding.ASCII.GetBytes("HTTP/1.0 404 File not found\r\nConnection: close\r\n\r\n"));
        }
    }
}
