// Stand-in for the embedded GnatMQ broker (uPLibrary.Networking.M2Mqtt.MqttBroker), not served
// here: Start() runs Debian's mosquitto as a child process listening on 127.0.0.1 (port 1883 unless
// another is given), Stop() or the end of the process stops it.
using System;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Threading;

namespace uPLibrary.Networking.M2Mqtt
{
    public class MqttBroker
    {
        readonly int port;
        Process process;
        string configFile;

        public MqttBroker() : this(1883)
        {
        }

        public MqttBroker(int port)
        {
            this.port = port;
        }

        public void Start()
        {
            configFile = Path.Combine(Path.GetTempPath(), "mosquitto-" + Guid.NewGuid().ToString("N") + ".conf");
            File.WriteAllText(configFile, "listener " + port + " 127.0.0.1\nallow_anonymous true\npersistence false\n");
            ProcessStartInfo psi = new ProcessStartInfo(File.Exists("/usr/sbin/mosquitto") ? "/usr/sbin/mosquitto" : "mosquitto", "-c \"" + configFile + "\"")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };
            process = Process.Start(psi);
            process.OutputDataReceived += (s, e) => { };
            process.ErrorDataReceived += (s, e) => { if (e.Data != null) Console.WriteLine("[mosquitto] " + e.Data); };
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();
            AppDomain.CurrentDomain.ProcessExit += (s, e) => Stop();

            // Ready once the listener accepts a connection.
            for (int i = 0; i < 100; i++)
            {
                if (process.HasExited)
                    break;
                try
                {
                    using (TcpClient probe = new TcpClient())
                    {
                        probe.Connect("127.0.0.1", port);
                        return;
                    }
                }
                catch (SocketException)
                {
                    Thread.Sleep(50);
                }
            }
            Stop();
            throw new InvalidOperationException("mosquitto did not start on 127.0.0.1:" + port);
        }

        public void Stop()
        {
            Process p = process;
            process = null;
            if (p != null)
            {
                try
                {
                    if (!p.HasExited)
                    {
                        p.Kill();
                        p.WaitForExit(5000);
                    }
                }
                catch (InvalidOperationException)
                {
                }
                p.Dispose();
            }
            if (configFile != null && File.Exists(configFile))
                File.Delete(configFile);
        }
    }
}
