using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.CompilerServices;
using System.Text;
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

        [Fact]
        public void UpdateLogicWithAnEmptyOrUnreadablePayloadChangesNothing()
        {
            int count = LogicManager.componentListForLogic.toList().Count;
            // the editor channel hands each line to ClientRequest and only prints what it throws
            LogicManager.ClientRequest("<<UPDATE LOGIC>>");
            LogicManager.ClientRequest("<<UPDATE LOGIC>><C UID='A1'");
            Assert.Equal(count, LogicManager.componentListForLogic.toList().Count);
        }

        [Fact]
        public void ConnectorChangeOfAComponentWithoutOutputsIsSentToTheEditor()
        {
            var plugin = new Toggle_Plugin.Toggle_Plugin();
            plugin.Init();
            var server = new TcpServer(FreePort());
            try
            {
                using (var client = new TcpClient("127.0.0.1", server.port))
                {
                    client.ReceiveTimeout = 5000;
                    var writer = new StreamWriter(client.GetStream()) { AutoFlush = true };
                    var reader = new StreamReader(client.GetStream());
                    // a reply shows that the server has taken the editor on
                    writer.WriteLine("<<LOAD FILES>>");
                    reader.ReadLine();
                    var c = new Component { plugin = plugin, name = "C1" };
                    c.addInput("0", "0", "bool", "IN1");
                    LogicManager.car_Change(c.inputs[0], new PropertyChangeEventArgs("1"));
                    Assert.StartsWith("<<UPDATE COMPONENT>>", reader.ReadLine());
                }
            }
            finally
            {
                server.Stop();
            }
        }

        [Fact]
        public void TypingEEndsTheProgram()
        {
            using (var logic = new BootedProgram())
                Assert.True(logic.Exit(), "the program was still running 15 s after e");
        }
    }

    /// <summary>
    /// The program as the README starts it: the EVE stand-in, then mono Logic.exe in a copy of the
    /// program's output folder (built plug-ins in plugins/), pointed at the stand-in by serverConfig.txt.
    /// </summary>
    public sealed class BootedProgram : IDisposable
    {
        public readonly string Dir = Path.Combine(Path.GetTempPath(), "logic-boot-" + Guid.NewGuid().ToString("N"));
        public readonly EveServer.Server Eve;
        readonly Process program;

        static string ProgramDir([CallerFilePath] string here = "")
        {
            return Path.Combine(Path.GetDirectoryName(here), "..", "..", "007_RadioTimeOpmlApi", "bin");
        }

        static void Copy(string from, string to)
        {
            Directory.CreateDirectory(to);
            foreach (string f in Directory.GetFiles(from)) File.Copy(f, Path.Combine(to, Path.GetFileName(f)));
            foreach (string d in Directory.GetDirectories(from)) Copy(d, Path.Combine(to, Path.GetFileName(d)));
        }

        public BootedProgram()
        {
            Copy(ProgramDir(), Dir);
            Eve = new EveServer.Server(Encoding.UTF8.GetBytes(EveStandIn.DefaultProjectJson)) { User = "admin", Password = "admin", Verbose = false };
            Eve.Start(0, IPAddress.Loopback);
            File.WriteAllText(Path.Combine(Dir, "serverConfig.txt"), "{\"ServerConfiguration\":{\"ip\":\"127.0.0.1\",\"port\":" + Eve.Port + ",\"username\":\"admin\",\"password\":\"admin\"}}");
            program = Process.Start(new ProcessStartInfo("mono", "Logic.exe") { WorkingDirectory = Dir, UseShellExecute = false, RedirectStandardInput = true });
            Assert.True(EveStandIn.WaitFor(() => Get("/componentlist").Contains("EVESwitch1"), 90000), "the program did not list the EVE parameters");
        }

        public string Get(string path)
        {
            using (var web = new WebClient()) return web.DownloadString("http://127.0.0.1:7070" + path);
        }

        public string Post(string path, string body)
        {
            using (var web = new WebClient()) return web.UploadString("http://127.0.0.1:7070" + path, body);
        }

        /// <summary>Types "e" as a user would; true when the program ended.</summary>
        public bool Exit()
        {
            program.StandardInput.WriteLine("e");
            return program.WaitForExit(15000);
        }

        public void Dispose()
        {
            if (!program.HasExited && !Exit()) program.Kill();
            Eve.Stop();
            try { Directory.Delete(Dir, true); } catch (Exception) { }
        }
    }

    [Collection("EVE")]
    public class BootTests : IClassFixture<BootedProgram>
    {
        readonly BootedProgram logic;
        public BootTests(BootedProgram logic) { this.logic = logic; }

        [Fact]
        public void ListsPluginsAndComponents()
        {
            string list = logic.Get("/componentlist");
            Assert.Contains("\"plugin\":\"EVE Base\"", list);
            Assert.Contains("Toggle_Base", list);
            // an external plug-in found in plugins/ through MEF
            Assert.Contains("Bridge_Base", list);
            Assert.Contains("\"UID\":\"Toggle Plugin\"", logic.Get("/plugins"));
            Assert.Contains("Toggle_Base", logic.Get("/getlogiccomponents?plugin=Toggle Plugin"));
        }

        [Fact]
        public void PluginsAnswersOnlyThePluginAsked()
        {
            string json = logic.Get("/plugins?plugin=Toggle");
            Assert.Contains("\"UID\":\"Toggle Plugin\"", json);
            Assert.DoesNotContain("\"UID\":\"EVE", json);
        }

        [Fact]
        public void EditorChannelAnswersGetComponents()
        {
            // an EVE* component can't be exported before its first value: ask again until the values are in
            string reply = null;
            Assert.True(EveStandIn.WaitFor(() =>
            {
                using (var client = new TcpClient("127.0.0.1", 7071))
                {
                    client.ReceiveTimeout = 2000;
                    new StreamWriter(client.GetStream()) { AutoFlush = true }.WriteLine("<<GET COMPONENTS>>");
                    reply = new StreamReader(client.GetStream()).ReadLine();
                    return true;
                }
            }, 20000), "no reply to GET COMPONENTS");
            Assert.StartsWith("<<GET COMPONENTS>>", reply);
            Assert.Contains("EVESwitch1", reply);
        }

        [Fact]
        public void HandsComponentCallsToTheComponent()
        {
            Assert.Contains("Cannot find link", logic.Get("/getdata?id=CommandShortcut_Base&params=lnk|nolink|x"));
            Assert.Contains("Cannot find link", logic.Post("/getdata", "CommandShortcut_Base&lnk|nolink|x"));
            Assert.Equal("", logic.Get("/execute?id=EVE Base&params=x"));
            Assert.Equal("", logic.Get("/getevents?id=EVE Base&params=x"));
        }

        [Fact]
        public void SettingsPageStoresThePluginConfig()
        {
            logic.Post("/pluginconfig", "Logic_Base&{\"configFileVersion\":\"1.0\",\"error\":0,\"description\":\"Logic_Plugin\",\"pluginStatus\":\"disabled\"}");
            Assert.Contains("disabled", logic.Get("/getinfo?id=Logic_Base"));
            logic.Post("/pluginconfig", "Logic_Base&{\"configFileVersion\":\"1.0\",\"error\":0,\"description\":\"Logic_Plugin\",\"pluginStatus\":\"enabled\"}");
            Assert.Contains("enabled", logic.Get("/getinfo?id=Logic_Base"));
            Assert.Contains("7", logic.Get("/debuglevel?debuglevel=7&type=Logic"));
        }

        [Fact]
        public void ExportsAnswerWithStatusLineAndFileBytes()
        {
            Assert.StartsWith("[", logic.Get("/export"));
            byte[] matrix = { 0xD0, 0xCF, 0x11, 0xE0, 1, 2, 3 };
            File.WriteAllBytes(Path.Combine(logic.Dir, "Matrix.xls"), matrix);
            using (var web = new WebClient())
                Assert.Equal(matrix, web.UploadData("http://127.0.0.1:7070/export", Encoding.ASCII.GetBytes("EVE Base&table")));
        }
    }
}
