/*
 * Reads this plugin's settings from a config folder and then builds one suncheck per component
 * assigned to "sunrisesunset", filling it from that component's customData JSON. start must run
 * first, because it sets configFileFolder, which getInfo reads again. EVEcomponentsReady calls
 * startAfterComponentsReady, and the onlyOnce flag lets that scan run a single time. For each
 * item, coordinates and offsets are copied in, and referenced switches and scenes are looked up by
 * a type prefix plus id. The info and tuner fields are resolved through searchByParameterId. Each
 * finished suncheck is configured and kept in widgets, and an error in one item skips only that
 * item.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;

using GarvoTix;
using Logic.Components.EVE;
using Newtonsoft.Json;

namespace SunsetSunrise_Plugin
{

    public class SunsetSunrise_Base : EVESuperBase
    {
        public int parameterID = -1;
        public bool firstRequest = true;
        /// <summary>
        /// Passed to loadPluginConfig together with configFileFolder, both in start and in getInfo.
        /// </summary>
        string defaultConfig = "{\"configFileVersion\":\"1.0\",\"error\":0,\"description\":\"SunsetSunrise_Plugin\",\"pluginStatus\":\"disabled\"}";
        /// <summary>
        /// Holds every suncheck that got through configuration, so each stays referenced after the
        /// scan.
        /// </summary>
        List<LogicServer.Plugins.SunsetSunrise.suncheck> widgets = new List<LogicServer.Plugins.SunsetSunrise.suncheck>();

        PluginConfig pluginConfig = null;
        /// <summary>
        /// Set on the first call to startAfterComponentsReady; any later call returns at once, so
        /// no component gets a second suncheck.
        /// </summary>
        bool onlyOnce = false;
        static readonly NumberFormatInfo DecimalSeparatorFormat = new NumberFormatInfo() { NumberDecimalSeparator = ".", NumberGroupSeparator = "," };
        class PluginConfig
        {
            public string configFileVersion = null;
            public string error = null;
            public string description = null;
            public string pluginStatus = null;
        }

        //Set components defaults
        public override void setComponentInitVar()
        {
            base.setComponentInitVar();

            ///Type of the component
            name = "SunsetSunrise_Base";

            ///Company
            company = "JALROVEX";

            ///Specific name, mandatory
            originalUID = "SunsetSunrise_Base";
        }

        public override int start()
        {
            basePath = GarvoTix.PlugIn.exeFolder();
            // With an exe folder of C:\app this gives C:\app\plugins\SunsetSunrise\config.
            configFileFolder = Path.Combine(basePath, "plugins", "SunsetSunrise", "config");

            pluginConfig = JsonConvert.DeserializeObject<PluginConfig>(PlugIn.loadPluginConfig(configFileFolder, defaultConfig));

            return 0;
        }

        public override void EVEcomponentsReady(object s = null, EventArgs e = null)
        {
            EVEdebug("SunsetSunrise plugin Started", this);

            startAfterComponentsReady();

            // A null pluginConfig is only logged here; nothing else in this class reads it.
            if (pluginConfig != null)
                EVEdebug("Configuration loaded", this);
            else
                EVEdebug("Configuration not found", this);

        }

        public override string getInfo()
        {
            return PlugIn.loadPluginConfig(configFileFolder, defaultConfig);
        }
        private bool isMyComponent(Component c)
        {
            return true;
        }
        public override void startAfterComponentsReady()
        {
            if (onlyOnce)
                return;
            else
                onlyOnce = true;
            List<Component> objectsFindedForConfigure = PlugIn.globalComponentList.findComponentsForSpecificPlugin("sunrisesunset");
            foreach (var item in objectsFindedForConfigure)
            {
                string temp = item.customData;
                // This try wraps the whole item, so bad JSON, a missing key (null.ToLower()
                // throws) or a failed cast goes to the catch below and the loop moves on.
                try
                {
                    dynamic parsedJsonConfi = JsonConvert.DeserializeObject(temp);
                    if (parsedJsonConfi != null) // initial null
                    {
                        LogicServer.Plugins.SunsetSunrise.suncheck n = new LogicServer.Plugins.SunsetSunrise.suncheck();
                        n.baseObject = this;
                        n.mainComponent = (EVEInfo)item;
                        n.SunsetSunrise = n.mainComponent;
                        // The match is an exact string compare, so only the lowercase text "false"
                        // disables the item; the suncheck built above is then dropped without
                        // being added.
                        if ((string)parsedJsonConfi.enableComponent == "false")
                        {
                            continue;
                        }
                        //Set properties
                        //entityOn = item eve entity >> n.enable
                        string enableRefId = (string)parsedJsonConfi.enable;
                        // Any casing of "none" means no reference; otherwise the UID is the prefix
                        // plus the id, so id "12" gives "EVESwitch12". A found component of
                        // another type makes the cast throw, which skips the item.
                        if (enableRefId.ToLower() != "none")
                        {
                            EVESwitch enable = (EVESwitch)PlugIn.globalComponentList.searchUID("EVESwitch" + enableRefId);
                            n.enable = enable;
                        }
                        //Set longitude,latitude,horizon
                        n.l_longitude = (string)parsedJsonConfi.longitude;
                        // An empty longitude or latitude skips this component; the later ones are
                        // still read.
                        if (n.l_longitude == "")
                            continue;
                        n.l_latitude = (string)parsedJsonConfi.latitude;
                        if (n.l_latitude == "")
                            continue;
                        // An empty offset counts as 0, but a non-integer value such as "5.5" makes
                        // Convert.ToInt32 throw. The message is printed and setup goes on; if
                        // "before" fails, "after" is not read at all.
                        try
                        {
                            string _sunRiseOffset = (string)parsedJsonConfi.before;
                            if (_sunRiseOffset == "")
                                _sunRiseOffset = "0";

                            n.sunRiseOffset = Convert.ToInt32(_sunRiseOffset);
                            string _sunSetOffset = (string)parsedJsonConfi.after;
                            if (_sunSetOffset == "")
                                _sunSetOffset = "0";
                            n.sunSetOffset = Convert.ToInt32(_sunSetOffset);
                        }
                        catch (Exception e)
                        {
                            Console.WriteLine(e.Message);
                        }
                        //entity = item eve entity >> n.switch
                        string switchRefId = (string)parsedJsonConfi["switch"];
                        if (switchRefId.ToLower() != "none")
                        {
                            EVESwitch swt = (EVESwitch)PlugIn.globalComponentList.searchUID("EVESwitch" + switchRefId);
                            // Only a switch that was found gets sendIfEqual; a null result is
                            // still stored in componentSwitch.
                            if (swt != null)
                                swt.sendIfEqual = true;
                            n.componentSwitch = swt;
                        }

                        //entity = item eve entity >> n.sceneOn
                        string onRefId = (string)parsedJsonConfi.scenarioOn;
                        if (onRefId.ToLower() != "none")
                        {
                            EVEVRScene on = (EVEVRScene)PlugIn.globalComponentList.searchUID("EVEVRScene" + onRefId);
                            n.componentSceneOn = on;
                        }
                        //entity = item eve entity >> n.sceneOff
                        string offRefId = (string)parsedJsonConfi.scenarioOff;
                        if (offRefId.ToLower() != "none")
                        {
                            EVEVRScene off = (EVEVRScene)PlugIn.globalComponentList.searchUID("EVEVRScene" + offRefId);
                            n.componentSceneOff = off;
                        }

                        //entity = item eve entity >> n.sunriseTime
                        n.sunriseTime = (EVEInfo)searchByParameterId((string)parsedJsonConfi.sunriseTime);

                        //entity = item eve entity >> n.sunsetTime
                        n.sunsetTime = (EVEInfo)searchByParameterId((string)parsedJsonConfi.sunsetTime);

                        //entity = item eve entity >> n.sunriseOffsetTuner
                        n.sunriseOffsetTuner = (EVETuner)searchByParameterId((string)parsedJsonConfi.sunriseOffset);

                        //entity = item eve entity >> n.sunsetOffsetTuner
                        n.sunsetOffsetTuner = (EVETuner)searchByParameterId((string)parsedJsonConfi.sunsetOffset);

                        // Runs only after every field above is set, and the suncheck is added to
                        // widgets only if configure returns normally.
                        n.configure();

                        widgets.Add(n);
                    }

                }
                catch (Exception)
                {
                    // The item is dropped without a suncheck, and the message is logged with a
                    // null sender instead of this.
                    EVEdebug("Error checking input parameters", null);
                }
            }
        }

    }
}
