/*
 * Runs a room-booking plugin inside the EVE component framework. It loads or creates a JSON plugin
 * configuration, opens an SQLite database in the plugin's config folder, and builds a
 * RoomBooking.widgetFunction for each component assigned to "room_booking". start prepares the
 * paths, the configuration and the database. EVEcomponentsReady then calls
 * startAfterComponentsReady, which maps each component's customData JSON onto a widget, stores the
 * widget and configures it. The configuration's pluginStatus and the RoomBookingOnOff component
 * mirror each other through updateComponentFromLogic and updateInfo, and getInfo hands back the
 * saved configuration text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using Newtonsoft.Json;
using System.IO;
using System.Net.Http;
using Newtonsoft.Json.Linq;
using System.Reflection;
using System.Net.Http.Headers;
using System.Web;
using Logic.Components.EVE;
using GarvoTix;

using SQLite;

namespace RoomBooking_Plugin
{
    public class RoomBooking_Base : EVESuperBase

        {

        /// <summary>
        /// Shape of the plugin's JSON configuration. Newtonsoft fills these public fields by name,
        /// so they must match the JSON keys, such as those in defaultConfig.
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
        /// Fallback configuration text passed to PlugIn.loadPluginConfig. Its pluginStatus is
        /// "disabled", so a configuration built from it starts switched off.
        /// </summary>
        private string defaultConfig = "{\"configFileVersion\":\"1.0\",\"error\":0,\"description\":\"RoomBooking_Plugin\",\"pluginStatus\":\"disabled\"}";

        /// <summary>
        /// Assigned in start. It stays null if the constructor throws, because that exception is
        /// only written to the console.
        /// </summary>
        public SQLite.SQLiteAsyncConnection db;
        private string sqliteDbFile;

        /// <summary>
        /// Holds one widget for each room_booking component whose customData deserialized to a
        /// non-null value, filled by startAfterComponentsReady.
        /// </summary>
        private List<RoomBooking.widgetFunction> widgets = new List<RoomBooking.widgetFunction>();

        /// <summary>
        /// Guard flag so startAfterComponentsReady builds the widgets once, even if it is called
        /// again.
        /// </summary>
        private bool alreadyStarted = false;

        private static readonly System.Globalization.NumberFormatInfo DecimalSeparatorFormat = new System.Globalization.NumberFormatInfo() { NumberDecimalSeparator = ".", NumberGroupSeparator = "," };

        private PluginConfig pluginConfig;


        /// <summary>
        /// The base call comes first, so these identity values replace anything the base method
        /// set.
        /// </summary>
        public override void setComponentInitVar()
        {
            base.setComponentInitVar();

            this.name = "RoomBooking_Base";
            this.company = "JALROVEX";
            this.originalUID = "RoomBooking_Base";
        }

        /// <summary>
        /// Always returns 0, even when the database could not be opened.
        /// </summary>
        public override int start()
        {
            //Populating basePath and config folder
            basePath = GarvoTix.PlugIn.exeFolder();
            configFileFolder = Path.Combine(basePath, "plugins", "RoomBooking", "config");

            //Load and deserialization plugin config from file, if not found configuration file will be created
            pluginConfig = JsonConvert.DeserializeObject<PluginConfig>(PlugIn.loadPluginConfig(configFileFolder, defaultConfig));

            //Check if plugin configuration folder exists
            if (!Directory.Exists(configFileFolder))
                Directory.CreateDirectory(configFileFolder);


            //Populating the path where sqlite database will be saved
            sqliteDbFile = Path.Combine(configFileFolder, "plugindb.sqlite");

            //Connecting to database, it will be created if not exists
            try
            {
                // In sqlite-net the second argument is storeDateTimeAsTicks, so passing false
                // stores DateTime values as text rather than ticks.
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
        /// Framework callback once components exist. Widgets are built before the configuration
        /// status is logged, and any exception is printed to the console instead of propagating.
        /// </summary>
        public override void EVEcomponentsReady(object s = null, EventArgs e = null)
        {
            try
            {
                EVEdebug("RoomBooking plugin Started", this);

                //Starting the plugin based on configuration file
                startAfterComponentsReady();

                // pluginConfig is null here if start did not run or the stored text deserialized
                // to null.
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
        /// Reacts only to RoomBookingOnOff. A value other than true or false (case-insensitive)
        /// leaves pluginStatus unchanged but still triggers a save.
        /// </summary>
        public override void updateComponentFromLogic(Component c)
        {
            //THIS FUNCTION IS CALLED WHEN THE plugin CHANGES THE VALUE OF ONE OF ITS COMPONENTS
            //INITIAL ITEM USED TO ENABLE AND DISABLE THE PLUGIN FUNCTION
            if (c.uid == "RoomBookingOnOff")
            {
                //Check value of onOff, and populate json pluginStatus
                if (c.value.ToString().ToLower() == "true")
                {

                    pluginConfig.pluginStatus = "enabled";

                }
                if (c.value.ToString().ToLower() == "false")
                {

                    pluginConfig.pluginStatus = "disabled";

                }
                // Goes through updateInfo, so a switch change takes the same save and sync path as
                // an external updateInfo call.
                updateInfo(JsonConvert.SerializeObject(pluginConfig));
                //UPDATED JSON configuration file
            }
        }

        /// <summary>
        /// Replaces the in-memory configuration with the given JSON, aligns the RoomBookingOnOff
        /// switch with it, and saves it. Always returns an empty string.
        /// </summary>
        public override string updateInfo(string json)
        {

            // Unescapes quotes, so text such as {\"pluginStatus\":\"enabled\"} becomes parseable
            // JSON. This unescaped text is also what gets saved.
            json = json.Replace("\\\"", "\"");
            pluginConfig = JsonConvert.DeserializeObject<PluginConfig>(json);

            //Updating RoomBookingOnOff based on configuration
            if (pluginConfig.pluginStatus == "disabled")
            {
                // On "disabled", the switch is set to false, and updateValue is called only when
                // the switch currently reads true.
                Component pluginEnablingCom = PlugIn.globalComponentList.searchUID("RoomBookingOnOff");
                if (pluginEnablingCom.value.ToString().ToLower() == "true")
                {
                    pluginEnablingCom.updateValue("false");
                }
            }
            else
            {
                // Any other status, including null or "enabled", drives the switch to true, again
                // only when it currently reads false.
                Component pluginEnablingCom = PlugIn.globalComponentList.searchUID("RoomBookingOnOff");
                if (pluginEnablingCom.value.ToString().ToLower() == "false")
                {
                    pluginEnablingCom.updateValue("true");
                }
            }


            PlugIn.savePluginConfig(configFileFolder, json);
            EVEdebug("New configuration saved", this);

            return "";
        }

        /// <summary>
        /// Reads the configuration from the config folder, with defaultConfig as the fallback,
        /// rather than serializing the in-memory pluginConfig.
        /// </summary>
        public override string getInfo()
        {
            //LOAD AND RETURN SAVED INFORMATION
            return PlugIn.loadPluginConfig(configFileFolder, defaultConfig);
        }


        /// <summary>
        /// Components added later are not turned into widgets; only those present when
        /// startAfterComponentsReady runs are.
        /// </summary>
        public override void addedComponentFromLogic(Component c)
        {

        }

        public override void startAfterComponentsReady()
        {
            //avoid double start of events
            if (alreadyStarted == true)
                return;


            // Set before the loop, so a failure partway through still counts as started.
            alreadyStarted = true;
            // Gets the components bound to the "room_booking" plugin key; each one's customData
            // carries that widget's JSON settings.
            List<Component> RoomBookings = PlugIn.globalComponentList.findComponentsForSpecificPlugin("room_booking");


            //checking input parameters
            foreach (Component c in RoomBookings)
            {
                string customData = c.customData;

                // Invalid JSON or a failing cast or configure call is logged, and the loop moves
                // on to the next component.
                try
                {
                    dynamic parameters = JsonConvert.DeserializeObject<dynamic>(customData);

                    // When deserialization yields null, the component is skipped with no widget
                    // and no log entry.
                    if (parameters != null)
                    {
                        RoomBooking.widgetFunction tw = new RoomBooking.widgetFunction();
                        tw.baseObject = this;
                        // If a room_booking component is not an EVEInfo, this cast throws and the
                        // outer catch skips the component.
                        tw.mainComponent = (EVEInfo)c;


                        // A missing or unrecognised servertype maps to Unknown rather than
                        // failing.
                        switch ((string)parameters["servertype"])
                        {
                            case "exchange":
                                tw.serviceType = RoomBooking.ECalendarServiceType.Exchange;
                                break;
                            case "google":
                                tw.serviceType = RoomBooking.ECalendarServiceType.Google;
                                break;
                            case "graph":
                                tw.serviceType = RoomBooking.ECalendarServiceType.MicrosoftGraph;
                                break;
                            case "bookedscheduler":
                                tw.serviceType = RoomBooking.ECalendarServiceType.BookedScheduler;
                                break;

                            default:
                                tw.serviceType = RoomBooking.ECalendarServiceType.Unknown;
                                break;

                        }

                        // Codes "0" to "5" select ascending Exchange releases. There is no
                        // default, so any other value leaves serverVersion at the widget's initial
                        // value.
                        switch ((string)parameters["exchangeversion"])
                        {
                            case "0":
                                tw.serverVersion = Microsoft.Exchange.WebServices.Data.ExchangeVersion.Exchange2007_SP1;
                                break;
                            case "1":
                                tw.serverVersion = Microsoft.Exchange.WebServices.Data.ExchangeVersion.Exchange2010;
                                break;
                            case "2":
                                tw.serverVersion = Microsoft.Exchange.WebServices.Data.ExchangeVersion.Exchange2010_SP1;
                                break;
                            case "3":
                                tw.serverVersion = Microsoft.Exchange.WebServices.Data.ExchangeVersion.Exchange2010_SP2;
                                break;
                            case "4":
                                tw.serverVersion = Microsoft.Exchange.WebServices.Data.ExchangeVersion.Exchange2013;
                                break;
                            case "5":
                                tw.serverVersion = Microsoft.Exchange.WebServices.Data.ExchangeVersion.Exchange2013_SP1;
                                break;
                        }

                        // Plain string settings are copied without their own try, and a missing
                        // key gives null.
                        tw.domain = (string)parameters["domain"];
                        tw.username = (string)parameters["username"];
                        tw.email = (string)parameters["email"];
                        tw.password = (string)parameters["password"];
                        tw.calendarName = (string)parameters["calendarname"];
                        try
                        {
                            // Reference settings hold a numeric id as a string, which
                            // searchByParameterId resolves to a component. Each lookup has its own
                            // empty catch, so a missing id, a bad id or a wrong type leaves only
                            // that field unset.
                            tw.title = (EVEInfo)searchByParameterId(Convert.ToInt32((string)parameters["title"]));
                        }
                        catch
                        {
                        }
                        try
                        {
                            tw.beginEvent = (EVEInfo)searchByParameterId(Convert.ToInt32((string)parameters["start"]));
                        }
                        catch
                        {
                        }
                        try
                        {
                            tw.endEvent = (EVEInfo)searchByParameterId(Convert.ToInt32((string)parameters["end"]));
                        }
                        catch
                        {
                        }
                        try
                        {
                            tw.eventDuration = (EVEInfo)searchByParameterId(Convert.ToInt32((string)parameters["duration"]));
                        }
                        catch
                        {
                        }

                        try
                        {
                            // timerequests is whole hours: 2 gives an offset of 02:00:00. A
                            // missing value makes the cast fail, and offset keeps its default.
                            int hours = (int)parameters["timerequests"];
                            tw.offset = new TimeSpan(hours, 0, 0);
                        }
                        catch
                        {
                        }

                        try
                        {
                            // Resolved as an EVESwitch; a component of another type fails the
                            // cast, and meetingInProgress stays unset.
                            tw.meetingInProgress = (EVESwitch)searchByParameterId(Convert.ToInt32((string)parameters["meetinginprogress"]));
                        }
                        catch
                        {
                        }


                        try
                        {
                            // Scene references are cast to EVEVRScene; the offsets that follow are
                            // in minutes.
                            tw.scenarioBefore = (EVEVRScene)searchByParameterId(Convert.ToInt32((string)parameters["scenerybefore"]));
                        }
                        catch
                        {
                        }

                        try
                        {
                            // Minutes before the scenery change: 15 gives a startSceneryOffset of
                            // 00:15:00.
                            int minutes = (int)parameters["startsceneryoffset"];
                            tw.startSceneryOffset = new TimeSpan(0, minutes, 0);
                        }
                        catch
                        {
                        }

                        try
                        {
                            tw.scenarioAfter = (EVEVRScene)searchByParameterId(Convert.ToInt32((string)parameters["sceneryafter"]));
                        }
                        catch
                        {
                        }

                        try
                        {
                            // Same minute-based conversion for the offset after the event: 10
                            // gives 00:10:00.
                            int minutes = (int)parameters["endsceneryoffset"];
                            tw.endSceneryOffset = new TimeSpan(0, minutes, 0);
                        }
                        catch
                        {
                        }

                        // vacantText and locale are copied as given, null when absent.
                        tw.vacantText = (string)parameters["vacanttext"];
                        tw.locale = (string)parameters["locale"];

                        try
                        {
                            // The guest list resolves like the other id-based references and is
                            // left unset on any failure.
                            tw.guestsList = (EVEInfo)searchByParameterId(Convert.ToInt32((string)parameters["guests"]));
                        }
                        catch
                        {
                        }

                        try
                        {
                            try
                            {
                                // proxy and clientID are optional; a failed read leaves the
                                // widget's existing value.
                                tw.proxy = (string)parameters["proxy"];
                            }
                            catch
                            {
                            }
                        }
                        catch
                        {
                        }


                        try
                        {
                            try
                            {
                                tw.clientID = (string)parameters["clientID"];
                            }
                            catch
                            {
                            }
                        }
                        catch
                        {
                        }


                        try
                        {
                            try
                            {
                                // updatetime is in seconds and stored in milliseconds: "10" gives
                                // 10000. A missing or non-numeric value falls back to 5000, which
                                // is 5 seconds.
                                string updateTime =  (string)parameters["updatetime"];
                                int utime = 5000;
                                int parsedTime;
                                if (int.TryParse(updateTime, out parsedTime))
                                {
                                    utime = parsedTime * 1000;
                                }

                                tw.updateTime = utime;
                            }
                            catch
                            {
                            }
                        }
                        catch
                        {
                        }

                        // The widget is added before configure, so one whose configure throws
                        // stays in the list while the outer catch logs the error.
                        widgets.Add(tw);

                        //Starting configuration
                        tw.configure();

                    }
                }
                catch (Exception ex)
                {
                    // Logs only the exception message and the stage, not which component failed.
                    EVEdebug(ex.Message + " Error checking input parameters");
                }
            }
            // Runs after every component has been tried, whether or not any widget was built.
            OnInitComplete();

        } //startAfterComponentsReady

    } // class RoomBooking_Base
} // namespace
