/*
 * Turns configured "goto" components into rules. When a trigger parameter's value meets a rule's
 * condition, the rule broadcasts an x/y target and a user list through a shared info component
 * that serves as a data tunnel. start loads the plugin configuration and opens a SQLite
 * connection. startAfterComponentsReady then parses each component's JSON custom data into
 * goToList, subscribes to the trigger parameters and, when any rule exists, to the tunnel. Trigger
 * changes add or remove entries in goToAnimationList keyed by trigger ID, and a timer cycles
 * through those entries; positions that listed users report through the tunnel are kept per sender
 * and resent once no entries remain.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Diagnostics;

using GarvoTix;
using Logic.Components;
using Logic.Components.EVE;
using EVE;

using Timer = System.Timers.Timer;
using ElapsedEventArgs = System.Timers.ElapsedEventArgs;
using ElapsedEventHandler = System.Timers.ElapsedEventHandler;
using Newtonsoft.Json;

namespace Goto_Plugin
{
    public class Goto_Base : EVESuperBase
    {
        /// <summary>
        /// Shape of the JSON configuration read from and written to the config folder; only
        /// pluginStatus is read or changed by the code here.
        /// </summary>
        private class PluginConfig
        {
            public string configFileVersion = null;
            public string error = null;
            public string description = null;
            public string pluginStatus = null;
        }

        public int parameterID = -1;
        public bool firstRequest = true;

        /// <summary>
        /// Rules built once in startAfterComponentsReady; the trigger handler and the tunnel
        /// handler both read them.
        /// </summary>
        private List<msGotoModel> goToList = new List<msGotoModel>();
        /// <summary>
        /// A list of pairs rather than a dictionary, so insertion order decides the cycling order;
        /// the trigger handler removes any pair with the same trigger ID before adding, so each
        /// trigger ID has at most one entry.
        /// </summary>
        private List<KeyValuePair<string, msGotoAnimationModel>> goToAnimationList = new List<KeyValuePair<string, msGotoAnimationModel>>();
        /// <summary>
        /// Keyed by the tunnel message's senderID, holding a two-element array of x then y; a newer
        /// valid report replaces the older one.
        /// </summary>
        private Dictionary<string, int[]> usersLastPosition = new Dictionary<string, int[]>();
        private Timer viewerTimer = null;
        /// <summary>
        /// Index into goToAnimationList of the next entry the timer sends; it is wrapped back to 0
        /// whenever it reaches Count.
        /// </summary>
        private int viewerIndex = 0;
        /// <summary>
        /// Stays null unless at least one rule was built. Incoming values are parsed in
        /// LogicDataTunnel_Change, and SendMessage writes outgoing broadcasts into it.
        /// </summary>
        private EVEInfo logicDataTunnel = null;

        /// <summary>
        /// Passed to the integer ToString calls in SendMessage so the coordinate text comes from
        /// this fixed format rather than the thread's current culture.
        /// </summary>
        static readonly System.Globalization.NumberFormatInfo DecimalSeparatorFormat = new System.Globalization.NumberFormatInfo() { NumberDecimalSeparator = ".", NumberGroupSeparator = "," };

        public SQLite.SQLiteAsyncConnection db;
        private string sqliteDbFile;
        /// <summary>
        /// Passed to PlugIn.loadPluginConfig together with the config folder in start and getInfo;
        /// it describes the plugin with status "disabled".
        /// </summary>
        private string defaultConfig = "{\"configFileVersion\":\"1.0\",\"error\":0,\"description\":\"Goto_Plugin\",\"pluginStatus\":\"disabled\"}";
        private PluginConfig pluginConfig;
        /// <summary>
        /// Guards startAfterComponentsReady so rules are built and trigger handlers subscribed only
        /// once, even if it is reached more than once.
        /// </summary>
        private bool alreadyStarted = false;

        public override void setComponentInitVar()
        {
            // The base call runs first so the identity fields below override whatever it sets.
            base.setComponentInitVar();

            //default component vars
            name = "Goto_Base";
            company = "JALROVEX";
            originalUID = "Goto_Base";
        }

        public override int start()
        {
            basePath = PlugIn.exeFolder();
            configFileFolder = Path.Combine(basePath, "plugins", "Goto", "config");

            // The configuration is read before the folder-existence check below, so the loader
            // gets the folder path whether or not it exists yet.
            pluginConfig = JsonConvert.DeserializeObject<PluginConfig>(PlugIn.loadPluginConfig(configFileFolder, defaultConfig));
            // The folder must exist before the SQLite file inside it is opened.
            if (!Directory.Exists(configFileFolder)) Directory.CreateDirectory(configFileFolder);
            sqliteDbFile = Path.Combine(configFileFolder, "plugindb.sqlite");
            try
            {
                // A failed open is only printed to the console; db then stays null and start still
                // returns 0.
                db = new SQLite.SQLiteAsyncConnection(sqliteDbFile);
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                Console.WriteLine(e.StackTrace);
            }
            return 0;
        }

        public override void EVEcomponentsReady(object s = null, EventArgs e = null)
        {
            try
            {
                // startAfterComponentsReady is guarded by alreadyStarted, so calling it here has
                // no effect if it has already run.
                EVEdebug("Goto plugin Started", this);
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

        public override void updateComponentFromLogic(Component c)
        {
            // Only the GotoOnOff component is handled. Its value is compared case-insensitively
            // with "true" and "false", and any other value leaves the status as it was, although
            // the configuration is still saved.
            if (c.uid == "GotoOnOff")
            {
                if (c.value.ToString().ToLower() == "true")
                {
                    pluginConfig.pluginStatus = "enabled";
                }
                if (c.value.ToString().ToLower() == "false")
                {
                    pluginConfig.pluginStatus = "disabled";
                }
                // The configuration is saved through updateInfo. There the status already matches
                // the component, so it does not call updateValue back. For example, a value of
                // "True" sets "enabled", and updateInfo finds the component is not "false".
                updateInfo(JsonConvert.SerializeObject(pluginConfig));
            }
        }

        public override string updateInfo(string json)
        {
            // Turns escaped quotes into plain ones so escaped JSON can be parsed. For example,
            // {\"pluginStatus\":\"enabled\"} becomes {"pluginStatus":"enabled"}.
            json = json.Replace(@"\""", "\"");
            pluginConfig = JsonConvert.DeserializeObject<PluginConfig>(json);

            // Only the exact string "disabled" counts as disabled; any other status, including
            // null, takes the enable branch.
            if (pluginConfig.pluginStatus == "disabled")
            {
                Component enabledCustomComponent = PlugIn.globalComponentList.searchUID("GotoOnOff");
                // updateValue is called only when the component disagrees with the new status, so
                // a matching component is left untouched.
                if (enabledCustomComponent.value.ToString().ToLower() == "true")
                {
                    enabledCustomComponent.updateValue("false");
                }
            }
            else
            {
                Component enabledCustomComponent = PlugIn.globalComponentList.searchUID("GotoOnOff");
                if (enabledCustomComponent.value.ToString().ToLower() == "false")
                {
                    enabledCustomComponent.updateValue("true");
                }
            }
            // Writes the unescaped string as received rather than a re-serialization of
            // pluginConfig, so extra fields in it are kept on disk.
            PlugIn.savePluginConfig(configFileFolder, json);
            EVEdebug("New configuration saved", this);
            return "";
        }

        public override string getInfo()
        {
            // Reads from disk on each call instead of returning the in-memory pluginConfig.
            return PlugIn.loadPluginConfig(configFileFolder, defaultConfig);
        }


        public override void addedComponentFromLogic(GarvoTix.Component c)
        {
        }

        public override void startAfterComponentsReady()
        {
            if (alreadyStarted)
                return;
            alreadyStarted = true;

            try
            {
                List<Component> ComponentsGotoArray = GarvoTix.PlugIn.globalComponentList.findComponentsForSpecificPlugin("goto");
                // Reversed, so goToList holds the rules in the opposite order to the one
                // findComponentsForSpecificPlugin returns.
                ComponentsGotoArray.Reverse();
                System.Collections.IList parameters = ComponentsGotoArray;
                msGotoModel newModelGotoPluginData;

                int indexKeepBuilding = 0;
                while (indexKeepBuilding < parameters.Count)
                {   
                    string componentData = ((GarvoTix.Component)parameters[indexKeepBuilding]).customData;
                    string configValue = componentData;
                    try
                    {
                        // Each component's customData is parsed on its own, and any failure for
                        // one component only skips that component; a null parse result also skips
                        // it.
                        dynamic jsonDeserialized = JsonConvert.DeserializeObject<dynamic>(configValue);
                        if (jsonDeserialized != null)
                        {
                            string tabItemId = "";
                            string subTabItemId = "";
                            string users = "";
                            string triggersComponentID = "";
                            string condition = "";
                            string checkValue = "";
                            string viewTime = "";
                            List<string> usersList = new List<string>();
                            EVEParameter evaluadorTriggerParameter = null;

                            // Each field is read in its own try block, so a missing or non-string
                            // field leaves just that value as "" instead of dropping the others.
                            try 
                            { 
                                tabItemId = jsonDeserialized["menu_item_id"];
                            }
                            catch
                            {
                            }

                            try 
                            { 
                                subTabItemId = jsonDeserialized["tab_item_id"];
                            }
                            catch
                            {
                            }

                            try
                            {
                                // "users" is a JSON string that itself holds an array and is
                                // parsed a second time with fastJSON. For example, ["a","b"]
                                // yields a and b. A parse that is not a list, or a non-string
                                // element, throws and leaves usersList empty.
                                users = jsonDeserialized["users"];

                                try
                                {
                                    List<object> usersListObj = fastJSON.JSON.Parse(users) as List<object>;
                                    foreach (string user in usersListObj)
                                    {
                                        usersList.Add(user);
                                    }
                                }
                                catch
                                {
                                    usersList = new List<string>();
                                }
                            }
                            catch
                            {
                            }

                            try
                            {
                                triggersComponentID = jsonDeserialized["triggerComponent"];
                                // A trigger ID of "none", in any case, or an empty one gets no
                                // subscription; otherwise the matching parameter's Change event is
                                // wired to _triggersComponent_Change as soon as it is found.
                                if (!string.IsNullOrEmpty(triggersComponentID) && triggersComponentID.ToLower() != "none")
                                {
                                    evaluadorTriggerParameter = EVESuperBase.searchByParameterId(triggersComponentID);
                                    if (evaluadorTriggerParameter != null)
                                    {
                                        evaluadorTriggerParameter.Change += this._triggersComponent_Change;
                                    }
                                }
                            }
                            catch
                            {
                            }

                            try
                            {
                                condition = jsonDeserialized["condition"];
                            }
                            catch
                            {
                            }

                            try
                            {
                                checkValue = jsonDeserialized["checkValue"];
                            }
                            catch
                            {
                            }

                            try
                            {
                                viewTime = jsonDeserialized["viewtime"];
                            }
                            catch
                            {
                            }

                            // A rule is kept only when all seven fields are non-empty. The raw
                            // users string is checked here, so a rule can still have an empty
                            // parsed usersList.
                            if (!string.IsNullOrEmpty(tabItemId) &&
                                !string.IsNullOrEmpty(subTabItemId) &&
                                !string.IsNullOrEmpty(users) &&
                                !string.IsNullOrEmpty(triggersComponentID) &&
                                !string.IsNullOrEmpty(condition) &&
                                !string.IsNullOrEmpty(checkValue) &&
                                !string.IsNullOrEmpty(viewTime)
                               )
                            {
                                newModelGotoPluginData = new msGotoModel
                                {
                                    Primary_tab_id = tabItemId,
                                    Secondary_tab_id = subTabItemId,
                                    Users = usersList,
                                    TriggersComponentID = triggersComponentID,
                                    Condition = condition,
                                    CheckValue = checkValue,
                                    Viewtime = viewTime
                                };

                                goToList.Add(newModelGotoPluginData);
                            }
                        }
                    }
                    catch
                    {
                    }
                    indexKeepBuilding++;
                }
            }
            catch (Exception)
            {
                EVEdebug("Error checking input parameters", null);
            }

            // The tunnel is subscribed to only when there are rules, but OnInitComplete is called
            // in every case.
            if (goToList.Count > 0)
            {
                logicDataTunnel = (GarvoTix.PlugIn.globalComponentList.searchUID("EVEInfo999998") as EVEInfo);
                logicDataTunnel.Change += this.LogicDataTunnel_Change;
            }
            OnInitComplete();
        }

        private void LogicDataTunnel_Change(object sender, ComponentChangeEventArgs ca)
        {
            // The tunnel's current value is parsed as a protocol message addressed to EVELogicID;
            // a null result means it is ignored.
            LogicDataTunnelProtocol logicDataTunnelReceived = LogicDataTunnelProtocol.ToLogicDataTunnelProtocol(logicDataTunnel.getValueAsString(), LogicDataTunnelProtocol.EVELogicID);

            if (logicDataTunnelReceived != null)
            {
                if (logicDataTunnelReceived.parameters != null &&
                    logicDataTunnelReceived.parameters.Count > 0 &&
                    logicDataTunnelReceived.parameters.ContainsKey("actualPosition") &&
                    logicDataTunnelReceived.parameters.ContainsKey("user")
                    )
                {
                    // Both values arrive base64-encoded and are decoded before use.
                    string actualPosition = LogicDataTunnelProtocol.DecodeBase64(logicDataTunnelReceived.parameters["actualPosition"]);
                    string user = LogicDataTunnelProtocol.DecodeBase64(logicDataTunnelReceived.parameters["user"]);
                    bool isForMyPlugin = false;

                    // The message is used only when its user appears in the user list of at least
                    // one rule.
                    foreach (msGotoModel gotoModel in goToList)
                    {
                        foreach (string goToUser in gotoModel.Users)
                        {
                            if (goToUser == user)
                            {
                                isForMyPlugin = true;
                                break;
                            }
                        }
                        if (isForMyPlugin)
                        {
                            break;
                        }
                    }

                    if (!string.IsNullOrEmpty(actualPosition) & isForMyPlugin)
                    {
                        try
                        {
                            int x = -1;
                            int y = -1;

                            // actualPosition is a JSON array of two numbers. For example, [120,45]
                            // gives x 120 and y 45, stored under the sender ID. A failed TryParse
                            // leaves 0, so [0,45] or a non-numeric element is not stored.
                            List<object> jsonConverted = fastJSON.JSON.Parse(actualPosition) as List<object>;
                            if (jsonConverted != null && jsonConverted.Count == 2)
                            {
                                int.TryParse(jsonConverted[0].ToString(), out x);
                                int.TryParse(jsonConverted[1].ToString(), out y);

                                if (x > 0 && y > 0)
                                {
                                    // Removing then adding replaces the sender's previous
                                    // position.
                                    if (usersLastPosition.ContainsKey(logicDataTunnelReceived.senderID))
                                    {
                                        usersLastPosition.Remove(logicDataTunnelReceived.senderID);
                                    }

                                    usersLastPosition.Add(logicDataTunnelReceived.senderID, new int[] { x, y });
                                }
                            }
                        }
                        catch
                        {
                        }
                    }
                }
            }
        }

        private void _triggersComponent_Change(object sender, ComponentChangeEventArgs ca)
        {
            // The sender is the parameter whose Change event was subscribed in
            // startAfterComponentsReady; every rule bound to its ID is re-evaluated against its
            // current value.
            EVEParameter evaluadorParameter = (EVEParameter)(sender);
            foreach (msGotoModel gotoModel in goToList)
            {
                if (gotoModel.TriggersComponentID == evaluadorParameter.parameterID.ToString())
                {
                    // checkCondition decides whether the rule's entry is shown; a true result
                    // replaces the entry and restarts the viewer, and a false result only removes
                    // it.
                    if (gotoModel.checkCondition(evaluadorParameter.getValueAsString()))
                    {
                        //remove prev value
                        foreach (KeyValuePair<string, msGotoAnimationModel> keyValuePair in goToAnimationList)
                        {
                            if (keyValuePair.Key == gotoModel.TriggersComponentID)
                            {
                                // The break right after Remove stops the foreach before it moves
                                // on over the modified list.
                                goToAnimationList.Remove(keyValuePair);
                                break;
                            }
                        }

                        //add new value
                        int tabId = -1;
                        int subTabId = -1;
                        double sleepTime = -1;
                        bool success = false;

                        // All three values must parse. If any fails, the entry removed above is
                        // not re-added. A Viewtime of "2.5" gives 2.5 seconds, later 2500 ms.
                        success = int.TryParse(gotoModel.Primary_tab_id, out tabId);
                        success &= int.TryParse(gotoModel.Secondary_tab_id, out subTabId);
                        success &= double.TryParse(gotoModel.Viewtime, out sleepTime);

                        if (success)
                        {
                            goToAnimationList.Add(new KeyValuePair<string, msGotoAnimationModel>(gotoModel.TriggersComponentID, new msGotoAnimationModel(tabId, subTabId, sleepTime, gotoModel.Users)));
                            // Restarting the viewer sends the newly added entry at once instead of
                            // waiting for the current tick.
                            StartViewer();
                        }

                    }
                    else
                    {
                        //remove prev value
                        foreach (KeyValuePair<string, msGotoAnimationModel> keyValuePair in goToAnimationList)
                        {
                            // With the condition false the entry is only dropped; the running
                            // timer skips it on its next tick or, once the list is empty, falls
                            // back to the stored positions.
                            if (keyValuePair.Key == gotoModel.TriggersComponentID)
                            {
                                goToAnimationList.Remove(keyValuePair);
                                break;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Replaces any running timer with a new one, immediately sends the most recently added
        /// entry, and sets the first interval from that entry's view time.
        /// </summary>
        private void StartViewer()
        {
            if (viewerTimer != null)
            {
                viewerTimer.Stop();
                viewerTimer.Dispose();
                viewerTimer = null;
            }
            viewerTimer = new Timer();

            //Check viewerIndex value
            if (goToAnimationList.Count <= viewerIndex)
            {
                // Clamps a stale index to the last entry. For example, with 3 entries and
                // viewerIndex 5 it becomes 2.
                viewerIndex = goToAnimationList.Count - 1;
            }

            SendMessage(goToAnimationList.Last().Value.x, goToAnimationList.Last().Value.y, goToAnimationList.Last().Value.users);

            // sleepTime is in seconds while Timer.Interval is in milliseconds.
            viewerTimer.Interval = (goToAnimationList.Last().Value.sleepTime * 1000);

            viewerTimer.Elapsed += new ElapsedEventHandler(ViewerTimer_Elapsed);
            viewerTimer.Start();
        }

        /// <summary>
        /// Sends one entry per tick, or the stored last positions once all entries have been
        /// removed.
        /// </summary>
        private void ViewerTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            if (goToAnimationList.Count == 0)
            {
                if (viewerTimer != null)
                {
                    viewerTimer.Stop();
                    viewerTimer.Dispose();
                    viewerTimer = null;
                }
                // The replacement timer is neither started nor given a handler here, so ticking
                // stops until StartViewer runs again.
                viewerTimer = new Timer();

                //Send stay on Last position
                if (usersLastPosition.Count > 0)
                {
                    foreach (KeyValuePair<string, int[]> usersLastPositionPair in usersLastPosition)
                    {
                        // Each stored position is sent to the user list of the first rule.
                        if (usersLastPositionPair.Value.Length == 2 && goToList != null && goToList[0].Users.Count > 0)
                        {
                            SendMessage(usersLastPositionPair.Value[0], usersLastPositionPair.Value[1], goToList[0].Users);
                        }
                    }
                }
            }
            else
            {
                // Entries may have been removed since the last tick, so the index is wrapped
                // before it is used.
                if (!(viewerIndex < goToAnimationList.Count))
                {
                    viewerIndex = 0;
                }

                try
                {
                    SendMessage(goToAnimationList.ElementAt(viewerIndex).Value.x, goToAnimationList.ElementAt(viewerIndex).Value.y, goToAnimationList.ElementAt(viewerIndex).Value.users);
                }
                catch
                {
                }

                // The index advances and wraps, and the interval is then taken from the entry that
                // the next tick will send. For example, with A at 2 s and B at 5 s and index 0, A
                // is sent, index becomes 1, the next tick comes in 5000 ms and sends B, then the
                // index wraps to 0 and 2000 ms is used.
                viewerIndex++;

                if (!(viewerIndex < goToAnimationList.Count))
                {
                    viewerIndex = 0;
                }

                if (viewerTimer != null)
                {
                    // Stop and Start restart the countdown with the new interval.
                    viewerTimer.Stop();
                    viewerTimer.Interval = (goToAnimationList.ElementAt(viewerIndex).Value.sleepTime * 1000);
                    viewerTimer.Start();
                }
            }
        }

        /// <summary>
        /// Builds the response JSON by string concatenation. With x 120, y 45 and users a and b it
        /// yields {"x":"120","y":"45","users":["a","b"]}, with the coordinates as quoted strings.
        /// </summary>
        private void SendMessage(int x, int y, List<string> users)
        {
            string usersJson = "[";
            foreach (string user in users)
            {
                usersJson += @"""" + user + @""",";
            }
            // The trailing comma is trimmed only when at least one user was added, so an empty
            // list becomes "[]".
            if (users.Count > 0)
            {
                usersJson = usersJson.Substring(0, usersJson.Length - 1);
            }
            usersJson += "]";

            string response = @"{""x"":""" + x.ToString(DecimalSeparatorFormat) + @""",""y"":""" + y.ToString(DecimalSeparatorFormat) + @""",""users"":" + usersJson + "}";
            Dictionary<string, string> parameterData = new Dictionary<string, string>();
            parameterData.Add("response", response);

            // Wrapped as a GoTo-plugin message from EVELogicID to the broadcast ID under the name
            // "EVEBroadcastMessage", with the JSON stored in the "response" parameter.
            LogicDataTunnelProtocol logicDataTunnelSearchSubCatalogsResponse = new LogicDataTunnelProtocol(ELogicDataTunnelPluginType.GoTo,
                                                                                                    ELogicDataTunnelCommandType.Unknown,
                                                                                                    LogicDataTunnelProtocol.EVELogicID,
                                                                                                    LogicDataTunnelProtocol.EVEBroadcastID,
                                                                                                    "EVEBroadcastMessage",
                                                                                                    parameterData);
            // The outgoing message is delivered by writing its text into the tunnel component's
            // value.
            logicDataTunnel.updateValue(logicDataTunnelSearchSubCatalogsResponse.ToString());
        }
    }
}
