/*
 * Turns components that are assigned to the "AreaLightController" plugin into configured widget
 * objects, and keeps the plugin's JSON settings and SQLite storage under the executable folder.
 * start must run first: it sets configFileFolder, loads the plugin config, creates the folder and
 * opens the async SQLite-net connection in db. startAfterComponentsReady then reads each
 * component's customData JSON and resolves the parameter IDs in it to live components through
 * searchByParameterId. It copies the resolved components and the raw strings onto a
 * widgetFunction, calls configure, and registers the widget. updateInfo and getInfo write and read
 * the same config file, and getSqliteConnection opens a second, Mono.Data.Sqlite connection to the
 * database file that start chose.
 */
using Logic.Components;
using Logic.Components.EVE;
using System;
using System.Collections.Generic;
using GarvoTix;
using System.Net.Sockets;

using System.ComponentModel.Composition;
using System.IO;
using System.Reflection;
using System.Net.Http;
using Newtonsoft.Json;
using System.Data;
using System.IO.Compression;
using File = System.IO.File;
using SQLite;
using Mono.Data.Sqlite;
using System.Globalization;

namespace AreaLightController_Plugin
{
    public class AreaLightController_Base : EVESuperBase, IDisposable
    {
        /// <summary>
        /// Fixes '.' as the decimal separator and ',' as the group separator whatever the machine
        /// culture, so decimal.Parse("1,234.5", NumberStyles.Number, DecimalSeparatorFormat) gives
        /// 1234.5.
        /// </summary>
        private static readonly NumberFormatInfo DecimalSeparatorFormat = new NumberFormatInfo
            { NumberDecimalSeparator = ".", NumberGroupSeparator = "," };
        
        
        /// <summary>
        /// Shape of the plugin config JSON that updateInfo deserializes; the field names match the
        /// keys in defaultConfig.
        /// </summary>
        private class PluginConfig
        {
            public string configFileVersion = null;
            public string error = null;
            public string description = null;
            public string pluginStatus = null;
        }

        /// <summary>
        /// SQLite-net maps this class to the table "queryTempo", and each property to the column
        /// named in its attribute.
        /// </summary>
        [Table("queryTempo")]
        class queryTempo
        {
            [Column("AreaLightController")] public String AreaLightController { get; set; }

            [Column("secondi")] public int secondi { get; set; }
        }
        
        // every component must have this method
        public void Dispose()
        {
            
        }
        
        public int parameterID = -1;
        public bool firstRequest = true;

        /// <summary>
        /// Assigned in start; startAfterComponentsReady calls it first, outside that method's try
        /// block, so start must have assigned it before then.
        /// </summary>
        public SQLite.SQLiteAsyncConnection db;

        /// <summary>
        /// Calls the base first and then sets the identity values; name and originalUID are both
        /// "AreaLightController_Base".
        /// </summary>
        public override void setComponentInitVar()
        {
            base.setComponentInitVar();
            name = "AreaLightController_Base";
            company = "JALROVEX";
            originalUID = "AreaLightController_Base";
        }
        
        /// <summary>
        /// Config JSON text, with pluginStatus "disabled", passed as the second argument to
        /// loadPluginConfig by both start and getInfo.
        /// </summary>
        private string defaultConfig =
            "{\"configFileVersion\":\"1.0\",\"error\":0,\"description\":\"AreaLightController_Plugin\",\"pluginStatus\":\"disabled\"}";
        
        /// <summary>
        /// Database path, set only in start; getSqliteConnection depends on start having run.
        /// </summary>
        private string sqliteDbFile;

        /// <summary>
        /// Holds one widget for each component whose customData parsed to a non-null value and
        /// whose setup threw no exception; startAfterComponentsReady appends to it.
        /// </summary>
        public List<AreaLightController.widgetFunction> widgets = new List<AreaLightController.widgetFunction>();

        private PluginConfig pluginConfig;
        
        /// <summary>
        /// Returns 0 even when opening the database fails, because that error is only written to
        /// the console.
        /// </summary>
        public override int start()
        {
            basePath = GarvoTix.PlugIn.exeFolder();
            // Gives, for example, <exeFolder>/plugins/AreaLightController/config.
            this.configFileFolder = Path.Combine(basePath, "plugins", "AreaLightController", "config");

            // Runs before the folder check below and stores the result in plugin.pluginConfig, not
            // in this class's private pluginConfig field.
            plugin.pluginConfig = JsonConvert.DeserializeObject<GarvoTix.PlugIn.PluginConfig>(PlugIn.loadPluginConfig(configFileFolder, defaultConfig));
            // Ensures the folder exists before a database file is placed inside it.
            if (!System.IO.Directory.Exists(configFileFolder)) System.IO.Directory.CreateDirectory(configFileFolder);
            sqliteDbFile = System.IO.Path.Combine(configFileFolder, "plugindb.sqlite");

            // On failure db stays null, and the exception message and stack trace go only to the
            // console.
            try
            {
                //SQLite-net database access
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
        /// Turns every \" into ", so {\"a\":1} becomes {"a":1}; that unescaped text is what gets
        /// parsed and saved.
        /// </summary>
        public override string updateInfo(string json)
        {
            json = json.Replace("\\\"", "\"");
            // Invalid JSON throws here, before the save, so a bad update leaves the file on disk
            // unchanged.
            pluginConfig = JsonConvert.DeserializeObject<PluginConfig>(json);
            PlugIn.savePluginConfig(configFileFolder, json);
            EVEdebug("New configuration saved", this);

            // Returns an empty string whether or not anything changed.
            return "";
        }

        /// <summary>
        /// Reads the file again on every call, so it returns whatever updateInfo saved last.
        /// </summary>
        public override string getInfo()
        {
            return PlugIn.loadPluginConfig(configFileFolder, defaultConfig);
        }

        /// <summary>
        /// Returns true for every component passed in.
        /// </summary>
        private bool isMyComponent(Component c)
        {
            return true;
        }

        /// <summary>
        /// Empty body: a component that arrives through this call does not become a widget here.
        /// </summary>
        public override void addedComponentFromLogic(Component c)
        {
            
        }
        
        /// <summary>
        /// Returns an open connection that the caller owns and must close, or null if opening or
        /// creating the table failed. Both branches open the same connection string and run the
        /// same create-if-not-exists statement, so an existing components_stats table is left
        /// alone.
        /// </summary>
        public SqliteConnection getSqliteConnection()
        {
            SqliteConnection sqlite_conn = null;

            if (!File.Exists(sqliteDbFile))
            {
                try
                {
                    // This branch runs only when the file is absent, and it creates the empty
                    // database file before opening it.
                    SqliteConnection.CreateFile(sqliteDbFile);
                    // busy_timeout=3000 makes SQLite wait up to 3000 ms for a lock held by another
                    // connection before the call fails.
                    sqlite_conn = new SqliteConnection("URI=file:" + sqliteDbFile + ",version=3,busy_timeout=3000");
                    sqlite_conn.Open();
                    string sql = "create table if not exists " +
                                 " components_stats (uid VARCHAR(30) PRIMARY KEY, AreaLightController INTEGER(10) default 0, timer AreaLightController(15) default 0)";
                    IDbCommand cmd = sqlite_conn.CreateCommand();
                    cmd.CommandText = sql;
                    // The affected-row count is not used; the statement is run only for its
                    // effect.
                    int i = cmd.ExecuteNonQuery();
                }
                catch (Exception ex)
                {
                    // Closes a connection that was opened before the failure, then returns null in
                    // place of a half-usable one.
                    if (sqlite_conn != null) sqlite_conn.Close();
                    sqlite_conn = null;
                    EVEdebug("error creating Sqlite database: " + ex.Message, this);
                    Console.WriteLine(ex.Message);
                }
            }
            else
            {
                try
                {
                    // The file already exists here, so no CreateFile call is made.
                    sqlite_conn = new SqliteConnection("URI=file:" + sqliteDbFile + ",version=3,busy_timeout=3000");
                    sqlite_conn.Open();
                    string sql = "create table if not exists " +
                                 "components_stats (uid VARCHAR(30) PRIMARY KEY, AreaLightController INTEGER(10) default 0, timer AreaLightController(15) default 0)";
                    IDbCommand cmd = sqlite_conn.CreateCommand();
                    cmd.CommandText = sql;
                    int i = cmd.ExecuteNonQuery();
                }
                catch (Exception ex)
                {
                    if (sqlite_conn != null) sqlite_conn.Close();
                    sqlite_conn = null;
                    EVEdebug("error connecting to Sqlite database: " + ex.Message, this);
                    Console.WriteLine(ex.Message);
                }
            }

            return sqlite_conn;
        }

        /// <summary>
        /// Calls OnInitComplete once, after every matching component has been tried, even if some
        /// of them failed.
        /// </summary>
        public override void startAfterComponentsReady()
        {
            // The returned task is not awaited, so table creation may still be running while the
            // loop below builds widgets.
            db.CreateTableAsync<AreaLightController.widgetFunction.record>();
            List<Component> componsnti = PlugIn.globalComponentList.findComponentsForSpecificPlugin("AreaLightController");

            foreach (Component c in componsnti)
            {
                string customData = c.customData;
                try
                {
                    // Gives a dynamic JSON object; indexing a missing key yields null, and the
                    // (string) casts below turn that into a null string.
                    dynamic data = JsonConvert.DeserializeObject(customData);

                    // A component whose customData parses to null is skipped without any log
                    // entry.
                    if (data != null)
                    {
                        var widget = new AreaLightController.widgetFunction();
                        //**********************************base*************************************************
                        widget.baseObject = this;
                        // Throws InvalidCastException if the component is not an EVEInfo; the
                        // catch below then drops this component.
                        widget.mainComponent =(EVEInfo) c; 

                        // A missing key is not "None", and Convert.ToInt32 of a null string
                        // returns 0, so this lookup is then done with parameter ID 0.
                        string componentEnabled = (string)data["componentEnabled"];
                        if (componentEnabled != "None")
                            // when componentEnabled is of type switch
                            widget.componentEnabled = (EVESwitch)searchByParameterId(Convert.ToInt32(componentEnabled));

                        string annuale = (string)data["annuale"];
                        if (annuale != "None")
                            widget.annuale = searchByParameterId(Convert.ToInt32(annuale));

                        string settimanale_luci = (string)data["settimanale_luci"];
                        // Unlike most keys, the settimanale_* keys are also checked for null, so
                        // when such a key is missing no lookup is done at all.
                        if (settimanale_luci != null && settimanale_luci != "None")
                            widget.settimanale_luci = searchByParameterId(Convert.ToInt32(settimanale_luci));

                        string settimanale_lucernari = (string)data["settimanale_lucernari"];
                        if (settimanale_lucernari != null && settimanale_lucernari != "None")
                            widget.settimanale_lucernari = searchByParameterId(Convert.ToInt32(settimanale_lucernari));

                        string settimanale_torrini = (string)data["settimanale_torrini"];
                        if (settimanale_torrini != null && settimanale_torrini != "None")
                            widget.settimanale_torrini = searchByParameterId(Convert.ToInt32(settimanale_torrini));

                        // This value and the next few are kept as raw strings with no "None" check
                        // and are handed to the widget unchanged.
                        string elenco_componenti = (string)data["elenco_componenti"];

                        string lamps1 = (string)data["lamps1"];


                        string lamps2 = (string)data["lamps2"];
                        
                        string night_lamps = (string)data["night_lamps"];
                        
                        // For example, "level1":"42" gives searchByParameterId(42); if the
                        // component found is not an EVETuner, the cast throws and this component
                        // gets no widget.
                        string level1 = (string)data["level1"];
                        if (level1 != "None")
                            // when level1 is of type tuner
                            widget.level1Tuner = (EVETuner)searchByParameterId(Convert.ToInt32(level1));
                        
                        string level2 = (string)data["level2"];
                        if (level2 != "None")
                            // when level2 is of type tuner
                            widget.level2Tuner = (EVETuner)searchByParameterId(Convert.ToInt32(level2));
                        
                        string level_night = (string)data["level_night"];
                        if (level_night != "None")
                            // when level_night is of type tuner
                            widget.level_nightTuner = (EVETuner)searchByParameterId(Convert.ToInt32(level_night));

                        // Read from the key durataManuale but stored as manuale; the next line
                        // reads delaySpegnimentoSensori into releaseTime.
                        string manuale = (string)data["durataManuale"];

                        string releaseTime = (string)data["delaySpegnimentoSensori"];

                        // The JSON key is pulsanteAND, while the widget field is EVEPulsante.
                        string EVEPulsante = (string)data["pulsanteAND"];
                        if (EVEPulsante != "None")
                            widget.EVEPulsante = (EVESwitch)searchByParameterId(Convert.ToInt32(EVEPulsante));

                        string gruppo = (string)data["gruppo"];
                        if (gruppo != "None")
                            widget.gruppo = (EVEByte)searchByParameterId(Convert.ToInt32(gruppo));
                        
                        string EVEBloccoSensori = (string)data["bloccoSensori"];
                        if (EVEBloccoSensori != "None")
                            widget.EVEBloccoSensori = (EVESwitch)searchByParameterId(Convert.ToInt32(EVEBloccoSensori));

                        string L1 = (string)data["L1"];
                        if (L1 != "None")
                            // when L1 is of type switch
                            widget.L1 = (EVESwitch)searchByParameterId(Convert.ToInt32(L1));

                        string L2 = (string)data["L2"];
                        if (L2 != "None")
                            // when L2 is of type switch
                            widget.L2 = (EVESwitch)searchByParameterId(Convert.ToInt32(L2));
                        
                        string LNotte1 = (string)data["LNotte1"];
                        if (LNotte1 != "None")
                            // when LNotte1 is of type switch
                            widget.LNotte1 = (EVESwitch)searchByParameterId(Convert.ToInt32(LNotte1));

                        string LNotte2 = (string)data["LNotte2"];
                        if (LNotte2 != "None")
                            // when LNotte2 is of type switch
                            widget.LNotte2 = (EVESwitch)searchByParameterId(Convert.ToInt32(LNotte2));

                        string TimerLuci = (string)data["TimerLuci"];
                        if (TimerLuci != "None")
                            // when TimerLuci is of type switch
                            widget.TimerLuci = (EVESwitch)searchByParameterId(Convert.ToInt32(TimerLuci));

                        // Assigned without a cast, so any component type is accepted here.
                        string EVEstatoCrepuscolare = (string)data["stato_crepuscolare"];
                        if (EVEstatoCrepuscolare != "None")
                            widget.EVEstatoCrepuscolare = searchByParameterId(Convert.ToInt32(EVEstatoCrepuscolare));

                        string EVEstatoAutomatico = (string)data["stato_funzionamento"];
                        if (EVEstatoAutomatico != "None")
                            // when EVEstatoAutomatico is of type switch
                            widget.EVEstatoAutomatico = (EVESwitch)searchByParameterId(Convert.ToInt32(EVEstatoAutomatico));

                        string EVEcrepuscolare = (string)data["crepuscolare"];
                        if (EVEcrepuscolare != "None")
                            widget.EVEcrepuscolare = searchByParameterId(Convert.ToInt32(EVEcrepuscolare));

                        string EVEattivazioneCrepuscolare = (string)data["attivazione_crepuscolare"];
                        if (EVEattivazioneCrepuscolare != "None")
                            // when EVEattivazioneCrepuscolare is of type switch
                            widget.EVEattivazioneCrepuscolare = (EVESwitch)searchByParameterId(Convert.ToInt32(EVEattivazioneCrepuscolare));

                        string EVEconsumoL1 = (string)data["consumoL1"];
                        if (EVEconsumoL1 != "None")
                            // when EVEconsumoL1 is of type info
                            widget.EVEconsumoL1 = (EVEInfo)searchByParameterId(Convert.ToInt32(EVEconsumoL1));

                        string EVEconsumoL2 = (string)data["consumoL2"];
                        if (EVEconsumoL2 != "None")
                            // when EVEconsumoL2 is of type info
                            widget.EVEconsumoL2 = (EVEInfo)searchByParameterId(Convert.ToInt32(EVEconsumoL2));

                        string EVEconsumoLnotte = (string)data["consumoLnotte"];
                        if (EVEconsumoLnotte != "None")
                            // when EVEconsumoLnotte is of type info
                            widget.EVEconsumoLnotte = (EVEInfo)searchByParameterId(Convert.ToInt32(EVEconsumoLnotte));

                        string permanenza_chiusura_lucernari = (string)data["permanenza_chiusura_lucernari"];

                        //torrini
                        string torrini_tempo_riarmo = (string)data["torrini_tempo_riarmo"];

                        string riarmo_automatico = (string)data["riarmo_automatico"];
                        
                        string torrini_lum_2 = (string)data["torrini_temperatura"];
                        
                        string setpoint_torrini = (string)data["setpoint_torrini"];
                        // The key setpoint_torrini is resolved as an EVEInfo and stored in
                        // EVEtemperaturaTorrini.
                        if (setpoint_torrini != "None")
                        {

                            widget.EVEtemperaturaTorrini = (EVEInfo)searchByParameterId(Convert.ToInt32(setpoint_torrini));

                        }



                        // Raw strings are copied unchanged, so the widget does any parsing of them
                        // itself.
                        widget.elenco_componenti = elenco_componenti;
                        widget.lamps1 = lamps1;
                        widget.lamps2 = lamps2;
                        widget.night_lamps = night_lamps;
                        widget.manuale = manuale;
                        widget.releaseTime = releaseTime;
                        widget.elenco_componenti = elenco_componenti;

                        widget.permanenza_chiusura_lucernari = permanenza_chiusura_lucernari;
                        widget.torrini_tempo_riarmo = torrini_tempo_riarmo;
                        widget.riarmo_automatico = riarmo_automatico;
                        
                        
                        // The raw ID strings are stored next to the tuners resolved from them
                        // above.
                        widget.level1 = level1;
                        widget.level2 = level2;
                        widget.level_night = level_night;

                        // Called only after every field has been assigned, so configure sees the
                        // complete set of references and strings.
                        widget.configure();

                        widgets.Add(widget);
                        // Registers the widget under its main component's uid, so a lookup by that
                        // uid reaches this widget.
                        searchList.Add(widget.mainComponent.uid, widget);
                          
                    }
                }
                catch (Exception ex)
                {
                    // A failure for one component is logged and the loop goes on; the partly built
                    // widget is dropped, because it was added to neither collection.
                    Console.WriteLine(ex.Message);
                    EVEdebug(ex.Message, this);
                    EVEdebug(ex.StackTrace, this);
                }
            }

            OnInitComplete();
        }

        public override string getData(string parameters)
        {
            // Returns an empty string for any parameters.
            return "";    
        }
    }
}
