/*
 * Drives RGB light components through timed color sequences when configured starter components
 * turn on, and keeps the plugin configuration as JSON. start() loads the configuration from a
 * folder under the executable's directory. EVEcomponentsReady() then subscribes
 * StarterComponent_Change to the on/off switch and to each starter found for every configuration
 * that has destinations and colors. Each change reaches updateComponentFromLogic1: the on/off
 * switch re-saves the configuration through updateInfo, while a starter change either stops that
 * configuration's lights or starts one background thread per destination running
 * startColorSequence. runningLights is shared with those threads under a lock, so a light has at
 * most one sequence thread at a time.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using GarvoTix;
using Logic.Components.EVE;
using System.Globalization;
using System.Threading;
using Logic.Components;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Converters;


#region  ColorSequencer_Base
namespace ChromoTherapy_Plugin
{
    public class ChromoTherapy_Base : EVESuperBase
    {
        /// <summary>
        /// Shape of the JSON configuration that Newtonsoft maps by field name; pluginStatus is
        /// compared against "enabled" and "disabled" throughout the class.
        /// </summary>
        private class PluginConfig
        {
            public string configFileVersion = null;
            public string error = null;
            public string description = null;
            public string pluginStatus = null;
            public string lastConfigIndex = null;
            public List<Configuration> configurations = null;
        }

        /// <summary>
        /// One rule: the starters that trigger it, the destination lights it drives, and the color
        /// steps it walks through in list order.
        /// </summary>
        public class Configuration
        {
            public List<ChromoComponent> starters = null;
            public List<ChromoComponent> destinations = null;
            public List<Color> colors = null;
        }

        /// <summary>
        /// Reference to a component; only uid is read here, and it is resolved with
        /// PlugIn.globalComponentList.searchUID at each use.
        /// </summary>
        public class ChromoComponent
        {
            public string uid = null;
            public string name = null;
            public string category = null;
        }

        /// <summary>
        /// rgb is decimal "red,green,blue" text such as "255,0,0", and timer is the whole number of
        /// seconds the light holds that color.
        /// </summary>
        public class Color
        {
            public string rgb = null;
            public string timer = null;
        }

        public int parameterID = -1;
        public bool firstRequest = true;

        private static readonly NumberFormatInfo DecimalSeparatorFormat = new NumberFormatInfo { NumberDecimalSeparator = ".", NumberGroupSeparator = "," };

        /// <summary>
        /// Set by start() and replaced whole by updateInfo; initEventsDetection and
        /// updateComponentFromLogic1 dereference it, so start() has to run before them.
        /// </summary>
        private PluginConfig pluginConfig;

        // Lights that currently have a sequence thread driving them.
        private readonly HashSet<Component> runningLights = new HashSet<Component>();

        public override void setComponentInitVar()
        {
            base.setComponentInitVar();
            name = "ColorSequencer_Base";
            company = "JALROVEX";
            originalUID = "ColorSequencer_Base";
        }

        /// <summary>
        /// Default JSON passed to PlugIn.loadPluginConfig in start() and getInfo(); it is disabled
        /// and has an empty configurations list.
        /// </summary>
        string defaultConfig = "{\"configFileVersion\":\"1.0\",\"error\":0,\"description\":\"ColorSequencer_Plugin\",\"pluginStatus\":\"disabled\",\"lastConfigIndex\":\"0\",\"configurations\":[]}";

        /// <summary>
        /// basePath and configFileFolder are inherited fields that getInfo and updateInfo reuse
        /// later; Setup calls this right after creating the component.
        /// </summary>
        public override int start()
        {
            basePath = PlugIn.exeFolder();
            configFileFolder = Path.Combine(basePath, "plugins", "colorsequencer", "config");

            if (!Directory.Exists(configFileFolder))
                Directory.CreateDirectory(configFileFolder);

            pluginConfig = JsonConvert.DeserializeObject<PluginConfig>(PlugIn.loadPluginConfig(configFileFolder, defaultConfig));

            return 0;
        }

        public override void EVEcomponentsReady(object s = null, EventArgs e = null)
        {
            EVEdebug("ColorSequencer plugin Started", this);
            if (pluginConfig != null)
                EVEdebug("Configuration loaded", this);
            else
                EVEdebug("Configuration not found", this);

            // Subscriptions are made only here, once the global component list can be searched.
            initEventsDetection();
        }

        public void initEventsDetection()
        {
            // This uid matches the switch sub-component created in Setup.
            Component onOffSwitch = PlugIn.globalComponentList.searchUID("ColorSequencerPluginOnOff");
            if (onOffSwitch != null)
                onOffSwitch.Change += new Component.ChangingHandler(StarterComponent_Change);

            if (pluginConfig.configurations == null || pluginConfig.configurations.Count == 0)
                return;

            foreach (Configuration config in pluginConfig.configurations)
            {
                // Applies the same filter as the change handler: configurations without starters,
                // destinations or colors are never subscribed.
                if (config.starters != null && config.starters.Count != 0)
                {
                    if (config.destinations == null || config.destinations.Count == 0)
                    {
                        continue;
                    }
                    if (config.colors == null || config.colors.Count == 0)
                    {
                        continue;
                    }

                    Component starterComponent = null;
                    // A starter listed in several configurations is subscribed once per listing,
                    // so one change runs the handler that many times.
                    foreach (ChromoComponent comp in config.starters)
                    {
                        starterComponent = PlugIn.globalComponentList.searchUID(comp.uid);

                        if (starterComponent != null)
                            starterComponent.Change += new Component.ChangingHandler(StarterComponent_Change);

                    }
                }
            }
        }

        private void StarterComponent_Change(object sender, ComponentChangeEventArgs ca)
        {
            updateComponentFromLogic1((Component)sender);
        }

        public void updateComponentFromLogic1(Component c)
        {
            if (c.uid == "ColorSequencerPluginOnOff")
            {
                // The new status is serialized, then the old one is restored, because updateInfo
                // reads the current pluginStatus as its old state to detect an enabled-to-disabled
                // switch. A value other than "true" or "false" leaves the status unchanged but
                // still re-saves it.
                string previousStatus = pluginConfig.pluginStatus;
                if (c.value.ToString().ToLower() == "true")
                {
                    pluginConfig.pluginStatus = "enabled";
                }

                if (c.value.ToString().ToLower() == "false")
                {
                    pluginConfig.pluginStatus = "disabled";
                }
                string newConfig = JsonConvert.SerializeObject(pluginConfig);
                pluginConfig.pluginStatus = previousStatus;
                updateInfo(newConfig);
            }
            else
            {

                // Starter changes are ignored while the status is null or "disabled"; any other
                // status string counts as active.
                if (c.value != null && pluginConfig != null && pluginConfig.pluginStatus != null && pluginConfig.pluginStatus != "disabled")
                {
                    if (pluginConfig.configurations == null || pluginConfig.configurations.Count == 0)
                        return;

                    foreach (Configuration config in pluginConfig.configurations)
                    {
                        if (config.starters != null && config.starters.Count != 0)
                        {
                            if (config.destinations == null || config.destinations.Count == 0)
                            {
                                continue;
                            }
                            if (config.colors == null || config.colors.Count == 0)
                            {
                                continue;
                            }

                            Component starterComponent = null;
                            bool anyStarterOn = false;
                            // Only entries matching the changed component are examined; if it
                            // isn't in this configuration, starterComponent stays null and both
                            // branches below are skipped.
                            foreach (ChromoComponent comp in config.starters)
                            {
                                if (comp.uid != c.uid)
                                    continue;

                                starterComponent = PlugIn.globalComponentList.searchUID(comp.uid);
                                if (starterComponent == null || starterComponent.value == null)
                                    continue;

                                // The "on" rule used throughout the class: an eveswitch whose
                                // value is "true", an evebyte above 0, or an eveslider beyond ±40
                                // (41 or -41 is on, 40 is off).
                                if (starterComponent.name.ToLower() == "eveswitch" && starterComponent.value.ToString().ToLower() == "true" ||
                                    starterComponent.name.ToLower() == "evebyte" && Convert.ToByte(starterComponent.value) > 0 ||
                                    starterComponent.name.ToLower() == "eveslider" && (Convert.ToInt32(starterComponent.value) > 40 || Convert.ToInt32(starterComponent.value) < -40))
                                {
                                    anyStarterOn = true;

                                }

                            }

                            // The changed starter went off: stopTherapy resets every starter of
                            // the configuration and blacks out all its destinations, even if
                            // another starter was still on.
                            if (starterComponent != null && !anyStarterOn)
                            {
                                stopTherapy(config.starters, config.destinations);

                            }

                            if (starterComponent != null && anyStarterOn)
                            {
                                bool isTherapyRunning = false;

                                // If another starter of the configuration is already on, a
                                // sequence is taken to be running and no new threads start.
                                foreach (ChromoComponent comp in config.starters)
                                {
                                    if (comp.uid == starterComponent.uid)
                                        continue;

                                    Component temp = PlugIn.globalComponentList.searchUID(comp.uid);
                                    if (temp == null || temp.value == null)
                                        continue;

                                    if (temp.name.ToLower() == "eveswitch" && temp.value.ToString().ToLower() == "true" ||
                                        temp.name.ToLower() == "evebyte" && Convert.ToByte(temp.value) > 0 ||
                                        temp.name.ToLower() == "eveslider" && (Convert.ToInt32(temp.value) > 40 || Convert.ToInt32(temp.value) < -40))
                                    {
                                        isTherapyRunning = true;
                                    }
                                }
                                if (!isTherapyRunning)
                                {
                                    foreach (ChromoComponent comp in config.destinations)
                                    {
                                        Component destinationComponent = PlugIn.globalComponentList.searchUID(comp.uid);
                                        if (destinationComponent == null)
                                            continue;
                                        // Add returns false when the light already has a sequence
                                        // thread, so it is skipped; the lock is needed because
                                        // worker threads remove entries in their finally block.
                                        lock (runningLights)
                                        {
                                            if (!runningLights.Add(destinationComponent))
                                                continue;
                                        }
                                        // destinationComponent is declared inside the loop, so
                                        // each thread captures its own light.
                                        Thread sequenceThread = new Thread(() =>
                                        {
                                            try
                                            {
                                                startColorSequence(config.starters, destinationComponent, config.colors);
                                            }
                                            catch (Exception ex)
                                            {
                                                // Parse failures in the color list or a missing
                                                // field end the sequence here instead of escaping
                                                // the thread.
                                                EVEdebug("Color sequence ended: " + ex.Message);
                                            }
                                            finally
                                            {
                                                // Frees the light for a later start however the
                                                // sequence ended.
                                                lock (runningLights)
                                                    runningLights.Remove(destinationComponent);
                                            }
                                        });
                                        sequenceThread.Start();
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Runs on a worker thread and walks the colors once. Each step sets the light, sleeps, and
        /// returns early, leaving the last color shown, once every starter is off. After the last
        /// step the light is stopped and set to black, and any starter still on is reset to its off
        /// value.
        /// </summary>
        private void startColorSequence(List<ChromoComponent> starters, Component rgbLight, List<Color> colors)
        {
            foreach (Color color in colors)
            {
                // "10,200,30" gives red 10, green 200, blue 30; fewer than three parts throws,
                // which the thread's catch logs.
                string[] colorRGB = color.rgb.Split(',');
                Int32 red = Int32.Parse(colorRGB[0]);
                Int32 green = Int32.Parse(colorRGB[1]);
                Int32 blue = Int32.Parse(colorRGB[2]);

                Int32 rgbInt = getIntFromColor(red, green, blue);

                rgbLight.updateValue(rgbInt);
                // Logs each channel as two hex digits, for example 255 as "FF".
                EVEdebug("RGB Changed to: " + red.ToString("X2") + " " + green.ToString("X2") + " " + blue.ToString("X2"));
                // A timer of "3" sleeps 3000 ms; starters are only checked after the sleep, so
                // switching off is noticed at the end of the current step.
                Thread.Sleep(Int32.Parse(color.timer) * 1000);

                if (areAllStartersOff(starters))
                    return;
            }

            rgbLight.stopTimer(rgbLight);
            Int32 darkInt = getIntFromColor(0, 0, 0);
            rgbLight.updateValue(darkInt);

            // Turns the starters back off so the configuration doesn't stay "on" after the
            // sequence has finished.
            foreach (ChromoComponent comp in starters)
            {
                Component starterComponent = PlugIn.globalComponentList.searchUID(comp.uid);
                if (starterComponent == null || starterComponent.value == null)
                    continue;

                if (starterComponent.name.ToLower() == "eveswitch" && starterComponent.value.ToString().ToLower() == "true" ||
                    starterComponent.name.ToLower() == "evebyte" && Convert.ToByte(starterComponent.value) > 0 ||
                    starterComponent.name.ToLower() == "eveslider" && (Convert.ToInt32(starterComponent.value) > 40 || Convert.ToInt32(starterComponent.value) < -40))
                {
                    if (starterComponent.name.ToLower() == "eveswitch" )
                        starterComponent.updateValue("false");
                    if (starterComponent.name.ToLower() == "eveslider")
                        starterComponent.updateValue(0);
                    if (starterComponent.name.ToLower() == "evebyte")
                        starterComponent.updateValue(0);
                }
            }
        }

        /// <summary>
        /// Resets each starter that is on, then stops and blacks out each destination whose value
        /// is set. runningLights is not touched: running threads exit after their current sleep
        /// through areAllStartersOff.
        /// </summary>
        private void stopTherapy(List<ChromoComponent> starters, List<ChromoComponent> destinations)
        {
            foreach (ChromoComponent comp in starters)
            {
                Component starterComponent = PlugIn.globalComponentList.searchUID(comp.uid);
                if (starterComponent == null || starterComponent.value == null)
                    continue;

                if (starterComponent.name.ToLower() == "eveswitch" && starterComponent.value.ToString().ToLower() == "true" ||
                    starterComponent.name.ToLower() == "evebyte" && Convert.ToByte(starterComponent.value) > 0 ||
                    starterComponent.name.ToLower() == "eveslider" && (Convert.ToInt32(starterComponent.value) > 40 || Convert.ToInt32(starterComponent.value) < -40))
                {
                    if (starterComponent.name.ToLower() == "eveswitch")
                        starterComponent.updateValue("false");
                    if (starterComponent.name.ToLower() == "eveslider")
                        starterComponent.updateValue(0);
                    if (starterComponent.name.ToLower() == "evebyte")
                        starterComponent.updateValue(0);
                }
            }

            foreach (ChromoComponent comp in destinations)
            {
                Component destinationComponent = PlugIn.globalComponentList.searchUID(comp.uid);
                if (destinationComponent == null || destinationComponent.value == null)
                    continue;

                destinationComponent.stopTimer(destinationComponent);
                Int32 darkInt = getIntFromColor(0, 0, 0);
                destinationComponent.updateValue(darkInt);
            }
        }

        /// <summary>
        /// Starters that are missing or have no value count as off, so an empty or unresolved list
        /// returns true.
        /// </summary>
        public bool areAllStartersOff(List<ChromoComponent> starters)
        {
            bool isAllStarterOff = true;
            foreach (ChromoComponent comp in starters)
            {
                Component starterComponent = PlugIn.globalComponentList.searchUID(comp.uid);
                if (starterComponent == null || starterComponent.value == null)
                    continue;

                if (starterComponent.name.ToLower() == "eveswitch" && starterComponent.value.ToString().ToLower() == "true" ||
                    starterComponent.name.ToLower() == "evebyte" && Convert.ToByte(starterComponent.value) > 0 ||
                    starterComponent.name.ToLower() == "eveslider" && (Convert.ToInt32(starterComponent.value) > 40 || Convert.ToInt32(starterComponent.value) < -40))
                {
                    isAllStarterOff = false;
                }
            }
            return isAllStarterOff;
        }


        /// <summary>
        /// Packs red into the low byte, green into the middle and blue into the high byte:
        /// (255,128,0) gives 255 + 32768 + 0 = 33023, and black is 0.
        /// </summary>
        public int getIntFromColor(int red, int green, int blue)
        {
            return red + (green * 256) + (blue * 256 * 256);
        }

        public override string updateInfo(string json)
        {
            EVEdebug("Save new configuration", this);
            // Unescapes \" to " so JSON text that arrives with escaped quotes can be parsed.
            json = json.Replace("\\\"", "\"");
            // Read before the replacement so the enabled-to-disabled check below compares old and
            // new states.
            string oldPluginState = pluginConfig.pluginStatus;
            pluginConfig = JsonConvert.DeserializeObject<PluginConfig>(json);

            // Keeps the on/off switch in step with the saved status; any status other than
            // "disabled" switches it on.
            if (pluginConfig.pluginStatus == "disabled")
            {

                Component onOffSwitch = PlugIn.globalComponentList.searchUID("ColorSequencerPluginOnOff");
                if (onOffSwitch.value.ToString().ToLower() == "true")
                {
                    onOffSwitch.updateValue("false");
                }
            }
            else
            {
                Component onOffSwitch = PlugIn.globalComponentList.searchUID("ColorSequencerPluginOnOff");
                if (onOffSwitch.value.ToString().ToLower() == "false")
                {
                    onOffSwitch.updateValue("true");
                }
            }
            

            // The received text is saved as it came, not a re-serialized pluginConfig.
            PlugIn.savePluginConfig(configFileFolder, json);
            EVEdebug("New configuration saved", this);

            // Only a switch from enabled to disabled stops the lights, for every configuration
            // that has starters and destinations.
            if (oldPluginState == "enabled" && pluginConfig.pluginStatus == "disabled")
            {
                foreach (Configuration config in pluginConfig.configurations)
                {
                    if (config.starters != null && config.starters.Count != 0)
                    {
                        if (config.destinations == null || config.destinations.Count == 0)
                        {
                            continue;
                        }
                        stopTherapy(config.starters, config.destinations);
                        
                    }
                }
            }


            return "";
        }

        public override string getInfo()
        {
            // Returns the stored configuration text rather than serializing pluginConfig.
            return PlugIn.loadPluginConfig(configFileFolder, defaultConfig); 
        }
    }
}
#endregion
