using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using GarvoTix;
using Xunit;

namespace Logic.Tests
{
    [Collection("EVE")]
    public class StartTests
    {
        static int FreePort()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        [Fact]
        public void EditorChannelSavesLoadsAndStartsANetwork()
        {
            var plugin = new Toggle_Plugin.Toggle_Plugin();
            plugin.Init();
            Plugins.pluginList.Add(plugin);
            int port = FreePort();
            var server = new TcpServer(port);
            string file = Path.Combine(Path.GetFullPath("."), "editortest.rl");
            try
            {
                using (var client = new TcpClient("127.0.0.1", port))
                {
                    var writer = new StreamWriter(client.GetStream()) { AutoFlush = true };
                    string c = "ORIGINALUID='TOGGLE_BASE' PLUGINUID='" + plugin.UID + "' X='0' Y='0' SETUPVIEW='false' PARAMETER=''";
                    writer.WriteLine("<<UPDATE LOGIC>>"
                        + "<C UID='A1' " + c + "><OUTPUTS><O X='0' Y='0' NAME='OUT1' UID='A1OUT'/></OUTPUTS></C>"
                        + "<C UID='B1' " + c + "><INPUTS><I X='0' Y='0' NAME='IN1' UID='B1IN'/></INPUTS>"
                        + "<CONNECTIONS><X COMPONENTSTART='A1' CONNECTORSTART='A1OUT' COMPONENTSTOP='B1' CONNECTORSTOP='B1IN'/></CONNECTIONS></C>");
                    writer.WriteLine("<<SAVE AS>><Logic><File name='editortest'/></Logic>");
                    writer.WriteLine("<<CLEAR LOGIC>>");
                    writer.WriteLine("<<LOAD>><Logic><File name='editortest'/></Logic>");
                    writer.WriteLine("<<START LOGIC>>");
                    // a reply marks the end of the commands before it: the server handles one line at a time
                    writer.WriteLine("<<LOAD FILES>>");
                    string reply = new StreamReader(client.GetStream()).ReadLine();
                    Assert.Contains("editortest", reply);
                }

                Component a = LogicManager.componentListForLogic.searchUID("A1");
                Component b = LogicManager.componentListForLogic.searchUID("B1");
                Assert.NotNull(a);
                Assert.NotNull(b);
                a.outputs[0].setValue("42");
                Assert.Equal("42", b.inputs[0].getValue());
            }
            finally
            {
                server.Stop();
                LogicManager.stopLogic();
                LogicManager.componentListForLogic.Clear();
                Plugins.pluginList.Remove(plugin);
                File.Delete(file);
            }
        }
    }
}
