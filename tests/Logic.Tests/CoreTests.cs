using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using GarvoTix;
using Xunit;

namespace Logic.Tests
{
    /// <summary>The core (011 GarvoTix + 007 Logic): logic network, bus queue, plug-in config files, HTTP requests.</summary>
    public class CoreTests
    {
        class Probe : Component
        {
            public List<object> seen = new List<object>();
            public List<Message> messages = new List<Message>();

            public override void inChanged(object sender, PropertyChangeEventArgs ca)
            {
                lock (seen) seen.Add(inputs[0].getValue());
            }

            public override void busChangeEvent(Message msg)
            {
                lock (messages) messages.Add(msg);
            }
        }

        [Fact]
        public void OutputValueReachesConnectedInputOnce()
        {
            // a Switch output wired to a probe's input the way START LOGIC wires them
            var sw = new GarvoTix.Components.Switch(new TestPlugin { name = "Test" }, "S1", "S1");
            var probe = new Probe();
            probe.addInput("0", "0", "bool", "IN1");
            Connector output = sw.findConnector(sw.outputs[0].uid.ToUpper());
            probe.setOutToInUID(output, probe.inputs[0].uid);

            sw.updateValue("TRUE", (Message)null);

            Assert.Equal(new object[] { "TRUE" }, probe.seen);
            Assert.Equal("TRUE", probe.inputs[0].getValue());
            Assert.Same(output, probe.inputs[0].connectionToOut);
        }

        [Fact]
        public void DecimalValueReadsAsIntegerWhateverTheCulture()
        {
            CultureInfo saved = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = new CultureInfo("it-IT");
            try
            {
                Assert.Equal(22, new Probe { value = "21.5" }.getValueAsInt());
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = saved;
            }
        }

        [Fact]
        public void ComponentListFindsByUidOriginalUidAndEveId()
        {
            var list = new ComponentList();
            var top = new Probe { uid = "top", originalUID = "Top Base", EVE_ID = 10 };
            var sub = new Probe { uid = "sub", originalUID = "Sub Switch", EVE_ID = 11 };
            top.subComponents.Add(sub);
            list.Add(top);

            Assert.Same(sub, list.getByUID("sub"));
            Assert.Same(top, list.searchUID("top"));
            Assert.Null(list.getByUID("missing"));
            Assert.Same(sub, list.searchOriginalUID("SUB SWITCH"));
            Assert.Same(top, list.getByEVE_ID(10));
            Assert.Same(sub, list.getByEVE_ID("11"));
            Assert.Null(list.getByEVE_ID(12));
        }

        [Fact]
        public void ComponentListFindsUidWhateverTheCase()
        {
            // LogicManager upper-cases the network, so PARAMETER='EVESwitch1' arrives as EVESWITCH1
            var list = new ComponentList();
            var top = new Probe { uid = "EVE Base" };
            var sub = new Probe { uid = "EVESwitch1" };
            top.subComponents.Add(sub);
            list.Add(top);

            Assert.Same(sub, list.searchUID("EVESWITCH1"));
        }

        [Fact]
        public void ComponentListSearchesSkipComponentsWithoutNames()
        {
            var list = new ComponentList();
            var first = new Probe { uid = "first", userDataPlugin = null };
            first.subComponents.Add(new Probe { uid = "unnamed" });
            var second = new Probe { uid = "second", parameterName = "Luce", userDataPlugin = "brivivik", userDataUid = "OnOff" };
            list.Add(first);
            list.Add(second);

            Assert.Same(second, list.searchByParameterName("LUCE"));
            Assert.Same(second, list.findComponentsByUserDataPluginAndUID("brivivik", "OnOff"));
        }

        [Fact]
        public void ComponentListKeepsRunningWhenAChangeSubscriberThrows()
        {
            var list = new ComponentList();
            var top = new Probe { uid = "top" };
            list.Add(top);
            list.ComponentChanged += (s, e) => { throw new InvalidOperationException("subscriber"); };

            top.updateClient();
            Assert.Same(top, list.getByUID("top"));
        }

        class Holder : Component
        {
            public override void updateValue(object newValue, bool physical) { value = newValue; }
        }

        [Fact]
        public void DelayedUpdateOfTheCurrentValueIsCancelledByALaterOne()
        {
            var h = new Holder { value = "A" };
            var requester = new Probe { uid = "requester" };
            h.updateValue("A", requester, 300);
            h.updateValue("B", requester, 50);

            Thread.Sleep(700);
            Assert.Equal("B", h.value);
        }

        [Fact]
        public void EthernetConnectReportsAFailedConnect()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            string port = ((IPEndPoint)probe.LocalEndpoint).Port.ToString();
            probe.Stop();

            var connection = new GarvoTix.libs.Connections.EthernetConnection(m => { });
            Assert.False(connection.Connect(new Dictionary<string, string> { { "IP", "127.0.0.1" }, { "Port", port } }));
        }

        [Fact]
        public void BusMessagesAreDeliveredInOrder()
        {
            var probe = new Probe();
            probe.value = "0";
            for (int i = 1; i <= 3; i++)
                MessageManager.add("EVEServer", null, probe, i, Component.eChangeType.protocolSet);

            for (int n = 0; n < 100 && probe.messages.Count < 3; n++) Thread.Sleep(20);
            Assert.Equal(new object[] { 1, 2, 3 }, probe.messages.ConvertAll(m => m.value));
            Assert.All(probe.messages, m => Assert.Equal(Component.eChangeType.protocolSet, m.changeType));
        }

        [Fact]
        public void PluginConfigHelpersTolerateMissingFiles()
        {
            Assert.Null(PlugIn.readPropertyFromJson("no-such-plugin-" + Guid.NewGuid().ToString("N"), "version"));

            string folder = Path.Combine(Path.GetTempPath(), "core-test-" + Guid.NewGuid().ToString("N"), "config");
            try
            {
                Assert.Equal("{\"pluginStatus\":\"enabled\"}", PlugIn.loadPluginConfig(folder, "{\"pluginStatus\":\"enabled\"}"));
                Assert.False(Directory.Exists(folder));

                PlugIn.savePluginConfig(folder, "{\"pluginStatus\":\"disabled\"}");
                Assert.Equal("{\"pluginStatus\":\"disabled\"}", PlugIn.loadPluginConfig(folder, "{}"));
            }
            finally
            {
                Directory.Delete(Path.GetDirectoryName(folder), true);
            }
        }

        [Fact]
        public void PluginsAreFoundIgnoringCase()
        {
            var p = new TestPlugin { UID = "Logic Plugin", name = "Logic" };
            Plugins.pluginList.Add(p);
            try
            {
                Assert.Same(p, Plugins.FindByUID("LOGIC PLUGIN"));
                Assert.Null(Plugins.FindByUID("OTHER PLUGIN"));
            }
            finally
            {
                Plugins.pluginList.Remove(p);
            }
        }

        class TestPlugin : PlugIn
        {
            public override Component newComponent(string componentClass, string componentUID = "", string componentName = "", string par = "") { return null; }
            public override string Setup(out ComponentList comp) { comp = componentList; return ""; }
        }

        [Fact]
        public void EditorChannelAnswersACommandLine()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            var server = new TcpServer(port);
            try
            {
                using (var client = new TcpClient("127.0.0.1", port))
                {
                    client.ReceiveTimeout = 5000;
                    var writer = new StreamWriter(client.GetStream()) { AutoFlush = true };
                    writer.WriteLine("<<LOAD FILES>>");
                    string reply = new StreamReader(client.GetStream()).ReadLine();
                    Assert.StartsWith("<<LOAD FILES>><Logic", reply);
                }
            }
            finally
            {
                server.Stop();
            }
        }

        [Fact]
        public void AttachmentSaveReportsAFileItCouldNotWrite()
        {
            var attachment = new msAttachment { FileData = new Microsoft.Exchange.WebServices.Data.FileAttachment { Content = new byte[] { 1, 2, 3 } } };
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"), "a.bin");
            Assert.ThrowsAny<Exception>(() => attachment.Save(path));
        }

        class BodyServer : HttpServer
        {
            public string body;
            public BodyServer() : base(0) { }
            public override void handleGETRequest(HttpProcessor p) { }
            public override void handlePOSTRequest(HttpProcessor p, StreamReader inputData)
            {
                body = inputData.ReadToEnd();
                p.writeSuccess("text/plain");
                p.outputStream.Write(Encoding.UTF8.GetBytes("got " + body));
            }
        }

        [Fact]
        public void HttpPostBodyIsExactlyContentLength()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            try
            {
                int port = ((IPEndPoint)listener.LocalEndpoint).Port;
                var server = new BodyServer();
                var serving = new Thread(() => new HttpProcessor(listener.AcceptTcpClient(), server).process());
                serving.Start();

                using (var client = new TcpClient("127.0.0.1", port))
                {
                    // the client keeps its side open: the body must end at Content-Length, not at EOF
                    byte[] request = Encoding.ASCII.GetBytes("POST /pluginconfig HTTP/1.0\r\nContent-Length: 9\r\n\r\nX_Base&{}trailing");
                    client.GetStream().Write(request, 0, request.Length);
                    string reply = new StreamReader(client.GetStream()).ReadToEnd();
                    Assert.StartsWith("HTTP/1.0 200 OK", reply);
                    Assert.EndsWith("\r\n\r\ngot X_Base&{}", reply);
                }
                Assert.True(serving.Join(5000));
                Assert.Equal("X_Base&{}", server.body);
            }
            finally
            {
                listener.Stop();
            }
        }
    }
}
