/*
 * Loads a JSON configuration listing switches and sliders, and while the plugin status is
 * "enabled" it schedules delayed updates for them: a switch is turned off and a slider is lowered
 * after the configured minutes. Changes arrive through updateComponentFromLogic; the on/off
 * switch's changes and UI edits both go through updateInfo. updateInfo replaces pageResponse,
 * keeps the on/off switch in step, saves the JSON and calls startLightSaver when the status goes
 * from disabled to enabled. pageResponse is the shared in-memory configuration that every method
 * reads.
 */
using System;
using System.IO;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using GarvoTix;
using Logic.Components.EVE;

namespace LightSaver_Plugin
{
    public class LightSaver_Base : EVESuperBase
    {
        public int parameterID = -1;
        public bool firstRequest = true;

        /// <summary>
        /// Passed to loadPluginConfig together with the folder: plugin disabled, no components
        /// listed.
        /// </summary>
        private string defaultConfig = @"{""error"":0,""description"":""LightSaver_Plugin"",""pluginStatus"":""disabled"",""response"":[]}";
        public PageResponse pageResponse = new PageResponse();
        /// <summary>
        /// One configured target: id is matched against component uids, percentuale is the slider
        /// target in percent, and minuti is the delay in minutes.
        /// </summary>
        public class ComponentsToModify
        {
            public string id;
            public int percentuale;
            public int minuti;
            public Component component;
        }
        public class PageResponse
        {
            public string error;
            public string description;
            public string pluginStatus;
            public ComponentsToModify[] response;
            public string configFileVersion = null;
        }

        public override void setComponentInitVar()
        {
            base.setComponentInitVar();
            name = "LightSaver_Base";
            company = "JALROVEX";
            originalUID = "LightSaver_Base";
        }

        public override int start()
        {
            basePath = PlugIn.exeFolder();
            configFileFolder = Path.Combine(basePath, "plugins", "lightsaver", "config");
            // Replaces the configuration built by the field initializer with the one read for
            // configFileFolder.
            pageResponse = JsonConvert.DeserializeObject<PageResponse>(PlugIn.loadPluginConfig(configFileFolder, defaultConfig));
            return 0;
        }

        public override void EVEcomponentsReady(object s = null, EventArgs e = null)
        {
			EVEdebug("Light Saver plugin Started", this);
			if (pageResponse != null)
                EVEdebug("Configuration loaded", this);
            else
                EVEdebug("Configuration not found", this);
		}

        public override void addedComponentFromLogic(Component c)
        {

        }
        public override void updateComponentFromLogic(Component c)
        {
            if (c.uid == "LightSaverPluginOnOff")
            {
                // Sync plugin status with the on/off switch
                string previousStatus = pageResponse.pluginStatus;
                // Only "true" or "false", in any case, change the status; any other value leaves
                // it as it was.
                if (c.value.ToString().ToLower() == "true")
                {
                    pageResponse.pluginStatus = "enabled";
                }
                if (c.value.ToString().ToLower() == "false")
                {
                    pageResponse.pluginStatus = "disabled";
                }
                string newConfig = JsonConvert.SerializeObject(pageResponse);
                // The old status is put back before updateInfo runs, because updateInfo reads it
                // as oldValue. Without this step a switch to enabled would look like enabled to
                // enabled, and startLightSaver would not be called.
                pageResponse.pluginStatus = previousStatus;
                updateInfo(newConfig);
            }
            // Check changed values and start timers
            if ((c.value != null) && (pageResponse != null) && (pageResponse.pluginStatus != null) && (pageResponse.pluginStatus.ToLower().Equals("enabled")) && (pageResponse.response != null))
            {
                foreach (ComponentsToModify component in pageResponse.response)
                {
                    if (c.uid == component.id)
                    {
                        if (c.name.Equals("EVESwitch"))
                        {
                            // The match is exact and case-sensitive, so only "TRUE" starts a
                            // timer.
                            if (c.value.ToString() == "TRUE")
                            {
                                // Stop all timers
                                c.stopTimer(this);
                                // Set timer to put passed minutes at 0%
                                c.updateValue("FALSE", this, component.minuti * 60000);
                                EVEdebug(c.parameterName + " Timer Started, it will be turned off in " + component.minuti + " minutes", this);
                            }
                        }
                        if (c.name.Equals("EVESlider"))
                        {
                            int currentValue = Convert.ToInt32(c.value);
                            int newValue = component.percentuale;
                            // The percentage is multiplied by 10 to match the slider's value
                            // scale, so 30% becomes 300.
                            newValue = newValue * 10;
                            // A timer starts only if the target is more than 40 below the current
                            // value. At 30% (300), a current value of 500 starts a timer because
                            // 300 < 460. A current value of 320 does not, because 300 < 280 is
                            // false, so sliders already near or below the target are left alone.
                            if (newValue < currentValue - 40)
                            {
                                // Stop all timers
                                c.stopTimer(this);
                                // Set timer to put passed minutes at 0%
                                c.updateValue(newValue, this, component.minuti * 60000);
                                EVEdebug(c.parameterName + " Timer Started, it will be put at " + component.percentuale + "% in " + component.minuti + " minutes", this);
                            }

                        }
                    }
                }
            }
        }
        /// <summary>
        /// Applies the same switch and slider rules as updateComponentFromLogic, but to every
        /// configured component, looked up by id in the global list. Ids that are not found and
        /// components without a value are skipped.
        /// </summary>
        public void startLightSaver(int secondsToWait)
        {
            // Check stuff
            if ((pageResponse != null) && (pageResponse.pluginStatus != null) && (pageResponse.pluginStatus.ToLower().Equals("enabled")) && (pageResponse.response != null))
            {
                if (secondsToWait > 0)
                    System.Threading.Thread.Sleep(secondsToWait * 1000);
                foreach (ComponentsToModify component in pageResponse.response)
                {
                    Component gc = PlugIn.globalComponentList.searchUID(component.id);
                    if (gc != null)
                    {
                        if (gc.value != null)
                        {
                            if (gc.name.Equals("EVESwitch"))
                            {
                                if (gc.value.ToString() == "TRUE")
                                {
                                    // Stop all timers
                                    gc.stopTimer(this);
                                    // Set timer to put passed minutes at 0%
                                    gc.updateValue("FALSE", this, component.minuti * 60000);
                                    EVEdebug(gc.parameterName + " Timer Started, it will be turned off in " + component.minuti + " minutes", this);
                                }
                            }
                            if (gc.name.Equals("EVESlider"))
                            {
                                int currentValue = Convert.ToInt32(gc.value);
                                int newValue = component.percentuale;
                                newValue = newValue * 10;
                                if (newValue < currentValue - 40)
                                {
                                    // Stop all timers
                                    gc.stopTimer(this);
                                    // Set timer to put passed minutes at 0%
                                    gc.updateValue(newValue, this, component.minuti * 60000);
                                    EVEdebug(gc.parameterName + " Timer Started, it will be put at " + component.percentuale + "% in " + component.minuti + " minutes", this);
                                }

                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Takes the full configuration JSON from the UI or from the on/off handler, makes it
        /// current, and always returns an empty string.
        /// </summary>
        public override string updateInfo(string json)
        {
            string oldValue = pageResponse.pluginStatus;
            // Unescape the quotes sent by the UI
            json = json.Replace(@"\""", @"""");
            pageResponse = JsonConvert.DeserializeObject<PageResponse>(json);
            // Only the exact text "disabled" counts as off. Any other status, including a missing
            // one, falls into the else branch and sets the switch to true.
            if (pageResponse.pluginStatus == "disabled")
            {
                // Stop all timers
                base.stopAllTimers(this);
                // Update on off switch on UI
                Component onOffSwitch = PlugIn.globalComponentList.searchUID("LightSaverPluginOnOff");
                if (onOffSwitch.value.ToString().ToLower() == "true")
                {
                    onOffSwitch.updateValue("false");
                }
            }
            else
            {
                // Update on off switch on UI
                Component onOffSwitch = PlugIn.globalComponentList.searchUID("LightSaverPluginOnOff");
                if (onOffSwitch.value.ToString().ToLower() == "false")
                {
                    onOffSwitch.updateValue("true");
                }
            }
            // The components are handled only when the status changes from disabled to enabled,
            // not when an enabled configuration is saved again.
            if ((oldValue == "disabled") && (pageResponse.pluginStatus == "enabled"))
            {
                // Start LightSaver
                startLightSaver(0);
            }
            // The unescaped JSON is saved, not a new serialization of pageResponse.
            PlugIn.savePluginConfig(configFileFolder, json);
            EVEdebug("New configuration saved", this);
            return "";
        }

        /// <summary>
        /// Returns the configuration stored for configFileFolder rather than the in-memory
        /// pageResponse, so any change that was not saved is not included.
        /// </summary>
        public override string getInfo()
        {
            // Load current configuration
            return PlugIn.loadPluginConfig(configFileFolder, defaultConfig);
        }

    }
}
