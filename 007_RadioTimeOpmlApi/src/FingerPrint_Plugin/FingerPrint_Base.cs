/*
 * Sets up and runs fingerprint servers for the host's components. start() loads the plugin config
 * and opens a SQLite database in the config folder. Once components are ready,
 * startAfterComponentsReady builds one msFingerPrintServer per "Callerio" component from its JSON
 * customData, hands each the shared database and registers enrol and delete forms with Form_Base.
 * Form messages go back to clients through the logic data tunnel component, and a server's
 * scenario request pulses that scenario's input parameter. start() has to run first, because the
 * database and the config folder path are set there.
 */
using fastJSON;
using Form_Plugin;
using GarvoTix;
using Logic.Components.EVE;
using Newtonsoft.Json;
using SQLite;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;

namespace FingerPrint_Plugin
{
	/// <summary>
	/// Plugin component for fingerprint servers. Wires each "Callerio" component to a server, its enrol
	/// and delete forms, and scenario pulses.
	/// </summary>
	public class FingerPrint_Base : EVESuperBase
	{
        /// <summary>
        /// Parses or formats numbers with "." as the decimal separator and "," as the group
        /// separator, whatever the machine culture.
        /// </summary>
        private static readonly NumberFormatInfo DecimalSeparatorFormat = new NumberFormatInfo { NumberDecimalSeparator = ".", NumberGroupSeparator = "," };

        /// <summary>
        /// Opened in start() and shared by every server built in startAfterComponentsReady; it
        /// stays null if opening fails, and then table creation is skipped.
        /// </summary>
        public SQLiteAsyncConnection db;

        string sqliteDbFile;

        /// <summary>
        /// Shape of the saved JSON config; pluginStatus is the field read and written here, as
        /// "enabled" or "disabled".
        /// </summary>
        class PluginConfig

        {
            public string configFileVersion = null;
            public string error = null;
            public string description = null;
            public string pluginStatus = null;
        }

        private EVEInfo logicDataTunnel = null;

        private PluginConfig pluginConfig;

        /// <summary>
        /// Fallback text handed to PlugIn.loadPluginConfig, which both start() and getInfo() call.
        /// </summary>
        private string defaultConfig = "{\"configFileVersion\":\"1.0\",\"error\":0,\"description\":\"FingerPrint_Plugin\",\"pluginStatus\":\"disabled\"}";

        public int parameterID = -1;

        public bool firstRequest = true;

        /// <summary>
        /// Set on the first pass of startAfterComponentsReady so servers and form subscriptions are
        /// built only once, even if the method is called again.
        /// </summary>
        private bool alreadyStarted = false;

        /// <summary>
        /// Gets each server's uuid in build order, before that server is constructed.
        /// </summary>
        private List<string> uuids = new List<string>();



        public override void setComponentInitVar()
        {
            base.setComponentInitVar();
            name = "FingerPrint_Base";
            company = "JALROVEX";
            originalUID = "FingerPrint_Base";
        }

        public override int start()
        {
            basePath = PlugIn.exeFolder();
            // For example, an exe folder of C:\app gives C:\app\plugins\FingerPrint\config, which
            // also holds plugindb.sqlite.
            configFileFolder = Path.Combine(basePath, "plugins", "FingerPrint", "config");

            pluginConfig = JsonConvert.DeserializeObject<PluginConfig>(PlugIn.loadPluginConfig(configFileFolder, defaultConfig));

            if (!Directory.Exists(configFileFolder)) Directory.CreateDirectory(configFileFolder);
            sqliteDbFile = Path.Combine(configFileFolder, "plugindb.sqlite");



            try
            {
                // In sqlite-net the second argument is storeDateTimeAsTicks, so false stores
                // DateTime values as text rather than ticks.
                db = new SQLiteAsyncConnection(sqliteDbFile, false);

            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);

                Console.WriteLine(e.StackTrace);
            }
            // Returns 0 whether or not the database opened.
            return 0;
        }

        public override void EVEcomponentsReady(Object s = null, EventArgs e = null)
        {

            try
            {
                EVEdebug("FingerPrint plugin Started", this);
                // Repeat calls are cut off by the alreadyStarted guard.
                startAfterComponentsReady();

                if (pluginConfig != null)
                    EVEdebug("Configuration loaded", this);
                else EVEdebug("Configuration not found", this);

            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }

        public override void updateComponentFromLogic(Component c)
        {
            // Only the on/off switch is handled; a value other than "true" or "false" leaves the
            // status unchanged but still saves the config through updateInfo.
            if (c.uid == "FingerPrintOnOff")
            {
                if (c.value.ToString().ToLower() == "true")
                {
                    pluginConfig.pluginStatus = "enabled";

                }

                if (c.value.ToString().ToLower() == "false")
                {
                    pluginConfig.pluginStatus = "disabled";

                }

                updateInfo(JsonConvert.SerializeObject(pluginConfig));
            }
        }

        public override string updateInfo(string json)
        {
            // Unescapes quotes, so text like {\"pluginStatus\":\"enabled\"} becomes
            // {"pluginStatus":"enabled"} before parsing; the unescaped text is what gets saved.
            json = json.Replace("\\\"", "\"");
            pluginConfig = JsonConvert.DeserializeObject<PluginConfig>(json);

            // Any status other than exactly "disabled" is treated as enabled. In each branch the
            // switch is written only when its value differs, so a switch that already matches is
            // left alone.
            if (pluginConfig.pluginStatus == "disabled")
            {
                Component compOnOff = PlugIn.globalComponentList.searchUID("FingerPrintOnOff");

                if (compOnOff.value.ToString().ToLower() == "true")
                {
                    compOnOff.updateValue("false");
                }

            }
            else
            {

                Component compOnOff = PlugIn.globalComponentList.searchUID("FingerPrintOnOff");

                if (compOnOff.value.ToString().ToLower() == "false")
                {
                    compOnOff.updateValue("true");
                }

            }
           
            PlugIn.savePluginConfig(configFileFolder, json);

            EVEdebug("New configuration saved", this);

            return "";
        }


        public override string getInfo()
        {
           
            // Returns the config as read from disk rather than the in-memory pluginConfig.
            return PlugIn.loadPluginConfig(configFileFolder, defaultConfig);
        }

        public override void addedComponentFromLogic(Component c)
        {

        }

        public override void startAfterComponentsReady()
        {
            if (alreadyStarted) return;

            alreadyStarted = true;

            List<Component> allFingerPrintServer = PlugIn.globalComponentList.findComponentsForSpecificPlugin("Callerio");
            foreach (var server in allFingerPrintServer)
            {
                try
                {

                    var customData = server.customData;

                    // customData is expected to hold ip, uuid, linkedComponents, enroll and
                    // delete; a missing or bad field throws and skips this server.
                    dynamic fingerPrintModel = JsonConvert.DeserializeObject<dynamic>(customData);

                    string ip = (string)fingerPrintModel["ip"];
                    string uuid = (string)fingerPrintModel["uuid"];
                    string linkedComponents = (string)fingerPrintModel["linkedComponents"];


                    List<string> linkedIDs = new List<string>();

                    // linkedComponents is itself a JSON array string. For example,
                    // [{"UId":"a"},{"X":1},{"UId":"b"}] yields ["a","b"]. A parse or cast error
                    // keeps any IDs already added and continues with the server.
                    if (!string.IsNullOrEmpty(linkedComponents))
                    {
                        try
                        {
                            var s1 = fastJSON.JSON.Parse(linkedComponents) as List<object>;
                            
                                foreach (var scenario in s1)
                                {
                                    var dic = (Dictionary<string, object>)scenario;

                                    if (dic != null)
                                    {
                                        if (dic.ContainsKey("UId"))
                                        {
                                            linkedIDs.Add(dic["UId"].ToString());
                                        }
                                    }

                            }
                        }
                        catch (Exception)
                        {

                        }
                    }

                    uuids.Add(uuid);
                    msFingerPrintServer fingerPrintServer = new msFingerPrintServer(ip, uuid, db, linkedIDs);

                    // The handler is attached before Init runs, so it is in place for anything
                    // Init triggers.
                    fingerPrintServer.onActivateScenario += onActivateScenario;



                    fingerPrintServer.Init();

                    // Both forms share this server, and the same enroll or delete string is used
                    // as the Form_Base subscription key.
                    msFingerPrintForm enrollFP = new msFingerPrintForm((string)fingerPrintModel["enroll"], EmsFingerPrintFormType.Enroll, fingerPrintServer);


                    msFingerPrintForm deleteFP = new msFingerPrintForm((string)fingerPrintModel["delete"], EmsFingerPrintFormType.Delete, fingerPrintServer);

                    enrollFP.onMessage += SendMessageToClient;
                    deleteFP.onMessage += SendMessageToClient;

                    Form_Base.Subscribe((string)fingerPrintModel["enroll"], enrollFP);

                    Form_Base.Subscribe((string)fingerPrintModel["delete"], deleteFP);
                }
                catch (Exception)
                {

                }

            }

            if (db != null)
            {
                try
                {
                    // Runs after all servers are built and blocks until the msFingerActionDB table
                    // exists.
                    db.CreateTableAsync<msFingerActionDB>().Wait();
                }
                catch (Exception e)
                {
                    Console.WriteLine(e.Message);
                }
            }

            logicDataTunnel = (EVEInfo)PlugIn.globalComponentList.searchUID("EVEInfo999998");

            if (logicDataTunnel != null)
            {

                logicDataTunnel.Change += LogicDataTunnel_Change;

            }



            // Signals completion only after servers, table and tunnel hookup are done.
            OnInitComplete();
        }

        private void LogicDataTunnel_Change(object sender, ComponentChangeEventArgs ca)
        {
        }

        /// <summary>
        /// Writes the message to the console. If the tunnel component was found, it also wraps the
        /// message under a "message" key in a Message/Response packet addressed to clientID and
        /// pushes its string form as the tunnel's new value.
        /// </summary>
        private void SendMessageToClient(string message, string clientID)
        {
            Console.WriteLine(message);

            if (logicDataTunnel != null)
            {
                Dictionary<string, string> dic = new Dictionary<string, string>();

                dic.Add("message", message);

                LogicDataTunnelProtocol parameterCom = new LogicDataTunnelProtocol(ELogicDataTunnelPluginType.Message, ELogicDataTunnelCommandType.Response, LogicDataTunnelProtocol.EVELogicID, clientID, "EVEBroadcastMessage", dic);

                logicDataTunnel.updateValue(parameterCom.ToString());
            }
        }


        /// <summary>
        /// The scenario's customData names an input parameter. Unless it is empty or "none" in any
        /// case, that parameter is set to 1 and then 0 as a pulse. Errors such as a scenario not
        /// found are swallowed.
        /// </summary>
        private void onActivateScenario(string scenarioID)
        {
            try
            {
                var scenario = EVESuperBase.searchByParameterId(scenarioID);

                string customData = scenario.customData;

                dynamic fingerPrintScenario = JsonConvert.DeserializeObject<dynamic>(customData);

                string input = (string)fingerPrintScenario["input"];

                if (!string.IsNullOrEmpty(input))
                {
                    if (input.ToLower() != "none")
                    {
                        var param = EVESuperBase.searchByParameterId(input);

                        if (param != null)
                        {
                            param.updateValue(1);
                            param.updateValue(0);

                        }
                    }

                }
            }
            catch (Exception)
            {

            }
        }

    }


}
