/*
 * Dina_Plugin builds DinaCloud_Base components and, in Setup, registers one base component with a
 * "DinaCloudOnOff" switch under it, starts it, and reads version, icon and script paths from the
 * plugin JSON. DinaCloud_Base.start loads the JSON config from plugins/DinaCloud/config and opens
 * an SQLite connection in that folder. Once components are ready it collects the components tagged
 * for "dinacloud" whose userdata JSON has a url, and starts a thread that repeatedly fetches each
 * url and writes the trimmed text into its component. The on/off switch and updateInfo keep
 * pluginConfig.pluginStatus and the switch value matched, and both persist the config.
 */
using System;
using System.Collections.Generic;

using System.Web;
using System.Net;
using System.Text;
using System.Linq;             // List manipulation required
using Logic;
using Logic.Components;
using Logic.Components.EVE;
using GarvoTix;
using GarvoTix.Components;
using System.IO;
using Newtonsoft.Json;
using SQLite;
using System.Globalization;

using System.Reflection;



namespace DinaCloud_Plugin

{
    public class Dina_Plugin : PlugIn
    {
        /// <summary>
        /// The class name is upper-cased before matching, so any casing of "DinaCloud_Base" works;
        /// any other class returns null. A null or empty UID is replaced by a new GUID, and cclass
        /// is stored upper-cased.
        /// </summary>
        public override GarvoTix.Component newComponent(string componentClass, string componentUID = "", string componentName = "", string par = "")
        {
            GarvoTix.Component c = null;
            if (componentUID == null || componentUID == "") componentUID = Guid.NewGuid().ToString();

            componentClass = componentClass.ToUpperInvariant();
            switch (componentClass)
            {

                case "DINACLOUD_BASE":
                    c = new DinaCloud_Base();
                    break;
            }

            if (c != null)
            {
                // init runs before parameters, name and uid are assigned, so it cannot rely on
                // them.
                c.init(this);
                c.parameters = par;
                c.plugin = this;

                c.name = componentName;
                c.uid = componentUID;
                c.cclass = componentClass;
            }
            return c;



        }

        public override string Setup(out GarvoTix.ComponentList comp)
        {
            // Setup() viene lanciata in fase di caricamento del plugin e serve a definire i componenti del plugin
            // Quando Logic lancia il setup di un plugin carica i componenti nel Plugin intero della struttura di Logic


            this.UID = "DinaCloud Plugin";
            this.name = "DinaCloud";



            //Create Base Plugin Component
            GarvoTix.Component baseObject = newComponent("DinaCloud_Base", null, "DinaCloud_Base");
            // Setup passes a null UID, so the base component gets a random GUID.
            componentList.Add(baseObject);

            GarvoTix.Component OnOff = new GarvoTix.Components.Switch(this, "DinaCloudOnOff", "DinaCloudOnOff");
            // The switch's uid "DinaCloudOnOff" is the one that updateComponentFromLogic and
            // updateInfo look up.
            baseObject.subComponents.Add(OnOff);


            comp = componentList;
            // Starting here loads the config and opens the database before EVEcomponentsReady
            // runs.
            baseObject.start();


            this.externalEditing = true;
            // A failure reading any property is ignored; assignments that ran before the failing
            // one stay set.
            try
            {
                version = PlugIn.readPropertyFromJson("DinaCloud", "version");
                iconPath = PlugIn.readPropertyFromJson("DinaCloud", "icon");
                initScript = PlugIn.readPropertyFromJson("DinaCloud", "initscript");
                configScript = PlugIn.readPropertyFromJson("DinaCloud", "configscript");
            }
            catch { }

            return @" 
            <Plugin>
              <FirstName status=""required"">Jim</FirstName>
              <LastName status=""required"">Smith</LastName>
            </Plugin>
            ";
        }

        public override int Init()
        {
            // Init viene chiamata dopo il Setup e su tutti i componenti del Plugin prima dell'avvio del SuperMaster e della Logica. 
            // è il momento che i componenti possono predisporsi all'avvio della logica andando a presidiare componenti presenti nella globalComponentList.
            // non può richiedere dati su HTTP o connettersi ad oggetti esterni.            
            base.Init();
            // Init overwrites the name "DinaCloud" set in Setup with "DinaCloud Plugin".
            this.UID = "DinaCloud Plugin";
            this.name = "DinaCloud Plugin";
            return 0;
        }

        public override int Execute()
        {
            // non usiamo questo meccanismo
            return 0;
        }
        public override int Term()
        {
            // è chiamata in fase di spegnimento del Plugin
            // utile a salvare informazioni prima di morire.

            return 0;
        }

        public override string GetXmlDescription()
        {
            string dsc = @"<plugin title='DinaCloud Plugin' v='0.0.1'>";

            dsc += "</plugin>";
            return dsc;
        }



    }

    public class DinaCloud_Base : EVESuperBase
    {

        // gestione database sqlite
        public int
          parameterID = -1;

        public SQLiteAsyncConnection db;
        string sqliteDbFile;
        public bool firstRequest = true;


        class PluginConfig
        {
            public string configFileVersion = null;
            public string error = null;
            public string description = null;
            public string pluginStatus = null;

        }
        /// <summary>
        /// Filled once in startAfterComponentsReady and then read by the polling thread.
        /// </summary>
        Dictionary<GarvoTix.Component, string> dinaUrls = new Dictionary<GarvoTix.Component, string>();
        syvelinThread th_checker = null;
        /// <summary>
        /// Passed as the default to loadPluginConfig in start and getInfo.
        /// </summary>
        private string defaultConfig = @"{""configFileVersion"":""1.0"",""error"":0,""description"":""DinaCloud_Plugin"",""pluginStatus"":""disabled""}";
        /// <summary>
        /// Makes the component scan and the thread start happen at most once.
        /// </summary>
        private bool alreadyStarted = false;
        PluginConfig pluginConfig;
        private static readonly NumberFormatInfo DecimalSeparatorFormat = new NumberFormatInfo { NumberDecimalSeparator = ".", NumberGroupSeparator = "," };

        public DinaCloud_Base()
        {
        }

        public override void setComponentInitVar()
        {
            base.setComponentInitVar();
            name = "DinaCloud_Base";
            company = "JALROVEX";
            originalUID = "DinaCloud_Base";
        }
        public override int start()
        {

            basePath = GarvoTix.PlugIn.exeFolder();
            configFileFolder = Path.Combine(basePath, "plugins", "DinaCloud", "config");

            // pluginConfig is replaced here and again on every updateInfo call.
            pluginConfig = JsonConvert.DeserializeObject<PluginConfig>(PlugIn.loadPluginConfig(configFileFolder, defaultConfig));

            if (!Directory.Exists(configFileFolder))
                Directory.CreateDirectory(configFileFolder);

            sqliteDbFile = Path.Combine(configFileFolder, "plugindb.sqlite");
            try
            {
                // The false argument makes sqlite-net store DateTime values as text rather than
                // ticks. If opening fails, the error is only printed and db stays null.
                db = new SQLiteAsyncConnection(sqliteDbFile, false);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                Console.WriteLine(ex.StackTrace);
            }


            return 0;
        }
        /// <summary>
        /// Exceptions from startup are written to the console and not rethrown.
        /// </summary>
        public override void EVEcomponentsReady(object s = null, EventArgs e = null)
        {
            try
            {
                EVEdebug("DinaCloud plugin Started", this);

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
        /// Only "true" or "false", in any casing, change the status; for other values the current
        /// config is still serialized and saved.
        /// </summary>
        public override void updateComponentFromLogic(GarvoTix.Component c)
        {
            if (c.uid == "DinaCloudOnOff")
            {
                if (c.value.ToString().ToLower() == "true")
                {
                    pluginConfig.pluginStatus = "enabled";
                }
                if (c.value.ToString().ToLower() == "false")
                {
                    pluginConfig.pluginStatus = "disabled";
                }

                // This round trip does not toggle the switch again: the status now matches the
                // switch, so updateInfo finds nothing to change.
                updateInfo(JsonConvert.SerializeObject(pluginConfig));
            }
        }

        public override string updateInfo(string json)
        {
            // Turns escaped quotes into plain ones so that JSON arriving escaped can parse, e.g.
            // {\"pluginStatus\":\"enabled\"} becomes {"pluginStatus":"enabled"}.
            json = json.Replace(@"\""", @"""");

            pluginConfig = JsonConvert.DeserializeObject<PluginConfig>(json);

            // Any status other than "disabled", null included, counts as on; the switch is updated
            // only when its value differs.
            if (pluginConfig.pluginStatus == "disabled")
            {
                var c = PlugIn.globalComponentList.searchUID("DinaCloudOnOff");
                if (c.value.ToString().ToLower() == "true")
                {
                    c.updateValue("false");
                }
            }
            else
            {
                var c = PlugIn.globalComponentList.searchUID("DinaCloudOnOff");
                if (c.value.ToString().ToLower() == "false")
                {
                    c.updateValue("true");
                }
            }
            // The unescaped input is saved as received, not re-serialized from pluginConfig, so
            // fields outside PluginConfig are kept.
            PlugIn.savePluginConfig(configFileFolder, json);
            EVEdebug("New configuration saved", this);
            return "";
        }
        public override string getInfo()
        {
            return PlugIn.loadPluginConfig(configFileFolder, defaultConfig);
        }


        public override void addedComponentFromLogic(GarvoTix.Component c)
        {
        }

        public override void startAfterComponentsReady()
        {
            if (alreadyStarted) return;
            alreadyStarted = true;

            try
            {

                var dbAssoc = PlugIn.globalComponentList.searchByUserDataPlugin("dinacloud");
                // The list is walked in reverse. If a component appears twice, the second
                // dinaUrls.Add throws, and the inner catch drops that entry, so the first one seen
                // keeps its url.
                dbAssoc.Reverse();
                foreach (var dbt in dbAssoc)
                {
                    var cd = dbt.customData;

                    try
                    {

                        // With Newtonsoft's dynamic result, stuff["userdata"] is null when the key
                        // is absent.
                        dynamic stuff = JsonConvert.DeserializeObject(cd);
                        if (stuff != null)
                        {

                            // customData holds a "userdata" string that is itself JSON, for
                            // example {"userdata":"{\"url\":\"http://host/temp.txt\"}"}. The
                            // inner "url" is the address whose text is fetched.
                            if (stuff["userdata"] != null)
                            {
                                string userData = stuff["userdata"];
                                if (!string.IsNullOrEmpty(userData))
                                {

                                    // decode userData as JSON
                                    {
                                        try
                                        {
                                            // The as cast gives null when userdata parses to
                                            // something other than a JSON object, and that
                                            // component is skipped.
                                            var userDataJson = fastJSON.JSON.Parse(userData) as Dictionary<string, object>;
                                            if (userDataJson != null)
                                            {
                                                if (userDataJson.ContainsKey("url"))
                                                {
                                                    dinaUrls.Add(dbt, userDataJson["url"].ToString());

                                                    continue;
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
                    }
                    catch
                    {
                        // JSON error
                    }
                }

                // The polling thread starts only when at least one component has a url; otherwise
                // nothing is polled.
                if (dinaUrls.Count > 0)
                {
                    // The thread runs GetPin and receives itself as the argument used for
                    // WaitForExit.
                    th_checker = new syvelinThread(GetPin);
                    th_checker.Start();
                }

            }
            catch (Exception)
            {
                EVEdebug("Error checking input parameters", null);
            }
            // Reached even after a caught error, but only on the first call, since later calls
            // return at the guard.
            OnInitComplete();
        }

        /// <summary>
        /// Each pass fetches the urls one after another; another pass follows while
        /// thread.WaitForExit(10000) returns false, and the loop ends once it returns true.
        /// </summary>
        private void GetPin(syvelinThread thread)
        {
            do
            {
                foreach (var kvp in dinaUrls)
                {
                    string url = kvp.Value;

                    if (!string.IsNullOrEmpty(url))
                    {
                        try
                        {
                            // Only CR and LF at the ends are trimmed, e.g. "21.5\r\n" becomes
                            // "21.5"; spaces are kept.
                            string val = GetResponseText((HttpWebResponse)WebRequest.Create(url).GetResponse()).Trim(new Char[] { '\r', '\n'});
                            // A fetch failure is swallowed, so that control keeps its last value
                            // and the other urls are still fetched.
                            kvp.Key.updateValue(val);
                        }
                        catch (Exception)
                        {
                        }
                    }
                }


            } while (!thread.WaitForExit(10000));
        }

        public static string GetResponseText(HttpWebResponse response)
        {
            // The body is decoded using the charset named in the response's CharacterSet.
            Encoding encoding = Encoding.GetEncoding(response.CharacterSet);
            using (Stream responseStream = response.GetResponseStream())
            using (var reader = new StreamReader(responseStream, encoding))
            {
                return reader.ReadToEnd();
            }
        }

    }


}
