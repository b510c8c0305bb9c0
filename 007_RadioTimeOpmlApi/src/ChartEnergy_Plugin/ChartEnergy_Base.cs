using System;
using System.IO;
using System.Collections.Generic;
using Logic.Components.EVE;
using System.Reflection;
using Newtonsoft.Json;
using GarvoTix;
using System.Globalization;

namespace ChartEnergy_Plugin
{
/// Class: ChartEnergy_Base
///
/// Functions:
///     setComponentInitVar():
///     Calls the method on the parent class, and sets the parameters name, company,
///     and originalUID (of the component), with "ChartEnergy_Base"
///
///     bool isMyComponent(Component c):
///     Receives a component and returns true if that component is being managed
///     by the plugin. For now, fixed to return true.
///
///     start():
///     Gets the directory of the main executable and assigns it to basePath. Then gets
///     the configFileFolder from the basePath and loads the basic configuration by reading
///     the JSON file or by loading the string defaultConfig. If the folder does not exist,
///     it gets created.
///
///     updateComponentFromLogic(Component c):
///     This is called when CORE modifies some info about a component. For the on/off
///     component it sets the plugin status, serializes the configuration to JSON and
///     passes it to updateInfo.
///
///     string updateInfo(string json):
///     This function is called when there's a change in the configuration. It overwrites
///     the configuration file, updates the global variable pluginConfig to the
///     new one, and keeps the on/off component in sync.
///
///     string getInfo():
///      This function returns the stored configuration, or the default one.
///
///     addedComponentFromLogic(Component c): 
///     This function is called when CORE adds a new component. Not implemented.
///     
///     
///     startAfterComponentsReady():
///     This functions sets alreadyStarted to true, and finds all components assigned to this plugin,
///     For each one found, deserializes the customData (of the component) from a string, to an
///     object, reads the settings of the widget and links the related components. Once configured,
///     adds the new widgetFunction to the list. Once finished, calls OnInitComplete().
///
///     EVEcomponentsReady(object s = null, EventArgs e = null):
///     This function prints on the console that the plugin has started, and calls the function
///     startAfterComponentsReady(), and if the configuration has been initialized, prints on
///     the console that the pluginConfiguration has loaded.
///
///     
public class ChartEnergy_Base : EVESuperBase
{
    public int parameterID = -1;
    public bool firstRequest = true;
    public Mono.Data.Sqlite.SqliteConnection sqliteConnection;
    // Standard output configuration file (JSON).
    private string defaultConfig = "{\"configFileVersion\":\"1.0\",\"error\":0,\"description\":\"ChartEnergy_Plugin\",\"pluginStatus\":\"disabled\"}";

    //List of variables

    public List<ChartEnergy.widgetFunction> widgets = new List<ChartEnergy.widgetFunction>();
    private bool alreadyStarted = false;

    private static readonly NumberFormatInfo DecimalSeparatorFormat = new NumberFormatInfo() { NumberDecimalSeparator = ".", NumberGroupSeparator = "," };

    // Config class.
    class PluginConfig
    {
        /// <summary>
        /// Json.NET turns the numeric "error" of the default config (0) into the string "0".
        /// </summary>
        public string configFileVersion = null;
        public string error = null;
        public string description = null;
        public string pluginStatus = null;
    }

    private PluginConfig pluginConfig = null; // current plugin config.

    /// <summary>
    /// Sets the initial component variables.
    /// </summary>
    public override void setComponentInitVar()
    {
        base.setComponentInitVar();
        // initial component variables.
        name = "ChartEnergy_Base";
        company = "JALROVEX";
        originalUID = "ChartEnergy_Base";
    }

    /// <summary>
    /// Loads the plugin configuration.
    /// </summary>
    public override int start()
    {
        // loads the configfile.
        basePath = GarvoTix.PlugIn.exeFolder();
        configFileFolder = System.IO.Path.Combine(this.basePath,"plugins", "ChartEnergy", "config");
        // Uses the saved file if there is one, otherwise defaultConfig.
        pluginConfig = JsonConvert.DeserializeObject<PluginConfig>(PlugIn.loadPluginConfig(configFileFolder, defaultConfig));

        // Created here so later saves from updateInfo have a folder to write into.
        if (!Directory.Exists(configFileFolder))
            Directory.CreateDirectory(configFileFolder);

        return 0;
    }

    /// <summary>
    /// Manages the components initialized confirmation.
    /// </summary>
    public override void EVEcomponentsReady(object s = null, EventArgs e = null)
    {
        EVEdebug("ChartEnergy plugin Started", this);
        startAfterComponentsReady();

        // A null config means neither the file nor the default produced one.
        if (pluginConfig != null)
            EVEdebug("Configuration loaded", this);
        else
            EVEdebug("Configuration not found", this);
    }

    /// <summary>
    /// Update logic component.
    /// </summary>
    // Updates from logcomponent
    public override void updateComponentFromLogic(Component c)
    {
        // update
        if (c.uid == "ChartEnergyOnOff")
        {
            // Values other than "true"/"false" leave the status unchanged, but the config is still
            // re-saved.
            if (c.value.ToString().ToLower() == "true")
            {
                pluginConfig.pluginStatus = "enabled";
            }

            if (c.value.ToString().ToLower() == "false")
            {
                pluginConfig.pluginStatus = "disabled";
            }
            // Goes through updateInfo so the file, the in-memory config and the switch change
            // together.
            string json = JsonConvert.SerializeObject(pluginConfig);
            updateInfo(json);
        }
    }

    /// <summary>
    /// Provided functionality to external processes. Update/CreateNew config
    /// </summary>
    public override string updateInfo(string json)
    {
        // escape special char(s).
        json = json.Replace("\\\"", "\"");
        pluginConfig = JsonConvert.DeserializeObject<PluginConfig>(json);

        if (pluginConfig.pluginStatus == "disabled")
        {
            Component myComponent = PlugIn.globalComponentList.searchUID("ChartEnergyOnOff");
            if (myComponent.value.ToString().ToLower() == "true")
            {
                myComponent.updateValue("false");
            }
        }
        else
        {
            Component myComponent = PlugIn.globalComponentList.searchUID("ChartEnergyOnOff");
            if (myComponent.value.ToString().ToLower() == "false")
            {
                myComponent.updateValue("true");
            }
        }
        // Save config to text file.
        PlugIn.savePluginConfig(configFileFolder, json);
        EVEdebug("New configuration saved", this);

        // Always returns an empty string, whatever the outcome.
        return "";
    }

    /// <summary>
    /// Provides configuration joson to central
    /// </summary>
    public override string getInfo()
    {
        // retrieve config from file
        string json = PlugIn.loadPluginConfig(configFileFolder, defaultConfig);

        return json;
    }

    private bool isMyComponent(Component c)
    {
        // Accepts every component.
        return true;
    }

    /// <summary>
    /// Adds the component.
    /// </summary>
    public override void addedComponentFromLogic(Component c)
    { 

    }

    /// <summary>
    /// Starting the plugin.
    /// </summary>
    public override void startAfterComponentsReady()
    {
        // Guards against a second ready event, which would otherwise build every widget twice.
        if (alreadyStarted) return;
        alreadyStarted = true;
        // Matches components registered under the lowercase plugin name.
        var WidgetComponents = PlugIn.globalComponentList.findComponentsForSpecificPlugin("chartenergy");
        foreach (Component mainComponent in WidgetComponents)
        {
	    string jsondata = mainComponent.customData;
            try
            {
		// A JSON null yields null here, and that component is skipped without an error.
		dynamic customData = JsonConvert.DeserializeObject<object>(jsondata);
                if (customData != null) {

                ChartEnergy.widgetFunction thisWidget = new ChartEnergy.widgetFunction();
                thisWidget.baseObject = this;

                    // Drops the first character and keeps the next six. A value shorter than seven
                    // characters throws, and the catch below then skips this widget.
                    thisWidget.color_production = ((string)customData["productioncolor"]).Substring(1,6);
                    thisWidget.color_immission = ((string)customData["immissioncolor"]).Substring(1,6);
                    thisWidget.color_consumption = ((string)customData["consumptioncolor"]).Substring(1,6);
		    string ProductionUID = (string)customData["production"];
                    string ImmissionUID = (string)customData["immission"];
                    string ConsumptionUID = (string)customData["consumption"];
                    string DestinationUID = (string)customData["destination"];
                    // "None" means no linked component. Otherwise the UID is the type prefix plus
                    // the stored id, e.g. "12" looks up "EVEInfo12". If the found component is not
                    // an EVEInfo, the cast throws and the whole widget is skipped.
                    if (ProductionUID != "None") thisWidget.production = (EVEInfo)PlugIn.globalComponentList.searchUID("EVEInfo"+ProductionUID);
                    if (ImmissionUID != "None") thisWidget.immission = (EVEInfo)PlugIn.globalComponentList.searchUID("EVEInfo"+ImmissionUID);
                    if (ConsumptionUID != "None") thisWidget.consumption = (EVEInfo)PlugIn.globalComponentList.searchUID("EVEInfo"+ConsumptionUID);
                    if (DestinationUID != "None") thisWidget.destination = (EVEInfo)PlugIn.globalComponentList.searchUID("EVEInfo"+DestinationUID);
                
		    string mainChart= (string)customData["mainChart"];
                    string selectorInfo= (string)customData["selectorInfo"];
                

		    //SELECTOR
                    string day = (string)customData["day"];
                    string month = (string)customData["month"];
                    string week = (string)customData["week"];
                    string year = (string)customData["year"];

                    string selector = (string)customData["selector"];

                    thisWidget.dayytext= (string)customData["dayytext"];
                    thisWidget.monthytext= (string)customData["monthytext"];
                    thisWidget.weekytext= (string)customData["weekytext"];
                    thisWidget.yearytext= (string)customData["yearytext"];

                    //SCALE PARAMS
                    string dayscale= (string)customData["dayscale"];
                    string weekscale= (string)customData["weekscale"];
                    string monthscale= (string)customData["monthscale"];
                    string yearscale= (string)customData["yearscale"];


                    // Parsed with the invariant culture so "1.5" reads as 1.5 whatever the server
                    // locale is. NumberStyles.Any also accepts group separators, e.g. "1,000.5"
                    // gives 1000.5. A missing or unparsable value leaves the scale at 0.
                    Double.TryParse(dayscale, NumberStyles.Any, CultureInfo.InvariantCulture, out thisWidget.dayscale);
                    Double.TryParse(weekscale, NumberStyles.Any, CultureInfo.InvariantCulture, out thisWidget.weekscale);
                    Double.TryParse(monthscale, NumberStyles.Any, CultureInfo.InvariantCulture, out thisWidget.monthscale);
                    Double.TryParse(yearscale, NumberStyles.Any, CultureInfo.InvariantCulture, out thisWidget.yearscale);

                    // Period buttons follow the same "None"/prefix rule as the EVEInfo links, here
                    // with the "EVESwitchRelease" prefix.
                    if (day != "None") thisWidget.day = (EVESwitchRelease)PlugIn.globalComponentList.searchUID("EVESwitchRelease"+day);
                    if (month != "None") thisWidget.month = (EVESwitchRelease)PlugIn.globalComponentList.searchUID("EVESwitchRelease"+month);
                    if (week != "None") thisWidget.week = (EVESwitchRelease)PlugIn.globalComponentList.searchUID("EVESwitchRelease"+week);
                    if (year != "None") thisWidget.year = (EVESwitchRelease)PlugIn.globalComponentList.searchUID("EVESwitchRelease"+year);

                    if (selector != "None") thisWidget.selector = (EVETuner)PlugIn.globalComponentList.searchUID("EVETuner"+selector);
                    if (selectorInfo != "None") thisWidget.selectorInfo = (EVEInfo)PlugIn.globalComponentList.searchUID("EVEInfo"+selectorInfo);

		// The dashboard component itself must be an EVEInfo, or the widget is dropped by the
		// catch.
		thisWidget.mainComponent = (EVEInfo)mainComponent;
		
                //Inicializamos y configuramos el widget
                thisWidget.configure();

                // A widget is listed only after every lookup and configure() have succeeded, so
                // the list never holds half-configured widgets.
                widgets.Add(thisWidget);
                }
            }
            catch(Exception ee)
            {
                // Errors are handled per component, so one bad widget does not stop the others
                // from loading.
                EVEdebug("Error checking input parameters", null);
                Console.WriteLine(ee.Message);
            }
        }
        // Runs even when some widgets failed to load.
        OnInitComplete();
    }

}
}
