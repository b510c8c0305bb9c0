/*
 * Bridges voice-assistant requests arriving over a data-tunnel component to the plugin's own
 * components, and keeps an on/off switch component in step with a small JSON configuration. start
 * must run first because it sets configFileFolder and loads pluginConfig, which the configuration
 * methods read and overwrite. After components are ready, startAfterComponentsReady builds the
 * room|device lookup from component custom data and subscribes LogicDataTunnel_Change to the
 * tunnel component. Each request from the cloud sender is resolved through that lookup, turned
 * into one or more writes depending on the target component type, and answered with an ack written
 * back to the same tunnel component.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;

using Logic.Components.EVE;
using System.Threading;
using System.Runtime.CompilerServices;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using SQLite;
using System.Dynamic;
using GarvoTix;

namespace Alexa_Plugin
{
    public class Alexa_Base : EVESuperBase
    {
        /// <summary>
        /// Opened in start from plugindb.sqlite inside the config folder; it stays null if opening
        /// throws, since the error is only printed.
        /// </summary>
        public SQLiteAsyncConnection db = null;
        string sqliteDbFile;

        public int parameterID = -1;

        /// <summary>
        /// Shape of the JSON held in the config file; pluginStatus is compared against "disabled"
        /// in updateInfo, and any other value, including null, counts as enabled.
        /// </summary>
        class PluginConfig
        {
            public string configFileVersion = null;
            public string error = null;
            public string description = null;
            public string pluginStatus = null;
        }

        private PluginConfig pluginConfig;
        public bool firstRequest = true;

        /// <summary>
        /// Used as the fallback text whenever the plugin configuration is loaded, both in start and
        /// in getInfo.
        /// </summary>
        private string defaultConfig = "{\"configFileVersion\":\"1.0\",\"error\":0,\"description\":\"Alexa_Plugin\",\"pluginStatus\":\"disabled\"}";
        /// <summary>
        /// Lookup from "room|device" to the component a voice command controls. Both halves are
        /// lower-cased with spaces removed, and hyphens are also removed from the device half,
        /// matching the normalisation applied to incoming requests so the keys compare equal.
        /// </summary>
        private Dictionary<string, EVEParameter> _alexaCmps = new Dictionary<string, EVEParameter>();
        /// <summary>
        /// Guards startAfterComponentsReady so the lookup is built and the tunnel handler attached
        /// at most once, even if that method is called more than once.
        /// </summary>
        private bool alreadyStarted = false;
        private static readonly System.Globalization.NumberFormatInfo DecimalSeparatorFormat = new System.Globalization.NumberFormatInfo() { NumberDecimalSeparator = ".", NumberGroupSeparator = "," };

        public override void setComponentInitVar()
        {
            base.setComponentInitVar();

            // must be defined for the specific plugin
            name = "Alexa_Base";
            company = "JALROVEX";
            originalUID = "Alexa_Base";
        }

        /// <summary>
        /// The config is read before the folder is created, so on a first run the loader works with
        /// a folder that does not exist yet, and defaultConfig is what it has to fall back on. The
        /// method returns 0 whether or not the database connection could be opened.
        /// </summary>
        public override int start()
        {
            basePath = PlugIn.exeFolder();
            configFileFolder = Path.Combine(basePath, "plugins", "Alexa", "config");

            pluginConfig = JsonConvert.DeserializeObject<PluginConfig>(PlugIn.loadPluginConfig(configFileFolder, defaultConfig));

            if (!Directory.Exists(configFileFolder)) Directory.CreateDirectory(configFileFolder);

            sqliteDbFile = Path.Combine(configFileFolder, "plugindb.sqlite");
            try
            {
                // A failure here is printed to the console and swallowed, leaving db null and the
                // rest of start unaffected.
                db = new SQLiteAsyncConnection(sqliteDbFile, false);
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                Console.WriteLine(e.StackTrace);
            }

            return 0;
        }
        /// <summary>
        /// Runs the one-time setup and then only reports whether start produced a configuration;
        /// any exception is printed and not rethrown.
        /// </summary>
        public override void EVEcomponentsReady(object s = null, EventArgs e = null)
        {
            try
            {
                EVEdebug("Alexa plugin Started", this);

                // Repeated calls are harmless because startAfterComponentsReady returns at once
                // after its first run.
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
        /// Only the AlexaOnOff switch is handled. Its value is compared case-insensitively, so
        /// "True", "TRUE" and "true" all enable; any value that is neither true nor false leaves
        /// pluginStatus unchanged but the configuration is still passed to updateInfo and saved.
        /// </summary>
        public override void updateComponentFromLogic(Component c)
        {
            if (c.uid == "AlexaOnOff")
            {
                if (c.value.ToString().ToLower() == "True".ToLower())
                {
                    pluginConfig.pluginStatus = "enabled";
                }
                if (c.value.ToString().ToLower() == "False".ToLower())
                {
                    pluginConfig.pluginStatus = "disabled";
                }
                // Routing through updateInfo persists the change; because the switch already holds
                // the matching value, updateInfo's checks find nothing to write back, so no second
                // change is raised on the switch.
                updateInfo(JsonConvert.SerializeObject(pluginConfig));
            }
        }

        /// <summary>
        /// Accepts configuration JSON, replaces pluginConfig with it, mirrors the status onto the
        /// AlexaOnOff switch and saves the text. Any status other than "disabled" drives the switch
        /// to true. Each branch writes only when the switch holds the opposite value, so an
        /// unchanged status causes no component update. Always returns an empty string.
        /// </summary>
        public override string updateInfo(string json)
        {

            // customdata may contains parameter with double slashes (escape characher)
            json = json.Replace("\\\"", "\"");

            // load new configuration
            pluginConfig = (PluginConfig)JsonConvert.DeserializeObject<PluginConfig>(json);
            // For example pluginStatus "enabled" goes to the else branch and a switch reading
            // "False" is set to "true"; a switch already reading "True" is left alone.
            if (pluginConfig.pluginStatus == "disabled")
            {
                Component cmp = PlugIn.globalComponentList.searchUID("AlexaOnOff");
                if (cmp.value.ToString().ToLower() == "True".ToLower())
                {
                    cmp.updateValue("false");
                }
            }
            else
            {
                Component cmp = PlugIn.globalComponentList.searchUID("AlexaOnOff");
                if (cmp.value.ToString().ToLower() == "False".ToLower())
                {
                    cmp.updateValue("true");
                }
            }



            // The unescaped input text is saved as received, not a re-serialisation of
            // pluginConfig, so fields outside PluginConfig survive in the file.
            PlugIn.savePluginConfig(configFileFolder, json);
            EVEdebug("New configuration saved", this);
            return "";
        }

        /// <summary>
        /// Reads the saved configuration text through the same loader and default as start, rather
        /// than serialising the in-memory pluginConfig.
        /// </summary>
        public override string getInfo()
        {
            return PlugIn.loadPluginConfig(configFileFolder, defaultConfig);
        }

        // components are loaded at start, this function is needed to get the new one after the start
        public override void addedComponentFromLogic(Component c)
        {

        }

        /// <summary>
        /// Builds the voice lookup from every component tied to "ALEXACommand", then hooks the
        /// tunnel component. Must run after the global component list is populated, which is why it
        /// is called from EVEcomponentsReady.
        /// </summary>
        public override void startAfterComponentsReady()
        {
            if (alreadyStarted) return;

            alreadyStarted = true;

            // Check Alexa Input Parameters
            try
            {
                List<Component> tempCmp = PlugIn.globalComponentList.findComponentsForSpecificPlugin("ALEXACommand");
                tempCmp.Reverse();
                foreach (Component c in tempCmp)
                {
                    try
                    {
                        // Components with empty custom data are skipped; a component whose JSON
                        // lacks one of the four name fields throws on the string cast or Replace
                        // and is skipped by the empty catch below, without a log entry.
                        if (c.customData != "")
                        {
                            dynamic cp = JsonConvert.DeserializeObject(c.customData);

                            string placement_en = "";
                            string device_en = "";
                            string placement_de = "";
                            string device_de = "";

                            if ((cp != null))
                            {
                                placement_en = ((string)(cp.placement_en)).Replace(" ", "").ToLower();
                                device_en = ((string)(cp.device_en)).Replace(" ", "").Replace("-", "").ToLower();
                                placement_de = ((string)(cp.placement_de)).Replace(" ", "").ToLower();
                                device_de = ((string)(cp.device_de)).Replace(" ", "").Replace("-", "").ToLower();

                                string room_name = "";
                                string device_name = "";
                                // English names win whenever either English field is non-empty;
                                // the German pair is used only when both English fields are empty.
                                if (!String.IsNullOrEmpty(placement_en) || !String.IsNullOrEmpty(device_en))
                                {
                                    room_name = placement_en;
                                    device_name = device_en;
                                }
                                else if (!String.IsNullOrEmpty(placement_de) || !String.IsNullOrEmpty(device_de))
                                {
                                    room_name = placement_de;
                                    device_name = device_de;
                                }
                                if (String.IsNullOrEmpty(device_name))
                                {
                                    device_name = room_name;
                                }

                                // The value stored is the component whose parameter id is in the
                                // "component" field, not the command component being iterated.
                                if (!_alexaCmps.ContainsKey(room_name + "|" + device_name))
                                    _alexaCmps.Add(room_name + "|" + device_name, searchByParameterId(Convert.ToInt32((string)cp.component)));
                            }
                        }
                    }
                    catch
                    {
                    }
                }
            }
            catch (Exception)
            {
                // Reached only if fetching or reversing the list fails; per-component failures are
                // handled by the inner catch.
                EVEdebug("Error checking input parameters");
            }

            // Retrieve the data tunnel component and listen to incoming data
            EVEInfo dgi = (EVEInfo)PlugIn.globalComponentList.searchUID("EVEInfo999998");
            // Without this component no requests are received, though OnInitComplete is still
            // called.
            if (dgi != null)
            {
                dgi.Change += new Component.ChangingHandler(LogicDataTunnel_Change);
            }

            OnInitComplete();
        }
    
        /// <summary>
        /// Handles each write to the tunnel component. A message is acted on only when it parses,
        /// is a Request, carries an "alexa" parameter and its sender is EVECloudID. The reply is
        /// written back into the same component that raised the change. Any exception in parsing or
        /// handling is swallowed, and then no reply is sent.
        /// </summary>
        void LogicDataTunnel_Change(object sender, ComponentChangeEventArgs ca)
        {
            // Only values written to the tunnel carry requests. Other change types are ignored.
            if (ca._msg.changeType != Component.eChangeType.write) return;

            string receivedData = ((EVEInfo)sender).getValueAsString();
            // Whitespace-only data is ignored as well as empty data.
            if (!string.IsNullOrEmpty(receivedData) && !string.IsNullOrWhiteSpace(receivedData))
            {
                // process the command
                try
                {
                    // EVELogicID is passed as this side's id to the parser.
                    LogicDataTunnelProtocol LogicDataTunnelProtocolReceived = LogicDataTunnelProtocol.ToLogicDataTunnelProtocol(receivedData, LogicDataTunnelProtocol.EVELogicID);
                    LogicDataTunnelProtocol LogicDataTunnelProtocolSend = null;
                    if (LogicDataTunnelProtocolReceived != null)
                    {
                        if (LogicDataTunnelProtocolReceived.command == ELogicDataTunnelCommandType.Request)
                        {
                            Dictionary<string, string> parameters = msUPnPMessage.DecodeMessageParameters(LogicDataTunnelProtocolReceived.parameters);
                            // If the reply written at the end of this handler raises a change here
                            // too, its sender id is EVELogicID, so it does not pass this check.
                            if (parameters.ContainsKey("alexa") && LogicDataTunnelProtocolReceived.senderID == LogicDataTunnelProtocol.EVECloudID)
                            {
                                try
                                {
                                    Dictionary<string, object> alexaParameters = fastJSON.JSON.Parse(parameters["alexa"]) as Dictionary<string, object>;
                                    // All three keys are required; without them no reply is built,
                                    // although the arrival is still logged below.
                                    if (alexaParameters != null && alexaParameters.ContainsKey("roomname") && alexaParameters.ContainsKey("action") && alexaParameters.ContainsKey("device"))
                                    {
                                        bool ack = false;
                                        // The same normalisation as the lookup keys: spaces
                                        // removed and lower-cased for all three, hyphens removed
                                        // only from the device name.
                                        string roomName = alexaParameters["roomname"].ToString().Replace(" ", "").ToLower();
                                        string action = alexaParameters["action"].ToString().Replace(" ", "").ToLower();
                                        string deviceName = alexaParameters["device"].ToString().Replace(" ", "").Replace("-", "").ToLower();
                                        EVEdebug("alexa, room name received --> " + roomName);
                                        EVEdebug("alexa, action received --> " + action);
                                        EVEdebug("alexa, device received --> " + deviceName);

                                        if (String.IsNullOrEmpty(deviceName))
                                        {
                                            deviceName = roomName;
                                        }

                                        // The optional value stays an empty string when absent,
                                        // which makes the numeric parses below fail for Slider and
                                        // sends "" to CustomSignal and CustomText.
                                        string value = "";
                                        if (alexaParameters.ContainsKey("value"))
                                        {
                                            value = alexaParameters["value"].ToString();
                                        }

                                        // parse actions
                                        EVEParameter cmp = null;
                                        
                                        // An unknown room|device pair skips all writes, so the
                                        // reply carries ack "false".
                                        if (_alexaCmps.TryGetValue(roomName + "|" + deviceName, out cmp))
                                        {
                                            EVEdebug("alexa, find components in dictionary");
                                            
                                            // The action is mapped to a list of value codes for
                                            // this component type; each case below reads the list
                                            // differently, either writing every entry in order or
                                            // testing it for codes such as "1".
                                            List<string> actionsValues = ms.Alexa.msUtility.ActionToValue(action, cmp.EVEComponentType);
                                            if (actionsValues != null && actionsValues.Count > 0)
                                            {
                                                switch (cmp.EVEComponentType)
                                                {
                                                    case EVEComponentTypes.PushButton:
                                                        // Every returned value is written in order, so a
                                                        // list with several entries produces several
                                                        // successive presses.
                                                        foreach (string act in actionsValues)
                                                        {
                                                            cmp.updateValue(act);
                                                            ack = true;
                                                            EVEdebug("alexa, set " + act + " to component " + cmp.parameterID);
                                                        }
                                                        break;

                                                    case EVEComponentTypes.Slider:
                                                        // The spoken value is scaled against the "max" field
                                                        // in custom data onto a 0 to 1000 range. Example:
                                                        // max "50" and value "25" give 25 / 50 * 1000 = 500.
                                                        // If either fails to parse, nothing is written and
                                                        // ack stays false.
                                                        if (actionsValues.Contains("1"))
                                                        {
                                                            dynamic ccr = JsonConvert.DeserializeObject(cmp.customData);
                                                            try
                                                            {
                                                                if (ccr != null)
                                                                {
                                                                    float toMax = float.MinValue;
                                                                    float req = float.MinValue;
                                                                    string maxcustom = ccr.max;
                                                                    if (float.TryParse(maxcustom, out toMax) && float.TryParse(value, out req))
                                                                    {
                                                                        // A max of 0 would divide by zero; with float
                                                                        // arithmetic that yields infinity or NaN rather than
                                                                        // an exception.
                                                                        cmp.updateValue(req / toMax * 1000.0F);
                                                                        EVEdebug("alexa, set " + req / toMax * 1000.0F + " to component " + cmp.parameterID);
                                                                        ack = true;
                                                                    }
                                                                }
                                                            }
                                                            catch (Exception)
                                                            {
                                                            }
                                                        }
                                                        break;

                                                    case EVEComponentTypes.CustomSignal:
                                                        if (actionsValues.Contains("1"))
                                                        {
                                                            cmp.updateValue(value);
                                                            EVEdebug("alexa, set " + value + " to component " + cmp.parameterID);
                                                            ack = true;
                                                        }
                                                        break;

                                                    case EVEComponentTypes.CustomText:
                                                        // set
                                                        if (actionsValues.Contains("1"))
                                                        {
                                                            cmp.updateValue(value);
                                                            EVEdebug("alexa, set " + value + " to component " + cmp.parameterID);
                                                            ack = true;
                                                        }
                                                        break;

                                                    case EVEComponentTypes.RadioButton:
                                                        // set to values
                                                        foreach (string act in actionsValues)
                                                        {
                                                            // Each value is written in order with a 100 ms pause
                                                            // after each one, which blocks the thread handling
                                                            // the tunnel change.
                                                            cmp.updateValue(act);
                                                            EVEdebug("alexa, set " + act + " to component " + cmp.parameterID);
                                                            if (actionsValues.Count > 0)
                                                            {
                                                                Thread.Sleep(100);
                                                            }
                                                            ack = true;
                                                        }
                                                        break;

                                                    case EVEComponentTypes.DropDownBox:
                                                        // As with PushButton, each value returned for the
                                                        // action is written in sequence.
                                                        foreach (string item in actionsValues)
                                                        {
                                                            cmp.updateValue(item);
                                                            EVEdebug("alexa, set " + item + " to component " + cmp.parameterID);
                                                            ack = true;
                                                        }
                                                        break;

                                                    case EVEComponentTypes.ListBox:
                                                        foreach (string item in actionsValues)
                                                        {
                                                            cmp.updateValue(item);
                                                            EVEdebug("alexa, set " + item + " to component " + cmp.parameterID);
                                                            ack = true;
                                                        }
                                                        break;

                                                    // Branches are tried in order: a non-numeric value
                                                    // with code "1" is a colour name, a numeric value
                                                    // with "1" or "2" is a brightness percentage, then
                                                    // "3" is on and "4" is off. A numeric value with
                                                    // only code "1" therefore goes to the percentage
                                                    // branch.
                                                    case EVEComponentTypes.Colour:
                                                        float tryVal = float.MinValue;
                                                        if (actionsValues.Contains("1") && !float.TryParse(value, out tryVal))
                                                        {
                                                            // color
                                                            string resultColor = ms.Alexa.msUtility.ColorNameToHex(value.Replace(" ", ""));
                                                            uint val = cmp.getValueAsUInt();
                                                            // Reverses the byte order of the stored value before
                                                            // building the colour. Example: 0x11223344 becomes
                                                            // 0x44332211, which is then formatted as the eight
                                                            // hex digits "44332211".
                                                            uint val2 = ((((val >> 24) & 0xFF) << 0) | (((val >> 16) & 0xFF) << 8) | (((val >> 8) & 0xFF) << 16) | (((val >> 0) & 0xFF) << 24));
                                                            // "FF" is appended so the named colour's hex matches
                                                            // the eight-digit form used for the current value.
                                                            HSBColor a = new HSBColor(new msColor(resultColor + "FF"));
                                                            HSBColor curHSB = new HSBColor(new msColor(val2.ToString("X8")));
                                                            // The current brightness is carried over to the new
                                                            // colour; when it is 0 it is raised to 1.0 so the
                                                            // new colour is not applied at zero brightness.
                                                            if (curHSB.b == 0)
                                                            {
                                                                curHSB.b = 1.0F;
                                                            }
                                                            a.b = curHSB.b;
                                                            resultColor = a.ToColor().ToHexColor();
                                                            // ack stays false if the colour conversion yields an
                                                            // empty hex string.
                                                            if (!String.IsNullOrEmpty(resultColor))
                                                            {
                                                                cmp.updateValue(ms.Alexa.msUtility.HexColorToEVEColor(resultColor, false));
                                                                EVEdebug("alexa, set " + ms.Alexa.msUtility.HexColorToEVEColor(resultColor, false) + " to component " + cmp.parameterID);
                                                                ack = true;
                                                            }
                                                        }
                                                        else if ((actionsValues.Contains("2") || actionsValues.Contains("1")) && float.TryParse(value, out tryVal))
                                                        {
                                                            // percentage
                                                            uint val = cmp.getValueAsUInt();
                                                            uint val2 = ((((val >> 24) & 0xFF) << 0) | (((val >> 16) & 0xFF) << 8) | (((val >> 8) & 0xFF) << 16) | (((val >> 0) & 0xFF) << 24));
                                                            msColor b = new msColor(val2.ToString("X8"));
                                                            HSBColor a = new HSBColor(b);
                                                            // The number is read as a percentage. Example: value
                                                            // "40" sets brightness 0.4 while hue and saturation
                                                            // keep their current values.
                                                            a.b = tryVal / 100;
                                                            msColor newColor = a.ToColor();
                                                            string res = ms.Alexa.msUtility.HexColorToEVEColor(newColor.ToHexColor(), false);
                                                            cmp.updateValue(res);
                                                            EVEdebug("alexa, set " + res + " to component " + cmp.parameterID);
                                                            ack = true;
                                                        }
                                                        else if (actionsValues.Contains("3"))
                                                        {
                                                            // on
                                                            bool notDone = false;
                                                            try
                                                            {
                                                                dynamic ccr = JsonConvert.DeserializeObject(cmp.customData);
                                                                // The custom data may name a separate switch
                                                                // component by parameter id under "switch"; that
                                                                // component is set to 1 instead of changing the
                                                                // colour.
                                                                string switch_cmd = ccr.@switch;
                                                                int switch_cmd_compID = -1;
                                                                if (int.TryParse(switch_cmd, out switch_cmd_compID))
                                                                {
                                                                    Component temp = searchByParameterId(switch_cmd_compID);
                                                                    if (temp != null)
                                                                    {
                                                                        temp.updateValue(1);
                                                                        notDone = true;
                                                                        ack = true;
                                                                    }
                                                                }
                                                            }
                                                            catch (Exception)
                                                            {
                                                            }

                                                            // Reached when there is no usable "switch" id, the
                                                            // component is not found, or the custom data fails
                                                            // to parse; full brightness 1.0 is then written to
                                                            // the colour component itself.
                                                            if (!notDone)
                                                            {
                                                                var val = cmp.getValueAsUInt();
                                                                var val2 = ((((val >> 24) & 0xFF) << 0) | (((val >> 16) & 0xFF) << 8) | (((val >> 8) & 0xFF) << 16) | (((val >> 0) & 0xFF) << 24));
                                                                msColor b = new msColor(val2.ToString("X8"));
                                                                HSBColor a = new HSBColor(b);
                                                                a.b = 1.0F;
                                                                msColor newColor = a.ToColor();
                                                                string res = ms.Alexa.msUtility.HexColorToEVEColor(newColor.ToHexColor(), false);
                                                                cmp.updateValue(res);
                                                                EVEdebug("alexa, set " + res + " to component " + cmp.parameterID);
                                                                ack = true;
                                                            }
                                                        }
                                                        else if (actionsValues.Contains("4"))
                                                        {
                                                            // off
                                                            bool notDone = false;
                                                            try
                                                            {
                                                                dynamic ccr = JsonConvert.DeserializeObject(cmp.customData);
                                                                // Same lookup as the on branch; a linked switch
                                                                // component is set to 0.
                                                                string switch_cmd = ccr.@switch;
                                                                int switch_cmd_compID = -1;
                                                                if (int.TryParse(switch_cmd, out switch_cmd_compID))
                                                                {
                                                                    Component temp = searchByParameterId(switch_cmd_compID);
                                                                    if (temp != null)
                                                                    {
                                                                        temp.updateValue(0);
                                                                        notDone = true;
                                                                        ack = true;
                                                                    }
                                                                }
                                                            }
                                                            catch (Exception)
                                                            {
                                                            }

                                                            // Without a linked switch, brightness 0.0 is written
                                                            // to the colour itself, keeping hue and saturation
                                                            // in the stored value.
                                                            if (!notDone)
                                                            {
                                                                var val = cmp.getValueAsUInt();
                                                                var val2 = ((((val >> 24) & 0xFF) << 0) | (((val >> 16) & 0xFF) << 8) | (((val >> 8) & 0xFF) << 16) | (((val >> 0) & 0xFF) << 24));
                                                                msColor b = new msColor(val2.ToString("X8"));
                                                                HSBColor a = new HSBColor(b);
                                                                a.b = 0.0F;
                                                                msColor newColor = a.ToColor();
                                                                string res = ms.Alexa.msUtility.HexColorToEVEColor(newColor.ToHexColor(), false);
                                                                cmp.updateValue(res);
                                                                EVEdebug("alexa, set " + res + " to component " + cmp.parameterID);
                                                                ack = true;
                                                            }
                                                        }
                                                        break;
                                                }
                                            }
                                        }

                                        // The reply carries a single "ack" entry, "true" when at
                                        // least one write was made and "false" otherwise.
                                        Dictionary<string, string> replyParameters = new Dictionary<string, string>();
                                        replyParameters.Add("ack", ack.ToString().ToLower());
                                        // The reply swaps the ids, sent from EVELogicID to
                                        // EVECloudID, and reuses the request's componentReference.
                                        LogicDataTunnelProtocolSend = new LogicDataTunnelProtocol(ELogicDataTunnelPluginType.Alexa, ELogicDataTunnelCommandType.Response, LogicDataTunnelProtocol.EVELogicID, LogicDataTunnelProtocol.EVECloudID, LogicDataTunnelProtocolReceived.componentReference, replyParameters);
                                    }

                                    // Logged for every request carrying an "alexa" parameter from
                                    // the cloud sender, including ones rejected for missing keys.
                                    Console.WriteLine("ALEXA MESSAGE ARRIVED !!!");
                                }
                                catch (Exception ex)
                                {
                                    // A JSON parse failure or an error in a component write is
                                    // printed here and leaves LogicDataTunnelProtocolSend null, so
                                    // no reply is sent.
                                    Console.WriteLine(ex.Message);
                                }
                            }
                        }



                        // Requests that did not pass the checks above, or that failed during
                        // handling, get no reply at all.
                        if (LogicDataTunnelProtocolSend != null)
                        {
                            ((EVEInfo)sender).updateValue(LogicDataTunnelProtocolSend.ToString());
                        }
                    }
                }
                catch (Exception)
                {
                }
            }

        }
    }
}
