using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using GarvoTix;
using jalrovex.SDK.EVE.MQTT;
using Logic.Components.EVE;
using Newtonsoft.Json.Linq;
using Xunit;
using M2MqttClient = uPLibrary.Networking.M2Mqtt.MqttClient;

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
                    // a message published while offline is delivered. Both clients reconnect at the
                    // same moment, so pub may deliver before sub has subscribed again: the message is
                    // retained, so sub gets it whichever comes first.
                    broker.Stop();
                    Assert.True(WaitFor(() => !sub.IsConnected && !pub.IsConnected, 10));
                    pub.PublishAsync(new MqttMessage { Topic = "eve/state", Payload = Encoding.UTF8.GetBytes("off"), QualityOfServiceLevel = MqttQualityOfServiceLevel.AtLeastOnce, Retain = true }).Wait();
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
        public void Eve018_ConnectAfterDisconnectConnectsAgain()
        {
            using (var broker = new Mosquitto(0, "alice", "s3cret"))
            {
                var client = new MqttClient("again", "127.0.0.1", "alice", "s3cret", broker.Port) { PrintLogs = false };
                try
                {
                    client.Connect().Wait();
                    Assert.True(WaitFor(() => client.IsConnected, 10));
                    client.Disconnect().Wait();
                    Assert.False(client.IsConnected);
                    client.Connect().Wait();
                    Assert.True(WaitFor(() => client.IsConnected, 10));
                }
                finally
                {
                    client.Dispose();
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

    /// <summary>
    /// MQTTPublish (014), MQTTSubscribe (015) and xKnxLogic (022) set up as Main does (Init, Setup,
    /// initAfterConfigLoad) against EVE Base on the EVE stand-in, with mosquitto on loopback.
    /// </summary>
    [Collection("EVE")]
    public class MqttPluginTests
    {
        static JObject Param(int id, string type, object customData = null)
        {
            return new JObject
            {
                ["UId"] = id.ToString(),
                ["type"] = type,
                ["name"] = "Casa.P" + id,
                ["usertitle"] = "P" + id,
                ["customData"] = customData == null ? "" : JObject.FromObject(customData).ToString(Newtonsoft.Json.Formatting.None),
                ["tags"] = "",
                ["icons"] = new JArray()
            };
        }

        static string Project(JArray gateways, params JObject[] components)
        {
            JObject p = JObject.Parse(EveStandIn.DefaultProjectJson);
            p["Gateways"] = gateways ?? new JArray();
            p["Components"] = new JArray(components);
            return p.ToString();
        }

        static EveStandIn StartProgram(string project, PlugIn plugin, string baseUID)
        {
            EVESuperBase.searchList.Clear();
            EveStandIn eve = EveStandIn.Start(project);
            eve.StartEveBase();
            Assert.True(eve.WaitReady(), "EVE Base not ready");
            plugin.Init();
            ComponentList list;
            plugin.Setup(out list);
            foreach (Component c in list.toList())
                PlugIn.globalComponentList.Add(c);
            foreach (Component c in list.toList())
                c.initAfterConfigLoad(PlugIn.globalComponentList);
            eve.EveBase.OnComponentsDataReady();
            return eve;
        }

        static M2MqttClient Client(int port, BlockingCollection<string> received, params string[] topics)
        {
            var c = new M2MqttClient("127.0.0.1", port, false, uPLibrary.Networking.M2Mqtt.MqttSslProtocols.None, null, null);
            c.MqttMsgPublishReceived += (s, e) => received?.Add(e.Topic + " " + Encoding.UTF8.GetString(e.Message));
            Assert.Equal(0, c.Connect(Guid.NewGuid().ToString("N"), null, null));
            if (topics.Length > 0)
                c.Subscribe(topics, new byte[topics.Length]);
            return c;
        }

        [Fact]
        public void Publish014_publishes_a_component_value_with_its_prefix_on_change()
        {
            using (var broker = new Mosquitto())
            {
                string id = "b" + Guid.NewGuid().ToString("N");
                string project = Project(null,
                    Param(1, "switch"),
                    Param(20, "text", new { plugin = "MQTTPublish", id, ip = "127.0.0.1", port = broker.Port.ToString() }),
                    Param(21, "text", new { plugin = "MQTTPublish", brokerID = id, topic = "casa/luce", componentToPublish = "1", everyseconds = "0", prefix = "luce=" }),
                    Param(22, "text", new { plugin = "MQTTPublish", brokerID = id, topic = "casa/ogni", componentToPublish = "1", everyseconds = "1", prefix = "" }));
                var received = new BlockingCollection<string>();
                var every = new BlockingCollection<string>();
                var watcher = Client(broker.Port, received, "casa/luce");
                var watcherEvery = Client(broker.Port, every, "casa/ogni");
                using (EveStandIn eve = StartProgram(project, new MQTTPublish_Plugin.MQTTPublish_Plugin(), "MQTTPublish_Base"))
                {
                    eve.Set(1, "on");
                    // the value read at start may be published first
                    string m = null;
                    DateTime end = DateTime.Now.AddSeconds(10);
                    while (m != "casa/luce luce=TRUE" && received.TryTake(out m, (int)Math.Max(0, (end - DateTime.Now).TotalMilliseconds))) { }
                    Assert.Equal("casa/luce luce=TRUE", m);
                    // the other publisher repeats the value every second
                    Assert.True(every.TryTake(out m, 5000) && every.TryTake(out m, 5000), "no periodic publish");
                }
            }
        }

        [Fact]
        public void Subscribe015_sets_a_component_to_the_payload_without_its_prefix()
        {
            using (var broker = new Mosquitto())
            {
                string id = "b" + Guid.NewGuid().ToString("N");
                string project = Project(null,
                    Param(14, "text"),
                    Param(20, "text", new { plugin = "MQTTSubscribe", id, ip = "127.0.0.1", port = broker.Port.ToString() }),
                    Param(21, "text", new { plugin = "MQTTSubscribe", brokerID = id, topic = "casa/messaggio", componentToSubscribe = "14", prefix = "msg=" }));
                var sender = Client(broker.Port, null);
                sender.Publish("casa/messaggio", Encoding.UTF8.GetBytes("msg=Buongiorno"), 1, true);
                using (EveStandIn eve = StartProgram(project, new MQTTSubscribe_Plugin.MQTTSubscribe_Plugin(), "MQTTSubscribe_Base"))
                {
                    Assert.NotNull(eve.WaitWrite(14, v => v == "Buongiorno"));
                    sender.Publish("casa/messaggio", Encoding.UTF8.GetBytes("altro"), 1, false);
                    sender.Publish("casa/messaggio", Encoding.UTF8.GetBytes("msg=Buonasera"), 1, false);
                    Assert.NotNull(eve.WaitWrite(14, v => v == "Buonasera"));
                    Assert.Null(eve.WaitWrite(14, v => v == "altro", 500));
                }
            }
        }

        [Fact]
        public void Subscribe015_each_subscriber_takes_only_the_messages_of_its_topic()
        {
            using (var broker = new Mosquitto())
            {
                string id = "b" + Guid.NewGuid().ToString("N");
                string project = Project(null,
                    Param(14, "text"),
                    Param(15, "text"),
                    Param(20, "text", new { plugin = "MQTTSubscribe", id, ip = "127.0.0.1", port = broker.Port.ToString() }),
                    Param(21, "text", new { plugin = "MQTTSubscribe", brokerID = id, topic = "casa/messaggio", componentToSubscribe = "14", prefix = "" }),
                    Param(22, "text", new { plugin = "MQTTSubscribe", brokerID = id, topic = "casa/comando", componentToSubscribe = "15", prefix = "" }));
                var sender = Client(broker.Port, null);
                sender.Publish("casa/messaggio", Encoding.UTF8.GetBytes("Buongiorno"), 1, true);
                sender.Publish("casa/comando", Encoding.UTF8.GetBytes("Accendi"), 1, true);
                using (EveStandIn eve = StartProgram(project, new MQTTSubscribe_Plugin.MQTTSubscribe_Plugin(), "MQTTSubscribe_Base"))
                {
                    Assert.NotNull(eve.WaitWrite(14, v => v == "Buongiorno"));
                    Assert.NotNull(eve.WaitWrite(15, v => v == "Accendi"));
                    // the later subscription's retained message reaches the client with both subscribed
                    Assert.Null(eve.WaitWrite(14, v => v == "Accendi", 500));
                    Assert.Null(eve.WaitWrite(15, v => v == "Buongiorno", 0));
                }
            }
        }

        [Fact]
        public void Knx022_components_follow_the_bus_and_the_bus_follows_the_components()
        {
            using (var broker = new Mosquitto(1883))
            {
                var gateways = new JArray(new JObject { ["UId"] = "500", ["protocol"] = "knx2", ["knx/broker"] = "127.0.0.1", ["knx/UID"] = "gw1" });
                JObject sw = Param(1, "switch");
                sw["gateway"] = "500";
                sw["knx/write-address"] = "1/1/1";
                sw["knx/feedback-address"] = "1/1/2";
                sw["knx/read-init"] = true;
                var driver = new KnxDriver.Driver("127.0.0.1", 1883, "gw1");
                driver.SetGroupValue("1/1/2", new JObject { ["state"] = true });
                driver.Start();
                using (EveStandIn eve = StartProgram(Project(gateways, sw), new xKnxLogic_Plugin.xKnxLogic_Plugin(), "xKnxLogic_Base"))
                {
                    // start_knx -> bus_connected -> knxconfig + groups/rd -> group/rs sets the switch
                    Assert.NotNull(eve.WaitWrite(1, v => v == "1"));
                    Assert.Equal(2, driver.Groups.Count);

                    eve.Set(1, "off");
                    Assert.True(EveStandIn.WaitFor(() => driver.Writes.Exists(w => (string)w["address"] == "1/1/1" && (bool)w["value"]["state"] == false)), "no group write " + string.Join(";", driver.Writes));

                    Assert.True(EveStandIn.WaitFor(() => eve.Parameter(1).getValueAsString() == "FALSE"));
                    driver.BusEvent("1/1/2", new JObject { ["state"] = true });
                    Assert.True(EveStandIn.WaitFor(() => eve.Server.GetValue(1) == "1"), "bus event not applied");
                }
            }
        }
    }
}
