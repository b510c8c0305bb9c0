/*
 * Keeps a small JSON status record (enabled or disabled) in step with an on/off switch component,
 * and builds one power widget per component assigned to this plugin. start loads the record from a
 * config folder under the executable's folder, falling back to a built-in default.
 * EVEcomponentsReady then runs startAfterComponentsReady once. Flipping the switch and an external
 * JSON edit both go through updateInfo, which reparses the record, pushes the status back onto the
 * switch and saves the text. getInfo returns the stored record.
 */
using GarvoTix;

using Logic.Components.EVE;

using Newtonsoft.Json;

using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace PowerControl_Plugin
{

    public class PowerControl_Base : EVESuperBase
    {
        public int parameterID = -1;

        /// <summary>
        /// Parsed status record; it is null until start runs, and each updateInfo call replaces it.
        /// </summary>
        private PluginConfig pluginConfig;

        public bool firstRequest = true;

        /// <summary>
        /// Passed as the fallback to loadPluginConfig, so a plugin with no stored config starts out
        /// disabled.
        /// </summary>
        private string defaultConfig = "{\"configFileVersion\":\"1.0\",\"error\":0,\"description\":\"PowerControl_Plugin\",\"pluginStatus\":\"disabled\"}";

        /// <summary>
        /// Filled by startAfterComponentsReady with one configured widget per enabled component.
        /// </summary>
        private List<PowerControl.widgetFunction> widgets = new List<PowerControl.widgetFunction>();

        /// <summary>
        /// Field names match the JSON keys. Newtonsoft converts the numeric error 0 in the default
        /// JSON to the string "0".
        /// </summary>
        private class PluginConfig
        {
            public string configFileVersion = null;

            public string error = null;

            public string description = null;

            public string pluginStatus = null;
        }

        public override void setComponentInitVar()
        {
            base.setComponentInitVar();
            name = "PowerControl_Base";
            company = "JALROVEX";
            originalUID = "PowerControl_Base";
        }

        public override int start()
        {
            basePath = GarvoTix.PlugIn.exeFolder();
            // Example: with exeFolder returning C:\App this yields
            // C:\App\plugins\PowerControl\config.
            configFileFolder = Path.Combine(basePath, "plugins", "PowerControl", "config");
            pluginConfig = JsonConvert.DeserializeObject<PluginConfig>(PlugIn.loadPluginConfig(configFileFolder, defaultConfig));

            if (!Directory.Exists(configFileFolder))
                Directory.CreateDirectory(configFileFolder);

            return 0;
        }

        /// <summary>
        /// Exceptions go to the console rather than up to the caller.
        /// </summary>
        public override void EVEcomponentsReady(object s = null, EventArgs e = null)
        {
            try
            {
                EVEdebug("PowerControl plugin Started", this);
                startAfterComponentsReady();
                if (pluginConfig != null)
                    EVEdebug("Configuration loaded", this);
                else
                    EVEdebug("Configuration not found", this);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }

        /// <summary>
        /// Only the switch with uid PowerControlOnOff is handled. A value other than true or false
        /// leaves the status as it is but still saves it.
        /// </summary>
        public override void updateComponentFromLogic(Component c)
        {
            if (c.uid == "PowerControlOnOff")
            {
                if (c.value.ToString().ToLower() == "true")
                {
                    pluginConfig.pluginStatus = "enabled";
                }
                if (c.value.ToString().ToLower() == "false")
                {
                    pluginConfig.pluginStatus = "disabled";
                }
                // Sends the change through updateInfo so switch changes and external edits share
                // one sync and save path.
                updateInfo(JsonConvert.SerializeObject(pluginConfig));
            }
        }

        public override string updateInfo(string json)
        {
            // Unescapes quotes, e.g. {\"pluginStatus\":\"enabled\"} becomes parseable JSON.
            json = json.Replace("\\\"", "\"");
            pluginConfig = JsonConvert.DeserializeObject<PluginConfig>(json);
            // Any status other than exactly "disabled", including null, counts as enabled and sets
            // the switch to true.
            if (pluginConfig.pluginStatus == "disabled")
            {
                Component c = PlugIn.globalComponentList.searchUID("PowerControlOnOff");
                // The switch is updated only when it differs, so an unchanged switch gets no new
                // value.
                if (c.value.ToString().ToLower() == "true")
                {
                    c.updateValue("false");
                }
            }
            else
            {
                Component c = PlugIn.globalComponentList.searchUID("PowerControlOnOff");
                if (c.value.ToString().ToLower() == "false")
                {
                    c.updateValue("true");
                }
            }
            // Saves the unescaped input text, not a reserialized pluginConfig, so extra keys in
            // the input are kept on disk.
            PlugIn.savePluginConfig(configFileFolder, json);
            EVEdebug("New configuration saved", this);
            return "";
        }

        public override string getInfo()
        {
            return PlugIn.loadPluginConfig(configFileFolder, defaultConfig);
        }

        private bool isMyComponent(Component c)
        {
            return true;
        }

        /// <summary>
        /// Makes the body run once; later calls return at once.
        /// </summary>
        private bool alreadyStarted = false;
        public override void startAfterComponentsReady()
        {
            if (alreadyStarted)
                return;
            alreadyStarted = true;
            var comps = PlugIn.globalComponentList.findComponentsForSpecificPlugin("powercontrol");
            foreach (var comp in comps)
            {
                string cData = comp.customData;
                try
                {
                    // Data that parses to null is skipped. Malformed data throws and is logged by
                    // the catch below, which drops only that component.
                    dynamic j = JsonConvert.DeserializeObject(cData);
                    if (j == null)
                        continue;
                    PowerControl.widgetFunction pw = new PowerControl.widgetFunction();
                    pw.baseObject = this;
                    string enab = (string)j["componentEnabled"];
                    string se = (string)j["switchEnable"];
                    string pc = (string)j["consumption"];
                    string maxLoad = (string)j["maxLoad"];
                    pw.loads = (string)j["loads"];
                    string maxLoadTime = (string)j["maxtimeloadoff"];
                    string nextMaxLoadTime = (string)j["maxtimeloadoffagain"];
                    string totalPower = (string)j["totalconsumption"];
                    string nextchange = (string)j["nextchange"];

                    // Only the exact text "false" skips a component. A missing key reads as null
                    // and the component is still built.
                    if (enab == "false")
                        continue;
                    // Convert.ToInt32 turns a missing value (null) into 0, while text such as
                    // "None" or "abc" throws and skips the component.
                    pw.maxLoad = Convert.ToInt32(maxLoad);

                    // "None" marks an unlinked input. Any other value is parsed as an integer id
                    // and resolved with searchByParameterId.
                    if (se != "None")
                        pw.switchEnable = searchByParameterId(Convert.ToInt32(se));

                    if (pc != "None")
                        pw.powerConsumption = searchByParameterId(Convert.ToInt32(pc));

                    if (totalPower != "None")
                        pw.totalconsumption = searchByParameterId(Convert.ToInt32(totalPower));

                    if (nextchange != "None")
                        pw.nextchange = searchByParameterId(Convert.ToInt32(nextchange));

                    // Configured only after all links are set, then kept in widgets.
                    pw.configure();
                    widgets.Add(pw);
                }
                catch (Exception ex)
                {
                    EVEdebug("Error checking input parameters " + ex.Message);
                    EVEdebug(ex.StackTrace);
                }
            }
            // Runs after the loop even when some components failed.
            OnInitComplete();
        }
        // Support for decimal points and thousands separator
        private static readonly System.Globalization.NumberFormatInfo DecimalSeparatorFormat = new System.Globalization.NumberFormatInfo
        {
            NumberDecimalSeparator = ".",
            NumberGroupSeparator = ",",
        };

    }
}
