/*
 * Base component for plugins that must wait for the EVE base before starting. initAfterConfigLoad
 * finds the component whose original UID is "EVE Base"; once EVE is ready, either at once or
 * through EVEReady, EVEConnected subscribes to EVEComponentsDataReady. That handler runs
 * startAfterComponentsReady, which subclasses override, on its own thread, at most once per
 * instance. normalStart prepares the plugin's config folder, configuration and SQLite database,
 * and the static searchList lets every instance share widgets by component ID.
 */
using GarvoTix;
using Newtonsoft.Json;
using SQLite;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Net.Sockets;
using System.Threading;
using syvelin;
namespace Logic.Components.EVE
{
    /**
     * component che deve inizializzare EVE
     */
    public class EVESuperBase : ComponentBase
    {
        /// <summary>
        /// Set in initAfterConfigLoad; null when no component with that original UID exists.
        /// </summary>
        public EVEBase eveBase;
        public string configFileFolder;
        public event ChangedEventHandler InitComplete;
        /// <summary>
        /// Guards EVEcomponentsReady so that each instance launches its start thread only once.
        /// </summary>
        protected bool alreadyStarted = false;
        public bool initCompleted = false;
        /// <summary>
        /// Static, so entries added through addToStartingBase by any instance accumulate in one
        /// shared list.
        /// </summary>
        static List<delayedBaseStart> startingBase = new List<delayedBaseStart>();
        /// <summary>
        /// Static registry shared by all instances, keyed by component ID.
        /// </summary>
        public static Dictionary<String, object> searchList = new Dictionary<string, object>();

        private static UdpClient udpClient;
   
        public EVESuperBase ():
            base()
        {

        }

        /// <summary>
        /// The plugin is notified first, then the flag is set, then InitComplete is raised
        /// synchronously with EventArgs.Empty.
        /// </summary>
        protected virtual void OnInitComplete()
        {

            this.plugin.OnInitComplpete();
            initCompleted = true;
            if (InitComplete != null)
                InitComplete(this, EventArgs.Empty);
        }

        /// <summary>
        /// An unknown or null ID throws inside the indexer and is caught, so the caller gets null
        /// instead of an exception.
        /// </summary>
        public object getWidget(String componentID)
        {
            try
            {
                return searchList[componentID];
            } catch
            {
                return null;
            }
        }
        /// <summary>
        /// Adding an ID that is already present throws and is swallowed, so the first object
        /// registered under an ID is kept.
        /// </summary>
        public void addWidget(String componentID, object o)
        {
            try
            {
                searchList.Add(componentID, o);
            } catch
            {
                
            }
        }
        public String hello()
        {
            return "hello from EVE";
        }

        //so che tutti i component xml sono caricati
        public override int initAfterConfigLoad(ComponentList compList)
        {
            try
            {
                Component b = compList.searchOriginalUID("EVE Base");
                eveBase = (EVEBase)b;
                if (b == null)
                {
                    System.Console.WriteLine("EVE Base not found");
                    return 0;
                }

                    // When EVEBase.oEve.eve is null, EVEConnected is neither called nor subscribed
                    // here, so this path never starts the component.
                    if (EVEBase.oEve.eve != null)
                    {

                        if (EVEBase.oEve.eve.isReady)
                        {
                            EVEConnected();
                        }

                        else
                        {
                            eveBase.EVEReady += EVEConnected;
                        }
                    }
                
            }
            catch (Exception e)
            {
                // Errors are logged together with the component name, and the method still returns
                // 0.
                System.Console.WriteLine("init After Config load " + e.Message);
                System.Console.WriteLine(name);


            }

            return 0;
        }

        public virtual void EVEConnected(object s = null, EventArgs e = null)
        {
            // Removing before adding leaves exactly one subscription even when EVEConnected runs
            // more than once, for example directly and again through EVEReady.
            eveBase.EVEComponentsDataReady -= EVEcomponentsReady;
            eveBase.EVEComponentsDataReady += EVEcomponentsReady;
        }

        public virtual void EVEcomponentsReady(object s = null, EventArgs e = null)
        {
            if (alreadyStarted)
            {
                EVEdebug(plugin.name + " already started, i do not start again", this);
                return;
            }
            alreadyStarted = true;

            // Running on a separate thread lets the event handler return at once; the thread is
            // named after the plugin.
            Thread t = new Thread(startAfterComponentsReady);
            t.Name = plugin.name;
            t.Start();
        }

        /// <summary>
        /// Default implementation only logs; subclasses override it with their real start-up work.
        /// </summary>
        public virtual void startAfterComponentsReady()
        {
            System.Console.WriteLine("missing startAfterComponentsReady");
            System.Console.WriteLine(plugin.name);
        }

        /// <summary>
        /// Walks the global component list and returns the first match in list order, or null. An
        /// EVEParameter-typed component is checked itself and then its direct subcomponents; after
        /// that, for every component, direct subcomponents assignable to EVEBase are checked. Only
        /// one level of subcomponents is searched. testType and eb exist only to supply their
        /// runtime types.
        /// </summary>
        public EVEParameter searchByParameterId(int id)
        {
            EVEParameter testType = new EVEParameter();
            EVEBase eb = new EVEBase();
            foreach (Component c in PlugIn.globalComponentList.components)
            {
                if (testType.GetType().IsAssignableFrom(c.GetType()))
                {
                    if (c.EVE_ID == id)
                    {
                        return (EVEParameter)c;
                    }
                    List<Component> subs = c.subComponents.toList();
                    foreach (Component s in subs)
                    {
                        if (testType.GetType().IsAssignableFrom(s.GetType()))
                        {
                            if (s.EVE_ID == id)
                            {
                                return (EVEParameter)s;
                            }
                        }
                    }
                }
                // This pass runs for every component, whatever its type, and matches subcomponents
                // by the EVEBase type.
                List<Component> subs2 = c.subComponents.toList();
                foreach (Component s in subs2)
                {
                    if (eb.GetType().IsAssignableFrom(s.GetType()))
                    {
                        if (s.EVE_ID == id)
                        {
                            return (EVEParameter)s;
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// "None" yields null. A string that is not a number or does not fit in Int32 throws during
        /// conversion and is caught, giving null. For "42" the search runs for ID 42.
        /// </summary>
        public void searchByParameterId(String idString, ref EVEParameter parameter)
        {
            if (idString == "None")
            {
                parameter = null;
            }
            else
            {
                try
                {
                    // Reset first so that a failed conversion leaves null rather than the caller's
                    // previous value.
                    parameter = null;
                    Int32 id = Convert.ToInt32(idString);
                    parameter = searchByParameterId(id);
                }
                catch (Exception)
                {
                    parameter = null;
                }
            }
            return;
        }

        /// <summary>
        /// Unlike the instance overloads, this looks the ID up directly through
        /// globalComponentList.getByEVE_ID; a null string converts to 0.
        /// </summary>
        public static EVEParameter searchByParameterId(String idString)
        {
            if (idString == "None")
                return null;

            int id = -1;
            try
            {
                id = Convert.ToInt32(idString);
            }
            catch
            {
                return null;
            }
            return (EVEParameter)PlugIn.globalComponentList.getByEVE_ID(id);
        }

        /// <summary>
        /// Sets the component name, reads the plugin configuration from its config folder, makes
        /// sure the folder exists and opens plugindb.sqlite inside it. If opening the database
        /// throws, pDb keeps the caller's value, the error is printed and 0 is still returned.
        /// </summary>
        public int normalStart(String pName, String pPluginName, String pDefaultConfig, ref SQLite.SQLiteAsyncConnection pDb)
        {
            name = pPluginName;
            
            String configFileName = pDefaultConfig;


            /*preparo la configurazione del plugin */

            basePath = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
            // For an entry assembly in /app and plugin "Foo" this gives /app/plugins/Foo/config.
            configFileFolder = Path.Combine(basePath, "plugins", pPluginName,
                "config");

            plugin.pluginConfig = JsonConvert.DeserializeObject<PlugIn.PluginConfig>(PlugIn.loadPluginConfig(
                configFileFolder, configFileName
                ));
            if (!Directory.Exists(configFileFolder))
                Directory.CreateDirectory(configFileFolder);
            String localDbPath = Path.Combine(configFileFolder, "plugindb.sqlite");

            try
            {
                // The false argument makes sqlite-net store DateTime values as text rather than
                // ticks.
                pDb = new SQLiteAsyncConnection(localDbPath, false);
            }
            catch (Exception e)
            {
                System.Console.WriteLine(e.Message);
                System.Console.WriteLine(e.StackTrace);
            }

            return 0;
        }
        public void addToStartingBase(delayedBaseStart d)
        {
            startingBase.Add(d);
        }

        /// <summary>
        /// Pairs a component to start with the names of the bases it waits for.
        /// </summary>
        public class delayedBaseStart
        {
            /* important c'è sempre il nome del plugin che vuole essere avviato la prima volta */
            public string[] baseToWait;
            public EVESuperBase baseToInit;
        }

        /// <summary>
        /// Same signature as EventHandler; used for InitComplete.
        /// </summary>
        public delegate void ChangedEventHandler(object sender, EventArgs e);

        /// <summary>
        /// Empty hooks for subclasses; Backup receives the tar archive to write into.
        /// </summary>
        public virtual void Backup(ICSharpCode.SharpZipLib.Tar.TarArchive tar)
        {
        }
        public virtual void Restore()
        {
        }
    }
}
