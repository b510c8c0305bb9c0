/*
 * Bridges a logic host and a UPnP server. It keeps an on/off switch in step with a JSON plugin
 * configuration, turns each host component tagged upnp_command into a command object bound to a
 * device udn and a control component, and answers text requests that arrive on one shared EVEInfo
 * component. start loads the configuration; EVEcomponentsReady then calls
 * startAfterComponentsReady, which runs once: it builds the command list, creates msUPnPServer,
 * initialises commands that have a control component, wires the data tunnel and starts the server
 * thread. LogicDataTunnel_Change needs that server and drops messages until it exists. Replies and
 * device refresh notices go back onto the same EVEInfo component as LogicDataTunnelProtocol
 * Responses.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Globalization;
using System.Web;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using System.Net.Security;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Logic.Components.EVE;
using GarvoTix;

namespace UPnPCommand_Plugin
{
    /// <summary>
    /// Plugin component driven by the host through the EVESuperBase overrides below. All of its
    /// state sits in instance fields, so one instance holds one configuration, one command list
    /// and, because of the alreadyStarted guard, at most one server created by its own start-up
    /// path.
    /// </summary>
    public class UPnPCommand_Base : EVESuperBase
    {
        /// <summary>
        /// Fallback configuration JSON handed to PlugIn.loadPluginConfig by start and getInfo. Its
        /// pluginStatus of disabled means that with no stored configuration the plugin begins
        /// switched off, until updateInfo or the UPnPCommandOnOff switch changes it. The // lines
        /// between the concatenated literals are source comments and are not part of the string.
        /// </summary>
        private string defaultConfig = "{" +
                "\"configFileVersion\":\"1.0\"," +
                "\"error\":0," +
                //Description of what the plugin should do/is used for
                "\"description\":\"UPnPCommand_Plugin\"," +
                //Status of the plugin
                "\"pluginStatus\":\"disabled\"" +
                "}";
        #region PluginConfig
        /// <summary>
        /// Shape the configuration JSON is read into by Newtonsoft and written back from in
        /// updateComponentFromLogic. Public fields are matched to JSON keys by name, and a key
        /// absent from the JSON leaves its field at null.
        /// </summary>
        private class PluginConfig
        {
            public string configFileVersion = null;
            public string error = null;
            public string description = null;
            /// <summary>
            /// Kept as plain text. updateInfo treats only the exact value disabled as off, so null,
            /// enabled or any other text counts as on when the switch is synchronised.
            /// </summary>
            public string pluginStatus = null;
        }
        public int parameterID = -1;
        /// <summary>
        /// Filled once by startAfterComponentsReady, with one entry per upnp_command component
        /// whose command name is recognised. Entries stay in the list even when no control
        /// component was found; those are skipped later and never receive a server or an init call.
        /// </summary>
        private List<commandBase> commands = new List<commandBase>();

        #endregion
        public SQLite.SQLiteAsyncConnection db;
        string sqliteDbFile;
        /// <summary>
        /// Assigned by start and replaced on every updateInfo call. updateComponentFromLogic
        /// changes its status in place before serialising it, and EVEcomponentsReady only reports
        /// whether it is null.
        /// </summary>
        private PluginConfig pluginConfig;

        /// <summary>
        /// Created in startAfterComponentsReady and null before that. LogicDataTunnel_Change checks
        /// it first and drops incoming messages while it is null, and the refresh handler and each
        /// initialised command refer to this same instance.
        /// </summary>
        private msUPnPServer server = null;

        public bool firstRequest = true;

        /// <summary>
        /// Guards startAfterComponentsReady so the component scan, server creation and handler
        /// wiring happen once per instance. A second run would append a second set of commands to
        /// the list, create another server and attach another Change handler to the data tunnel.
        /// </summary>
        private bool alreadyStarted = false;

        private static readonly NumberFormatInfo DecimalSeparatorFormat = new NumberFormatInfo() { NumberDecimalSeparator = ".", NumberGroupSeparator = "," };

        public UPnPCommand_Base()
        {

        }

        /// <summary>
        /// Runs the base initialisation first and then assigns the identity fields, so these
        /// assignments take precedence over any value the base call gave them.
        /// </summary>
        public override void setComponentInitVar()
        {
            base.setComponentInitVar();
            this.name = "UPnPCommand_Base";
            this.company = "JALROVEX";
            this.originalUID = "UPnPCommand_Base";
        }
        /// <summary>
        /// First lifecycle step: fixes basePath and the configuration folder and loads
        /// pluginConfig. It returns 0 in every case that reaches the end; creating the server and
        /// reading components is left to startAfterComponentsReady, which needs the host's
        /// components to exist.
        /// </summary>
        public override int start()
        {
            this.basePath = GarvoTix.PlugIn.exeFolder();

            // The folder sits under the executable folder, e.g. an executable folder of /opt/host
            // gives /opt/host/plugins/UPnPCommand/config; Path.Combine uses the platform's
            // separator.
            this.configFileFolder = Path.Combine(this.basePath, "plugins", "UPnPCommand", "config");

            // Loading happens before the existence check below, so on a first run loadPluginConfig
            // is called for a folder that may not exist yet, with defaultConfig passed as the text
            // to fall back on.
            pluginConfig = Newtonsoft.Json.JsonConvert.DeserializeObject<PluginConfig>(PlugIn.loadPluginConfig(configFileFolder, defaultConfig));

            // Creates the folder when missing so that updateInfo, which saves into the same
            // configFileFolder, has a folder in place.
            if (!Directory.Exists(configFileFolder))
                Directory.CreateDirectory(configFileFolder);

            return 0;
        }

        /// <summary>
        /// Only the UPnPCommandOnOff switch is handled: its value becomes the plugin status, which
        /// updateInfo saves.
        /// </summary>
        public override void updateComponentFromLogic(Component c)
        {
            // Components with any other uid are ignored. The value is compared as lower-case text,
            // so True, TRUE and true all select enabled; a value that is neither true nor false
            // keeps the current status but still goes through updateInfo and is saved.
            if (c.uid == "UPnPCommandOnOff")
            {
                if (c.value.ToString().ToLower() == "true")
                {
                    pluginConfig.pluginStatus = "enabled";
                }

                if (c.value.ToString().ToLower() == "false")
                {
                    pluginConfig.pluginStatus = "disabled";
                }
                // Passing through updateInfo both saves the configuration and checks the switch.
                // Since the switch already holds the value just read, updateInfo finds it matching
                // the status and writes nothing back to it.
                updateInfo(JsonConvert.SerializeObject(pluginConfig));
            }
        }

        /// <summary>
        /// Saves the settings page's configuration and mirrors its status on the UPnPCommandOnOff
        /// switch.
        /// </summary>
        public override string updateInfo(string json)
        {
            // Turns escaped quotes into plain ones, e.g. {\"pluginStatus\":\"enabled\"} becomes
            // {"pluginStatus":"enabled"}, so configuration text that arrives with its quotes
            // escaped can be parsed. The unescaped text is also what gets saved below.
            json = json.Replace("\\\"", "\"");

            pluginConfig = JsonConvert.DeserializeObject<PluginConfig>(json);
            // The UPnPCommandOnOff component must exist, since its value is read straight away
            // with no null check.
            Component c = PlugIn.globalComponentList.searchUID("UPnPCommandOnOff");
            // Only disabled turns the switch off; null, enabled or any other status turns it on.
            // Each branch writes only when the switch differs, e.g. status enabled with the switch
            // already true leaves it untouched, so repeating a call with the same status changes
            // nothing on the switch.
            if (pluginConfig.pluginStatus == "disabled")
            {
                if (c.value.ToString().ToLower() == "true")
                {
                    c.updateValue("false");
                }
            }
            else
            {
                if (c.value.ToString().ToLower() == "false")
                {
                    c.updateValue("true");
                }
            }

            // The text saved is the json argument after unescaping, not a re-serialisation of
            // pluginConfig, so keys that PluginConfig has no field for are still kept in the
            // stored configuration.
            PlugIn.savePluginConfig(configFileFolder, json);
            EVEdebug("New configuration saved", this);

            // The reply is always the empty string; callers receive no status or error text from
            // this method.
            return "";
        }

        public override string getInfo()
        {
            // Returns the configuration text as loadPluginConfig reads it from the folder, with
            // defaultConfig supplied as its fallback. Nothing is taken from the in-memory
            // pluginConfig, so unsaved changes to it do not show here.
            return PlugIn.loadPluginConfig(configFileFolder, defaultConfig);
        }
        /// <summary>
        /// Host callback once components exist: it logs, runs the one-time start-up and then
        /// reports whether start left a configuration in pluginConfig. Any exception escaping
        /// start-up is caught here and only its message printed to the console, so the host sees a
        /// normal return either way.
        /// </summary>
        public override void EVEcomponentsReady(object s = null, EventArgs e = null)
        {
            try
            {
                EVEdebug("UPnPCommand plugin Started", this);

                startAfterComponentsReady();

                // pluginConfig comes from start; this check only reports its state and does not
                // load or create a configuration.
                if (pluginConfig != null)
                    EVEdebug("Configuration loaded", this);
                else
                    EVEdebug("Configuration not found", this);
            }
            catch (Exception error)
            {
                Console.WriteLine(error.Message);
            }
        }
        /// <summary>
        /// Builds the command list from component customData, then creates the server, initialises
        /// commands that have a control component, wires the data tunnel and starts the server
        /// thread. Bad data in one component only skips that component. Failures during server
        /// set-up are logged and do not stop OnInitComplete from being called at the end.
        /// </summary>
        public override void startAfterComponentsReady()
        {  
            if (alreadyStarted)
                return;
            
            // Set before any work is done, so a start-up that throws part-way through is not
            // retried by a later call.
            alreadyStarted = true;

            // Only components registered for the plugin key upnp_command are scanned. An empty
            // list still leads to a server being created, wired and started below.
            List <Component> components = PlugIn.globalComponentList.findComponentsForSpecificPlugin("upnp_command"); 

            foreach(Component component in components){

                // customData is expected to be a JSON object such as
                // {"command":"play","udn":"...","commandcomponent":"42"}; each of the three fields
                // is read as a string.
                string customData=component.customData;

                try{
                    // Text that is not valid JSON throws into the outer catch, which logs a
                    // generic message and moves on; a null result skips the component with no log
                    // entry.
                    dynamic json=Newtonsoft.Json.JsonConvert.DeserializeObject<dynamic>(customData);

                    if(json!=null){

                        try{

                            // A missing command or commandcomponent key gives null here, and the
                            // ToLower calls below then throw into the inner catch, so that
                            // component is skipped.
                            string command = (string)json["command"];

                            string udn = ((string)json["udn"]);
                                
                            // -1 means no control component. The text none in any letter case
                            // keeps -1; any other text must convert to an int, e.g. "42" gives 42,
                            // while "abc" throws a FormatException that skips the whole component.
                            var componentForcommunication=-1;

                            var commandcomponent=((string)json["commandcomponent"]);
                                
                            if(commandcomponent.ToLower()!="none")
                                componentForcommunication=Convert.ToInt32(((string)json["commandcomponent"]));
                            
                            // Maps the lower-cased command name to a command class, e.g.
                            // "PlayPause" matches playpause. Names not listed fall through without
                            // adding anything. Every branch sets UDN, looks up the control
                            // component only when its id is above 0, and adds the command even
                            // when no id was given.
                            switch(command.ToLower()){

                                case "play":
                                    commandPlay commandis_play= new commandPlay();
                                    commandis_play.UDN=udn;
                                    
                                    if(componentForcommunication>0){
                                        // searchByParameterId is given the numeric id. A null
                                        // result casts without error and leaves dispatcher null; a
                                        // component of another type makes the cast throw, the
                                        // inner catch runs, and this command is never added
                                        // because Add comes after the cast.
                                        commandis_play.dispatcher=(EVESwitchRelease)searchByParameterId(componentForcommunication);
                                    }
                                    commands.Add(commandis_play);
                                break;
                                case "pause":
                                    commandPause commandis_pause= new commandPause();
                                    commandis_pause.UDN=udn;
                                    
                                    
                                    if(componentForcommunication>0){
                                        commandis_pause.dispatcher=(EVESwitchRelease)searchByParameterId(componentForcommunication);
                                    }
                                    commands.Add(commandis_pause);
                                break;
                                case "stop":
                                    commandStop commandis_stop= new commandStop();
                                    commandis_stop.UDN=udn;
                                    
                                    if(componentForcommunication>0){
                                        commandis_stop.dispatcher=(EVESwitchRelease)searchByParameterId(componentForcommunication);
                                    }
                                    commands.Add(commandis_stop); 
                                break;
                                case "previoustrack":
                                    commandPreviousTrack commandis_previoustrack= new commandPreviousTrack();
                                    commandis_previoustrack.UDN=udn;
                                    
                                    if(componentForcommunication>0){
                                        commandis_previoustrack.dispatcher=(EVESwitchRelease)searchByParameterId(componentForcommunication);
                                    }
                                    commands.Add(commandis_previoustrack);
                                break;
                                case "nexttrack":
                                    commandNextTrack commandis_nexttrack= new commandNextTrack();
                                    commandis_nexttrack.UDN=udn;
                                    
                                    if(componentForcommunication>0){
                                        commandis_nexttrack.dispatcher=(EVESwitchRelease)searchByParameterId(componentForcommunication);
                                    }
                                    commands.Add(commandis_nexttrack);
                                break;
                                case "volume":
                                    commandVolume commandis_volume= new commandVolume();
                                    commandis_volume.UDN=udn;

                                    if(componentForcommunication>0){
                                        // Volume is the branch bound to an EVESlider rather than
                                        // an EVESwitchRelease; a control component of any other
                                        // type throws on the cast and the command is dropped.
                                        commandis_volume.dispatcher=(EVESlider)searchByParameterId(componentForcommunication);
                                    }
                                
                                    commands.Add(commandis_volume);
                                break;
                                case "mute":
                                     commandMute commandis_mute= new commandMute();
                                    commandis_mute.UDN=udn;

                                    if(componentForcommunication>0){
                                        // Mute is bound to an EVESwitch; as in the other branches,
                                        // a component of another type throws on the cast and the
                                        // command is not added.
                                        commandis_mute.dispatcher=(EVESwitch)searchByParameterId(componentForcommunication);
                                    }
                                
                                    commands.Add(commandis_mute);
                                break;
                                case "thumbsup":
                                    commandThumbsUp commandis_thumbsup= new commandThumbsUp();
                                    commandis_thumbsup.UDN=udn;

                                    if(componentForcommunication>0){
                                        commandis_thumbsup.dispatcher=(EVESwitchRelease)searchByParameterId(componentForcommunication);
                                    }
                                
                                    commands.Add(commandis_thumbsup);
                                break;     
                                case "thumbsdown":
                                    commandThumbsDown commandis_thumbsdown= new commandThumbsDown();
                                    commandis_thumbsdown.UDN=udn;

                                    if(componentForcommunication>0){
                                        commandis_thumbsdown.dispatcher=(EVESwitchRelease)searchByParameterId(componentForcommunication);
                                    }
                                
                                    commands.Add(commandis_thumbsdown);
                                break;   
                                case "bookmark":
                                    commandBookmark commandis_bookmark= new commandBookmark();
                                    commandis_bookmark.UDN=udn;

                                    if(componentForcommunication>0){
                                        commandis_bookmark.dispatcher=(EVESwitchRelease)searchByParameterId(componentForcommunication);
                                    }
                                
                                    commands.Add(commandis_bookmark);
                                break;   
                                case "power":
                                    commandPower commandis_power= new commandPower();
                                    commandis_power.UDN=udn;

                                    if(componentForcommunication>0){
                                        commandis_power.dispatcher=(EVESwitchRelease)searchByParameterId(componentForcommunication);
                                    }
                                
                                    commands.Add(commandis_power);
                                break;
                                case "volumeup":
                                    commandVolumeUp commandis_volumeup= new commandVolumeUp();
                                    commandis_volumeup.UDN=udn;

                                    if(componentForcommunication>0){
                                        commandis_volumeup.dispatcher=(EVESwitchRelease)searchByParameterId(componentForcommunication);
                                    }
                                
                                    commands.Add(commandis_volumeup);
                                break;
                                case "volumedown":
                                    commandVolumeDown commandis_volumedown= new commandVolumeDown();
                                    commandis_volumedown.UDN=udn;

                                    if(componentForcommunication>0){
                                        commandis_volumedown.dispatcher=(EVESwitchRelease)searchByParameterId(componentForcommunication);
                                    }
                                
                                    commands.Add(commandis_volumedown);
                                break;   
                                case "preset1":
                                    commandPreset1 commandis_preset1= new commandPreset1();
                                    commandis_preset1.UDN=udn;

                                    if(componentForcommunication>0){
                                        commandis_preset1.dispatcher=(EVESwitchRelease)searchByParameterId(componentForcommunication);
                                    }
                                
                                    commands.Add(commandis_preset1);
                                break;  
                                case "preset2":
                                    commandPreset2 commandis_preset2= new commandPreset2();
                                    commandis_preset2.UDN=udn;

                                    if(componentForcommunication>0){
                                        commandis_preset2.dispatcher=(EVESwitchRelease)searchByParameterId(componentForcommunication);
                                    }
                                
                                    commands.Add(commandis_preset2);
                                break;  
                                case "preset3":
                                    commandPreset3 commandis_preset3= new commandPreset3();
                                    commandis_preset3.UDN=udn;

                                    if(componentForcommunication>0){
                                        commandis_preset3.dispatcher=(EVESwitchRelease)searchByParameterId(componentForcommunication);
                                    }
                                
                                    commands.Add(commandis_preset3);
                                break;      
                                case "preset4":
                                    commandPreset4 commandis_preset4= new commandPreset4();
                                    commandis_preset4.UDN=udn;

                                    if(componentForcommunication>0){
                                        commandis_preset4.dispatcher=(EVESwitchRelease)searchByParameterId(componentForcommunication);
                                    }
                                
                                    commands.Add(commandis_preset4);
                                break;     
                                case "preset5":
                                    commandPreset5 commandis_preset5= new commandPreset5();
                                    commandis_preset5.UDN=udn;

                                    if(componentForcommunication>0){
                                        commandis_preset5.dispatcher=(EVESwitchRelease)searchByParameterId(componentForcommunication);
                                    }
                                
                                    commands.Add(commandis_preset5);
                                break;     
                                case "preset6":
                                    commandPreset6 commandis_preset6= new commandPreset6();
                                    commandis_preset6.UDN=udn;

                                    if(componentForcommunication>0){
                                        commandis_preset6.dispatcher=(EVESwitchRelease)searchByParameterId(componentForcommunication);
                                    }
                                
                                    commands.Add(commandis_preset6);
                                break;  
                                case "auxinput":
                                    commandAuxInput commandis_auxInput= new commandAuxInput();
                                    commandis_auxInput.UDN=udn;

                                    if(componentForcommunication>0){
                                        commandis_auxInput.dispatcher=(EVESwitchRelease)searchByParameterId(componentForcommunication);
                                    }
                                
                                    commands.Add(commandis_auxInput);
                                break;   
                                case "shuffleoff":
                                    commandShuffleOff commandis_shuffleoff= new commandShuffleOff();
                                    commandis_shuffleoff.UDN=udn;

                                    if(componentForcommunication>0){
                                        commandis_shuffleoff.dispatcher=(EVESwitchRelease)searchByParameterId(componentForcommunication);
                                    }
                                
                                    commands.Add(commandis_shuffleoff);
                                break;
                                case "shuffleon":
                                    commandShuffleOn commandis_shuffleon= new commandShuffleOn();
                                    commandis_shuffleon.UDN=udn;

                                    if(componentForcommunication>0){
                                        commandis_shuffleon.dispatcher=(EVESwitchRelease)searchByParameterId(componentForcommunication);
                                    }
                                
                                    commands.Add(commandis_shuffleon);
                                break;
                                case "repeatoff":
                                    commandRepeatOff commandis_repeatoff= new commandRepeatOff();
                                    commandis_repeatoff.UDN=udn;

                                    if(componentForcommunication>0){
                                        commandis_repeatoff.dispatcher=(EVESwitchRelease)searchByParameterId(componentForcommunication);
                                    }
                                
                                    commands.Add(commandis_repeatoff);
                                break;
                                case "repeatone":
                                    commandRepeatOne commandis_repeatone= new commandRepeatOne();
                                    commandis_repeatone.UDN=udn;

                                    if(componentForcommunication>0){
                                        commandis_repeatone.dispatcher=(EVESwitchRelease)searchByParameterId(componentForcommunication);
                                    }
                                
                                    commands.Add(commandis_repeatone);
                                break; 
                                case "repeatall":
                                    commandRepeatAll commandis_repeatall= new commandRepeatAll();
                                    commandis_repeatall.UDN=udn;

                                    if(componentForcommunication>0){
                                        commandis_repeatall.dispatcher=(EVESwitchRelease)searchByParameterId(componentForcommunication);
                                    }
                                
                                    commands.Add(commandis_repeatall);
                                break; 
                                case "playpause":
                                    commandPlayPause commandis_playpause= new commandPlayPause();
                                    commandis_playpause.UDN=udn;

                                    if(componentForcommunication>0){
                                        commandis_playpause.dispatcher=(EVESwitchRelease)searchByParameterId(componentForcommunication);
                                    }
                                
                                    commands.Add(commandis_playpause);
                                break; 
                                case "playmodenormal":
                                    commandPlayModeNormal commandis_playmodenormal= new commandPlayModeNormal();
                                    commandis_playmodenormal.UDN=udn;

                                    if(componentForcommunication>0){
                                        commandis_playmodenormal.dispatcher=(EVESwitchRelease)searchByParameterId(componentForcommunication);
                                    }
                                
                                    commands.Add(commandis_playmodenormal);
                                break; 
                                case "playmoderepeatall":
                                    commandPlayModeRepeatAll commandis_playmoderepeatall= new commandPlayModeRepeatAll();
                                    commandis_playmoderepeatall.UDN=udn;

                                    if(componentForcommunication>0){
                                        commandis_playmoderepeatall.dispatcher=(EVESwitchRelease)searchByParameterId(componentForcommunication);
                                    }
                                
                                    commands.Add(commandis_playmoderepeatall);
                                break; 
                                case "playmoderepeatone":
                                    commandPlayModeRepeatOne commandis_playmoderepeatone= new commandPlayModeRepeatOne();
                                    commandis_playmoderepeatone.UDN=udn;

                                    if(componentForcommunication>0){
                                        commandis_playmoderepeatone.dispatcher=(EVESwitchRelease)searchByParameterId(componentForcommunication);
                                    }
                                
                                    commands.Add(commandis_playmoderepeatone);
                                break; 
                                case "playmodeshufflenorepeat":
                                    commandPlayModeShuffleNoRepeat commandis_playmodeshufflenorepeat= new commandPlayModeShuffleNoRepeat();
                                    commandis_playmodeshufflenorepeat.UDN=udn;

                                    if(componentForcommunication>0){
                                        commandis_playmodeshufflenorepeat.dispatcher=(EVESwitchRelease)searchByParameterId(componentForcommunication);
                                    }
                                
                                    commands.Add(commandis_playmodeshufflenorepeat);
                                break; 
                                case "playmodeshuffle":
                                    commandPlayModeShuffle commandis_playmodeshuffle= new commandPlayModeShuffle();
                                    commandis_playmodeshuffle.UDN=udn;

                                    if(componentForcommunication>0){
                                        commandis_playmodeshuffle.dispatcher=(EVESwitchRelease)searchByParameterId(componentForcommunication);
                                    }
                                
                                    commands.Add(commandis_playmodeshuffle);
                                break; 
                                case "playmodeshufflerepeatone":
                                    commandPlayModeShuffleRepeatOne commandis_playmodeshufflerepeatone= new commandPlayModeShuffleRepeatOne();
                                    commandis_playmodeshufflerepeatone.UDN=udn;

                                    if(componentForcommunication>0){
                                        commandis_playmodeshufflerepeatone.dispatcher=(EVESwitchRelease)searchByParameterId(componentForcommunication);
                                    }
                                
                                    commands.Add(commandis_playmodeshufflerepeatone);
                                break; 
                                case "addfavorite":
                                    commandAddFavorite commandis_addfavorite= new commandAddFavorite();
                                    commandis_addfavorite.UDN=udn;

                                    if(componentForcommunication>0){
                                        commandis_addfavorite.dispatcher=(EVESwitchRelease)searchByParameterId(componentForcommunication);
                                    }
                                
                                    commands.Add(commandis_addfavorite);
                                break;    
                                case "removefavorite":
                                    commandRemoveFavorite commandis_removefavorite= new commandRemoveFavorite();
                                    commandis_removefavorite.UDN=udn;

                                    if(componentForcommunication>0){
                                        commandis_removefavorite.dispatcher=(EVESwitchRelease)searchByParameterId(componentForcommunication);
                                    }
                                
                                    commands.Add(commandis_removefavorite);
                                break;    
                                case "playurl":
                                    commandPlayUrl commandis_playurl= new commandPlayUrl();
                                    commandis_playurl.UDN=udn;

                                    if(componentForcommunication>0){
                                        // PlayUrl is bound to an EVEInfo control component; a
                                        // mismatched type throws here and the command is left out
                                        // of the list.
                                        commandis_playurl.dispatcher=(EVEInfo)searchByParameterId(componentForcommunication);
                                    }
                                
                                    commands.Add(commandis_playurl);
                                break;                                                                                                                                                                                                                                                                                                                  
                            }
                        }catch(Exception error){
                            // Reached for errors in reading fields, converting the id or casting
                            // the control component. That component is skipped, the loop goes on
                            // with the next one, and only an empty line is written to the console.
                            Console.WriteLine();
                        }catch{

                        }
                        
                    }
                }catch(Exception error){
                      // Reached when customData cannot be parsed as JSON; the foreach continues
                      // with the next component.
                      EVEdebug("Error checking input parameters",null);
                }
            }

            try{

                // The server is created whether or not any command was built, since request
                // handling in LogicDataTunnel_Change also runs through it.
                server = new msUPnPServer(); //Start UPnP Server
                if(commands.Count>0){
                    foreach(commandBase command in commands){
                        // Commands with no control component get neither the server nor an init
                        // call.
                        if(command.dispatcher!=null){
                            // The server is assigned before init is called, so each command
                            // already holds it when init runs.
                            command.server=server;
                            command.init();
                        }
                    }
                }

                // The EVEInfo component with uid EVEInfo999998 is the shared text channel:
                // requests arrive through its Change event, and replies and device notices are
                // written back into its value.
                EVEInfo logicDataTunnel = (EVEInfo)PlugIn.globalComponentList.searchUID("EVEInfo999998");
                // Without that component no requests are handled and device refreshes are not
                // reported, but the server is still started below.
                if (logicDataTunnel != null)
                {
                    logicDataTunnel.Change += LogicDataTunnel_Change;

                    // On each device refresh the dictionary passed by the event is not used; the
                    // whole list is read again from GetUPnPDevices.
                    server.onRefreshDevices += delegate(Dictionary<string, Mono.Upnp.Device> a)
                    {
                        List<UPnPDevice> lstDevices = server.GetUPnPDevices();

                        // The notice is a UPnP Response from EVELogicID to EVEBroadcastID, with
                        // EVEBroadcastID also given as the component reference, carrying the
                        // device graph built from the list.
                        LogicDataTunnelProtocol message = new LogicDataTunnelProtocol(ELogicDataTunnelPluginType.UPnP, ELogicDataTunnelCommandType.Response, LogicDataTunnelProtocol.EVELogicID, LogicDataTunnelProtocol.EVEBroadcastID, LogicDataTunnelProtocol.EVEBroadcastID,
                            msUPnPMessage.CreateUPnPGraphParameters(lstDevices));
                        // If this write raises Change, LogicDataTunnel_Change sees a Response
                        // rather than a Request and builds no reply to it.
                        logicDataTunnel.updateValue(message.ToString());
                    };

                    


                }


                // Started only after the commands are initialised and the refresh handler is
                // attached.
                server.Thread_Start();

            }catch(Exception error){
                // Any failure in server creation, command init, wiring or thread start is logged
                // by message; commands initialised and handlers attached before the failure stay
                // in place.
                EVEdebug(error.Message,null);
            }
            // Runs after both the success and failure paths of the set-up block, so the host is
            // told initialisation finished even when the server did not start.
            this.OnInitComplete();
        }
        /// <summary>
        /// Handles one text message from the data tunnel: parses it as a LogicDataTunnelProtocol
        /// with EVELogicID as the local id, runs each UPnP request key against the server and
        /// writes at most one Response back into the same component. Anything that is not a UPnP
        /// Request is ignored, which keeps the Responses written here and by the refresh handler
        /// from being answered again.
        /// </summary>
        private void LogicDataTunnel_Change(object sender, ComponentChangeEventArgs ca)
        {
            if (server != null)
            {
                string valor = ((EVEInfo)sender).getValueAsString();

                // Empty or blank values, such as a cleared component, are dropped before any
                // parsing.
                if (string.IsNullOrEmpty(valor) || string.IsNullOrWhiteSpace(valor))
                    return;

                try
                {
                    // Parsing uses EVELogicID as the local id; a null result ends handling with no
                    // reply.
                    LogicDataTunnelProtocol received = LogicDataTunnelProtocol.ToLogicDataTunnelProtocol(valor, LogicDataTunnelProtocol.EVELogicID);

                    // Holds the reply. Each case that succeeds overwrites it, so when one message
                    // carries several request keys only the last reply built is sent.
                    LogicDataTunnelProtocol toReturn = null;
                    if (received != null && received.command == ELogicDataTunnelCommandType.Request)
                    {
                        if (received.plugin == ELogicDataTunnelPluginType.UPnP)
                        {
                            // The parameters decode into a key-to-value map in which each key
                            // names a request, e.g. play, and each value is JSON text such as
                            // {"udn":"..."} with that request's arguments.
                            Dictionary<string, string> dict = msUPnPMessage.DecodeMessageParameters(received.parameters);

                            foreach (KeyValuePair<string, string> kvp in dict)
                            {
                                // Each key is turned into a command enum, and the case then finds
                                // its entry again by comparing keys with the lower-cased enum
                                // name. An entry is handled only when its key equals that name
                                // exactly, e.g. the key nexttrack for NextTrack; the key NextTrack
                                // would not match. Enum values with no case here do nothing.
                                EmsUPnPCommand requestCommand = msUPnPMessage.StringToEmsUPnPCommand(kvp.Key);
                                switch (requestCommand)
                                {
                                    case EmsUPnPCommand.Play:
                                        // The inner loop can match at most one entry, because
                                        // dictionary keys are unique; that entry's value must be
                                        // non-empty JSON with a udn field.
                                        foreach (KeyValuePair<string, string> kvp2 in dict)
                                        {
                                            if (kvp2.Key == requestCommand.ToString().ToLower())
                                            {
                                                if (!string.IsNullOrEmpty(kvp2.Value))
                                                {
                                                    // fastJSON yields a dictionary for a JSON object;
                                                    // any other shape becomes null through the as-cast
                                                    // and the request is skipped with no reply, while
                                                    // text that fails to parse throws into the outer
                                                    // catch.
                                                    Dictionary<string, object> json = fastJSON.JSON.Parse(kvp2.Value) as Dictionary<string, object>;
                                                    if (json != null && json.ContainsKey("udn"))
                                                    {
                                                        string response = "";
                                                        string udn = json["udn"].ToString();
                                                        // Runs the action on the device named by udn. The
                                                        // text Execute puts into response is not inspected;
                                                        // the reply below is a positive acknowledgement
                                                        // either way.
                                                        server.Execute(udn, ECommandType.Play, out response);

                                                        // Replies are addressed to received.senderID and
                                                        // carry received.componentReference from the
                                                        // request.
                                                        toReturn = new LogicDataTunnelProtocol(ELogicDataTunnelPluginType.UPnP, ELogicDataTunnelCommandType.Response, LogicDataTunnelProtocol.EVELogicID, received.senderID, received.componentReference,
                                                            msUPnPMessage.CreateAckParameters(true));
                                                    }
                                                }
                                            }
                                        }
                                        break;
                                    // Pause, Stop, NextTrack and PreviousTrack go through the same
                                    // steps as Play, differing only in the ECommandType passed to
                                    // Execute.
                                    case EmsUPnPCommand.Pause:
                                        foreach (KeyValuePair<string, string> kvp2 in dict)
                                        {
                                            if (kvp2.Key == requestCommand.ToString().ToLower())
                                            {
                                                if (!string.IsNullOrEmpty(kvp2.Value))
                                                {
                                                    Dictionary<string, object> json = fastJSON.JSON.Parse(kvp2.Value) as Dictionary<string, object>;
                                                    if (json != null && json.ContainsKey("udn"))
                                                    {
                                                        string response = "";
                                                        string udn = json["udn"].ToString();
                                                        server.Execute(udn, ECommandType.Pause, out response);

                                                        toReturn = new LogicDataTunnelProtocol(ELogicDataTunnelPluginType.UPnP, ELogicDataTunnelCommandType.Response, LogicDataTunnelProtocol.EVELogicID, received.senderID, received.componentReference,
                                                           msUPnPMessage.CreateAckParameters(true));
                                                    }
                                                }
                                            }
                                        }
                                        break;
                                    case EmsUPnPCommand.Stop:
                                        foreach (KeyValuePair<string, string> kvp2 in dict)
                                        {
                                            if (kvp2.Key == requestCommand.ToString().ToLower())
                                            {
                                                if (!string.IsNullOrEmpty(kvp2.Value))
                                                {
                                                    Dictionary<string, object> json = fastJSON.JSON.Parse(kvp2.Value) as Dictionary<string, object>;
                                                    if (json != null && json.ContainsKey("udn"))
                                                    {
                                                        string response = "";
                                                        string udn = json["udn"].ToString();
                                                        server.Execute(udn, ECommandType.Stop, out response);

                                                        toReturn = new LogicDataTunnelProtocol(ELogicDataTunnelPluginType.UPnP, ELogicDataTunnelCommandType.Response, LogicDataTunnelProtocol.EVELogicID, received.senderID, received.componentReference,
                                                           msUPnPMessage.CreateAckParameters(true));
                                                    }
                                                }
                                            }
                                        }
                                        break;
                                    case EmsUPnPCommand.NextTrack:
                                        foreach (KeyValuePair<string, string> kvp2 in dict)
                                        {
                                            if (kvp2.Key == requestCommand.ToString().ToLower())
                                            {
                                                if (!string.IsNullOrEmpty(kvp2.Value))
                                                {
                                                    Dictionary<string, object> json = fastJSON.JSON.Parse(kvp2.Value) as Dictionary<string, object>;
                                                    if (json != null && json.ContainsKey("udn"))
                                                    {
                                                        string response = "";
                                                        string udn = json["udn"].ToString();
                                                        server.Execute(udn, ECommandType.NextTrack, out response);

                                                        toReturn = new LogicDataTunnelProtocol(ELogicDataTunnelPluginType.UPnP, ELogicDataTunnelCommandType.Response, LogicDataTunnelProtocol.EVELogicID, received.senderID, received.componentReference,
                                                           msUPnPMessage.CreateAckParameters(true));
                                                    }
                                                }
                                            }
                                        }
                                        break;



                                    case EmsUPnPCommand.PreviousTrack:
                                        foreach (KeyValuePair<string, string> kvp2 in dict)
                                        {
                                            if (kvp2.Key == requestCommand.ToString().ToLower())
                                            {
                                                if (!string.IsNullOrEmpty(kvp2.Value))
                                                {
                                                    Dictionary<string, object> json = fastJSON.JSON.Parse(kvp2.Value) as Dictionary<string, object>;
                                                    if (json != null && json.ContainsKey("udn"))
                                                    {
                                                        string response = "";
                                                        string udn = json["udn"].ToString();
                                                        server.Execute(udn, ECommandType.PreviousTrack, out response);

                                                        toReturn = new LogicDataTunnelProtocol(ELogicDataTunnelPluginType.UPnP, ELogicDataTunnelCommandType.Response, LogicDataTunnelProtocol.EVELogicID, received.senderID, received.componentReference,
                                                           msUPnPMessage.CreateAckParameters(true));
                                                    }
                                                }
                                            }
                                        }
                                        break;
                                    case EmsUPnPCommand.Volume:
                                        foreach (KeyValuePair<string, string> kvp2 in dict)
                                        {
                                            if (kvp2.Key == requestCommand.ToString().ToLower())
                                            {


                                                if (!string.IsNullOrEmpty(kvp2.Value))
                                                {
                                                    Dictionary<string, object> json = fastJSON.JSON.Parse(kvp2.Value) as Dictionary<string, object>;
                                                    // Volume also needs a value field. Its text goes
                                                    // unchanged into DesiredVolume, e.g.
                                                    // {"udn":"...","value":"30"} sends 30; no range
                                                    // check or numeric parse is done here.
                                                    if (json != null && json.ContainsKey("udn") && json.ContainsKey("value"))
                                                    {
                                                        string response = "";
                                                        string udn = json["udn"].ToString();
                                                        string value = json["value"].ToString();

                                                        Dictionary < string, string> dictExecute = new Dictionary<string, string>();

                                                        dictExecute.Add("DesiredVolume", value);

                                                        server.Execute(udn, ECommandType.SetVolume , out response, dictExecute);

                                                        toReturn = new LogicDataTunnelProtocol(ELogicDataTunnelPluginType.UPnP, ELogicDataTunnelCommandType.Response, LogicDataTunnelProtocol.EVELogicID, received.senderID, received.componentReference,
                                                           msUPnPMessage.CreateAckParameters(true));
                                                    }
                                                }
                                            }
                                        }   
                                        break;
                                    case EmsUPnPCommand.Mute:
                                        foreach (KeyValuePair<string, string> kvp2 in dict)
                                        {
                                            if (kvp2.Key == requestCommand.ToString().ToLower())
                                            {


                                                if (!string.IsNullOrEmpty(kvp2.Value))
                                                {
                                                    Dictionary<string, object> json = fastJSON.JSON.Parse(kvp2.Value) as Dictionary<string, object>;
                                                    if (json != null && json.ContainsKey("udn"))
                                                    {
                                                        string response = "";
                                                        string udn = json["udn"].ToString();
                                                        string value = json["value"].ToString();

                                                        Dictionary<string, string> dictExecute = new Dictionary<string, string>();

                                                        // The value text is passed unchanged as DesiredMute,
                                                        // with the udn taken from the same request.
                                                        dictExecute.Add("DesiredMute", value);

                                                        server.Execute(udn, ECommandType.SetMute, out response, dictExecute);

                                                        toReturn = new LogicDataTunnelProtocol(ELogicDataTunnelPluginType.UPnP, ELogicDataTunnelCommandType.Response, LogicDataTunnelProtocol.EVELogicID, received.senderID, received.componentReference,
                                                           msUPnPMessage.CreateAckParameters(true));
                                                    }
                                                }
                                            }
                                        }
                                        break;
                                    // The five play-mode requests each run one fixed Set action
                                    // and need only udn; PlayerMode further down instead sets a
                                    // mode chosen by name in the request.
                                    case EmsUPnPCommand.PlayModeNormal:
                                        foreach (KeyValuePair<string, string> kvp2 in dict)
                                        {
                                            if (kvp2.Key == requestCommand.ToString().ToLower())
                                            {
                                                if (!string.IsNullOrEmpty(kvp2.Value))
                                                {
                                                    Dictionary<string, object> json = fastJSON.JSON.Parse(kvp2.Value) as Dictionary<string, object>;
                                                    if (json != null && json.ContainsKey("udn"))
                                                    {
                                                        string response = "";
                                                        string udn = json["udn"].ToString();
                                                        server.Execute(udn, ECommandType.SetPlayModeNormal, out response);

                                                        toReturn = new LogicDataTunnelProtocol(ELogicDataTunnelPluginType.UPnP, ELogicDataTunnelCommandType.Response, LogicDataTunnelProtocol.EVELogicID, received.senderID, received.componentReference,
                                                           msUPnPMessage.CreateAckParameters(true));
                                                    }
                                                }
                                            }
                                        }
                                        break;
                                    case EmsUPnPCommand.PlayModeRepeatAll:
                                        foreach (KeyValuePair<string, string> kvp2 in dict)
                                        {
                                            if (kvp2.Key == requestCommand.ToString().ToLower())
                                            {
                                                if (!string.IsNullOrEmpty(kvp2.Value))
                                                {
                                                    Dictionary<string, object> json = fastJSON.JSON.Parse(kvp2.Value) as Dictionary<string, object>;
                                                    if (json != null && json.ContainsKey("udn"))
                                                    {
                                                        string response = "";
                                                        string udn = json["udn"].ToString();
                                                        server.Execute(udn, ECommandType.SetPlayModeRepeatAll, out response);

                                                        toReturn = new LogicDataTunnelProtocol(ELogicDataTunnelPluginType.UPnP, ELogicDataTunnelCommandType.Response, LogicDataTunnelProtocol.EVELogicID, received.senderID, received.componentReference,
                                                           msUPnPMessage.CreateAckParameters(true));
                                                    }
                                                }
                                            }
                                        }
                                        break;
                                    case EmsUPnPCommand.PlayModeRepeatOne:
                                        foreach (KeyValuePair<string, string> kvp2 in dict)
                                        {
                                            if (kvp2.Key == requestCommand.ToString().ToLower())
                                            {
                                                if (!string.IsNullOrEmpty(kvp2.Value))
                                                {
                                                    Dictionary<string, object> json = fastJSON.JSON.Parse(kvp2.Value) as Dictionary<string, object>;
                                                    if (json != null && json.ContainsKey("udn"))
                                                    {
                                                        string response = "";
                                                        string udn = json["udn"].ToString();
                                                        server.Execute(udn, ECommandType.SetPlayModeRepeatOne, out response);

                                                        toReturn = new LogicDataTunnelProtocol(ELogicDataTunnelPluginType.UPnP, ELogicDataTunnelCommandType.Response, LogicDataTunnelProtocol.EVELogicID, received.senderID, received.componentReference,
                                                           msUPnPMessage.CreateAckParameters(true));
                                                    }
                                                }
                                            }
                                        }
                                        break;
                                    case EmsUPnPCommand.PlayModeShuffleNoRepeat:
                                        foreach (KeyValuePair<string, string> kvp2 in dict)
                                        {
                                            if (kvp2.Key == requestCommand.ToString().ToLower())
                                            {
                                                if (!string.IsNullOrEmpty(kvp2.Value))
                                                {
                                                    Dictionary<string, object> json = fastJSON.JSON.Parse(kvp2.Value) as Dictionary<string, object>;
                                                    if (json != null && json.ContainsKey("udn"))
                                                    {
                                                        string response = "";
                                                        string udn = json["udn"].ToString();
                                                        server.Execute(udn, ECommandType.SetPlayModeShuffleNoRepeat, out response);

                                                        toReturn = new LogicDataTunnelProtocol(ELogicDataTunnelPluginType.UPnP, ELogicDataTunnelCommandType.Response, LogicDataTunnelProtocol.EVELogicID, received.senderID, received.componentReference,
                                                           msUPnPMessage.CreateAckParameters(true));
                                                    }
                                                }
                                            }
                                        }
                                        break;
                                    case EmsUPnPCommand.PlayModeShuffle:
                                        foreach (KeyValuePair<string, string> kvp2 in dict)
                                        {
                                            if (kvp2.Key == requestCommand.ToString().ToLower())
                                            {
                                                if (!string.IsNullOrEmpty(kvp2.Value))
                                                {
                                                    Dictionary<string, object> json = fastJSON.JSON.Parse(kvp2.Value) as Dictionary<string, object>;
                                                    if (json != null && json.ContainsKey("udn"))
                                                    {
                                                        string response = "";
                                                        string udn = json["udn"].ToString();
                                                        server.Execute(udn, ECommandType.SetPlayModeShuffle, out response);

                                                        toReturn = new LogicDataTunnelProtocol(ELogicDataTunnelPluginType.UPnP, ELogicDataTunnelCommandType.Response, LogicDataTunnelProtocol.EVELogicID, received.senderID, received.componentReference,
                                                           msUPnPMessage.CreateAckParameters(true));
                                                    }
                                                }
                                            }
                                        }
                                        break;
                                    case EmsUPnPCommand.PlayModeShuffleRepeatOne:
                                        foreach (KeyValuePair<string, string> kvp2 in dict)
                                        {
                                            if (kvp2.Key == requestCommand.ToString().ToLower())
                                            {
                                                if (!string.IsNullOrEmpty(kvp2.Value))
                                                {
                                                    Dictionary<string, object> json = fastJSON.JSON.Parse(kvp2.Value) as Dictionary<string, object>;
                                                    if (json != null && json.ContainsKey("udn"))
                                                    {
                                                        string response = "";
                                                        string udn = json["udn"].ToString();
                                                        server.Execute(udn, ECommandType.SetPlayModeShuffleRepeatOne, out response);

                                                        toReturn = new LogicDataTunnelProtocol(ELogicDataTunnelPluginType.UPnP, ELogicDataTunnelCommandType.Response, LogicDataTunnelProtocol.EVELogicID, received.senderID, received.componentReference,
                                                           msUPnPMessage.CreateAckParameters(true));
                                                    }
                                                }
                                            }
                                        }
                                        break;
                                    case EmsUPnPCommand.PlayUrl:
                                        foreach (KeyValuePair<string, string> kvp2 in dict)
                                        {
                                            if (kvp2.Key == requestCommand.ToString().ToLower())
                                            {
                                                if (!string.IsNullOrEmpty(kvp2.Value))
                                                {
                                                    Dictionary<string, object> json = fastJSON.JSON.Parse(kvp2.Value) as Dictionary<string, object>;
                                                    // PlayUrl needs udn and autostart. url is read as
                                                    // well, and url and autostart are passed on as text
                                                    // under CurrentURI and autoplay.
                                                    if (json != null && json.ContainsKey("udn") && json.ContainsKey("autostart"))
                                                    {
                                                        string response = "";
                                                        string udn = json["udn"].ToString();
                                                        string url = json["url"].ToString();
                                                        string autoStart = json["autostart"].ToString();

                                                        Dictionary<string, string> dictExecute = new Dictionary<string, string>();

                                                        dictExecute.Add("CurrentURI", url);
                                                        dictExecute.Add("autoplay", autoStart);

                                                        // Metadata is optional and arrives Base64-encoded;
                                                        // it is decoded with
                                                        // LogicDataTunnelProtocol.DecodeBase64 and added as
                                                        // CurrentURIMetaData only when the result is
                                                        // non-empty. A decode error is swallowed, so bad
                                                        // metadata drops that field while SetAVTransportURI
                                                        // still runs with the URI.
                                                        if (json.ContainsKey("uri_metadata"))
                                                        {
                                                            try
                                                            {
                                                                string metadata_decoded = LogicDataTunnelProtocol.DecodeBase64(json["uri_metadata"].ToString());

                                                                if (!string.IsNullOrEmpty(metadata_decoded))
                                                                {
                                                                    dictExecute.Add("CurrentURIMetaData", metadata_decoded);
                                                                }
                                                            }
                                                            catch
                                                            {

                                                            }
                                                        }

                                                        server.Execute(udn, ECommandType.SetAVTransportURI, out response, dictExecute);

                                                        toReturn = new LogicDataTunnelProtocol(ELogicDataTunnelPluginType.UPnP, ELogicDataTunnelCommandType.Response, LogicDataTunnelProtocol.EVELogicID, received.senderID, received.componentReference,
                                                           msUPnPMessage.CreateAckParameters(true));
                                                    }
                                                }
                                            }
                                        }
                                        break;
                                    case EmsUPnPCommand.Browse:
                                        foreach (KeyValuePair<string, string> kvp2 in dict)
                                        {
                                            if (kvp2.Key == requestCommand.ToString().ToLower())
                                            {
                                                if (!string.IsNullOrEmpty(kvp2.Value))
                                                {
                                                    Dictionary<string, object> json = fastJSON.JSON.Parse(kvp2.Value) as Dictionary<string, object>;
                                                    // Browse needs udn and id; id is sent as ObjectID.
                                                    if (json != null && json.ContainsKey("udn") && json.ContainsKey("id"))
                                                    {
                                                        string response = "";
                                                        string udn = json["udn"].ToString();

                                                        Dictionary<string, string> dictExecute = new Dictionary<string, string>();

                                                        dictExecute.Add("ObjectID", json["id"].ToString());

                                                        server.Execute(udn, ECommandType.Browse, out response, dictExecute);

                                                        // Unlike the action requests, the reply carries the
                                                        // text Execute returned, wrapped by
                                                        // CreateBrowseResponseParameters.
                                                        toReturn = new LogicDataTunnelProtocol(ELogicDataTunnelPluginType.UPnP, ELogicDataTunnelCommandType.Response, LogicDataTunnelProtocol.EVELogicID, received.senderID, received.componentReference,
                                                            msUPnPMessage.CreateBrowseResponseParameters(response));
                                                    }
                                                }
                                            }
                                        }
                                        break;
                                    // DevicesList needs no value. Only devices whose deviceType is
                                    // Player are returned, and the reply uses "-1" as its
                                    // component reference rather than the request's own.
                                    case EmsUPnPCommand.DevicesList:
                                        foreach (KeyValuePair<string, string> kvp2 in dict)
                                        {
                                            if (kvp2.Key == requestCommand.ToString().ToLower())
                                            {
                                                List<UPnPDevice> devices = server.GetUPnPDevices();
                                                List<UPnPDevice> playerDevices = new List<UPnPDevice>();

                                                foreach (UPnPDevice device in devices)
                                                {
                                                    if (device.deviceType == EUPnPDeviceType.Player)
                                                    {
                                                        playerDevices.Add(device);
                                                    }
                                                }

                                                toReturn = new LogicDataTunnelProtocol(ELogicDataTunnelPluginType.UPnP, ELogicDataTunnelCommandType.Response, LogicDataTunnelProtocol.EVELogicID, received.senderID, "-1",
                                                            msUPnPMessage.CreateDevicesListParameters(playerDevices));
                                            }
                                        }
                                        break;
                                    // An Ack request with a udn runs Play on that device and
                                    // builds no reply.
                                    case EmsUPnPCommand.Ack:
                                        foreach (KeyValuePair<string, string> kvp2 in dict)
                                        {
                                            if (kvp2.Key == requestCommand.ToString().ToLower())
                                            {
                                                if (!string.IsNullOrEmpty(kvp2.Value))
                                                {
                                                    Dictionary<string, object> json = fastJSON.JSON.Parse(kvp2.Value) as Dictionary<string, object>;
                                                    if (json != null && json.ContainsKey("udn"))
                                                    {
                                                        string response = "";
                                                        string udn = json["udn"].ToString();
                                                        server.Execute(udn, ECommandType.Play, out response);
                                                    }
                                                }
                                            }
                                        }
                                        break;
                                    // UPnPGraph returns every known device, not only players, in
                                    // the same graph format as the refresh broadcast, addressed to
                                    // the sender with the request's component reference.
                                    case EmsUPnPCommand.UPnPGraph:
                                        foreach (KeyValuePair<string, string> kvp2 in dict)
                                        {
                                            if (kvp2.Key == requestCommand.ToString().ToLower())
                                            {
                                                List<UPnPDevice> devices = server.GetUPnPDevices();

                                                toReturn = new LogicDataTunnelProtocol(ELogicDataTunnelPluginType.UPnP, ELogicDataTunnelCommandType.Response, LogicDataTunnelProtocol.EVELogicID, received.senderID, received.componentReference,
                                                    msUPnPMessage.CreateUPnPGraphParameters(devices));
                                            }
                                        }
                                        break;
                                    // Builds a status snapshot from five separate queries to one
                                    // device. Each reply is parsed on its own, and a missing,
                                    // empty or unparsable reply leaves its fields at their
                                    // defaults instead of failing the whole request.
                                    case EmsUPnPCommand.PlayerInfo:
                                        foreach (KeyValuePair<string, string> kvp2 in dict)
                                        {
                                            if (kvp2.Key == requestCommand.ToString().ToLower())
                                            {
                                                if (!string.IsNullOrEmpty(kvp2.Value))
                                                {
                                                    Dictionary<string, object> json = fastJSON.JSON.Parse(kvp2.Value) as Dictionary<string, object>;
                                                    if (json != null && json.ContainsKey("udn"))
                                                    {
                                                        string udn = json["udn"].ToString();
                                                        string response_positioninfo = "";
                                                        string response_transportinfo = "";
                                                        string response_transportsettings = "";
                                                        string response_volume = "";
                                                        string response_mute = "";

                                                        Dictionary<string, string> dictExecute = new Dictionary<string, string>();

                                                        // The same dictionary is passed to all five queries.
                                                        // It holds only udn for the first three and gains
                                                        // Channel before the volume and mute queries.
                                                        dictExecute.Add("udn", udn);

                                                        server.Execute(udn, ECommandType.GetPositionInfo, out response_positioninfo, dictExecute);

                                                        Dictionary<string, object> json_positioninfo = null;

                                                        try
                                                        {
                                                            // An empty response is treated as no data without
                                                            // calling the parser; parser exceptions are
                                                            // swallowed with the same effect.
                                                            json_positioninfo = string.IsNullOrEmpty(response_positioninfo) ? null : fastJSON.JSON.Parse(response_positioninfo) as Dictionary<string, object>;
                                                        }
                                                        catch (Exception)
                                                        {

                                                        }

                                                        server.Execute(udn, ECommandType.GetTransportInfo, out response_transportinfo, dictExecute);

                                                        Dictionary<string, object> json_transportinfo = null;

                                                        try
                                                        {
                                                            json_transportinfo = string.IsNullOrEmpty(response_transportinfo) ? null : fastJSON.JSON.Parse(response_transportinfo) as Dictionary<string, object>;
                                                        }
                                                        catch (Exception)
                                                        {

                                                        }


                                                        server.Execute(udn, ECommandType.GetTransportSettings, out response_transportsettings, dictExecute);

                                                        Dictionary<string, object> json_transportsettings = null;

                                                        try
                                                        {
                                                            json_transportsettings = string.IsNullOrEmpty(response_transportsettings) ? null : fastJSON.JSON.Parse(response_transportsettings) as Dictionary<string, object>;

                                                        }
                                                        catch (Exception)
                                                        {

                                                        }

                                                        // Channel Master is added only after the transport
                                                        // queries, so it goes out with GetVolume and
                                                        // GetMute.
                                                        dictExecute.Add("Channel", "Master");

                                                        server.Execute(udn, ECommandType.GetVolume, out response_volume, dictExecute);

                                                        Dictionary<string, object> json_volume = null;

                                                        try
                                                        {
                                                            json_volume = string.IsNullOrEmpty(response_volume) ? null : fastJSON.JSON.Parse(response_volume) as Dictionary<string, object>;

                                                        }
                                                        catch (Exception)
                                                        {

                                                        }

                                                        server.Execute(udn, ECommandType.GetMute, out response_mute, dictExecute);

                                                        Dictionary<string, object> json_mute = null;

                                                        try
                                                        {
                                                            json_mute = string.IsNullOrEmpty(response_mute) ? null : fastJSON.JSON.Parse(response_mute) as Dictionary<string, object>;

                                                        }
                                                        catch (Exception)
                                                        {

                                                        }

                                                        // Defaults kept when a query gives no data: empty
                                                        // text, Volume -1 and Mute false.
                                                        string relTime = "";
                                                        string trackDuration = "";
                                                        string playMode = "";
                                                        string transportState = "";
                                                        string trackUrl = "";
                                                        string trackArtist = "";
                                                        string trackTitle = "";
                                                        float Volume = -1;
                                                        bool Mute = false;

                                                        if(json_positioninfo!=null)
                                                        {
                                                            relTime = "";
                                                            trackDuration = "";

                                                            try
                                                            {
                                                                if (json_positioninfo.ContainsKey("value"))
                                                                {
                                                                    List<object> positionInfo = json_positioninfo["value"] as List<object>;

                                                                    if (positionInfo != null)
                                                                    {
                                                                        // Each reply's value is expected to be a list of
                                                                        // single-key objects. Every object sets at most one
                                                                        // local, chosen by the first key in the else-if
                                                                        // chain it contains. An element that is not a
                                                                        // dictionary throws in the foreach cast, and the
                                                                        // catch leaves the remaining elements unread.
                                                                        foreach (Dictionary<string, object> positionInfoValue in positionInfo)
                                                                        {
                                                                            if (positionInfoValue.ContainsKey("relTime"))
                                                                                relTime = positionInfoValue["relTime"].ToString();
                                                                            else if (positionInfoValue.ContainsKey("trackDuration"))
                                                                                trackDuration = positionInfoValue["trackDuration"].ToString();
                                                                            else if (positionInfoValue.ContainsKey("trackName"))
                                                                                trackUrl = positionInfoValue["trackName"].ToString();
                                                                            else if (positionInfoValue.ContainsKey("trackArtist"))
                                                                                trackArtist = positionInfoValue["trackArtist"].ToString();
                                                                            else if (positionInfoValue.ContainsKey("albumArtURI"))
                                                                                trackTitle = positionInfoValue["albumArtURI"].ToString();
                                                                        }
                                                                    }
                                                                }
                                                            }
                                                            catch (Exception)
                                                            {

                                                            }
                                                        }

                                                        if (json_transportinfo != null)
                                                        {
                                                            transportState = "";

                                                            try
                                                            {
                                                                if (json_transportinfo.ContainsKey("value"))
                                                                {
                                                                    List<object> transportInfo = json_transportinfo["value"] as List<object>;

                                                                    if (transportInfo != null)
                                                                    {
                                                                        foreach (Dictionary<string, object> transportInfoValue in transportInfo)
                                                                        {
                                                                            // currentTransportState is the only key read from
                                                                            // the transport info reply; when several elements
                                                                            // carry it, the last one wins.
                                                                            if (transportInfoValue.ContainsKey("currentTransportState"))
                                                                                transportState = transportInfoValue["currentTransportState"].ToString();
                                                                        }
                                                                    }
                                                                }
                                                            }
                                                            catch (Exception)
                                                            {

                                                            }

                                                        }

                                                        if (json_transportsettings != null)
                                                        {
                                                            try
                                                            {
                                                                if (json_transportsettings.ContainsKey("value"))
                                                                {
                                                                    List<object> transportSettings = json_transportsettings["value"] as List<object>;

                                                                    if (transportSettings != null)
                                                                    {
                                                                        foreach (Dictionary<string, object> transportSettingValue in transportSettings)
                                                                        {
                                                                            // playMode stays empty unless an element carries
                                                                            // playMode; the last such element wins.
                                                                            if (transportSettingValue.ContainsKey("playMode"))
                                                                                playMode = transportSettingValue["playMode"].ToString();
                                                                        }
                                                                    }
                                                                }
                                                            }
                                                            catch (Exception)
                                                            {

                                                            }
                                                        }

                                                        // A present volume reply resets Volume to -1 and
                                                        // then parses value as a float with the current
                                                        // culture, e.g. "25" gives 25. Text that fails to
                                                        // parse leaves 0, since TryParse writes 0 on
                                                        // failure; with no value key, Volume stays -1.
                                                        if (json_volume != null)
                                                        {
                                                            Volume = -1;

                                                            try
                                                            {
                                                                if (json_volume.ContainsKey("value"))
                                                                {
                                                                    float.TryParse(json_volume["value"].ToString(), out Volume);


                                                                }
                                                            }
                                                            catch (Exception)
                                                            {

                                                            }
                                                        }

                                                        if (json_mute != null)
                                                        {
                                                            Mute = false;
                                                            try
                                                            {
                                                                if (json_mute.ContainsKey("value"))
                                                                {
                                                                    string mute = json_mute["value"].ToString();

                                                                    // Only the exact text 1 counts as muted; "0", "true"
                                                                    // or any other value leaves Mute false.
                                                                    if (mute == "1")
                                                                        Mute = true;
                                                                }
                                                            }
                                                            catch (Exception)
                                                            {

                                                            }
                                                        }

                                                        toReturn = new LogicDataTunnelProtocol(ELogicDataTunnelPluginType.UPnP, ELogicDataTunnelCommandType.Response, LogicDataTunnelProtocol.EVELogicID, received.senderID, received.componentReference,
                                                            msUPnPMessage.CreatePlayerInfoResponseParameters(udn, relTime, trackDuration, playMode, transportState, trackUrl, trackArtist, Volume, Mute, trackTitle));
                                                    }
                                                }
                                            }
                                        }
                                        break;
                                    // PlayerMode turns a mode name into the text sent as
                                    // NewPlayMode, matching without regard to case, e.g. RepeatAll
                                    // becomes REPEAT_ALL. A name not listed is passed through
                                    // unchanged, e.g. CUSTOM is sent as CUSTOM.
                                    case EmsUPnPCommand.PlayerMode:
                                        foreach (KeyValuePair<string, string> kvp2 in dict)
                                        {
                                            if (kvp2.Key == requestCommand.ToString().ToLower())
                                            {
                                                if (!string.IsNullOrEmpty(kvp2.Value))
                                                {
                                                    Dictionary<string, object> json = fastJSON.JSON.Parse(kvp2.Value) as Dictionary<string, object>;
                                                    if (json != null && json.ContainsKey("udn"))
                                                    {
                                                        string response = "";
                                                        string udn = json["udn"].ToString();
                                                        // The request must also carry playerMode; without it
                                                        // this read throws into the outer catch and no reply
                                                        // is sent.
                                                        string playermode = json["playerMode"].ToString();

                                                        switch(playermode.ToLower())
                                                        {
                                                            case "normal":
                                                                playermode = "NORMAL";
                                                                break;
                                                            case "repeatall":
                                                                playermode = "REPEAT_ALL";
                                                                break;
                                                            case "repeatone":
                                                                playermode = "REPEAT_ONE";
                                                                break;
                                                            case "shufflenorepeat":
                                                                playermode = "SHUFFLE_NOREPEAT";
                                                                break;
                                                            case "shuffle":
                                                                playermode = "SHUFFLE";
                                                                break;
                                                            case "shufflerepeatone":
                                                                playermode = "SHUFFLE_REPEAT_ONE";
                                                                break;
                                                            // shufflerepeat yields the same SHUFFLE text as
                                                            // shuffle.
                                                            case "shufflerepeat":
                                                                playermode = "SHUFFLE";
                                                                break;
                                                        }

                                                        Dictionary<string, string> dictExecute = new Dictionary<string, string>();

                                                        dictExecute.Add("NewPlayMode", playermode);

                                                        server.Execute(udn, ECommandType.SetPlayerMode, out response, dictExecute);

                                                        toReturn = new LogicDataTunnelProtocol(ELogicDataTunnelPluginType.UPnP, ELogicDataTunnelCommandType.Response, LogicDataTunnelProtocol.EVELogicID, received.senderID, received.componentReference,
                                                           msUPnPMessage.CreateAckParameters(true));
                                                    }
                                                }
                                            }
                                        }
                                        break;
                                    // SearchRadio looks up stations from radioURL with no device
                                    // involved, so an empty udn is passed to Execute; the reply
                                    // goes to the sender with "-1" as its component reference.
                                    case EmsUPnPCommand.SearchRadio:
                                        foreach (KeyValuePair<string, string> kvp2 in dict)
                                        {
                                            if (kvp2.Key == requestCommand.ToString().ToLower())
                                            {
                                                if (!string.IsNullOrEmpty(kvp2.Value))
                                                {
                                                    Dictionary<string, object> json = fastJSON.JSON.Parse(kvp2.Value) as Dictionary<string, object>;
                                                    if (json != null && json.ContainsKey("radioURL"))
                                                    {
                                                        string response = "";
                                                        string radioURL = json["radioURL"].ToString();

                                                        Dictionary<string, string> dictExecute = new Dictionary<string, string>();

                                                        dictExecute.Add("RadioURL", radioURL);

                                                        server.Execute("", ECommandType.GetRadio, out response, dictExecute);

                                                        List<msRadioModel> listRadioBrowse = new List<msRadioModel>();

                                                        if (!string.IsNullOrEmpty(response))
                                                        {
                                                            try
                                                            {
                                                                // The response is expected to be a JSON array of
                                                                // objects. A result of any other shape gives null,
                                                                // and an empty station list is still sent back.
                                                                List<object> json2 = fastJSON.JSON.Parse(response) as List<object>;

                                                                if (json2 != null)
                                                                {
                                                                    foreach(Dictionary<string, object> radioElement in json2)
                                                                    {
                                                                        // Elements need name, url and iconURL.
                                                                        // isStreamingURL is read as well and must be
                                                                        // present, since a missing key throws into the
                                                                        // catch, ending the loop while the stations gathered
                                                                        // so far are kept.
                                                                        if (radioElement != null && radioElement.ContainsKey("name") && radioElement.ContainsKey("url") && radioElement.ContainsKey("iconURL"))
                                                                        {
                                                                            string name = radioElement["name"].ToString();
                                                                            string url = radioElement["url"].ToString();
                                                                            string iconURL = radioElement["iconURL"].ToString();
                                                                            bool isStreamingURL = false;

                                                                            bool.TryParse(radioElement["isStreamingURL"].ToString(), out isStreamingURL);

                                                                            // A station is kept when it has both a name and a
                                                                            // url, or when isStreamingURL parses as true. E.g.
                                                                            // an empty name with isStreamingURL True is kept,
                                                                            // while name x, an empty url and isStreamingURL
                                                                            // false is not.
                                                                            if((!string.IsNullOrEmpty(name) && !string.IsNullOrEmpty(url)) | isStreamingURL)
                                                                            {
                                                                                msRadioModel rdRadio = new msRadioModel(name, url, iconURL, isStreamingURL);
                                                                                listRadioBrowse.Add(rdRadio);
                                                                            }
                                                                        }
                                                                    }
                                                                }
                                                            }
                                                            catch(Exception error)
                                                            {
                                                                Console.WriteLine(error.Message);
                                                            }
                                                        }

                                                        toReturn = new LogicDataTunnelProtocol(ELogicDataTunnelPluginType.UPnP, ELogicDataTunnelCommandType.Response, LogicDataTunnelProtocol.EVELogicID, received.senderID, "-1",
                                                            msUPnPMessage.CreateRadioListParameters(listRadioBrowse));
                                                    }
                                                }
                                            }
                                        }
                                        break;
                                    // Services needs no value and replies with the server's active
                                    // services, using "-1" as the component reference.
                                    case EmsUPnPCommand.Services:
                                        foreach (KeyValuePair<string, string> kvp2 in dict)
                                        {
                                            if (kvp2.Key == requestCommand.ToString().ToLower())
                                            {
                                                toReturn = new LogicDataTunnelProtocol(ELogicDataTunnelPluginType.UPnP, ELogicDataTunnelCommandType.Response, LogicDataTunnelProtocol.EVELogicID, received.senderID, "-1",
                                                            msUPnPMessage.CreateServiceParameters(server.GetActiveServices()));
                                            }
                                        }
                                        break;
                                  
                                }

                            }

                            // Nothing is written when no case built a reply, as for keys with no
                            // case, the Ack request or values that fail the field checks.
                            if (toReturn != null)
                            {
                                ((EVEInfo)sender).updateValue(toReturn.ToString());
                            }
                        }
                    }


                }
                catch (Exception error)
                {
                    // Any parse or server error ends handling of this message; only its text
                    // reaches the console, and no reply is written, even one built before the
                    // error.
                    Console.WriteLine(error.Message);
                }
            }
            else
            {
                // With no server yet, incoming messages are dropped rather than kept for later.
                return;
            }
        }
       
    }
}
