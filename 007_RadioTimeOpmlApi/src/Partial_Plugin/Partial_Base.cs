/*
 * Hosts the Partial widgets and their shared storage. start resolves the config folder under the
 * executable's folder, loads the plugin config and opens info.sqlite there.
 * startAfterComponentsReady then builds one widgetFunction for each component registered for
 * "partial". Each component's customData JSON maps total, reset, reset_date and partial to
 * parameter ids, or to "None" to leave that parameter unset. Widgets read offsets through db and
 * push reset rows onto insertQueue, which a background thread started after setup drains into the
 * database, so start must run first to create db.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Logic.Components.EVE;
using GarvoTix;
using System.IO;
using System.Reflection;
using Logic;
using System.Threading;
using Newtonsoft.Json;
using SQLite;
using Partial;

namespace Partial_Plugin
{
    public class Partial_Base: EVESuperBase
    {

        public int parameterID = -1;
        public bool firstRequest = true;

        /// <summary>
        /// Fallback config text handed to PlugIn.loadPluginConfig along with the config folder.
        /// </summary>
        private string defaultConfig = "{" +
                                            "\"configFileVersion\":\"1.0\"," +
                                            "\"error\":0,\"description\":\"Partial_Plugin\",\"pluginStatus\":\"enabled\"}";

        public List<Partial.widgetFunction> widgets = new List<Partial.widgetFunction>();

        //costanti
        private static readonly System.Globalization.NumberFormatInfo DecimalSeparatorFormat = new System.Globalization.NumberFormatInfo { NumberDecimalSeparator = ".", NumberGroupSeparator = "," };




        public SQLiteAsyncConnection db = null;




        /// <summary>
        /// Buffer between threads: widgets enqueue from change handlers and queueInsert dequeues on
        /// its own thread, so handlers never wait on a database write.
        /// </summary>
        public ConcurrentQueue<Partial.widgetFunction.record> insertQueue = new ConcurrentQueue<Partial.widgetFunction.record>();
        /// <summary>
        /// Loop condition of queueInsert; volatile so a change made on another thread is seen by
        /// the recorder loop.
        /// </summary>
        volatile bool _shouldStop = false;
        /// <summary>
        /// Held around each dequeue in queueInsert.
        /// </summary>
        Mutex recording = new Mutex();

        private String sqliteDbFile;

        

        /// <summary>
        /// This is the only funcion available for initiating all other variables of a component. For example in Partial_Base all the internal
        /// variables for the adaptation to EVE XML are set from here. Here is also the place for performing an init process (set all variables
        /// to a default value etc.).
        /// </summary>
        public override void setComponentInitVar()
        {
            base.setComponentInitVar();


            this.name = "Partial_Base";
            this.company = "JALROVEX";
            this.originalUID = "Partial_Base";
        }

        public override int start()
        {

            this.basePath = GarvoTix.PlugIn.exeFolder();
            this.configFileFolder = Path.Combine(this.basePath, "plugins", "Partial", "config");


            this.plugin.pluginConfig = JsonConvert.DeserializeObject<PlugIn.PluginConfig>(PlugIn.loadPluginConfig(configFileFolder, defaultConfig));


            if (!Directory.Exists(this.configFileFolder))
                Directory.CreateDirectory(this.configFileFolder);


            // Example path: <exe folder>/plugins/Partial/config/info.sqlite.
            this.sqliteDbFile = Path.Combine(this.configFileFolder, "info.sqlite");

            try
            {
                // In sqlite-net, false for storeDateTimeAsTicks stores DateTime values as text; if
                // construction throws, db stays null.
                this.db = new SQLiteAsyncConnection(this.sqliteDbFile, false);
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                Console.WriteLine(e.StackTrace);
            }

            // almost all components will return 0, others can skip the method and just return 0. 
            return 0;
        }

        public override void startAfterComponentsReady()
        {

            // Clearing lets a repeated call rebuild the list instead of duplicating widgets.
            this.widgets.Clear();

            List<Component> cs = PlugIn.globalComponentList.findComponentsForSpecificPlugin("partial");

          
            // Creates the info table from the record type if it does not exist.
            this.db.CreateTableAsync<Partial.widgetFunction.record>();

            foreach (Component c in cs)
            {


                string sss = c.customData;

                try
                {

                    // A null parse result skips the component; malformed JSON throws and is logged
                    // below, and the loop moves on to the next component.
                    dynamic conf = JsonConvert.DeserializeObject(sss);

                    if (conf != null)
                    {

                        Partial.widgetFunction w = new Partial.widgetFunction();
                        w.baseObject = this;
                        w.mainComponent = (EVEInfo)c;


                        Console.WriteLine("OBJ : "+w.mainComponent.uid);
                        // Example: {"total":"12","reset":"None",...} resolves total to parameter
                        // 12 and leaves reset null; a non-numeric id makes Convert.ToInt32 throw
                        // and skips this widget.
                        string totalid = conf["total"];

                        if (totalid != "None")
                            w.total = this.searchByParameterId(Convert.ToInt32(totalid));


                        string resetid = conf["reset"];
                        if (resetid != "None")
                            w.reset = this.searchByParameterId(Convert.ToInt32(resetid));

                        string resetdateid = conf["reset_date"];
                        if (resetdateid != "None")
                            w.reset_date = this.searchByParameterId(Convert.ToInt32(resetdateid));


                        string partialid = conf["partial"];
                        if(partialid!="None")
                            w.partial = this.searchByParameterId(Convert.ToInt32(partialid));



                        // Runs after all four parameters are assigned, since it reads total and
                        // sets a flag on partial.
                        w.configure();



                        this.widgets.Add(w);

                        Console.WriteLine(w.mainComponent.uid);

                    }

                }
                catch (Exception e)
                {
                    Console.WriteLine(e.Message);
                    this.EVEdebug(e.Message, this);
                    this.EVEdebug(e.StackTrace, this);
                }

            }


            // Background thread, so it does not keep the process alive on exit.
            Thread recordThread = new Thread(this.queueInsert);
            recordThread.IsBackground = true;
            recordThread.Start();

            this.OnInitComplete();


        }


        public void queueInsert()
        {
            Console.WriteLine("Recorder thread started");
            // Runs until _shouldStop is set, draining the queue and then polling every 100 ms.
            while (true == !this._shouldStop)
            {

                while (this.insertQueue.Count > 0)
                {
                    try
                    {

                        this.recording.WaitOne();
                        Partial.widgetFunction.record r = null;
                        if (!this.insertQueue.TryDequeue(out r))
                        {
                            continue;
                        }

                        this.recording.ReleaseMutex();
                        if (r != null)
                        {
                            Console.WriteLine("Start recording "+r.uid);
                            // Waits for each insert before dequeuing the next, so rows are written
                            // one at a time in queue order.
                            this.db.InsertAsync(r).Wait();
                            Console.WriteLine("Stop recording " + r.uid);
                        }

                    }
                    catch { }


                }

                Thread.Sleep(100);

            }
        }



    }
}
