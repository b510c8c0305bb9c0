/*
 * Runs a scheduled and manual irrigation controller on top of the host's global component list.
 * start loads a JSON configuration of zones, weekdays and start times, then launches a loop that
 * polls once a second. On each pass the loop checks an optional rain sensor and switches on every
 * included zone whose weekday flag and HH:mm start time match the clock. Each zone is turned back
 * off after its duration through a delayed update tied to this object, and an optional main pump
 * stays on while such timers run. updateInfo replaces the configuration from the editor; getData
 * handles manual start, stop and flush, plus choosing the rain sensor and pump. Both write the
 * result back to disk, and the loop reads whatever pluginConfig currently holds, with no locking.
 */
using Logic.Components.EVE;
using GarvoTix;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Reflection;
using System.IO;
using System.Text;
using Newtonsoft.Json;

namespace Irrigation_Plugin
{

    public partial class Irrigation_Base : EVESuperBase

    {
        public int parameterID = -1;

        private List<GarvoTix.Component> fictionalZones = null;

        public bool firstRequest = true;


        /// <summary>
        /// Current configuration, shared by the loop, updateInfo and getData. It is null until
        /// start runs, and the loop and handlers dereference it without checking, so start must
        /// come first.
        /// </summary>
        private PluginConfig pluginConfig = null;

        /// <summary>
        /// Clock reading, as HH:mm, from the previous pass of the automatic loop. It is null before
        /// the first pass, so the first pass always counts as a new minute.
        /// </summary>
        private string lastStartMinute = null;

        /// <summary>
        /// Fallback text passed to loadPluginConfig: the plugin starts disabled, automatic mode is
        /// off, there are no zones, and the sensor and pump uids are empty.
        /// </summary>
        private string defaultConfig = "{\"configFileVersion\":\"1.0\",\"error\":0,\"description\":\"Irrigation_Plugin\",\"pluginStatus\":\"disabled\",\"zoneSettings\":[],\"autoMode\":false,\"rainSensorUid\":\"\",\"pressometerUid\":\"\",\"response\":[]}";

        //BASE FOR SAVING CONFIGURATION. 
        //MUST BE IMPLEMENTED FOR EACH OBJECT : 
        private class ZoneSettings
        {
            public string uid = null;
            public string name = null;
            /// <summary>
            /// Compared by its first five characters with the clock's HH:mm, so it must be
            /// zero-padded, e.g. 06:30 or 06:30:00. A shorter string makes Substring throw, which
            /// ends the whole pass in the loop's catch.
            /// </summary>
            public string startAt = null;
            /// <summary>
            /// Kept as text and parsed by tryGetDurationMs only when the zone is due. Text that
            /// does not parse skips the zone for that minute.
            /// </summary>
            public string minutes = null;
            /// <summary>
            /// The automatic loop starts only included zones; manual commands in getData do not
            /// look at this flag.
            /// </summary>
            public bool included = false;
            /// <summary>
            /// Must be non-null for every zone. The loop reads it by reflection on each pass, and a
            /// null ends that pass before later zones are checked.
            /// </summary>
            public IrrigationDays irrigationDays = null;
        }
        private class IrrigationDays
        {
            /// <summary>
            /// Property names equal the lower-cased DayOfWeek names, so the loop can find today's
            /// flag with GetProperty(dayNow). They must stay properties, because GetProperty does
            /// not see fields.
            /// </summary>
            public bool monday { get; set; }
            public bool tuesday { get; set; }
            public bool wednesday { get; set; }
            public bool thursday { get; set; }
            public bool friday { get; set; }
            public bool saturday { get; set; }
            public bool sunday { get; set; }
        }
        private class PluginConfig
        {
            public string configFileVersion = null;
            public string error = null;
            public string description = null;
            /// <summary>
            /// Compared with the literal strings enabled and disabled. Any other value keeps the
            /// schedule from running, yet updateInfo treats it like enabled when syncing the on/off
            /// switch.
            /// </summary>
            public string pluginStatus = null;
            public List<ZoneSettings> zoneSettings = null;
            /// <summary>
            /// The schedule runs only when this is true and pluginStatus is enabled. Manual starts,
            /// stops and flushes in getData ignore both.
            /// </summary>
            public bool autoMode = false;
            /// <summary>
            /// Uid of the main pump component. Null or empty means no pump is switched.
            /// </summary>
            public string pressometerUid = null;
            /// <summary>
            /// Null or empty turns the rain check off.
            /// </summary>
            public string rainSensorUid = null;
            public List<string> response = null;
        }

        /// <summary>
        /// Runs the base initialisation first, then overwrites the identity strings the host reads
        /// for this component.
        /// </summary>
        public override void setComponentInitVar()
        {
            base.setComponentInitVar();
            type = "Base";
            name = "Irrigation_Base";
            company = "JALROVEX";
            originalUID = "Irrigation_Base";
        }
        /// <summary>
        /// Configuration is loaded before the loop thread starts, because the loop dereferences
        /// pluginConfig on its first pass. The thread is never stopped or joined by this class.
        /// </summary>
        public override int start()
        {
            
            basePath = PlugIn.exeFolder();
            configFileFolder = Path.Combine(basePath, "plugins", "irrigation", "config");
            // defaultConfig goes along as the fallback text. The folder is ensured only after this
            // read.
            pluginConfig = JsonConvert.DeserializeObject<PluginConfig>(PlugIn.loadPluginConfig(configFileFolder, defaultConfig));
            // Ensures the folder exists for the later savePluginConfig calls in updateInfo and
            // getData.
            if (!Directory.Exists(configFileFolder)) Directory.CreateDirectory(configFileFolder);
            
            
            
            fictionalZones = new List<GarvoTix.Component>();
            
            // Because the loop polls once a second, an automatic start can come up to about a
            // second, plus the pass time, after the minute begins.
            Thread auto = new Thread(new ThreadStart(automaticIrrigation));
            auto.Start();

            return (0);
        }
        /// <summary>
        /// Logs whether start produced a configuration, then hands on to startAfterComponentsReady.
        /// </summary>
        public override void EVEcomponentsReady(Object s = null, EventArgs e = null)
        {
            EVEdebug("Irrigation plugin Started", this);
            if (pluginConfig != null)
            {
                EVEdebug("Configuration loaded", this);
            }
            else EVEdebug("Configuration not found", this);
            startAfterComponentsReady();
        }

        public override void addedComponentFromLogic(GarvoTix.Component c)
        {
            
        }

        /// <summary>
        /// Mirrors the IrrigationPluginOnOff switch into pluginStatus, case-insensitively. Values
        /// other than true or false leave the status as it is, but it is still re-saved through
        /// updateInfo.
        /// </summary>
        public override void updateComponentFromLogic(GarvoTix.Component c)
        {         
            
            if (c.uid == "IrrigationPluginOnOff")
            {
                if (c.value.ToString().ToLower() == "true")
                {
                    pluginConfig.pluginStatus = "enabled";
                }
                if (c.value.ToString().ToLower() == "false")
                {
                    pluginConfig.pluginStatus = "disabled";
                }
                // Sends the change through the same path as an editor save. updateInfo then finds
                // the switch already holding the matching value, so it does not write it again and
                // this handler is not re-entered.
                updateInfo(JsonConvert.SerializeObject(pluginConfig));
            }
            
            
        }


        /// <summary>
        /// Endless polling loop started by start. Each pass resolves the optional pump and rain
        /// sensor, starts due zones, and turns the pump off once no timers of this object remain.
        /// </summary>
        public void automaticIrrigation()
        {
            while (true)
            {
                try
                {
                    GarvoTix.Component pressometer = null;
                    // Both uids are looked up again on every pass, so a sensor or pump chosen
                    // through getData takes effect on the next pass.
                    if (pluginConfig.pressometerUid != null && pluginConfig.pressometerUid != "") pressometer = PlugIn.globalComponentList.searchUID(pluginConfig.pressometerUid);

                    GarvoTix.Component rainSensor = null;
                    if (pluginConfig.rainSensorUid != null && pluginConfig.rainSensorUid != "") rainSensor = PlugIn.globalComponentList.searchUID(pluginConfig.rainSensorUid);
                    // Only two sensor readings count as rain: an EVESwitch reading true, or an
                    // EVEByte reading 1. Any other component type or value lets irrigation go
                    // ahead.
                    if (rainSensor != null && rainSensor.value != null)
                    {
                        if (rainSensor.name.Equals("EVESwitch") && rainSensor.value.ToString().ToLower() == "true")
                        {
                            eveBase.debug("Rain sensor active, irrigation not started", null);
                            // While rain is reported, the pass waits a minute instead of a second
                            // and skips the pump shut-off check below, so the pump keeps its
                            // current state until the rain clears.
                            Thread.Sleep(60000);
                            continue;
                        }
                        if (rainSensor.name.Equals("EVEByte") && rainSensor.value.ToString() == "1")
                        {
                            eveBase.debug("Rain sensor active, irrigation not started", null);
                            Thread.Sleep(60000);
                            continue;
                        }
                    }

                    List<ZoneSettings> zonesSettings = pluginConfig.zoneSettings;

                    if (pluginConfig.pluginStatus == "enabled" && pluginConfig.autoMode)
                    {
                        // Read once per pass; a start is due on the first pass that sees a new minute.
                        String time = DateTime.Now.ToString("HH':'mm");
                        String dayNow = DateTime.Now.DayOfWeek.ToString().ToLower();
                        // A zone starts only on the first pass of each minute, so each planned
                        // minute fires at most once even when the loop drifts.
                        bool newMinute = time != lastStartMinute;
                        lastStartMinute = time;
                        foreach (ZoneSettings zoneSettings in zonesSettings)
                        {
                            IrrigationDays days = zoneSettings.irrigationDays;
                            // Today's flag is looked up by name. On a Wednesday, for example,
                            // dayNow is wednesday, which reads the wednesday property.
                            Type type = days.GetType();
                            PropertyInfo prop = type.GetProperty(dayNow);
                            bool needStart = (bool)prop.GetValue(days, null);
                            if (zoneSettings.included && needStart)
                            {
                                String zoneTime = zoneSettings.startAt.Substring(0, 5);
                                // newMinute is computed once per pass, so zones sharing a start
                                // time all start on the same pass. Example: startAt 06:30:00 gives
                                // zoneTime 06:30, which fires on the first pass at 06:30; later
                                // passes in that minute see newMinute as false.
                                if (zoneTime == time && newMinute)
                                {
                                    GarvoTix.Component zone = PlugIn.globalComponentList.searchUID(zoneSettings.uid);
                                    // A zone that is missing, or has no value yet, is skipped.
                                    // Since newMinute is already spent, it is not retried later in
                                    // that minute.
                                    if (zone == null || zone.value == null)
                                    {
                                        continue;
                                    }
                                    int zoneDurationMs;
                                    if (!tryGetDurationMs(zoneSettings.minutes, out zoneDurationMs))
                                    {
                                        continue;
                                    }
                                    // The pump is switched on before the zone, and only when it
                                    // currently reads false.
                                    if (pressometer != null && pressometer.value != null)
                                    {
                                        if (pressometer.value.ToString().ToLower() == "false") pressometer.updateValue("true");
                                    }
                                    // Sets the zone on, then asks for false after the duration,
                                    // passing this object as owner.
                                    // getRunningTimersUidsByComponent(this) and
                                    // stopAllTimers(this) elsewhere work on timers by that same
                                    // owner.
                                    zone.updateValue("true");
                                    zone.updateValue("false", this, zoneDurationMs);
                                    EVEdebug(zone.parameterName + " irrigation started on " + dayNow + " at " + zoneTime + ", time length " + zoneSettings.minutes + " minutes", this);
                                }
                            }
                        }
                    }
                    // Runs on every pass not cut short by rain, whether or not the schedule is
                    // enabled, so the pump also goes off after manual runs end.
                    if (pressometer != null && pressometer.value!=null)
                    {
                        List<String> uids = getRunningTimersUidsByComponent(this);
                        // The pump goes off when no timers of this object remain, or when the only
                        // one left is the pump's own. It is written false even if it already reads
                        // false.
                        if (uids.Count == 0 || (uids.Count == 1 && uids[0] == pluginConfig.pressometerUid)) pressometer.updateValue("false");
                    }
                }

                catch (Exception)
                {
                }
                // Any exception ends the pass silently, and the loop carries on after this
                // one-second wait. A configuration replaced by updateInfo is picked up on the next
                // pass.
                Thread.Sleep(1000);
            }
        }

        //CALLED WHEN CONFIGURATION UPDATED
        //Must be implemented for each plugin object
        override public string updateInfo(String json)
        {
            // The editor JSON replaces the whole configuration except these two uids, which are
            // carried over. Only getData's rainsensor and pressometer actions change them.
            String rainSensorUid = pluginConfig.rainSensorUid;
            String pressometerUid = pluginConfig.pressometerUid;
            // Turns every backslash-quote pair into a plain quote before parsing, so JSON that
            // arrives with escaped quotes still parses. Quotes escaped inside string values are
            // unescaped as well.
            json = json.Replace("\\\"", "\"");
            pluginConfig = JsonConvert.DeserializeObject<PluginConfig>(json);
            // The merged object is saved below, so the file keeps the sensor and pump uids.
            pluginConfig.rainSensorUid = rainSensorUid;
            pluginConfig.pressometerUid = pressometerUid;
            
            // Disabling switches every configured zone and the pump to false, cancels the timers
            // owned by this object, and turns the on/off switch off if it is not already off.
            if (pluginConfig.pluginStatus == "disabled")
            {
                if (pluginConfig.zoneSettings != null)
                {
                    foreach (ZoneSettings zoneSettings in pluginConfig.zoneSettings)
                    {
                        GarvoTix.Component zone = PlugIn.globalComponentList.searchUID(zoneSettings.uid);
                        if (zone == null) continue;
                        zone.updateValue("false");
                    }
                    GarvoTix.Component pressometer = null;
                    if (pluginConfig.pressometerUid != null && pluginConfig.pressometerUid != "") pressometer = PlugIn.globalComponentList.searchUID(pluginConfig.pressometerUid);
                    if (pressometer != null)
                    {
                        pressometer.updateValue("false");
                    }
 
                }
                // Runs even when zoneSettings is null, so pending delayed updates are still
                // cancelled.
                stopAllTimers(this);
                GarvoTix.Component pluginOn = PlugIn.globalComponentList.searchUID("IrrigationPluginOnOff");
                if (pluginOn.value.ToString().ToLower() == "true")
                {
                    pluginOn.updateValue("false");
                }
            }
            else 
            {
                // Any status other than disabled counts as on here. The comparison keeps the
                // switch from being rewritten to the value it already holds.
                GarvoTix.Component pluginOn = PlugIn.globalComponentList.searchUID("IrrigationPluginOnOff");
                if (pluginOn.value.ToString().ToLower() == "false")
                {
                    pluginOn.updateValue("true");
                }
            }
            
            // Saved after the switch is synced, including the carried-over sensor and pump uids.
            PlugIn.savePluginConfig(configFileFolder,JsonConvert.SerializeObject(pluginConfig));
            EVEdebug("New configuration saved", this);
            return "";
        }
        //CALLED EVERY TIME WHEN getConfig from LogicStudio is done
        //Must be implemented for each plugin object

        override public string getInfo()
        {   
            // Returns the saved file text rather than serializing pluginConfig, so the editor sees
            // what was last written to disk.
            return PlugIn.loadPluginConfig(configFileFolder, defaultConfig);
        }

        /// <summary>
        /// Builds a JSON list of uids of this object's running timers, plus every configured zone
        /// whose value reads true, without duplicates. Example: a timer for A and zone B reading
        /// true give {"running":[{"uid":"A"},{"uid":"B"}]}.
        /// </summary>
        public string getManuallyRunningZonesUids()
        {
            StringBuilder builder = new StringBuilder("{\"running\":[");
            bool first = true;
            List<String> uids = getRunningTimersUidsByComponent(this);
            // zoneSettings must be non-null here. An empty list leaves only the timer uids.
            foreach (ZoneSettings zoneSettings in pluginConfig.zoneSettings)
            {
                GarvoTix.Component zone = PlugIn.globalComponentList.searchUID(zoneSettings.uid);
                if (zone == null || zone.value==null)
                {
                    continue;
                }
                if (zone.value.ToString().ToLower() == "true")
                {
                    if (!uids.Contains(zoneSettings.uid)) uids.Add(zoneSettings.uid);
                }
            }
            foreach (String uid in uids)
            {
                // Commas go only between entries; with no uids the result is {"running":[]}.
                if (first) first = false;
                else builder.Append(",");
                builder.Append("{\"uid\":\"" + uid + "\"}");
            }
            builder.Append("]}");
            return builder.ToString();
        }
        /// <summary>
        /// Converts whole minutes to milliseconds for the delayed off-switch. It rejects
        /// non-integers, negatives, and values whose product would overflow int. Example: 15 gives
        /// 900000. The largest accepted value is int.MaxValue / 60000 = 35791, about 24.9 days; 0
        /// is accepted and gives 0.
        /// </summary>
        private static bool tryGetDurationMs(string minutes, out int milliseconds)
        {
            milliseconds = 0;
            int value;
            if (!int.TryParse(minutes, out value) || value < 0 || value > int.MaxValue / 60000) return false;
            milliseconds = value * 60000;
            return true;
        }

        /// <summary>
        /// Parameters arrive URL-escaped as uid|action|minutes, and missing parts become empty
        /// strings. An unknown or absent action matches no case and returns an empty string.
        /// Example: zone7|Start|10 starts zone7 for 600000 ms.
        /// </summary>
        override public String getData(string parameters)
        {
            var parametersPart = Uri.UnescapeDataString(parameters).Split('|');
            String parameter = parametersPart[0];
            String action = parametersPart.Length > 1 ? parametersPart[1].ToLower() : "";
            String minutes = parametersPart.Length > 2 ? parametersPart[2] : "";
            GarvoTix.Component c = null;
            String response = "";
            int durationMs;


            GarvoTix.Component pressometer = null;

            switch (action)
            {
                case "stop":
                    // Stop clears the zone and cancels its timer, then turns the pump off if it is
                    // on and no timers of this object remain apart from the pump's.
                    c  = PlugIn.globalComponentList.searchUID(parameter);
                    if (c == null)
                    {
                        response = "{\"error\":0,\"description\":\"Irrigation_Plugin\",\"uid\":\"" + parameter + "\",\"status\":\"not found\"}";
                        break;
                    }
                    c.updateValue("false");
                    c.stopTimer(this);
                    
                    if (pluginConfig.pressometerUid != null && pluginConfig.pressometerUid != "") pressometer = PlugIn.globalComponentList.searchUID(pluginConfig.pressometerUid);
                    if (pressometer != null && pressometer.value != null)
                    {
                        if (pressometer.value.ToString().ToLower() == "true")
                        {
                            List<String> uids = getRunningTimersUidsByComponent(this);
                            if (uids.Count == 0 || (uids.Count == 1 && uids[0] == pluginConfig.pressometerUid)) pressometer.updateValue("false");
                        }
                    }
                    response = getManuallyRunningZonesUids();
                    break;

                case "start":
                    c = PlugIn.globalComponentList.searchUID(parameter);
                    if (c == null)
                    {
                        response = "{\"error\":0,\"description\":\"Irrigation_Plugin\",\"uid\":\"" + parameter + "\",\"status\":\"not found\"}";
                        break;
                    }
                    
                    // A zone already reading true is left alone, and the response stays empty.
                    if (c.value.ToString().Trim().ToLower() == "true")
                    {
                        EVEdebug(c.parameterName + " irrigation already started for " + minutes + " minutes", this);
                        break;
                    }

                    if (!tryGetDurationMs(minutes, out durationMs))
                    {
                        response = "{\"error\":0,\"description\":\"Irrigation_Plugin\",\"uid\":\"" + parameter + "\",\"status\":\"invalid minutes\"}";
                        break;
                    }
                    
                    // As in the automatic loop, the pump goes on before the zone.
                    if (pluginConfig.pressometerUid != null && pluginConfig.pressometerUid != "") pressometer = PlugIn.globalComponentList.searchUID(pluginConfig.pressometerUid);
                    if (pressometer != null && pressometer.value != null)
                    {
                        if (pressometer.value.ToString().ToLower() == "false") pressometer.updateValue("true");
                    }

                    // Same on-then-delayed-off pair as the automatic loop, but not gated by
                    // pluginStatus, autoMode, included or the rain sensor.
                    c.updateValue("true");
                    c.updateValue("false", this, durationMs);
                    EVEdebug(c.parameterName + " irrigation manually started for " + minutes + " minutes", this);
                    response = getManuallyRunningZonesUids();
                    break;

                case "running":
                    response = getManuallyRunningZonesUids();
                    break;
                // An empty uid skips the lookup and clears the sensor. A non-empty uid must
                // resolve before it is stored, and it is saved to disk at once.
                case "rainsensor":
                    if (parameter != "")
                    {
                        c = PlugIn.globalComponentList.searchUID(parameter);
                        if (c == null)
                        {
                            response = "{\"error\":0,\"description\":\"Irrigation_Plugin\",\"uid\":\"" + parameter + "\",\"status\":\"not found\"}";
                            break;
                        }
                    }
                    pluginConfig.rainSensorUid = parameter;
                    PlugIn.savePluginConfig(configFileFolder, JsonConvert.SerializeObject(pluginConfig));
                    response = "{\"error\":0,\"description\":\"Irrigation_Plugin\",\"uid\":\"" + parameter + "\",\"status\":\"rain sensor saved\"}";
                    break;
                // Same rules as the rain sensor: an empty uid clears the pump, and any other uid
                // must resolve first.
                case "pressometer":
                    if (parameter != "")
                    {
                        c = PlugIn.globalComponentList.searchUID(parameter);
                        if (c == null)
                        {
                            response = "{\"error\":0,\"description\":\"Irrigation_Plugin\",\"uid\":\"" + parameter + "\",\"status\":\"not found\"}";
                            break;
                        }
                    }
                    pluginConfig.pressometerUid = parameter;
                    PlugIn.savePluginConfig(configFileFolder, JsonConvert.SerializeObject(pluginConfig));
                    response = "{\"error\":0,\"description\":\"Irrigation_Plugin\",\"uid\":\"" + parameter + "\",\"status\":\"main pump saved\"}";
                    break;
                // Flush uses the value pair for the component type, compared case-insensitively:
                // true then false for an EVESwitch, 1 then 0 for an EVEByte. Any other type gets
                // no update, only a status naming it as unknown.
                case "flush":
                    c = PlugIn.globalComponentList.searchUID(parameter);
                    if (c == null)
                    {
                        response = "{\"error\":0,\"description\":\"Irrigation_Plugin\",\"uid\":\"" + parameter + "\",\"status\":\"not found\"}";
                        break;
                    }
                    if (!tryGetDurationMs(minutes, out durationMs))
                    {
                        response = "{\"error\":0,\"description\":\"Irrigation_Plugin\",\"uid\":\"" + parameter + "\",\"status\":\"invalid minutes\"}";
                        break;
                    }
                    if (c.name.ToLower() == "eveswitch")
                    {
                        c.updateValue("true");
                        c.updateValue("false", this, durationMs);
                        EVEdebug(c.parameterName + " started flushing for " + minutes + " minutes", this);
                        response = "{\"error\":0,\"description\":\"Irrigation_Plugin\",\"uid\":\"" + parameter + "\",\"status\":\"flushing started\"}";
                    }
                    else if (c.name.ToLower() == "evebyte")
                    {
                        c.updateValue("1");
                        c.updateValue("0", this, durationMs);
                        EVEdebug(c.parameterName + " started flushing for " + minutes + " minutes", this);
                        response = "{\"error\":0,\"description\":\"Irrigation_Plugin\",\"uid\":\"" + parameter + "\",\"status\":\"flushing started\"}";
                    }
                    else
                    {
                        EVEdebug(c.parameterName + " started flushing for " + minutes + " minutes", this);
                        response = "{\"error\":0,\"description\":\"Irrigation_Plugin\",\"uid\":\"" + parameter + "\",\"status\":\""+c.parameterName+" unknown component type\"}";
                    }
                    break;
            }
            return response;
        }
    }
}
