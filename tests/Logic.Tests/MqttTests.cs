using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using jalrovex.SDK.EVE.MQTT;
using Xunit;

namespace Logic.Tests
{
    /// <summary>Debian's mosquitto on 127.0.0.1, optionally with one user and password (no anonymous).</summary>
    public sealed class Mosquitto : IDisposable
    {
        public int Port { get; }
        readonly string dir = Path.Combine(Path.GetTempPath(), "mqtt-test-" + Guid.NewGuid().ToString("N"));
        readonly string user, password;
        Process process;

        public Mosquitto(int port = 0, string user = null, string password = null)
        {
            Port = port != 0 ? port : FreePort();
            this.user = user;
            this.password = password;
            Directory.CreateDirectory(dir);
            string conf = "listener " + Port + " 127.0.0.1\npersistence false\n";
            if (user == null)
                conf += "allow_anonymous true\n";
            else
            {
                Run("/usr/bin/mosquitto_passwd", "-b -c \"" + dir + "/passwd\" " + user + " " + password);
                conf += "allow_anonymous false\npassword_file " + dir + "/passwd\n";
            }
            File.WriteAllText(Path.Combine(dir, "mosquitto.conf"), conf);
            Start();
        }

        public void Start()
        {
            process = Process.Start(new ProcessStartInfo("/usr/sbin/mosquitto", "-c \"" + dir + "/mosquitto.conf\"")
            { UseShellExecute = false, RedirectStandardError = true, RedirectStandardOutput = true });
            for (int i = 0; i < 100; i++)
            {
                try { using (new TcpClient("127.0.0.1", Port)) return; }
                catch (SocketException) { Thread.Sleep(50); }
            }
            throw new InvalidOperationException("mosquitto did not start");
        }

        public void Stop()
        {
            if (process != null && !process.HasExited) { process.Kill(); process.WaitForExit(5000); }
            process = null;
        }

        public void Dispose()
        {
            Stop();
            Directory.Delete(dir, true);
        }

        public static int FreePort()
        {
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        static void Run(string file, string args)
        {
            using (var p = Process.Start(new ProcessStartInfo(file, args) { UseShellExecute = false }))
                p.WaitForExit();
        }
    }

    /// <summary>Both set the static JalriRix.ServerURL, so they must not run at the same time.</summary>
    [CollectionDefinition("JalriRix.ServerURL")]
    public class JalriRixServerUrlCollection { }

    [Collection("JalriRix.ServerURL")]
    public class MqttTests
    {
        static bool WaitFor(Func<bool> condition, int seconds)
        {
            var sw = Stopwatch.StartNew();
            while (sw.Elapsed.TotalSeconds < seconds)
            {
                if (condition()) return true;
                Thread.Sleep(50);
            }
            return condition();
        }

        // ---- 018 jalrovex.SDK.EVE.MQTT ----

        [Fact]
        public void Eve018_DirectMode_PublishesSubscribesAndReconnects()
        {
            using (var broker = new Mosquitto(0, "alice", "s3cret"))
            {
                var received = new BlockingCollection<MqttMessage>();
                var pub = new MqttClient("pub", "127.0.0.1", "alice", "s3cret", broker.Port) { PrintLogs = false };
                var sub = new MqttClient("sub", "127.0.0.1", "alice", "s3cret", broker.Port) { PrintLogs = false };
                sub.onDataArrived = (id, m) => received.Add(m);
                try
                {
                    pub.Connect().Wait();
                    sub.Connect().Wait();
                    Assert.True(WaitFor(() => pub.IsConnected && sub.IsConnected, 10));
                    sub.SubscribeAsync("eve/state").Wait();
                    Thread.Sleep(300);
                    pub.PublishAsync(new MqttMessage { Topic = "eve/state", Payload = Encoding.UTF8.GetBytes("on"), QualityOfServiceLevel = MqttQualityOfServiceLevel.ExactlyOnce }).Wait();
                    Assert.True(received.TryTake(out var m, 10000));
                    Assert.Equal("eve/state", m.Topic);
                    Assert.Equal("on", Encoding.UTF8.GetString(m.Payload));

                    // Broker restart: both reconnect (5 s delay), the subscription is sent again and
                    // a message published while offline is delivered.
                    broker.Stop();
                    Assert.True(WaitFor(() => !sub.IsConnected, 10));
                    pub.PublishAsync(new MqttMessage { Topic = "eve/state", Payload = Encoding.UTF8.GetBytes("off"), QualityOfServiceLevel = MqttQualityOfServiceLevel.AtLeastOnce }).Wait();
                    broker.Start();
                    Assert.True(received.TryTake(out m, 20000));
                    Assert.Equal("off", Encoding.UTF8.GetString(m.Payload));
                }
                finally
                {
                    pub.Dispose();
                    sub.Dispose();
                }
            }
        }

        [Fact]
        public void Eve018_CloudMode_ConnectsWithCredentialsFromTheCloudApi()
        {
            using (var cloud = new CloudApiServer.CloudApiServer { MqttUsername = "cloudclient", MqttPassword = "pw1" })
            using (var broker = new Mosquitto(1883, "cloudclient", "pw1"))
            {
                cloud.AddAccount("mario", "secret");
                cloud.Start();
                var client = new MqttClient("mario", "secret", "127.0.0.1", cloud.BaseUrl) { PrintLogs = false };
                try
                {
                    Assert.True(WaitFor(() => client.IsConnected, 15));
                    Assert.Equal(1, cloud.MqttInfoRequests);
                    Assert.False(string.IsNullOrEmpty(client.ClientID));
                }
                finally
                {
                    client.Dispose();
                }
            }
        }
    }
}
