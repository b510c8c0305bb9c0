/*
 * Sets up a plugin that creates one base logic component, attaches an on/off switch to it, and
 * builds a widget for each component assigned to the plugin. Setup creates the base through
 * newComponent, adds the switch, then calls start, which finds the config folder, loads the plugin
 * config and opens a SQLite connection. Later, startAfterComponentsReady reads each plugin
 * component's customData JSON, resolves its week selector and linked weeks by parameter ID,
 * configures a widget, and collects the widgets. It then signals OnInitComplete.
 */
using System;
using System.Collections.Generic;
using GarvoTix;
using Logic;
using Logic.Components.EVE;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.IO;
using System.Runtime.InteropServices;
using System.Globalization;



namespace WeekTimerCalendar_Plugin
{
	public class WeekTimerCalendar_Base: EVESuperBase // ---------------------------------------------------------------- WeekTimerCalendar_Base
	{
	
		public int parameterID = -1;


        public bool firstRequest = true;

		/// <summary>
		/// Stays null if the connection constructor throws, because start only logs that exception.
		/// </summary>
		public SQLite.SQLiteAsyncConnection db;
		private string sqliteDbFile;

		/// <summary>
		/// Fallback JSON given to loadPluginConfig together with the config folder, both in start
		/// and in getInfo.
		/// </summary>
		private string defaultConfig = @"{""configFileVersion"":""1.0"",""error"":0,""description"":""WeekTimerCalendar_Plugin"",""pluginStatus"":""enabled""}";


        /// <summary>
        /// Filled in startAfterComponentsReady with one entry per component whose customData parses
        /// to a non-null value and whose setup does not throw.
        /// </summary>
        public List<WeekTimerCalendar.widgetFunction> widgets = new List<WeekTimerCalendar.widgetFunction>();

        /// <summary>
        /// Formats numbers with '.' as the decimal separator and ',' as the group separator,
        /// whatever the current culture is.
        /// </summary>
        private static readonly NumberFormatInfo DecimalSeparatorFormat = new NumberFormatInfo { NumberDecimalSeparator = ".", NumberGroupSeparator = "," };



        public override void setComponentInitVar()
        {
            base.setComponentInitVar();

            name = "WeekTimerCalendar_Base";
            company = "JALROVEX";
            originalUID = "WeekTimerCalendar_Base";
        }

 		/// <summary>
 		/// Returns 0 even when opening the database fails.
 		/// </summary>
 		public override int start()
		{
			basePath = PlugIn.exeFolder();
			
			configFileFolder = Path.Combine(basePath, "plugins", "WeekTimerCalendar", "config");
			plugin.pluginConfig = JsonConvert.DeserializeObject<PlugIn.PluginConfig> (PlugIn.loadPluginConfig(configFileFolder, defaultConfig));
	
			if (!Directory.Exists(configFileFolder))
				Directory.CreateDirectory (configFileFolder);
			
			sqliteDbFile = Path.Combine (configFileFolder, "plugindb.sqlite");

			
		    try
		    {
				db = new SQLite.SQLiteAsyncConnection(sqliteDbFile, false);
		    }
                catch (Exception e)
                {
                    Console.WriteLine(e.Message);
                    Console.WriteLine(e.StackTrace);
                }
				
			return 0;
		} // int start()
 		
 		
 		/// <summary>
 		/// Reads the config text again on every call, using the configFileFolder that start sets.
 		/// </summary>
 		public override string getInfo()
		{
			return PlugIn.loadPluginConfig(configFileFolder, defaultConfig);
		}// getInfo()

        /// <summary>
        /// Accepts every component; it applies no filter.
        /// </summary>
        private bool isMyComponent(Component c)
        {
            
            return true;
        }
		
		
		
		public  override void startAfterComponentsReady() // Executed only once at the startup
		{
		
            List<Component> compList = PlugIn.globalComponentList.findComponentsForSpecificPlugin("WeekTimerCalendar");
            foreach (Component comp in compList)
            {
                string customData = comp.customData;
                try
                {
                    // Each component is handled inside its own try block. Malformed JSON or a
                    // failed cast to EVEInfo is logged, that component is skipped, and the loop
                    // goes on.
                    dynamic d = JsonConvert.DeserializeObject(customData); // new for having different config for each "WeekTimerCalendar" component

                    if (d != null)
		            {
                        WeekTimerCalendar.widgetFunction widget = new WeekTimerCalendar.widgetFunction();
			            widget.baseObject = this;
			            widget.mainComponent = (EVEInfo)comp;
			            // True only for the exact string "true". A missing key or any other value
			            // gives false.
			            widget.defaultTimer = (string)d["default"] == "true"?true:false;
                        widget.weekSelector = searchByParameterId((string)d["weekselector"]);
                        
                        // Without a week selector, the widget is still configured and added, but
                        // with no linked weeks.
                        if (widget.weekSelector != null)
                        {

                            // "weeks" is itself a JSON string that holds an array of objects, each
                            // with a UId.
                            string strWeeks = (string)d["weeks"];
                           
                            if (strWeeks!="" && strWeeks!=null)
                            {

                                dynamic d2 = JsonConvert.DeserializeObject(strWeeks); // LinkedParams
                                
                                if (d2 != null)
                                    foreach (dynamic j in d2)
                                    {
                                        string UId = (string)j["UId"];
                                        // A null UId converts to 0. A non-numeric UId throws, and
                                        // the outer catch then drops the whole widget.
                                        EVEParameter parAppLink = searchByParameterId(Convert.ToInt32(UId));
                                        if (parAppLink != null)
                                        {

                                            // UIds that match no parameter are skipped without
                                            // notice.
                                            widget.linkedWeeks.Add(parAppLink);

                                        }
                                    }
                            
                              }
                            }
                               
                        
                        // Runs before Add, so a widget whose configure throws never reaches the
                        // list.
                        widget.configure();
			            widgets.Add(widget);
                        
		            }
                }
                catch (Exception e)
                {
                    Console.WriteLine(e.Message);
                    EVEdebug(e.Message, this);
                    EVEdebug(e.StackTrace, this);
                }
            }
            
            
			
			// Runs once after the loop, even if no widget was built.
			OnInitComplete();
		}
		

	} // Class WeekTimerCalendar_Base
	
	
	
	

	public class WeekTimerCalendar_Plugin : PlugIn// ---------------------------------------------------------------- WeekTimerCalendar_Plugin
	{

				
		/// <summary>
		/// The class name is matched after conversion to upper case, so "WeekTimerCalendar_Base"
		/// becomes "WEEKTIMERCALENDAR_BASE". Any other class returns null. A null or empty UID is
		/// replaced with a new GUID.
		/// </summary>
		public override Component newComponent(string componentClass, string componentUID = "", string componentName = "", string par = "") // New method for all plugins
		{			
			Component newComponent = null;
			
			if ((componentUID == null) || (componentUID == ""))
				componentUID = Guid.NewGuid ().ToString ();
					
			// There is only one logic class for this plugin		
			componentClass = componentClass.ToUpperInvariant();
			switch (componentClass) {

					case "WEEKTIMERCALENDAR_BASE":
							newComponent = (Component)new WeekTimerCalendar_Base ();
							break;
					
				}

			if (newComponent != null) {
				// init runs before parameters, name and uid are assigned, so it only sees their
				// defaults. cclass is stored in its upper-case form.
				newComponent.init (this);
				newComponent.parameters = par;
				newComponent.plugin = this;
				newComponent.name = componentName;
				newComponent.uid = componentUID;
				newComponent.cclass = componentClass;
			}
				
			return newComponent;
		} // newComponent()		
	
		
		public override string Setup(out ComponentList comp) // Configuration
		{
            
            // Do any setup needs for the plugin here. For example to load config files and or 
            // create any components etc.
            
            string XmlSetup = null;
            comp = null;
            

            UID = "WeekTimerCalendar Plugin";
            name = "WeekTimerCalendar";

            // Passing a null UID makes newComponent generate a GUID for the base.
            Component weekTimerBase = newComponent ("WeekTimerCalendar_Base", null, "WeekTimerCalendar_Base"); // Create a new WeekTimerCalendar_Base 
            componentList.Add (weekTimerBase);
			
						
			Component weekTimerCalendarOnOff = new GarvoTix.Components.Switch(this, "WeekTimerCalendarOnOff", "WeekTimerCalendarOnOff"); // Create a new component "Switch" and add it to the LPanel General switches tab
			// The switch belongs to the base component rather than directly to the plugin list.
			weekTimerBase.subComponents.Add(weekTimerCalendarOnOff); // Only subcomponents added via base.subcomponents will save value/history in the database and show it on the panel
			
			
			// The caller receives the plugin's componentList, which now holds the base component.
			comp = componentList;
			// start is called here directly, so the config folder and database are prepared before
			// the metadata reads below.
			weekTimerBase.start();


            // If reading a property fails, the error is logged and the same XML is returned.
            // Properties read before the failure keep their values.
            try
            {
        		externalEditing=true;
                version= PlugIn.readPropertyFromJson("WeekTimerCalendar", "version");
                iconPath = PlugIn.readPropertyFromJson("WeekTimerCalendar", "icon");
                initScript = PlugIn.readPropertyFromJson("WeekTimerCalendar", "initscript");
                configScript = PlugIn.readPropertyFromJson("WeekTimerCalendar", "configscript");

                XmlSetup = @"
            <Plugin>
              <FirstName status=""required"">Jim</FirstName>
              <LastName status=""required"">Smith</LastName>
            </Plugin>
            ";
            }
            catch (Exception e)
			{
				Console.WriteLine( e.Message);
				XmlSetup = @"
            <Plugin>
              <FirstName status=""required"">Jim</FirstName>
              <LastName status=""required"">Smith</LastName>
            </Plugin>
            ";
			}
                        
			return XmlSetup;
		} // Setup()


   

        public override int Init()
        {
			base.Init();

            // These values differ from the name Setup assigns, so whichever method runs last
            // decides the name.
            UID = "WeekTimerCalendar Plugin" ;
            name = "WeekTimerCalendar Plugin";

            
            return 0;
        }
		
		
        /// <summary>
        /// Does no work per cycle and always reports 0.
        /// </summary>
        public override int Execute()
        {
			return 0;
		}
	
		
        public override int Term() // When stopping the plugin
        {            
			return 0;
		}


        /// <summary>
        /// Returns a fixed descriptor with no settings inside the plugin element.
        /// </summary>
        public override string GetXmlDescription() // When using backup plugin functionality.
        {
            
            string XmlDescription = "<plugin title='WeekTimerCalendar Plugin' v='0.0.1'>";


            XmlDescription += "</plugin>";
	
            return XmlDescription;
		}

	} // Clas WeekTimerCalendarPlugin
} // namespace WeekTimerCalendar_Plugin
