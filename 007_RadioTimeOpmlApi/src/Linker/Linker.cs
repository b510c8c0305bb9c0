/*
 * Copies the value of one EVE parameter into other EVE parameters, with one widgetFunction for
 * each component that the logic assigns to the "linker" plugin. Linker_Plugin.Setup creates a
 * Linker_Base and starts it, which loads the plugin config and opens its SQLite file. When
 * components are ready, startAfterComponentsReady reads each linker component's customData JSON,
 * fills a widgetFunction's public fields and then calls configure, so those fields must be set
 * before configure runs. configure resolves the destination parameters and picks how copies are
 * triggered: a per-second timer aligned to copytime, or the source's Change event, optionally held
 * back by a restartable validation timer. execute then converts the source value to suit each
 * destination's component type.
 */
using System;
using System.Collections.Generic;
using Logic.Components.EVE;

using System.Runtime.InteropServices;
using System.Runtime.Serialization.Formatters.Binary;
using System.IO;
using System.Globalization;


using Newtonsoft.Json;
using Logic.Components.EVE;

using GarvoTix;
using System.Timers;
namespace Linker
{
    /// <summary>
    /// One source-to-destinations link; configure wires the trigger and execute does the copying,
    /// both reading the fields below.
    /// </summary>
    public class widgetFunction
    {

        // in questa classe verra caricato il valore del componente e dichiarata 
        // la funzione che deve gestire il cambio di valore
        public String linkedComponents = "";
        /// <summary>
        /// Seconds, as text, that the source must stay unchanged before a copy; parsed in
        /// configure, where 0 means copy at once on each change.
        /// </summary>
        public String validationTime = "";
        /// <summary>
        /// Period in seconds, as text; when it parses to a nonzero value, copies come from
        /// copyTimer instead of from the source's Change event.
        /// </summary>
        public String copyTime = "";


        /// <summary>
        /// Filled by configure from linkedComponents; execute walks it in order on each copy.
        /// </summary>
        List<EVEParameter> destinations = new List<EVEParameter>();

        public EVEInfo mainComponent;


        Int32 validationTimeInt = 0;
        /// <summary>
        /// Never enabled in configure: source_Change starts it and execute stops it, so it fires at
        /// most once per quiet period.
        /// </summary>
        System.Timers.Timer validationTimer = new System.Timers.Timer();
        System.Timers.Timer copyTimer = new System.Timers.Timer();

        int intcopyTime = 0;
        /// <summary>
        /// Second count seen on the previous copy tick, -1 before the first tick; updated on every
        /// tick.
        /// </summary>
        long lastCopySecond = -1;

        public EVEParameter source;
        /// <summary>
        /// When set, it receives the source's previous value as a double before switch,
        /// switch-release and some info destinations are updated.
        /// </summary>
        public EVEParameter previous;
        public Linker_Plugin.Linker_Base baseObject;

        /// <summary>
        /// Expects source, baseObject, linkedComponents, validationTime and copyTime already set;
        /// with a null source it wires nothing, so the widget never copies.
        /// </summary>
        public void configure()
        {

            if (source != null)
            {
                if (linkedComponents != "")
                {
                    // linkedComponents is a JSON array of objects whose "UId" is a parameter ID,
                    // e.g. [{"UId":"12"}] resolves parameter 12 through baseObject.
                    dynamic jsonConfig = JsonConvert.DeserializeObject(linkedComponents);
                    if (jsonConfig != null)
                    {
                        foreach (var h in jsonConfig)
                        {
                            String temp = (string)h["UId"];
                            EVEParameter destination = baseObject.searchByParameterId(Convert.ToInt32(temp));
                            if (destination != null)
                            {
                                destinations.Add(destination);
                                // Each resolved destination is flagged so it still sends when it
                                // is given a value equal to the one it already has.
                                destination.sendIfEqual = true;
                            }
                            else
                            {
                                Console.ForegroundColor = ConsoleColor.Red;
                                Console.WriteLine("Un parametro del linker non è stato trovato: " + mainComponent.parameterID);
                                Console.ResetColor();
                            }
                        }
                    }

                }


                // Seconds become the timer interval in milliseconds, e.g. "5" gives 5 * 1000 =
                // 5000 ms.
                validationTimeInt = Convert.ToInt16(validationTime);
                if (validationTimeInt != 0)
                {
                    validationTimer.Interval = validationTimeInt * 1000;
                    validationTimer.Elapsed += ValidationTimer_Elapsed;
                }
                try
                {
                    // A copytime that fails to parse is swallowed and leaves intcopyTime at 0, so
                    // the widget falls back to change-driven copying below.
                    intcopyTime = Convert.ToInt32(copyTime);
                    if (intcopyTime != 0)
                    {
                        // The tick is always one second whatever copyTime is; CopyTimer_Elapsed
                        // decides which ticks copy.
                        copyTimer.Interval = 1000;
                        copyTimer.Elapsed += CopyTimer_Elapsed;
                        copyTimer.Enabled = true;
                    }
                }
                catch (Exception)
                {
                 
                }
                // Change is subscribed only when no copy period is set, so timed copying and
                // change-driven copying never run together.
                if (intcopyTime == 0)
                {
                    source.Change += source_Change;

                }
            }


        }

        private void CopyTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            DateTime someDatetime = new DateTime(2010, 1, 1, 0, 0, 0);

            // The copy timer ticks every second, and a copy runs only on ticks whose whole-second
            // count since a fixed local midnight reaches or passes a multiple of copytime. Copies
            // therefore line up with the wall clock: copytime 60 copies at each hh:mm:00, and 3600
            // copies on the hour.
            long nowSecond = Convert.ToInt64((DateTime.Now - someDatetime).TotalSeconds);
            if (GarvoTix.libs.Utils.TimingEvents.reachedMultiple(nowSecond, lastCopySecond, intcopyTime))
            {
                execute();
            }
            // Stored after the check so reachedMultiple always compares this tick with the one
            // before it.
            lastCopySecond = nowSecond;

        }

        /// <summary>
        /// Reached only after validationTimeInt seconds pass with no new source change, since each
        /// change restarts the countdown.
        /// </summary>
        private void ValidationTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            execute();
        }

        private void source_Change(object sender, ComponentChangeEventArgs ca)
        {
           if (validationTimeInt != 0)
            {
                //reset the timer
                validationTimer.Stop();
                validationTimer.Start();
            }else
            {
                execute();
            }
                
            
        }
        


        /// <summary>
        /// Stopping the validation timer first keeps an auto-resetting timer from copying again on
        /// its next interval. Any exception is logged through baseObject and skips the remaining
        /// destinations of this run.
        /// </summary>
        private void execute()
        {
            validationTimer.Stop();
            try
            {
                foreach (EVEParameter destination in destinations)
                {
                Console.WriteLine("Changing linked object: " + destination.parameterName + " (" + destination.parameterID + ") to:" + source.getValueAsString());
                // Each destination type is tested by its own if, and only the matching branch
                // casts and updates it.
                if (destination.EVEComponentType == EVEComponentTypes.EVESwitch)
                {
                if (previous != null)
                {
                    previous.updateValue(source.getPreviousValueAsDouble());
                }
                
                ((EVESwitch)destination).updateValue(source.getValueAsString());
                }

                if (destination.EVEComponentType == EVEComponentTypes.EVESwitchRelease)
                {
                if (previous != null)
                {
                    previous.updateValue(source.getPreviousValueAsDouble());
                }
                ((EVESwitchRelease)destination).updateValue(source.getValueAsString());
                }

                // Info destinations get a double from slider and tuner sources and a string from
                // every other source type.
                if (destination.EVEComponentType == EVEComponentTypes.EVEInfo)
                {
                switch (source.EVEComponentType)
                {
                    case EVEComponentTypes.EVESlider:
                    {
                        double temp = source.getValueAsDouble();
                        ((EVEInfo)destination).updateValue(temp);
                    }
                    break;

                    case EVEComponentTypes.EVETuner:
                    {
                        Double temp = source.getValueAsDouble();
                        if (previous != null)
                        {
                            previous.updateValue(source.getPreviousValueAsDouble());
                        }
                        ((EVEInfo)destination).updateValue(temp);
                    }
                    break;
                    default:
                    {
                        if (previous != null)
                        {
                            previous.updateValue(source.getPreviousValueAsDouble());
                        }
                        
                            ((EVEInfo)destination).updateValue(source.getValueAsString());
                    }
                    break;


                }



                }

                // A failed float read or update is caught here, so the loop moves on to the next
                // destination.
                if (destination.EVEComponentType == EVEComponentTypes.EVEThermo)
                {
                    try
                    {
                        float temp = source.getValueAsFloat();
                        ((EVEThermo)destination).updateValue(temp);
                    }
                    catch
                    {
                    Console.WriteLine("");

                    }
                }

            // Byte destinations take the source value as an int.
            if (destination.EVEComponentType == EVEComponentTypes.EVEByte)
            {

                ((EVEByte)destination).updateValue(source.getValueAsInt());
            }

            if (destination.EVEComponentType == EVEComponentTypes.EVETuner)
            {

                ((EVETuner)destination).updateValue(source.getValueAsString());
            }

                // Slider destinations are updated only from slider or info sources; other source
                // types leave them unchanged.
                if (destination.EVEComponentType == EVEComponentTypes.EVESlider)
                {
                
                if (source.EVEComponentType == EVEComponentTypes.EVESlider)
                {
                    
                    float temp = source.getValueAsFloat();
                    ((EVESlider)destination).updateValue(temp);
                }

                if (source.EVEComponentType == EVEComponentTypes.EVEInfo)
                {

                    // Info text is parsed with the invariant culture, so "12.5" gives 12.5
                    // whatever the machine locale is.
                    double temp = System.Convert.ToDouble(source.getValueAsString(), CultureInfo.InvariantCulture);
                    ((EVESlider)destination).updateValue(temp);
                }
                }
                }

            }
        catch (Exception e2)
            {
            this.baseObject.debug(e2.Message);
            this.baseObject.debug(e2.StackTrace);
            }
        }

    }


}

namespace Linker_Plugin
    {
        /// <summary>
        /// Plugin main component: it builds and holds the widgetFunctions, and widgets resolve
        /// parameter IDs through its searchByParameterId.
        /// </summary>
        public class Linker_Base : EVESuperBase
        {

        /// <summary>
        /// Opened in start; stays null if the SQLite constructor throws.
        /// </summary>
        public SQLite.SQLiteAsyncConnection db;
        private string sqliteDbFile;
        private PluginConfig pluginConfig;
        public int parameterID = -1;
        public bool firstRequest = true;
        /// <summary>
        /// Fallback config text handed to loadPluginConfig, with the plugin status set to disabled.
        /// </summary>
        private string defaultConfig = "{\"configFileVersion\":\"1.0\",\"error\":0,\"description\":\"Linker_Plugin\",\"pluginStatus\":\"disabled\"}";
        private List<Linker.widgetFunction> widgets = new List<Linker.widgetFunction>();
        /// <summary>
        /// Guards startAfterComponentsReady so widgets are built and handlers attached only once.
        /// </summary>
        private bool alreadyStarted = false;
        private static readonly NumberFormatInfo DecimalSeparatorFormat = new NumberFormatInfo { NumberDecimalSeparator = ".", NumberGroupSeparator = "," };

        // This is the configuration object (config.json) map to 
        private class PluginConfig
            {
                /// <summary>
                /// Filled by name from the config JSON loaded in start; null when a key is absent.
                /// </summary>
                public String configFileVersion = null;
                public String error = null;
                public String description = null;
                public String pluginStatus = null;

            }

        public override void setComponentInitVar()
            {
                base.setComponentInitVar();

                name = "Linker_Base";
                company = "JALROVEX";
                originalUID = "Linker_Base";
            }

            /// <summary>
            /// Resolves the config folder under the executable folder, loads the config, ensures
            /// the folder exists and opens the database there. A database failure is printed and
            /// start still continues to the base start.
            /// </summary>
            public override int start()
            {

                basePath = GarvoTix.PlugIn.exeFolder();

                configFileFolder = System.IO.Path.Combine(basePath, "plugins", "Linker", "config");
                pluginConfig = JsonConvert.DeserializeObject<PluginConfig>(PlugIn.loadPluginConfig(configFileFolder, defaultConfig));
                if (!Directory.Exists(configFileFolder)) Directory.CreateDirectory(configFileFolder);
                sqliteDbFile = System.IO.Path.Combine(configFileFolder, "plugindb.sqlite");

                try
                {
                    db = new SQLite.SQLiteAsyncConnection(sqliteDbFile, false);
                }
                catch (Exception e)
                {
                    Console.WriteLine(e.Message);
                    Console.WriteLine(e.StackTrace);
                }

                return base.start();
            }


            /// <summary>
            /// Builds the widgets on the ready signal; an exception is only printed to the console,
            /// so it does not escape this handler.
            /// </summary>
            public override void EVEcomponentsReady(object s = null, EventArgs e = null)
            {
                try
                {

                    EVEdebug("Linker plugin Started", this);

                    startAfterComponentsReady();


                    if (pluginConfig != null)
                        EVEdebug("Configuration loaded", this);
                    else
                        EVEdebug("Configuration not found", this);


                }
                catch (Exception e2)
                {
                    Console.WriteLine(e2.Message);
                }


            }

          /// <summary>
          /// Reloads the config text on every call instead of returning the parsed pluginConfig.
          /// </summary>
          public override string getInfo()
            {

                String jsonConfigFile = PlugIn.loadPluginConfig(configFileFolder, defaultConfig);

                return jsonConfigFile;
            }

        private Boolean isMyComponent(Component c)
        {
           return true;

        }

        

        public override void addedComponentFromLogic(Component c)
        {

        }

        /// <summary>
        /// Each linker component's customData must be JSON such as
        /// {"sorgente":"7","linkedComponents":"[{\"UId\":\"12\"}]","validationtime":"0","copytime":"60"},
        /// where linkedComponents is itself a string holding the array.
        /// </summary>
        public override void startAfterComponentsReady()
        {
            if (alreadyStarted) return;
            alreadyStarted = true;
            List<Component> components = PlugIn.globalComponentList.findComponentsForSpecificPlugin("linker");
                foreach (Component component in components)
                {


               
                    String config = component.customData;

                    try
                    {
                        dynamic conf = JsonConvert.DeserializeObject(config);


                        if (conf != null)
                        {

                        
                            // now check parameters inside linker
                            Linker.widgetFunction wo = new Linker.widgetFunction();
                            wo.baseObject = this;
                            // A component that is not an EVEInfo throws here; the catch below logs
                            // it and skips only that component.
                            wo.mainComponent = (EVEInfo)component;
                            wo.linkedComponents = (string)conf["linkedComponents"];
                            String sorgente = (string)conf["sorgente"];

                            wo.validationTime = (string)conf["validationtime"];
                            wo.copyTime = (string)conf["copytime"];

                        
                    

                            // An unknown source ID leaves source null, so configure wires nothing,
                            // yet the widget is still added to the list.
                            wo.source = searchByParameterId(Convert.ToInt32(sorgente));
                           
                        

                            wo.configure();
                            widgets.Add(wo);
                        }
                    }catch(Exception e)
                    {
                        EVEdebug("Error checking input parameters");
                    }
                    








                }


                // Signalled after every component has been tried, even when some failed.
                OnInitComplete();
            }
        }







    public class Linker_Plugin : PlugIn
        {
            /// <summary>
            /// Class names are matched in upper case, so "Linker_Base" becomes "LINKER_BASE" and is
            /// stored that way in cclass. Any other class returns null, and an empty or null UID is
            /// replaced by a new GUID.
            /// </summary>
            public override Component newComponent(string componentClass, string componentUID = "", string componentName = "", string par = "")
            {
                Component component = null;

                if (componentUID == null || componentUID == "")
                    componentUID = Guid.NewGuid().ToString();

                 componentClass = componentClass.ToUpperInvariant();

                switch (componentClass)
                {


                case "LINKER_BASE":
                        component = new Linker_Base();
                        break;



                }

                if (component != null)
                {
                    component.init(this);
                    component.parameters = par;
                    component.plugin = this;
                    component.name = componentName;
                    component.uid = componentUID;
                    component.cclass = componentClass;
                }

                return component;
            }

            /// <summary>
            /// Called to initialise the PlugIn
            /// </summary>
            /// <param name="comp"></param>
            /// <returns>A string of XML that describes the components</returns>
            public override string Setup(out ComponentList comp)
            {
                UID = "Linker Plugin";
                name = "Linker";
                

                // Passing a null UID makes newComponent generate a GUID for the main component.
                Linker_Base mainComponent = (Linker_Base)newComponent("Linker_Base", null, "Linker_Base", "");
                componentList.Add(mainComponent);

                

                // Adds an on/off switch under the main component.
                Component s1 = new GarvoTix.Components.Switch(this, "LinkerOnOff", "LinkerOnOff");
                mainComponent.subComponents.Add(s1);



                

           // comp is assigned before start runs, so the caller gets the list even if start fails
           // later.
           comp = componentList;
                mainComponent.start();
                externalEditing = true;




                // Metadata read failures are ignored, leaving those fields at their prior values.
                try
                {
                version = readPropertyFromJson("Linker", "version");
                iconPath = readPropertyFromJson("Linker", "icon");

                initScript = readPropertyFromJson("Linker", "initscript");

                configScript = readPropertyFromJson("Linker", "configscript");
                }
                catch
                {

                }
                // The return value is a fixed XML block, independent of the components created
                // above.
                return "\r\n            <Plugin>\r\n              <FirstName status=\"required\">Jim</FirstName>\r\n              <LastName status=\"required\">Smith</LastName>\r\n            </Plugin>\r\n            ";
            }

            /// <summary>
            /// Sets the identity again; name here differs from the one that Setup assigns.
            /// </summary>
            public override int Init()
            {
                base.Init();
                UID = "Linker Plugin";
                name = "Linker Plugin";

              
                return 0;
            }

            /// <summary>
            /// Called once a second
            /// </summary>
            /// <returns></returns>
            public override int Execute()
            {
               

                return 0;
            }


            /// <summary>
            /// The logic engine is about to close
            /// </summary>
            /// <returns></returns>
            public override int Term()
            {
                return 0;
            }

            public override string GetXmlDescription()
            {

                // Describes the plugin as an element with no child entries.
                String xml = "<plugin title='Linker Plugin' v='0.0.1'>";


                xml += "</plugin>";

                return xml;
            }
        }


        
    }
