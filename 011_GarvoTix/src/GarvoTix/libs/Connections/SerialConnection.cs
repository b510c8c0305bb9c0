/*
 * Runs a serial-port link under the same ConnectionBase contract as the TCP one. Connect builds a
 * SerialPort from the dynamic properties PortName, BaudRate, Parity, DataBits and StopBits and
 * opens it. It then starts a reader thread that runs while the port stays open. The reader waits
 * until BytesToRead stops growing between 100 ms samples, reads that many bytes as one message,
 * queues it and raises OnDataReceived. The timed SendLine clears the queue, sends, and polls the
 * queue until a reply arrives or the timeout passes.
 */
using System;
using System.IO.Ports;
using System.Threading;

namespace GarvoTix.libs.Connections
{
    public class SerialConnection : ConnectionBase
    {
        public delegate void delEVEDebug(string msg);
        SerialPort _serialPort;
        string _portName;
        delEVEDebug _debug;
        public SerialConnection(delEVEDebug debug)
        {
            _debug = debug;
        }

        /// <summary>
        /// Reads _serialPort, so Connect must have been called first.
        /// </summary>
        public override bool isConnected()
        {
            if (_serialPort.IsOpen)
            {
                return true;
            }
            return false;
        }
        public override bool Connect(dynamic parameters)
        {
            _serialPort = new SerialPort();
            _serialPort.PortName = (string)parameters.PortName;
            // Int32 holds every standard baud rate; a value that does not parse makes Convert
            // throw before the port is opened.
            _serialPort.BaudRate = Convert.ToInt32((string)parameters.BaudRate);
            // A string that matches no case leaves the SerialPort default, Parity.None.
            switch ((string)parameters.Parity)
            {
                case "None":
                    _serialPort.Parity = Parity.None;
                    break;
                case "Even":
                    _serialPort.Parity = Parity.Even;
                    break;
                case "Mark":
                    _serialPort.Parity = Parity.Mark;
                    break;
                case "Odd":
                    _serialPort.Parity = Parity.Odd;
                    break;
                case "Space":
                    _serialPort.Parity = Parity.Space;
                    break;
            }
            _serialPort.DataBits = Convert.ToInt16((string)parameters.DataBits);
            // Assigned as is through dynamic binding, so the value must convert to StopBits at run
            // time. Otherwise the call throws here, outside the try below.
            _serialPort.StopBits = parameters.StopBits;

            try
            {
                _serialPort.Close();
                _serialPort.Open();
                // sempre all'apertura della porta viene lanciato un thread di lettura
                Thread t = new Thread(EventThreadFunction);
                t.Name = "Serial_Connection";
                t.Start();
                OnConnect();
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                // An open failure raises OnDisconnect and makes Connect return false.
                OnDisconnect();
            }
            return isConnected();
        }

        void EventThreadFunction()
        {
            // The loop, and with it the thread, ends once the port is no longer open.
            while (isConnected())
            {
                try
                {
                    int numBytes = _serialPort.BytesToRead;
                    if (numBytes > 0)
                    {
                        byte[] buffer = new byte[0];
                        int b = _serialPort.BytesToRead;
                        // Samples BytesToRead every 100 ms until two samples match. For example,
                        // 10 then 16 repeats, and 16 then 16 stops, so all 16 bytes are read as
                        // one message.
                        do
                        {
                            b = _serialPort.BytesToRead;
                            System.Threading.Thread.Sleep(100);
                        } while (b != _serialPort.BytesToRead);
                        byte[] msg = new byte[b];
                        buffer = new byte[buffer.Length + msg.Length];
                        byte[] task = new byte[buffer.Length + msg.Length];
                        System.Buffer.BlockCopy(buffer, 0, task, 0, buffer.Length);
                        System.Buffer.BlockCopy(msg, 0, task, buffer.Length, msg.Length);
                        _serialPort.Read(msg, 0, b);
                        ReceiveEventArgs r = new ReceiveEventArgs(msg);
                        Add_Message_From_Connection(r);
                        OnDataReceived(r);
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.Message);
                }
            }
        }
        /// <summary>
        /// Logs the bytes as hex to the console, then writes them. There is no connection check or
        /// exception handling here.
        /// </summary>
        public override void Send(byte[] msg)
        {
            Console.Write("Sending : ");
            for (int i = 0; i < msg.Length; i++)
            {
                Console.Write(msg[i].ToString("X2") + " ");
            }
            Console.WriteLine("");

            _serialPort.Write(msg, 0, msg.Length);
        }
        public override void Send(string msg)
        {
            Console.WriteLine("Sending : " + msg);

            _serialPort.Write(msg);
        }

        public override void SendLine(string msg)
        {
            Console.WriteLine("Sending : " + msg);

            _serialPort.Write(msg + "\r\n");
        }

        /// <summary>
        /// Unlike the TCP version, this takes no semaphore. It clears the queue, sends, and polls
        /// until a reply or msTimeOut, returning null on timeout.
        /// </summary>
        public override string SendLine(string msg, int msTimeOut)
        {
            Clear_Message_From_Connection();
            SendLine(msg);

            DateTime start = DateTime.UtcNow;
            TimeSpan timeelapsed;
            string ret = null;
            do
            {
                TryGet_Message_From_Connection(out ret);
                if (ret != null)
                {
                    break;
                }
                timeelapsed = DateTime.UtcNow - start;
            } while (timeelapsed.TotalMilliseconds < msTimeOut);
            return ret;

        }
    }
}
