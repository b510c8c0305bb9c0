using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;
using System.Net;
using System.Net.Sockets;

namespace syvelin.Video
{
    public class MjpegStream : IMjpegStream
    {
        public MjpegStream.PtrOnErrorCallback onErrorCallback { get { return m_onErrorCallback; } set { m_onErrorCallback = value; } }
        public MjpegStream.PtrOnDataCallback onDataCallback { get { return m_onDataCallback; } set { m_onDataCallback = value; } }
        public string host { get { return m_strHost; } }
        public ushort port { get { return m_usPort; } }
        public string source
        {
            get { return m_strSource; }
            set
            {
                m_strSource = value;
                build_http_get();
            }
        }
        public string url { get { return m_strUrl; } }
        public string user { get { return m_strUser; } }
        public string password { get { return m_strPassword; } }


        // ctor
        public MjpegStream()                    { }
        // dtor
        ~MjpegStream()
        {
            try
            {
                Stop();
            }
            catch(Exception e)
            { 
                Console.WriteLine("Stop");
                Console.WriteLine(e);
            }
        }


        public void Start()
        {
            try
            {
                try { Stop(); } catch (Exception e1) { Console.WriteLine(e1); }

                m_buffer = new byte[1048576];

                m_so = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                m_so.LingerState = new LingerOption(true, 0);

                m_connectAsyncResult = m_so.BeginConnect(m_strHost, m_usPort, new AsyncCallback(on_connection_callback), this);
            }
            catch (ObjectDisposedException) { }
            catch (Exception ex)
            {
                Console.WriteLine("Start");
                Console.WriteLine(ex);
                if (m_onErrorCallback != null) { m_onErrorCallback(this, Utility.SynthesizeException(ex)); }
            }
        }
        public void Stop()
        {
            try
            {
                //  Stop socket
                try
                {
                    if (m_so != null)
                    { 
                        try { m_so.Shutdown(SocketShutdown.Both); } catch { }
                        m_so.Close();
                    }
                }
                catch (SocketException) { }
                catch (ObjectDisposedException) { }
                catch (Exception e1) { Console.WriteLine(e1); }
                
                //  Close potential async result
                try
                {
                    if (m_connectAsyncResult != null)
                    {
                        if (m_connectAsyncResult.IsCompleted == false) { m_connectAsyncResult.AsyncWaitHandle.Close(); }

                        m_connectAsyncResult = null;
                    }

                    wait_and_clear_async_result();
                }
                catch (Exception e2) { Console.WriteLine(e2); }

                //  Clear potentals members
                m_tryGetHeaderCount = 0;
                m_http_response = "";
                m_bufferBegin = 0;
                m_bufferEnd = 0;
                m_receivedBytes = 0;
                m_remainingBytes = 0;
                m_strBoundary = "";
                m_boundary = new byte[0];
                m_boundaryChecked = false;
                m_frameSize = 0;
                bool bLockTaken = m_safeAccess.WaitOne();
                m_queueFrames.Clear();
                if (bLockTaken == true) m_safeAccess.ReleaseMutex();
            }
            catch (SocketException) { }
            catch (ObjectDisposedException) { }
            catch (Exception e3) { Console.WriteLine(e3); }
            finally
            {
                m_buffer = null;

                GC.Collect();
            }
        }


        public string Dump()
        {
            return "[" + this + "][" + m_strHost + ":" + m_usPort + "][" + m_strUser + "][" + (string.IsNullOrEmpty(m_strPassword) ? "" : "****") + "][" + m_strUrl + "]";
        }
        public byte[] DequeueFrame()
        {
            byte[] buffer = null;

            try
            {
                if (m_queueFrames != null)
                {
                    bool bLockTaken = m_safeAccess.WaitOne();
                    if (m_queueFrames.Count > 0) { buffer = m_queueFrames.Dequeue(); }
                    if (bLockTaken == true) m_safeAccess.ReleaseMutex();
                }
            }
            catch (Exception e1) { Console.WriteLine(e1); }

            return buffer;
        }
        public void DeleteAllFrames()
        {
            try
            {
                if (m_queueFrames != null)
                {
                    bool bLockTaken = m_safeAccess.WaitOne();
                    m_queueFrames.Clear();
                    if (bLockTaken == true) m_safeAccess.ReleaseMutex();
                }
            }
            catch (ObjectDisposedException) { }
            catch (Exception e1) { Console.WriteLine(e1); }
        }
        public byte[] PeekFrame()
        {
            byte[] buffer = null;

            try
            {
                if (m_queueFrames != null)
                {
                    bool bLockTaken = m_safeAccess.WaitOne();
                    if (m_queueFrames.Count > 0) { buffer = m_queueFrames.Peek(); }
                    if (bLockTaken == true) m_safeAccess.ReleaseMutex();
                }
            }
            catch (Exception e1) { Console.WriteLine(e1); }

            return buffer;
        }

        private static void on_connection_callback(IAsyncResult ar)
        {
            MjpegStream pThis = (MjpegStream)ar.AsyncState;
            
            try
            {
                pThis.m_so.EndConnect(ar);

                byte[] buffer = Globals.encoding.GetBytes(pThis.m_http_request);
                pThis.add_async_result(pThis.m_so.BeginSend(buffer, 0, buffer.Length, SocketFlags.None, new AsyncCallback(on_sent_http_request_callback), pThis));
            }
            catch (SocketException) { }
            catch (ObjectDisposedException) { }
            catch (Exception e1)
            {
                Console.WriteLine(e1);
                if (pThis.m_onErrorCallback != null) { pThis.m_onErrorCallback(pThis, e1); }
            }
        }
        private static void on_sent_http_request_callback(IAsyncResult ar)
        {
            MjpegStream pThis = (MjpegStream)ar.AsyncState;
            
            try
            {
                int error_code = pThis.m_so.EndSend(ar);
                if(error_code == 0) { throw new syvelinException(EError.Failed, "Socket was closed"); }

                pThis.m_bufferBegin = 0;
                pThis.m_bufferEnd = 0;
                pThis.add_async_result(pThis.m_so.BeginReceive(pThis.m_buffer, pThis.m_bufferBegin, pThis.m_bufferChunkSize, SocketFlags.None, new AsyncCallback(on_receive_http_response), pThis));
            }
            catch (SocketException) { }
            catch (ObjectDisposedException) { }
            catch (Exception e1) 
            {
                Console.WriteLine(e1);
                if (pThis.m_onErrorCallback != null) { pThis.m_onErrorCallback(pThis, e1); }
            }
        }
        private static void on_receive_http_response(IAsyncResult ar)
        {
            MjpegStream pThis = (MjpegStream)ar.AsyncState;
            
            try
            {
                int nb = pThis.m_so.EndReceive(ar);
                if (nb>0)
                {
                    pThis.m_bufferEnd += nb;

                    int index = Utility.Find(pThis.m_buffer, MjpegStream._http_field, 0, pThis.m_bufferEnd);
                    if (index == -1) 
                    { 
                        pThis.add_async_result(pThis.m_so.BeginReceive(pThis.m_buffer, pThis.m_bufferEnd, pThis.header_chunk_size(), SocketFlags.None, new AsyncCallback(on_receive_http_response), pThis));
                    }
                    else
                    {
                        pThis.m_http_response = Globals.encoding.GetString(pThis.m_buffer, 0, index);
                        if (pThis.parse_http_response()==false)
                        {
                            if (pThis.m_tryGetHeaderCount<1)
                            {
                                pThis.add_async_result(pThis.m_so.BeginReceive(pThis.m_buffer, pThis.m_bufferEnd, pThis.header_chunk_size(), SocketFlags.None, new AsyncCallback(on_receive_http_response), pThis));
                                pThis.m_tryGetHeaderCount++;
                                throw new syvelinException(EError.Warning, "Try Again");
                            }
                        }

                        if ( pThis.parse_http_response()==false) 
                        {
                            pThis.Stop();
                            if (pThis.m_onErrorCallback != null) { pThis.m_onErrorCallback(pThis, "Invalid content Type"); }
                        }
                        else
                        {
                            pThis.m_bufferBegin = index + MjpegStream._http_field.Length;
                            pThis.add_async_result(pThis.m_so.BeginReceive(pThis.m_buffer, pThis.m_bufferEnd, pThis.header_chunk_size(), SocketFlags.None, new AsyncCallback(on_receive_data), pThis));
                        }
                    }
                }
                else
                {
                    pThis.Start();
                }
            }
            catch (SocketException) { }
            catch (ObjectDisposedException) { }
            catch(syvelinException e1) 
            {
                if(e1.errorNumber == EError.Warning) { } 
            }
            catch (Exception e2)
            {
                Console.WriteLine(e2);
                if (pThis.m_onErrorCallback != null) { pThis.m_onErrorCallback(pThis, e2); }
            }
        }
        private static void on_receive_data(IAsyncResult ar)
        {
            MjpegStream pThis = (MjpegStream)ar.AsyncState;
            
            try
            {
                int nb = pThis.m_so.EndReceive(ar);
                if (nb>0)
                {
                    pThis.m_bufferEnd += nb;
                    if (pThis.m_boundaryChecked == false)
                    {
                        int index = Utility.Find(pThis.m_buffer, MjpegStream._http_field, pThis.m_bufferBegin, pThis.m_bufferEnd);
                        if(index == -1)
                        {
                            pThis.add_async_result(pThis.m_so.BeginReceive(pThis.m_buffer, pThis.m_bufferEnd, pThis.header_chunk_size(), SocketFlags.None, new AsyncCallback(on_receive_data), pThis));
                        }
                        else
                        {
                            string h = Globals.encoding.GetString(pThis.m_buffer, pThis.m_bufferBegin, index - pThis.m_bufferBegin);
                            pThis.m_frameSize = pThis.get_content_length(h);
                            int headerEnd = index + MjpegStream._http_field.Length;
                            if (pThis.m_frameSize < 0 || pThis.m_frameSize > pThis.m_buffer.Length - headerEnd || pThis.m_frameSize < pThis.m_bufferEnd - headerEnd)
                            {
                                pThis.Stop();
                                if (pThis.m_onErrorCallback != null) { pThis.m_onErrorCallback(pThis, "Invalid jpeg size"); }
                            }
                            else if (pThis.m_frameSize != 0)
                            {
                                pThis.m_boundaryChecked = true;
                                pThis.m_bufferBegin = index + MjpegStream._http_field.Length;
                                pThis.m_receivedBytes += pThis.m_bufferEnd - pThis.m_bufferBegin;
                                pThis.m_remainingBytes = pThis.m_frameSize - pThis.m_receivedBytes;
                                pThis.add_async_result(pThis.m_so.BeginReceive(pThis.m_buffer, pThis.m_bufferEnd, pThis.m_remainingBytes, SocketFlags.None, new AsyncCallback(on_receive_data), pThis));
                            }
                            else
                            {
                                pThis.Start();
                                if (pThis.m_onErrorCallback != null) { pThis.m_onErrorCallback(pThis, "Can not get jpeg size restart stream"); }
                            }
                        }
                    }
                    else
                    {
                        pThis.m_receivedBytes += nb;
                        pThis.m_remainingBytes = pThis.m_frameSize - pThis.m_receivedBytes;
                        if(pThis.m_remainingBytes > 0)                      pThis.add_async_result(pThis.m_so.BeginReceive(pThis.m_buffer, pThis.m_bufferEnd, pThis.m_remainingBytes, SocketFlags.None, new AsyncCallback(on_receive_data), pThis));
                        else
                        {
                            if (pThis.m_onDataCallback != null)
                            {
                                pThis.m_onDataCallback(pThis, pThis.m_buffer, pThis.m_bufferBegin, pThis.m_receivedBytes);
                            }

                            byte[] buffer = new byte[pThis.m_receivedBytes];
                            Array.Copy(pThis.m_buffer, pThis.m_bufferBegin, buffer, 0, pThis.m_receivedBytes);
                            bool bLockTaken = pThis.m_safeAccess.WaitOne();
                            pThis.m_queueFrames.Enqueue(buffer);
                            if (bLockTaken == true) pThis.m_safeAccess.ReleaseMutex();

                            pThis.m_boundaryChecked = false;
                            pThis.m_bufferBegin = 0;
                            pThis.m_bufferEnd = 0;
                            pThis.m_frameSize = 0;
                            pThis.m_receivedBytes = 0;
                            pThis.m_remainingBytes = 0;
                            pThis.add_async_result(pThis.m_so.BeginReceive(pThis.m_buffer, pThis.m_bufferEnd, pThis.m_bufferChunkSize, SocketFlags.None, new AsyncCallback(on_receive_data), pThis));
                        }
                    }
                }
                else
                {
                    pThis.Start();
                }
            }
            catch (SocketException) { }
            catch (ObjectDisposedException) { }
            catch (Exception e1)
            {
                Console.WriteLine(e1);
                if (pThis.m_onErrorCallback != null) { pThis.m_onErrorCallback(pThis, e1); }
            }
        }
        
        private int get_content_length(string strChunkHeader)
        {
            int iLength = 0;
            
            try
            {
                string s = "Content-Length:";

                int index = 0;
                index = strChunkHeader.IndexOf(m_strBoundary, StringComparison.OrdinalIgnoreCase);
                if (index == -1) { return iLength;}

                index = strChunkHeader.IndexOf(s, index + m_strBoundary.Length, StringComparison.OrdinalIgnoreCase);
                if (index == -1) { return iLength; }

                index += s.Length;
                int end = strChunkHeader.IndexOf("\r\n", index);
                string ss = "";
                if(end == -1)
                {
                    ss = strChunkHeader.Substring(index);
                }
                else
                {
                    ss = strChunkHeader.Substring(index, end - index);
                }
                if(int.TryParse(ss, out iLength) == false) { iLength = 0; }
            }
            catch (Exception e1) { Console.WriteLine(e1); }

            return iLength;
        }
        private bool parse_http_response()
        {
            bool bRet = true;

            try
            {
                string s = "Content-Type:";

                //  if bad response
                int index = m_http_response.IndexOf(s, StringComparison.OrdinalIgnoreCase);
                if (index == -1) { bRet = false; return bRet; }

                s = m_http_response.Substring(index + s.Length);
                string[] ss = s.Split('/');
                
                if (ss[0].Contains("application") && ss[1].Contains("octet-stream"))    { m_boundary = new byte[0]; }
                else if (ss[0].Contains("multipart") && s.Contains("mixed"))
                {
                    index = s.IndexOf("boundary", 0, StringComparison.OrdinalIgnoreCase);
                    if (index != -1) { index = s.IndexOf("=", index + 8, StringComparison.OrdinalIgnoreCase); }
                    if (index == -1)    { m_boundary = new byte[0]; }
                    else
                    {
                        //  get chunk header
                        m_strBoundary = s.Substring(index + 1);
                        m_strBoundary = m_strBoundary.Trim(new char[] { ' ', '\"' });

                        m_boundary = Globals.encoding.GetBytes(m_strBoundary);
                    }
                }
                else { bRet = false; }
            }
            catch (Exception e1) { Console.WriteLine(e1); }

            return bRet;
        }
        private void build_http_get()
        {
            try
            {
                m_http_request = "";
                m_strHost = "";
                m_usPort = 80;
                m_strUrl = "";
                m_strUser = "";
                m_strPassword = "";

                string s = "http://";
                int index = m_strSource.IndexOf(s, StringComparison.OrdinalIgnoreCase);
                if(index == -1)
                {
                    if (m_onErrorCallback != null) { m_onErrorCallback(this, s + " not found in source string " + m_strSource); }
                    return;
                }

                string ss = m_strSource.Substring(index + s.Length);

                index = ss.IndexOf('/');
                if (index == -1)
                {
                    m_strUrl = "/";
                    m_strHost = ss;
                }
                else
                {
                    m_strUrl = ss.Substring(index);
                    m_strHost = ss.Substring(0, index);
                }
                int at = m_strHost.IndexOf('@');
                if(at != -1)
                {
                    index = m_strHost.IndexOf(':', 0, at);

                    if (index == -1)
                    {
                        m_strUser = m_strHost.Substring(0, at);
                    }
                    else
                    {
                        m_strUser = m_strHost.Substring(0, index);
                        m_strPassword = m_strHost.Substring(index + 1, at - index - 1);
                    }
                    m_strHost = m_strHost.Substring(at + 1);
                }

                index = m_strHost.IndexOf(':');
                if (index != -1)
                {
                    if (ushort.TryParse(m_strHost.Substring(index + 1), out m_usPort) == false) { m_usPort = 80; }
                    m_strHost = m_strHost.Substring(0, index);
                }
                else
                {
                    m_usPort = 80; 
                }

                string basic = "";
                m_http_request = "GET " + m_strUrl + " HTTP/1.0\r\n";
                m_http_request += "Host: " + m_strHost + ":" + m_usPort + "\r\n";
                m_http_request += "Connection: keep-alive\r\n";
                m_http_request += "User-Agent: Mozilla/5.0\r\n";
                if (!string.IsNullOrEmpty(m_strUser) && !string.IsNullOrEmpty(m_strPassword))
                {
                    basic = string.Format("{0}:{1}", m_strUser, m_strPassword);
                    basic = Convert.ToBase64String(Globals.encoding.GetBytes(basic));
                    m_http_request += "Authorization: Basic " + basic + "\r\n";
                }
                m_http_request += "\r\n";

                Console.WriteLine(Dump());
                Console.WriteLine(string.IsNullOrEmpty(basic) ? m_http_request : m_http_request.Replace(basic, "****"));
            }
            catch (Exception e1) { Console.WriteLine(e1); }
        }
        
        private int header_chunk_size()
        {
            return Math.Max(0, Math.Min(m_bufferChunkSize, m_buffer.Length - m_bufferEnd));
        }
        private void add_async_result(IAsyncResult ar)
        {
            m_streamingAsyncResult = null;
            m_streamingAsyncResult = ar;
        }
        private void wait_and_clear_async_result()
        {
            if (m_streamingAsyncResult != null)
            {
                if (m_streamingAsyncResult.IsCompleted == false) { m_streamingAsyncResult.AsyncWaitHandle.Close(); }
            }
        }

        private MjpegStream.PtrOnErrorCallback m_onErrorCallback = null;
        public delegate void PtrOnErrorCallback(IMjpegStream sender, object info);
        private MjpegStream.PtrOnDataCallback m_onDataCallback = null;
        public delegate void PtrOnDataCallback(IMjpegStream sender, byte[] data, int startIndex, int length);

        private string m_strHost = "";

        private ushort m_usPort = 80;
	    private string m_strSource = "";
        private string m_strUrl = "";
        private string m_strUser = "";
        private string m_strPassword = "";

        private string m_http_request = "";
        
        private string m_http_response = "";
        private byte[] m_buffer = null;
        private int m_tryGetHeaderCount = 0;
        private int m_bufferChunkSize = 1024;
        private int m_bufferBegin = 0;
        private int m_bufferEnd = 0;
        private string m_strBoundary = "";
        private byte[] m_boundary = new byte[0];
        private bool m_boundaryChecked = false;
        private int m_frameSize = 0;
        private int m_receivedBytes = 0;
        private int m_remainingBytes = 0;
        private static byte[] _http_field = { 0x0D, 0x0A, 0x0D, 0x0A };
        private static byte[] _jpeg_magic = { 0xFF, 0xD8, 0xFF };

        private Queue<byte[]> m_queueFrames = new Queue<byte[]>();
        private Mutex m_safeAccess = new Mutex();

        private Socket m_so = null;
	    private IAsyncResult m_connectAsyncResult = null;
        private IAsyncResult m_streamingAsyncResult = null;
    }
}
