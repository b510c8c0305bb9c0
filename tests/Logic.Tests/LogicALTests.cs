using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using GarvoTix;
using Logic.Components.EVE;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Logic.Tests
{
    /// <summary>
    /// Built-in logic plug-ins A-L: each is set up as Main does (Init, Setup, initAfterConfigLoad)
    /// against EVE Base on the EVE stand-in, whose project carries the plug-in's settings in the
    /// parameters' customData (or userdata, or tags).
    /// </summary>
    [Collection("EVE")]
    public class LogicALTests
    {
        private static string EntryDir
        {
            get { return Path.GetDirectoryName(Assembly.GetEntryAssembly().Location); }
        }

        private static JObject Param(int id, string type, object customData = null, string userdata = null)
        {
            JObject p = new JObject
            {
                ["UId"] = id.ToString(),
                ["type"] = type,
                ["name"] = "Casa.P" + id,
                ["usertitle"] = "P" + id,
                ["customData"] = customData == null ? "" : JObject.FromObject(customData).ToString(Newtonsoft.Json.Formatting.None),
                ["tags"] = "",
                ["icons"] = new JArray()
            };
            if (userdata != null) p["ghost/userdata"] = userdata;
            return p;
        }

        private static string Project(params JObject[] components)
        {
            JObject p = JObject.Parse(EveStandIn.DefaultProjectJson);
            p["Components"] = new JArray(components);
            return p.ToString();
        }

        /// <summary>
        /// EVE Base on the stand-in, then the plug-ins as Main sets them up; EVE Base then reports
        /// the components ready to them. Databases of the plug-ins named in freshDb start empty.
        /// </summary>
        private static EveStandIn StartProgram(string project, PlugIn[] plugins, params string[] freshDb)
        {
            SQLite.SQLiteAsyncConnection.ResetPool();
            foreach (string name in freshDb)
            {
                string db = Path.Combine(EntryDir, "plugins", name, "config", "plugindb.sqlite");
                if (File.Exists(db)) File.Delete(db);
            }
            EVESuperBase.searchList.Clear();

            EveStandIn eve = EveStandIn.Start(project);
            eve.StartEveBase();
            Assert.True(eve.WaitReady(), "EVE Base not ready");
            List<Component> added = new List<Component>();
            foreach (PlugIn plugin in plugins)
            {
                plugin.Init();
                ComponentList list;
                plugin.Setup(out list);
                foreach (Component c in list.toList())
                {
                    PlugIn.globalComponentList.Add(c);
                    added.Add(c);
                }
            }
            foreach (Component c in added)
                c.initAfterConfigLoad(PlugIn.globalComponentList);
            eve.EveBase.OnComponentsDataReady();
            return eve;
        }

        private static T Base<T>(string originalUID) where T : EVESuperBase
        {
            T b = (T)PlugIn.globalComponentList.searchOriginalUID(originalUID);
            Assert.True(EveStandIn.WaitFor(() => b.initCompleted, 20000), originalUID + " did not complete");
            return b;
        }

        private static void ClearWrites(EveStandIn eve)
        {
            lock (eve.Server.Writes) eve.Server.Writes.Clear();
        }

        [Fact]
        public void BathRoom_fan_follows_the_light_with_its_delays_and_its_settings_page_works()
        {
            string project = Project(
                Param(70, "switch"),
                Param(71, "switch"),
                Param(72, "text", new { plugin = "bathroom", input = "70", output = "71", sensor = "None", delayBeforeStart = "1", fanTime = "1" }));
            using (EveStandIn eve = StartProgram(project, new PlugIn[] { new BathRoom_Plugin.BathRoom_Plugin() }))
            {
                BathRoom_Plugin.BathRoom_Base b = Base<BathRoom_Plugin.BathRoom_Base>("BathRoom_Base");
                Assert.NotNull(eve.WaitWrite(71, v => v == "0"));
                ClearWrites(eve);

                DateTime on = DateTime.Now;
                eve.Set(70, "true");
                Assert.NotNull(eve.WaitWrite(71, v => v == "1"));
                Assert.True(DateTime.Now - on >= TimeSpan.FromMilliseconds(900), "fan started before delayBeforeStart");
                eve.Set(70, "false");
                Assert.NotNull(eve.WaitWrite(71, v => v == "0"));

                // settings page: pluginconfig saves and switches BathRoomOnOff, the switch saves the status
                Component onOff = PlugIn.globalComponentList.searchUID("BathRoomOnOff");
                b.updateInfo("{\"configFileVersion\":\"1.0\",\"error\":0,\"description\":\"BathRoom_Plugin\",\"pluginStatus\":\"enabled\"}");
                Assert.Equal("true", onOff.value.ToString().ToLower());
                Assert.Equal("enabled", (string)JObject.Parse(b.getInfo())["pluginStatus"]);
                onOff.updateValue("false");
                b.updateComponentFromLogic(onOff);
                Assert.Equal("disabled", (string)JObject.Parse(b.getInfo())["pluginStatus"]);
            }
        }
    }
}
