using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using GarvoTix;
using Logic.Components.EVE;
using Xunit;

namespace Logic.Tests
{
    /// <summary>
    /// Test classes that start the EVE stand-in share static state (EVEBase.oEve, the global
    /// component list): mark them [Collection("EVE")] so they never run at the same time.
    /// </summary>
    [CollectionDefinition("EVE", DisableParallelization = true)]
    public class EveCollection { }

    /// <summary>
    /// The EVE server stand-in (stubs/EveServer) on a free loopback port, and the program's "EVE Base"
    /// connected to it. Use:
    ///   using (var eve = EveStandIn.Start())                  // or Start(projectJson)
    ///   {
    ///       EVEBase b = eve.StartEveBase();                    // connects, downloads the project
    ///       Assert.True(eve.WaitReady());                      // EVEComponentsDataReady fired
    ///       eve.Set(1, "true");                                // value set on the server side
    ///       var p = eve.Parameter(1);                          // the EVE* component of id 1
    ///       ((EVESwitch)p).updateValue(false, false);          // the program writes
    ///       Assert.NotNull(eve.WaitWrite(1, v => v == "0"));   // ... and the server got it
    ///   }
    /// </summary>
    public sealed class EveStandIn : IDisposable
    {
        public const string User = "admin";
        public const string Password = "admin";

        public EveServer.Server Server { get; private set; }
        public int Port { get { return Server.Port; } }
        public EVE_Plugin Plugin { get; private set; }
        public EVEBase EveBase { get; private set; }

        private readonly ManualResetEvent ready = new ManualResetEvent(false);

        /// <summary>The project file shipped with the stand-in (a parameter of each type).</summary>
        public static string DefaultProjectJson
        {
            get { return File.ReadAllText(Path.Combine(TestDir, "project.json")); }
        }

        public static string TestDir
        {
            get { return AppDomain.CurrentDomain.BaseDirectory; }
        }

        /// <summary>Where EVE Base keeps the downloaded project: &lt;entry exe dir&gt;/project/db.eve.</summary>
        public static string LocalProjectFile
        {
            get { return Path.Combine(PlugIn.exeFolder(), "project", "db.eve"); }
        }

        /// <summary>Starts the stand-in with the given project JSON (default: the shipped one).</summary>
        public static EveStandIn Start(string projectJson = null)
        {
            EveStandIn s = new EveStandIn();
            s.Server = new EveServer.Server(Encoding.UTF8.GetBytes(projectJson ?? DefaultProjectJson));
            s.Server.User = User;
            s.Server.Password = Password;
            s.Server.Verbose = false;
            s.Server.Start(0, IPAddress.Loopback);
            return s;
        }

        /// <summary>
        /// Creates "EVE Base" through its plug-in (as Main does), points it at the stand-in and
        /// connects. keepLocalProject=false removes an earlier download first.
        /// </summary>
        public EVEBase StartEveBase(bool keepLocalProject = false)
        {
            if (!keepLocalProject && File.Exists(LocalProjectFile))
                File.Delete(LocalProjectFile);
            EVEBase.oEve = null;
            PlugIn.globalComponentList = new ComponentList();
            Plugin = new EVE_Plugin();
            Plugin.Init();
            ComponentList list;
            Plugin.Setup(out list);
            foreach (Component c in list.toList())
                PlugIn.globalComponentList.Add(c);
            EveBase = (EVEBase)PlugIn.globalComponentList.searchOriginalUID("EVE Base");
            EveBase.networkIp = "127.0.0.1";
            EveBase.NetworkPort = (ushort)Port;
            EveBase.login = User;
            EveBase.password = Password;
            EveBase.EVEComponentsDataReady += delegate { ready.Set(); };
            EveBase.initAfterConfigLoad(PlugIn.globalComponentList);
            return EveBase;
        }

        /// <summary>True once EVE Base reported the server's components ready.</summary>
        public bool WaitReady(int ms = 20000)
        {
            return ready.WaitOne(ms);
        }

        /// <summary>The EVE* component created for the server parameter id (null if none).</summary>
        public EVEParameter Parameter(int id)
        {
            return EveBase.subComponents.getByEVE_ID(id) as EVEParameter;
        }

        /// <summary>Sets a value on the server side (as a user would, or as a field change).</summary>
        public void Set(uint id, string value, bool physical = false)
        {
            Assert.True(Server.Set(id, value, physical), "unknown parameter " + id);
        }

        /// <summary>The first value the program wrote to the parameter that matches; null on timeout.</summary>
        public EveServer.Written WaitWrite(uint id, Func<string, bool> match = null, int ms = 10000)
        {
            return Server.WaitWrite(id, match, ms);
        }

        /// <summary>Waits until a condition holds (e.g. a component's value); false on timeout.</summary>
        public static bool WaitFor(Func<bool> condition, int ms = 10000)
        {
            DateTime end = DateTime.Now.AddMilliseconds(ms);
            while (DateTime.Now < end)
            {
                try { if (condition()) return true; } catch (Exception) { }
                Thread.Sleep(50);
            }
            return false;
        }

        public void Dispose()
        {
            if (EveBase != null)
                EveBase.stop();
            Server.Stop();
        }
    }
}
