using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using System.Runtime.InteropServices;
namespace GarvoTix
{
    public class Component
    {
        public delegate void ChangingHandler(object sender, ComponentChangeEventArgs ca);
        public delegate bool validateChange(Component c, ref object value);

        public enum eChangeType
        {
            Read,
            Write,
            Response,
            Physical,
            physical, write, read, value, VALUE, VALUESET, READ, UPDATE, UPDATING, RECUPDATING, ON, OFF, INITING,
            BATTERY, CONFIGURATION, hardware, internalSet, protocolSet, globalUpdate, Send, UpdateNoChange,
            UpdatedValue, ForceSendWidgetcomponentChange, OnlyViaOMM
        }

        public enum DELAY_MODE
        {
            ActivateTimerOnUpdates, // ad ogni update il timer si riazzera comportandosi come un buffer con una costante d'uscita
            ActivateTimerOnce // il timer viene attivato all update di stato, e fare durare l'evento finche scatta il timer 
        }
        public class ComponentTimer
        {
            public System.Timers.Timer timer;
            public object valAfterDelay;
            public bool? valAfterDelayTime;
            public Component component;
            public bool physical;
            public long duration = 0;

        }

        public enum eType { NoType, RGBLight, DropDown, Info, ColorInfo, TextInfo, Shutter, Slider, IPCamera, Switch, Lock, Pulse, Thermostat, TimedThermostat, Seeker,Tuner, WebPage,Scenario,Timer,Widget,BarGraph,Sensor,ZONE,NUMBER,inOut};
        public enum eConnectedType { NoType,Lamp,Color_Lamp,LED_Lamp, Solar_panels, Wind, Luminance, Relative_Humidity, Temperature, Power,SensorOnOff};

        /// <summary>
        /// Type of the component
        /// </summary>
        public string cclass;

        /// <summary>
        /// If the component is a subcomponent this is the owner of the component
        /// </summary>
        public Component subComponentOf;

        /// <summary>
        /// The plugin that created the component
        /// </summary>
        public PlugIn plugin;

        /// <summary>
        /// Type of the component
        /// </summary>
        public string type;
        /// <summary>
        /// The icon to use to represent the component
        /// </summary>
        public string iconName;

        /// <summary>
        /// Stored the last info received from the periphic network
        /// </summary>

        public string lastInfoReceived;
        /// <summary>
        /// Name of the component, it is for the user
        /// </summary>
        public string name;

        /// <summary>
        /// The title is used for the html output
        /// </summary>
        public string title;

        /// <summary>
        /// Raw stored value of the component
        /// </summary>
        public object _value = null;

        /// <summary>
        /// The value of the component before the last change
        /// </summary>
        public object previousValue = null;

        /// <summary>
        /// The logical value of the component
        /// </summary>
        public object value
        {
            // Null means not yet received. Every reader that goes through this getter gets
            // ValueNotReady instead of null, which is why the conversions below rethrow that
            // exception rather than log it.
            get
            {
                if (_value == null)
                {
                    throw new ValueNotReady(this);
                }
                return _value;
            }
            set
            {
                // Every assignment moves the old value into previousValue, including the internal
                // rewrites that strip "%" in the conversion getters and the "" placeholder in
                // updateValueWithMode.
                previousValue = _value;
                _value = value;
            }
        }

        public bool isValid()
        {
            if (_value == null) return false;
            return true;
        }


        /// <summary>
        /// Events ID   0 still undefined =  External 1=INPUT 2=Timer 3=Interval 10=Logic Event  20,21,22=IO
        /// </summary>
        public int EVE_ID;   //0 still undefined =  External 1=INPUT 2=Timer 3=Interval 10=Logic Event  20,21,22=IO
        /// <summary>
        /// UID of the component
        /// </summary>
        public string uid = "";

        /// <summary>
        /// UID of the component when loaded the first time from the logic configuration file,
        /// if the UID is changed the new UID is store in uid and the old one in originalUID.
        /// Needed for the backup system
        /// </summary>
        public string originalUID;

        /// <summary>
        /// If true all information incoming from the column are logged in the log file
        /// </summary>
        public bool log;
        /// <summary>
        /// Local log file
        /// </summary>
        public string logFile;

        /// <summary>
        /// Returns various connectors inputs in a list
        /// </summary>
        public List<Connector> inputs = new List<Connector>();

        /// <summary>
        /// Returns various connectors outputs in a list
        /// </summary>
        public List<Connector> outputs = new List<Connector>();

        /// <summary>
        /// List of the subComponents
        /// </summary>
        public ComponentList subComponents = new ComponentList();

        /// <summary>
        /// If the component is a component parameter this is the component that use it as parameter
        /// </summary>
        public Component parameterComponent;

        /// <summary>
        /// If the component is a component parameter this is the name of the parameter in the using component
        /// </summary>
        public string parameterName;

        /// <summary>
        /// If this component is used as parameter in various other component this the list of the relative component
        /// </summary>
        public ComponentList isParameterOf = new ComponentList();

        /// <summary>
        /// Raw script stored in the configuration
        /// </summary>
        public string script;

        /// <summary>
        /// Used in the old visual logic editor, probably deprecated
        /// </summary>
        public event ChangingHandler Change;
        /// <summary>
        /// Used in the old visual logic editor, probably deprecated
        /// </summary>
        public event EventHandler Ready;

        /// <summary>
        /// Not used, probably deprecated
        /// </summary>
        public DateTime lastChangeTime;
        /// <summary>
        /// Not used, probably deprecated
        /// </summary>
        public Message lastChangeMessage;

        /// <summary>
        /// plugin-Dependent object for any future information storing
        /// </summary>
        public object supportObject;

        /// <summary>
        /// The component can stare whatever object with this object containter, plugins use it to store information about the component having a key with plugin.uid
        /// </summary>
        public Dictionary<Object, Object> objectContainer = new Dictionary<Object, Object>();
        /// <summary>
        /// This can be used also from users to store info about the component when transfered between plugins and in the configuration get/set methods
        /// </summary>
        public Dictionary<string, string> gatewayParameter = new Dictionary<string, string>();
        /// <summary>
        /// For the new visual logic editor, the configuration editor, belongs to the configuration editor
        /// </summary>
        public string x, y;
        /// <summary>
        /// Version of the component
        /// </summary>
        public string version;
        /// <summary>
        /// Stored parameters of the components. Not used anymore
        /// </summary>
        public string parameters;
        /// <summary>
        /// True if the component uses a manual change
        /// </summary>
        public bool manualChange=false;
        /// <summary>
        /// Only for internal use
        /// </summary>
        public bool single;

        public string data;

        public bool sendToEditor;

        /// <summary>
        /// Information contained in the component, exported as containedInfo
        /// </summary>
        public string content;

        public string company;

        public eType typeOfComponent;

        public eConnectedType subTypeOfComponent;

        /// <summary>
        /// Custom data format from a plugin version
        /// </summary>
        public Dictionary<string,object> supportDinamicData = new Dictionary<string,object>();
        /// <summary>
        /// Specified the plugin to use to render the component on the gayeway
        /// </summary>
        public string customDataPluginName = "";
        /// <summary>
        /// Specified the plugin to use to change/actuate the component on the gayeway
        /// </summary>
        public string gateway_protocol_name = "";
        /// <summary>
        /// Specified the plugin to use to render the component on the configurator
        /// </summary>
        public string widgetPluginName = "";

        /// <summary>
        /// Send an event over iEVENTs only if the value is changed
        /// </summary>
        public bool sendEventOnlyOnValueChange = false;

        /// <summary>
        /// Object that tracks used component in other components
        /// </summary>
        public Dictionary<string, Object> usedIn = new Dictionary<string, object>();

        /// <summary>
        /// If true save the state of the component when changed
        /// </summary>
        public bool saveOnChange=false;
        
        /// <summary>
        /// If true the component will appear only in the configurator and will be activated only if the configurator is running
        /// </summary>
        public bool setupOnly= false;
        /// <summary>
        /// If true the component will appear only in the configurator and will be removed if the configuration is saved and the gateway is restarted
        /// </summary>
        public bool setupView = false;


        /// <summary>
        /// This is an implements of this underline the implementation does its own work now done by test at any cicle
        /// </summary>
        public bool inibited = false;

        /// <summary>
        /// This is used to send the event to the plugin of the component interested in the change of value of the component
        /// </summary>
        public ComponentList physicalChange = new ComponentList();


        string _userData="";
        /// <summary>
        /// The user setting of the component
        /// </summary>
        public string userData
        {
            set
            {
                // The console output only signals that a non-empty userData is being cleared. The
                // assignment still happens.
                if (_userData != "" && value == "")
                {
                    Console.WriteLine("ciao");

                }
                _userData = value;
            }
            get { return _userData; }
        }

        /// <summary>
        /// Internal uid used for user data management
        /// </summary>
        public string userDataUid = "";
        /// <summary>
        /// The plugin that export or manage the userdata
        /// </summary>
        public string userDataPlugin { get;set;} = "";
        /// <summary>
        /// Internal custom data saved by the component this is not a user data
        /// </summary>
        public string customData = "";
        /// <summary>
        /// Internal uid used for custom data management
        /// </summary>
        public string customDataUid = "";

        /// <summary>
        /// Search tags saved by the component
        /// </summary>
        public string customTags = "";

        /// <summary>
        /// Recordings that to be saved in the history db on external object
        /// </summary>
        public string customDatarecordings = "";

        public object JSONStructure = null;

        public object JSONGateway = null;

        public object JSONLogicData = null;

        public bool sendIfEqual = false;

        /// <summary>
        /// This is a function that allow you to validate a component change
        /// </summary>
        public List<validateChange> validateChangeFunctions = new List<validateChange>();

        /// <summary>
        /// Indicate if the value provided is valid or not
        /// </summary>
        public bool valueValid = false;

        /// <summary>
        /// The tags that represent some information about the component
        /// </summary>
        public ComponentTags tags = new ComponentTags();



        /// <summary>
        /// Add a function change validator
        /// </summary>
        /// <param name="function"></param>
        public void  validateChangeAdd(validateChange function)
        {
            validateChangeFunctions.Add(function);
        }
        /// <summary>
        /// Remove a function change validator
        /// </summary>
        /// <param name="function"></param>
        public void validateChangeRemove(validateChange function)
        {
            validateChangeFunctions.Remove(function);
        }
        /// <summary>
        /// Validate a change value for the component
        /// </summary>
        /// <param name="c"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public bool validateChangeCheck(Component c, ref Object value)
        {
            foreach (var v in validateChangeFunctions)
            {
                // Validators run in the order they were added and stop at the first false. Each
                // one can replace the value through the ref parameter, and the next one sees that
                // replaced value.
                if (v(c, ref value) == false) return false;
            }
            return true;
        }

        /// <summary>
        /// Search if a tag is present
        /// </summary>
        /// <param name="tag"></param>
        /// <returns></returns>
        public bool isTagPresent(string tag)
        {
            return tags.isTagPresent(tag);
        }

        /// <summary>
        /// Fill the tags with data from te component custom tags
        /// </summary>
        public void fillTags()
        {
            tags.fillTagsFromComponent(this,customTags);
        }
        /// <summary>
        /// Constructor
        /// </summary>
        public Component()
        {
            setUID();
        }
        public void refreshClient()
        {
            sendChange("Change", this);
        }
        /// <summary>
        /// Clear the event handler before destroying the component
        /// </summary>
        public void removeEventsHandlers()
        {
            if (Change != null)
            {
                foreach (ChangingHandler d in Change.GetInvocationList())
                {
                    Change -= d;
                }
            }

        }
        /// <summary>
        /// Send a change event to the bus
        /// </summary>
        /// <param name="s"></param>
        /// <param name="c"></param>
        /// <param name="msg"></param>
        public void sendChange(string s, Component c, Message msg = null)
        {
            try
            {
                // The event args always carry "Changed", whatever string s is passed in.
                ComponentChangeEventArgs ca = new ComponentChangeEventArgs(true, "Changed", c, msg);
                // Parameter components are refreshed only when at least one Change handler is
                // subscribed. Reading c.value throws ValueNotReady for an unset value, and that is
                // swallowed silently below.
                if (Change != null)
                {
                    Change(this, ca);
                    if (isParameterOf != null)
                        foreach (Component component in isParameterOf.toList())
                        {
                            component.updateValue(c.value);
                        }
                    if (parameterComponent != null)
                    {
                        parameterComponent.updateValue(c.value);
                    }

                }

            }
            catch (ValueNotReady vnr)
            {
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                Console.WriteLine(e.StackTrace);
            }
        }

        /// <summary>
        /// Execute the component
        /// </summary>
        /// <param name="info">Not sure is used</param>
        /// <returns></returns>
        public virtual string execute(string info = null)
        {
            System.Console.WriteLine("Execute base method");
            return "";
        }
        /// <summary>
        /// Check it the value is valid or not
        /// </summary>
        /// <returns></returns>
        public virtual bool valueIsUndefined()
        {
            try
            {
                // A value that is present but not an unsigned integer counts as defined. Only
                // ValueNotReady, meaning a null value, reports undefined.
                Convert.ToUInt32(value.ToString(), CultureInfo.InvariantCulture);
                return false;
            }
            catch (ValueNotReady vnr)
            {
                return true;
            }
            catch (Exception e)
            {
                return false;
            }
        }
        /// <summary>
        /// The plugin should provide a termination proceure but it is NOT mandatory
        /// </summary>
        /// <returns></returns>
        public virtual int term()
        {
            return 0;
        }
        /// <summary>
        /// The plugin should provide a termination procedure but it is NOT mandatory
        /// </summary>
        /// <returns></returns>
        public virtual async Task term_wait()
        {

        }
        /// <summary>
        /// Get the value as an Unsigned Int. This is deprecated
        /// </summary>
        /// <returns></returns>
        public virtual UInt32 getValueAsUInt()
        {
            // Strips "%" from the stored value itself, so "50%" becomes "50" permanently and
            // previousValue is overwritten by the old string.
            if (value.ToString().Contains("%"))
            {
                value = value.ToString().Replace("%", "");
            }
            try
            {
                return Convert.ToUInt32(value.ToString(), CultureInfo.InvariantCulture);
            }
            catch (ValueNotReady vnr)
            {
                throw vnr;
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                Console.WriteLine(e.StackTrace);
            }
            return 0;
        }
        /// <summary>
        /// Get value as integer
        /// </summary>
        /// <returns></returns>
        public virtual int getValueAsInt()
        {
            string s;
            Int32 r = 0;
            double x;
            try
            {
                s = "0";
                r = 0;
                if (value.ToString().Contains("%"))
                {
                    value = value.ToString().Replace("%", "");
                }
                try
                {
                    // Only the exact upper-case words TRUE and FALSE map to 1 and 0. Other text
                    // fails TryParse and gives 0, and Convert.ToInt32 rounds half to even, so 2.5
                    // gives 2.
                    if (value.ToString() == "TRUE") return 1;
                    if (value.ToString() == "FALSE") return 0;
                    // TryParse here uses the invariant culture, like the other conversions, so
                    // "2,5" reads as 25 on every machine.
                    double.TryParse(value.ToString(), NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out x);
                    r = Convert.ToInt32(x);
                    return r;
                }
                catch (Exception e)
                {
                    s = value.ToString();
                }
            }
            catch (ValueNotReady vnr)
            {
                throw vnr;
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                Console.WriteLine(e.StackTrace);
            }
            return 0;
        }
        /// <summary>
        /// Get the value as float
        /// </summary>
        /// <returns></returns>
        public virtual float getValueAsFloat()
        {
            string s;
            float f;
            try
            {
                // An empty string is reported as not ready. A number followed by a unit is cut at
                // the first space, so "21.5 °C" gives 21.5.
                if (getValueAsString() == "") { throw new ValueNotReady(this); }
                s = "0";
                if (value.ToString().IndexOf(" ") > 0)
                {
                    s = value.ToString().Substring(0, value.ToString().IndexOf(" "));
                    f = float.Parse(s, CultureInfo.InvariantCulture);
                }
                else
                {
                    s = value.ToString();
                    f = float.Parse(s, CultureInfo.InvariantCulture);
                }
                return f;
            }
            catch (ValueNotReady vnr)
            {
                throw vnr;
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                Console.WriteLine(e.StackTrace);
            }
            return 0;
        }
        /// <summary>
        /// Get the value as bool
        /// </summary>
        /// <returns></returns>
        public virtual bool getValueAsBoolean()
        {
            return true;
        }
        /// <summary>
        /// Get the value as an object
        /// </summary>
        /// <returns></returns>
        public virtual object getValueAsObject()
        {
            return value;
        }
        /// <summary>
        /// Get the value as double
        /// </summary>
        /// <returns></returns>
        public virtual double getValueAsDouble()
        {
            double d;
            string aux;
            try
            {
                if (value.ToString().Contains("%"))
                {
                    value = value.ToString().Replace("%", "");
                }
                // TRUE and FALSE are matched here in any case, unlike getValueAsInt.
                if (value.ToString().ToUpper() == "TRUE") return 1D;
                if (value.ToString().ToUpper() == "FALSE") return 0D;
                if (value.GetType() == typeof(double)) return (double)value;
                if (value.ToString() == "") throw new ValueNotReady(this);
                aux = value.ToString();
                // Commas are removed as thousands separators before invariant parsing, so
                // "1,234.5" gives 1234.5. A decimal comma is lost the same way: "2,5" gives 25.
                aux = aux.Replace(",", "");
                // A failed TryParse leaves d at 0, so text that is not a number returns 0 rather
                // than throwing.
                double.TryParse(aux, NumberStyles.Any, CultureInfo.InvariantCulture, out d);
                return d;
            }
            catch (ValueNotReady vnr)
            {
                throw vnr;
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                Console.WriteLine(e.StackTrace);
            }
            return 0;
        }
        /// <summary>
        /// Get the previous value as double
        /// </summary>
        /// <returns></returns>
        public virtual double getPreviousValueAsDouble()
        {
            double d;
            string aux;
            try
            {
                // previousValue is read directly rather than through a getter, so a null previous
                // value causes a NullReferenceException, which is logged, and the method returns
                // 0, not ValueNotReady.
                if (previousValue.GetType() == typeof(double)) return (double)previousValue;
                if (previousValue.ToString() == "") throw new ValueNotReady(this);
                aux = previousValue.ToString();
                aux = aux.Replace(",", "");
                double.TryParse(aux, NumberStyles.Any, CultureInfo.InvariantCulture, out d);
                return d;
            }
            catch (ValueNotReady vnr)
            {
                throw vnr;
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                Console.WriteLine(e.StackTrace);
            }
            return 0;
        }
        /// <summary>
        /// Get the value as string
        /// </summary>
        /// <returns></returns>
        public virtual string getValueAsString()
        {
            if (value == null)
            {
                throw new ValueNotReady(this);
            }
            try
            {
                if (value.GetType().Equals(typeof(double)))
                {

                    double d = (double)value;
                    var result = d.ToString("G", CultureInfo.InvariantCulture);

                    return result;
                }
                else
                {
                    double d;
                    if (double.TryParse(value.ToString(), NumberStyles.Any, CultureInfo.InvariantCulture, out d))
                    {

                        // "#.#" prints nothing for zero, so zero is returned explicitly. Other
                        // values keep at most one decimal and drop a leading zero: 3.14 gives
                        // "3.1" and 0.5 gives ".5".
                        if (d == 0) return "0";
                        // Any string that parses as a number is reformatted too, so "007" becomes
                        // "7".
                        var result = d.ToString("#.#", CultureInfo.InvariantCulture);
                        return result;
                    }
                    else return value.ToString();
                }
            }
            catch (ValueNotReady vnr)
            {
                throw new ValueNotReady("ValueNotReady",vnr,this);
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        public virtual void updateClient()
        {
            sendChange("Changed", this);
        }

        /// <summary>
        /// The implementation of this routine is to ensure that the unique uid string is assigned NOW
        /// </summary>
        public virtual void setComponentInitVar()
        {
            setOriginalUID();
        }
        /// <summary>
        /// Set the originalUid
        /// </summary>
        /// <returns></returns>
        public virtual string setOriginalUID()
        {
            originalUID = uid;
            return uid;
        }
        /// <summary>
        /// Set the uid
        /// </summary>
        public virtual void setUID()
        {
            // Keeps a uid that was already assigned and only creates a new GUID when uid is still
            // empty.
            if (uid == "")
            {
                uid = Guid.NewGuid().ToString();
            }
        }
        /// <summary>
        /// Initialize the component. Provided by plugin that want to initialize the component in that time (usually the plugin that created the component itself)
        /// </summary>
        /// <param name="p"></param>
        /// <returns></returns>
        public virtual int init(PlugIn p)
        {
            plugin = p;
            return 0;
        }
        /// <summary>
        /// When all plugin are loaded and initiliazed this method is called
        /// </summary>
        /// <param name="compList"></param>
        /// <returns></returns>
        public virtual int initAfterPluginsReady(ComponentList compList)
        {
            return 0;
        }
        /// <summary>
        /// When the configuration is loaded and plugin initialized this method is called. Top 2 of the chain. Usually used for deferred initialization of an plugin
        /// component that require other plugin to be loaded or initialized
        /// </summary>
        /// <param name="compList"></param>
        /// <returns></returns>
        public virtual int initAfterConfigLoad(ComponentList compList)
        {
            return 0;
        }
        /// <summary>
        /// Return the plugin that instance the component
        /// </summary>
        /// <returns></returns>
        public virtual PlugIn getPlugin()
        {
            return plugin;
        }
        /// <summary>
        /// Called when a component is updated from the logic
        /// </summary>
        /// <param name="c"></param>
        public virtual void updateComponentFromLogic(Component c)
        {
        }
        /// <summary>
        /// Called when a component is added from the logic
        /// </summary>
        /// <param name="c"></param>

        public virtual void addedComponentFromLogic(Component c)
        {
        }

        /// <summary>
        /// No information about a use for this
        /// </summary>
        public virtual void testFunction()
        {
            System.Console.WriteLine("ciccio che storia -------------------------------------------");
        }
        /// <summary>
        /// Not implemented as there is not component that use the debug feature
        /// </summary>
        /// <param name="s"></param>
        /// <param name="c"></param>
       
        public virtual void debug(string s, Component c=null)
        {
            
        }

        /// <summary>
        /// Start the component
        /// </summary>
        /// <returns></returns>
        public virtual int start()
        {
            return 0;
        }

        /// <summary>
        /// Stop the component
        /// </summary>
        /// <returns></returns>
        public virtual int stop()
        {
            return 0;
        }
        /// <summary>
        /// Pause the component
        /// </summary>
        /// <returns></returns>
        public virtual int pause()
        {
            return 0;
        }
        /// <summary>
        /// Set a string as parameter in the "breviary language". It is used in the "parameters" node of the logic configuration but it not used today
        /// </summary>
        /// <param name="s"></param>
        public virtual void setParam(string s)
        {
        }

        /// <summary>
        /// Add a new input
        /// </summary>
        /// <param name="xx">In the configurator only, the X position of the connettore</param>
        /// <param name="yy">In the configurator only, the Y position of the connettore</param>
        /// <param name="type">Name of the class of the connector. This is needed for connector validation management</param>
        /// <param name="name">Name of the connector (input_1....)</param>
        /// <param name="pTitolo">Description of the input, it could be unused</param>
        /// <param name="UID"></param>
        public void addInput(string xx, string yy, string type, string name, string pTitolo = "", string UID = null)          
        {
            // Reusing an existing input with the same name keeps the names unique, but its uid is
            // replaced. When UID is null a new GUID is made even for a connector that already
            // existed.
            Connector c = searchInputByName(name);
            if (c == null)
            {
                c = new Connector(type);
                inputs.Add(c);
            }
            c.input = true;
            c.xPos = xx;
            c.yPos = yy;
            if (UID == null) c.uid = Guid.NewGuid().ToString();
            if (UID != null) c.uid  = UID;
            c.component = this;
            c.name = name;

            // inChanged is removed before it is subscribed, so calling addInput twice with the
            // same name still makes inChanged run once per change.
            c.Change -= inChanged;
            c.Change += inChanged;
        }
        /// <summary>
        /// Settings of the component exported in the XML
        /// </summary>
        /// <returns></returns>
        public virtual string FlexSettingsComponents()
        {
            return "";
        }
        /// <summary>
        /// Read the settings of the component from a string
        /// </summary>
        /// <param name="s"></param>
        /// <returns></returns>
        public virtual string SettingsComponentsFromFlex(string s)
        {
            return "";
        }
        /// <summary>
        /// Add a new output
        /// </summary>
        /// <param name="xx">In the configurator only, the X position of the connettore</param>
        /// <param name="yy">In the configurator only, the Y position of the connettore</param>
        /// <param name="type">Name of the class of the connector. This is needed for connector validation management</param>
        /// <param name="name">Name of the connector (output_1....)</param>
        /// <param name="pTitle">Description of the output, it could be unused</param>
        /// <param name="UID"></param>
        public void addOutput(string xx, string yy, string type, string name, string pTitle = "", string UID = null)
        {
            Connector c = searchOutputByName(name);
            if (c == null)
            {
                c = new Connector(type);
                outputs.Add(c);
            }
            c.input = false;
            c.xPos = xx;
            c.yPos = yy;
            if (UID == null) c.uid = Guid.NewGuid().ToString();
            if (UID != null) c.uid = UID;
            c.component = this;
            c.name = name;
        }
        /// <summary>
        /// Get a input from the component using the UID of the connector
        /// </summary>
        /// <param name="connectorUID"></param>
        /// <returns></returns>
        public Connector searchInputByUID(string connectorUID)
        {
            foreach (Connector c in inputs)
            {
                if (c.uid == connectorUID)
                    return c;
            }
            return null;
        }
        /// <summary>
        /// Get a output from the component using the UID of the connector
        /// </summary>
        /// <param name="connectorUID"></param>
        /// <returns></returns>
        public Connector searchOutputByUID(string connectorUID)
        {
            foreach (Connector c in outputs)
            {
                if (c.uid == connectorUID)
                    return c;
            }
            return null;
        }

        /// <summary>
        /// Get the input matching the name
        /// </summary>
        /// <param name="n"></param>
        /// <returns></returns>
        public Connector searchInputByName(string n)
        {
            foreach (Connector c in inputs)
            {
                if (c.name == n)
                    return c;
            }
            return null;
        }
        /// <summary>
        /// Get the output matching the name
        /// </summary>
        /// <param name="n"></param>
        /// <returns></returns>

        public Connector searchOutputByName(string n)
        {
            foreach (Connector c in outputs)
            {
                if (c.name == n)
                    return c;
            }
            return null;
        }
        /// <summary>
        /// The routine is called by the connector when an input change value. The dedicated routine implemented in the component choose the action linked to the input change value.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="ca"></param>
        public virtual void inChanged(object sender, PropertyChangeEventArgs ca)
        {
            Connector c = (Connector)sender;
            System.Console.WriteLine("COMPONENT inChanged:  " + c.name);
        }
        /// <summary>
        /// Log a message about the component in the log file
        /// </summary>
        /// <param name="info"></param>
        public virtual void logOnFile(string info)
        {
            if (!log) return;
            // Writes to log.txt in the working directory, not to logFile.
            using (StreamWriter w = File.AppendText("log.txt"))
            {
                w.WriteLine("[" + DateTime.Now.ToString() + "] " + name + " " + info);
                w.Close();
            }

        }
        /// <summary>
        /// Get a connector from the name
        /// </summary>
        /// <param name="s"></param>
        /// <returns></returns>
        public Connector getFromName(string s)
        {
            foreach (Connector c in inputs)
            {
                if (s == c.name) return c;
            }
            foreach (Connector c in outputs)
            {
                if (s == c.name) return c;
            }
            return null;
        }
        /// <summary>
        /// Assign an input to an output
        /// </summary>
        /// <param name="c"></param>
        /// <param name="s"></param>
        /// <returns></returns>
        public int setOutToIn(Connector c, string s)
        {
            foreach (Connector connector in inputs)
            {
                if (s == connector.name)
                {

                    // Unlike setOutToInUID, this does not unsubscribe first, so linking the same
                    // pair again duplicates the handler and the connectionToIn entry. It always
                    // returns -1.
                    c.Change += connector.component.inChanged;
                    connector.connectionToOut = c;
                    c.connectionToIn.Add(connector);
                }
            }
            return -1;
        }
        /// <summary>
        /// Assign an input to an output
        /// </summary>
        /// <param name="c"></param>
        /// <param name="cUID"></param>
        /// <returns></returns>
        public int setOutToInUID(Connector c, string cUID)
        {
            foreach (Connector connector in inputs)
            {
                if (cUID == connector.uid)
                {

                    // Unsubscribing before subscribing keeps a single handler when the same link
                    // is made again, but connectionToIn still gets a duplicate entry.
                    c.Change -= connector.component.inChanged;
                    c.Change += connector.component.inChanged;
                    connector.connectionToOut = c;
                    c.connectionToIn.Add(connector);
                }
            }
            return -1;
        }

        /// <summary>
        /// Find a connector by UID
        /// </summary>
        /// <param name="cUID">The connector UID to search</param>
        /// <returns></returns>
        public Connector findConnector(string cUID)
        {
            foreach (Connector connector in inputs)
            {
                // Only the stored uid is upper-cased, so cUID has to be passed in upper case to
                // match a GUID created in lower case.
                if (cUID == connector.uid.ToUpper())
                {
                    return connector;

                }
            }
            foreach (Connector connector in outputs)
            {
                if (cUID == connector.uid.ToUpper())
                {
                    return connector;

                }
            }
            return null;
        }
        /// <summary>
        /// Start the local logging 
        /// </summary>
        /// <param name="path"></param>
        public void startLog(string path)
        {
            log = true;
            logFile = path;
        }
        /// <summary>
        /// Specific component export to XML
        /// </summary>
        /// <param name="xmlLogic"></param>
        /// <param name="componentNode"></param>
        public virtual void specific(XmlDocument xmlLogic, XmlNode componentNode)
        {
        }


        /// <summary>
        /// Shared by all components. The key is the requester uid followed by the target uid, or
        /// only the target uid when there is no requester. Access is locked on the dictionary
        /// itself, because timer callbacks change it from thread-pool threads.
        /// </summary>
        public static Dictionary<string, ComponentTimer> timers = new Dictionary<string, ComponentTimer>();
        /// <summary>
        /// Called when a timer started by updateValue elapsed
        /// </summary>
        /// <param name="sender">Unused</param>
        /// <param name="e">Unused</param>
        /// <param name="uidBase">Unused</param>
        /// <param name="o">Timer object</param>
        public void ElapsedTimerMethod(object sender,  System.Timers.ElapsedEventArgs e, string uidBase, ComponentTimer o)
        {
            
            o.timer.Stop();
            o.timer.Enabled = false;
            o.timer.Dispose();
            try
            {
                // The value before the delayed change is saved so that, once the stay time is
                // over, the component can go back to it when no explicit value after the stay time
                // was given.
                previousValue = value;
            }
            catch
            {
                    previousValue = null;
            }
            // Applies the delayed value first. A non-zero duration then schedules a second,
            // delayed update that puts back either valAfterDelayTime or the saved earlier value,
            // with no stay time of its own.
            o.component.updateValue(o.valAfterDelay, o.physical);

            if (o.duration != 0)
            {
                if (o.valAfterDelayTime.HasValue)
                {
                    // The restore is requested with this component as comp, so its timer key is
                    // this uid twice. The remove on the next-but-one line uses uidBase + uid,
                    // which for a restore timer is that same key.
                    o.component.updateValue(o.valAfterDelayTime, this, o.physical, o.duration, 0, null);

                }
                else
                {
                    o.component.updateValue(previousValue, this, o.physical, o.duration, 0, null);
                }
            }
            // This can also remove a newer timer stored under the same key by the restore update
            // just above, since both share uidBase + uid when uidBase equals this uid.
            lock (timers)
            {
                timers.Remove(uidBase + uid);
            }
        }
 
        /// <summary>
        /// Stop a timer relative to a component and this component 
        /// </summary>
        /// <param name="comp">Component that tigger the event and thus the linked timer</param>
        public void stopTimer(Component comp)
        {
            // Timer keys are the requester uid followed by this component's uid, so only the timer
            // this pair started is stopped.
            lock (timers)
            if (timers.ContainsKey(comp.uid + uid))
            {
                ComponentTimer timer = timers[comp.uid + uid];
                timer.timer.Stop();
                timer.timer.Enabled = false;
                timer.timer.Dispose();
                timers.Remove(comp.uid + uid);
            }
        }
        /// <summary>
        /// Stop all timers refering the component
        /// </summary>
        /// <param name="comp">The component that started a timer</param>
        public void stopAllTimers(Component comp)
        {
            // Keys are matched by prefix, so this stops every timer whose requester is comp, on
            // any target component. Keys are copied to a list first so entries can be removed
            // while looping.
            lock (timers)
            {
                List<string> keys = timers.Keys.Where(key => key.StartsWith(comp.uid)).ToList();
                foreach (string k in keys)
                {
                    ComponentTimer timer = timers[k];
                    timer.timer.Stop();
                    timer.timer.Enabled = false;
                    timer.timer.Dispose();
                    timers.Remove(k);
                }
            }

        }
        /// <summary>
        /// Return the UID of the components that has started a event
        /// </summary>
        /// <param name="comp"></param>
        /// <returns></returns>
        public List<string> getRunningTimersUidsByComponent(Component comp)
        {
            // Returns the target component uid of each timer whose key starts with comp.uid, one
            // entry per running timer.
            var retKeys=new List<string>();
            lock (timers)
            {
                List<string> keys = timers.Keys.Where(key => key.StartsWith(comp.uid)).ToList();
            
                foreach (string k in keys)
                {
                    var timer = timers[k];
                    retKeys.Add(timer.component.uid);
                }
            }
            return retKeys;

        }
        /// <summary>
        /// This function is used to send a value to the componet plugin or inform other plugin that the value of the component is changed.
        /// This is a generic function, the hardware plugin such as Gateway_ILWLappa or PlantPlugin override it because in most of the cases
        /// referer to this generic plugin and see a physical change.
        /// </summary>
        /// <param name="newValue">The new value</param>
        /// <param name="comp">Normally this is the component that request to change the value. Only in this case use "timers" is possible</param>
        /// <param name="msDelay">Start the Change after the specified ms interval, in that case the value set is accepted only if no event are received during the ms interval</param>
        /// <param name="msStayTime">Send the changed value and the newValue for the specified duration</param>
        /// <param name="valueAfterStayTime">if has value send the value for the duration other stay for any other duration</param>
        public virtual void updateValue(object newValue, Component comp, long msDelay = 0,long msStayTime=0,bool? valueAfterStayTime=null)
        {
            updateValue(newValue, comp, false, msDelay, msStayTime, valueAfterStayTime);
        }
        /// <summary>
        /// This function is used to send a value to the componet plugin or inform other plugin that the value of the component is changed.
        /// This is a generic function, the hardware plugin such as Gateway_ILWLappa or PlantPlugin override it because in most of the cases
        /// referer to this generic plugin and see a physical change.
        /// </summary>
        /// <param name="newValue">The new value</param>
        /// <param name="comp">Normally this is the component that request to change the value. Only in this case use "timers" is possible</param>
        /// <param name="physical">Show to the hardware connected to the iESIM this message is not proveniente from them but havr to be used (if it's physical) internaly from any plugin</param>
        /// <param name="msDelay">Start the Change after the specified ms interval, in that case the value set is accepted only if no event are received during the ms interval</param>
        /// <param name="msStayTime">Send the changed value and the newValue for the specified duration</param>
        /// <param name="valueAfterStayTime">if has value send the value for the duration other stay for any other duration</param>
        public virtual void updateValue(object newValue, Component comp, bool physical, long msDelay = 0, long msStayTime = 0, bool? valueAfterStayTime = null)
        {
            updateValueWithMode(newValue, comp, physical, msDelay, msStayTime, valueAfterStayTime, DELAY_MODE.ActivateTimerOnUpdates);
        }
        /// <summary>
        /// This function is used to send a value to the componet plugin or inform other plugin that the value of the component is changed.
        /// This is a generic function, the hardware plugin such as Gateway_ILWLappa or PlantPlugin override it because in most of the cases
        /// referer to this generic plugin and see a physical change.
        /// </summary>
        /// <param name="newValue">The new value</param>
        /// <param name="comp">Normally this is the component that request to change the value. Only in this case use "timers" is possible</param>
        /// <param name="physical">Show to the hardware connected to the iESIM this message is not proveniente from them but havr to be used (if it's physical) internaly from any plugin</param>
        /// <param name="msDelay">Start the Change after the specified ms interval, in that case the value set is accepted only if no event are received during the ms interval</param>
        /// <param name="msStayTime">Send the changed value and the newValue for the specified duration</param>
        /// <param name="valueAfterStayTime">if has value send the value for the duration other stay for any other duration</param>
        /// <param name="delay_mode">At the time of change choose to set (or reset) the timer or leave it</param>
        public virtual void updateValueWithMode(object newValue, Component comp, bool physical, long msDelay = 0, long msStayTime = 0, bool? valueAfterStayTime = null, DELAY_MODE delay_mode = DELAY_MODE.ActivateTimerOnUpdates)
        {
            if (inibited) return;
            if (delay_mode== DELAY_MODE.ActivateTimerOnce)
            {
                // In ActivateTimerOnce mode a differing value leaves an already running timer from
                // comp untouched and returns, so the first pending change wins. An unset stored
                // value counts as differing, and a null newValue throws.
                if (_value == null || newValue.ToString() != _value.ToString())
                {
                    if (getRunningTimersUidsByComponent(comp).Contains(uid)) // if there is already an active timer leave it :)
                    {
                        return;
                    }
                }
            }
 
                // Any timer this same requester started on this component is cancelled first, so
                // with ActivateTimerOnUpdates each new update restarts the delay and only the last
                // value inside the window is applied.
                if (comp != null) stopTimer(comp);                 //Stop timer in any case se new value is 0 or new value is not 0
            // A stay time needs a timer to restore the value later, so a zero delay is raised to
            // 10 ms to force the timer path instead of the immediate update.
            if (msStayTime != 0)
                if (msDelay == 0) msDelay = 10;
            if (msDelay != 0)
            {
                 
                // The timer record holds the value to apply, the stay duration and the physical
                // flag, so ElapsedTimerMethod can replay the change when the interval runs out.
                ComponentTimer timer = new ComponentTimer();

                timer.valAfterDelay = newValue;
                
                timer.duration = msStayTime;
                timer.physical = physical;
                timer.valAfterDelayTime = valueAfterStayTime;


                System.Timers.Timer aTimer = new System.Timers.Timer();
                // System.Timers.Timer runs Elapsed on a thread-pool thread, so the delayed update
                // and the edits to the static timers dictionary happen off the caller's thread.
                aTimer.Interval = msDelay;
                aTimer.Enabled = true;
                // The key prefix passed to the handler must match the one used below when the
                // timer is stored, or ElapsedTimerMethod removes the wrong entry. Without a
                // requester the prefix is empty and the key is just this uid.
                if (comp != null)
                    aTimer.Elapsed += (sender, e) => ElapsedTimerMethod(sender, e, comp.uid, timer); 
                else
                    aTimer.Elapsed += (sender, e) => ElapsedTimerMethod(sender, e, "", timer);  


                aTimer.Start();
                

                // The timer is already running before these fields are set, so with a very short
                // interval Elapsed can fire before timer.timer and timer.component are assigned.
                timer.timer = aTimer;
                timer.component = this;

                lock (timers)
                if (comp == null)
                {
                    // Remove before Add because Dictionary.Add throws on a duplicate key. A
                    // component-less timer is keyed by uid alone, so it replaces any earlier one
                    // for this component.
                    timers.Remove(uid);
                    timers.Add(uid, timer);
                }
                else
                {
                    timers.Remove(comp.uid + uid);
                    timers.Add(comp.uid + uid, timer);
                }

                                          //** ZONA CRITICA **//
                try
                {
                    // A null stored value makes the getter throw ValueNotReady, so the catch turns
                    // an unset value into "" to allow the string comparison that follows. The
                    // setter also moves the old value into previousValue.
                    if (value == null) value = "";
                }
                catch
                {
                    value = "";
                }
                // When the requested value already equals the current one, ignoring case, and no
                // stay time follows, the timer is stopped and its dictionary entry dropped.
                if (msStayTime == 0 && newValue.ToString().ToUpper() == value.ToString().ToUpper())
                {
                    aTimer.Stop();
                    aTimer.Dispose();
                    lock (timers)
                    if (comp == null)
                    {
                        timers.Remove(uid);
                    }
                    else
                    {
                        timers.Remove(comp.uid + uid);
                    }
                }
            }
            else
            {
                // The zero-delay path goes straight to updateValue(object, bool). The base version
                // only logs, so subclasses are expected to override it.
                updateValue(newValue,physical);
            }
            return;
        }
        /// <summary>
        /// This function is used to send a value to the componet plugin or inform other plugin that the value of the component is changed.
        /// This is a generic function, the hardware plugin such as Gateway_ILWLappa or PlantPlugin override it because in most of the cases
        /// referer to this generic plugin and see a physical change.
        /// </summary>
        /// <param name="newValue">The new value</param>
        /// <param name="physical">Show to the hardware connected to the iESIM this message is not proveniente from them but havr to be used (if it's physical) internaly from any plugin</param>
        public virtual void updateValue(object newValue, bool physical=false)
        {
            try
            {
                System.Console.WriteLine("updateValue missing updateValue(object newValue,bool physical=false)");
                // The division by zero is deliberate: it throws so that the catch can print the
                // stack of the caller that reached this base overload.
                System.Console.WriteLine(1 / (Convert.ToUInt32("0")));
            }
            catch (Exception e)
            {
                System.Console.WriteLine(e.Message);
                System.Console.WriteLine(e.StackTrace);
                StackTrace stackTrace = new StackTrace();
                StackFrame[] stackFrames = stackTrace.GetFrames();
                foreach (StackFrame stackFrame in stackFrames)
                {
                    System.Console.WriteLine(stackFrame.GetMethod().Name);
                }
            }
            return;
        }
        /// <summary>
        /// No information, to be removed
        /// </summary>
        /// <param name="newValue"></param>
        /// <param name="msg"></param>
        public virtual void updateValue(object newValue, Message msg)
        {
            try
            {
                // The division by zero throws before the next line, so only the exception message
                // and stack trace get printed.
                System.Console.WriteLine(1 / (Convert.ToUInt32("0")));
                System.Console.WriteLine("updateValue missing updateValue(object newValue,Message msg)");
            }
            catch (Exception e)
            {
                System.Console.WriteLine(e.Message);
                System.Console.WriteLine(e.StackTrace);
            }
            return;
        }
        /// <summary>
        /// This function is used to send a value to the componet plugin or inform other plugin that the value of the component is changed.
        /// </summary>
        /// <param name="newValue">The new value</param>
        public virtual void updateValue(object newValue)


        { 
            updateValue(newValue,false);
        }

        /// <summary>
        /// Message management. Not completey defined
        /// </summary>
        /// <param name="value"></param>
        /// <param name="inputNum"></param>
        /// <param name="msDelay"></param>
        public virtual void newMessage(string value, Connector inputNum, long msDelay = 0)
        {
            System.Console.WriteLine("newMessage missing");
            return;
        }


        /// <summary>
        /// A script executor. Is used only in one case
        /// </summary>
        public virtual void executeScript()
        {
        }


        /// <summary>
        /// Used only now, but deprecated. We have an API now
        /// </summary>
        /// <param name="info"></param>
        /// <returns></returns>
        public virtual string updateInfo(string info)
        {
            System.Console.WriteLine("no specific updateInfo routine");
            return "";
        }
        /// <summary>
        /// Stop a local log
        /// </summary>
        public
            void stopLog()
        {
            log = false;
        }
       /// <summary>
       /// Add an attribute to a xml node
       /// </summary>
       /// <param name="xmlLogic"></param>
       /// <param name="comp"></param>
       /// <param name="param"></param>
       /// <param name="value"></param>
        private void addParameterToXML(XmlDocument xmlLogic, XmlNode comp, string param, string value)
        {
            XmlAttribute XmlParam;
            XmlParam = xmlLogic.CreateAttribute(param);
            XmlParam.Value = value;
            comp.Attributes.Append(XmlParam);
        }
        /// <summary>
        /// Export the component
        /// </summary>
        /// <returns></returns>
        public string toString()
        {
            XmlDocument xmlLogic = new XmlDocument();
            XmlNode comp;
            comp = xmlLogic.CreateElement("Logic"); //nodo padre delle connessioni dei componenti
            //appendo il nodo alla radice del documento xml
            xmlLogic.AppendChild(comp);
            AddToXML(xmlLogic, comp);
            return xmlLogic.OuterXml;
        }
        /// <summary>
        /// Export the state of the component to a xml
        /// </summary>
        /// <param name="xmlLogic"></param>
        /// <param name="comp"></param>
        public virtual void exportStateToXML(XmlDocument xmlLogic, XmlNode comp)
        {
        }

        /// <summary>
        /// Import the state of the component from an xml node
        /// </summary>
        /// <param name="xmlLogic"></param>
        /// <param name="comp"></param>
        public virtual void importStateFromXML(XmlDocument xmlLogic, XmlNode comp)
        {
        }

        /// <summary>
        /// Save the state of the component in an external file
        /// </summary>
        public virtual void saveState()
        {
        }

        /// <summary>
        /// Add the component to a xml node. This is used for logic XML export
        /// </summary>
        /// <param name="xmlLogic"></param>
        /// <param name="comp"></param>
        public void AddToXML(XmlDocument xmlLogic, XmlNode comp)
        {

            XmlNode componente = xmlLogic.CreateElement("Component");
            addParameterToXML(xmlLogic, componente, "UID", uid);
            addParameterToXML(xmlLogic, componente, "cName", name);

            addParameterToXML(xmlLogic, componente, "iconName", iconName);
            addParameterToXML(xmlLogic, componente, "componentType", type);


            // A component whose value has never been set is exported with an empty value.
            addParameterToXML(xmlLogic, componente, "value", isValid() ? value.ToString() : "");

            addParameterToXML(xmlLogic, componente, "class", cclass);
            // getPlugin() must not be null here, or the export fails with a
            // NullReferenceException.
            addParameterToXML(xmlLogic, componente, "pluginUID", getPlugin().UID);
            addParameterToXML(xmlLogic, componente, "originalUID", originalUID);
            addParameterToXML(xmlLogic, componente, "pluginName", getPlugin().name);
            addParameterToXML(xmlLogic, componente, "param", parameters);
            addParameterToXML(xmlLogic, componente, "x", x);
            addParameterToXML(xmlLogic, componente, "y", y);
            addParameterToXML(xmlLogic, componente, "setupOnly",setupOnly.ToString().ToLower());
            addParameterToXML(xmlLogic, componente, "setupView", setupView.ToString().ToLower());

            // Subclass attributes are added after the common ones. An attribute with the same name
            // added afterwards replaces the earlier one, because XmlAttributeCollection.Append
            // replaces by name.
            specific(xmlLogic, componente);

            if (parameterComponent != null)
            {
                addParameterToXML(xmlLogic, componente, "paramUID", parameterComponent.uid);
            }


            if (subComponentOf != null)
            {
                addParameterToXML(xmlLogic, componente, "subComponentOf", subComponentOf.uid);
            }

            // A null parameterName is not equal to "", so an unset name still writes
            // isParameter="yes".
            if (parameterName != "")
            {
                addParameterToXML(xmlLogic, componente, "isParameter", "yes");
                addParameterToXML(xmlLogic, componente, "paramName", parameterName);
            }
            else
            {
                addParameterToXML(xmlLogic, componente, "isParameter", "no");
            }
            addParameterToXML(xmlLogic, componente, "single", "true");

            addParameterToXML(xmlLogic, componente, "containedInfo", content);

            addParameterToXML(xmlLogic, componente, "settingsXML", FlexSettingsComponents());


            foreach (Connector c in inputs)
            {
                XmlNode input = xmlLogic.CreateElement("input");
                c.AddToXML(xmlLogic, input);
                componente.AppendChild(input);
            }

            foreach (Connector c in outputs)
            {
                XmlNode output = xmlLogic.CreateElement("output");
                c.AddToXML(xmlLogic, output);
                componente.AppendChild(output);
            }

            // Subcomponents are appended as siblings under the same parent node, not inside this
            // Component element, and each refers back to its owner through the subComponentOf
            // attribute.
            comp.AppendChild(componente);

            if (subComponents != null)
            {
                foreach (Component c in subComponents.toList())
                {
                    c.AddToXML(xmlLogic, comp);
                }
            }
        }

        /// <summary>
        /// Return the information about the component in a user friendly string (now not used)
        /// </summary>
        /// <returns></returns>
        public virtual string getInfo()
        {
            return "";
        }

        /// <summary>
        /// A method that allow to get some information no specfied
        /// </summary>
        /// <param name="parameters"></param>
        /// <returns></returns>
        public virtual string getData(string parameters)
        {
            return "";
        }

        /// <summary>
        /// A method that allow to export some information no specified
        /// </summary>
        /// <param name="parameters"></param>
        /// <returns></returns>
        public virtual Byte[] export(string parameters)
        {
            System.Console.WriteLine("Export override missing");
            return null;
        }

        /// <summary>
        /// A method that allow to get some information no specified
        /// </summary>
        /// <param name="parameters"></param>
        /// <returns></returns>
        public virtual string getEvents(string parameters)
        {
            return "";
        }
        /// <summary>
        /// A busChange look if the event is a valid event for the component or depend on the component received from the iESIM system
        /// </summary>
        /// <param name="value"></param>
        /// <param name="changeType"></param>
        public virtual void busChangeValue(object value,eChangeType changeType)
        {
            System.Console.WriteLine("Bus change missing  "+name);
            return;
        }
        /// <summary>
        /// A busChange look if the event is a valid event for the component or depend on the component received from the iESIM system
        /// </summary>
        /// <param name="msg"></param>
        public virtual void busChangeEvent(Message msg)
        {
            System.Console.WriteLine("Bus change event missing  " + name);
            return;
        }

        /// <summary>
        /// Parse the user data and assign info to local object
        /// </summary>
        public virtual void parseUserData()
        {
            System.Console.WriteLine("Missing parseUserData");
            return;
        }

        /// <summary>
        /// Parse the custom data and assign info to local object
        /// </summary>
        public virtual void parseCustomData()
        {
            System.Console.WriteLine("Missing parseCustomData");
            return;
        }
        /// <summary>
        /// Provide a JSON SX logic structure obejct of the component. This object will be used for export it and to communicate it to gateways
        /// </summary>
        /// <returns></returns>
        public virtual object toJSON()
        {
            System.Console.WriteLine("Missing toJSON");
            return null;
        }
        /// <summary>
        /// If the component is a webobject this routine will handle the web commands
        /// </summary>
        /// <param name="command"></param>
        /// <param name="parameters"></param>
        /// <param name="stream"></param>
        public virtual void webPageCommandReply(string command, string parameters, BinaryWriter stream)
        {
            System.Console.WriteLine("Missing webPageCommandReply");
        }
    }
    
}
