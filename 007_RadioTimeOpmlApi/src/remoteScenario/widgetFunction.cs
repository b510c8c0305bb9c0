/*
 * Runs a stored remote scenario: a list of target components and values that are written in one
 * batch when triggered. configure can hook an input switch so that its edges run the scenario. It
 * also routes the protocol's frames and commands for the widget's own parameter, mirrors that
 * parameter's changes back through the parser, and loads the scenario from the database. Commands
 * can read or replace the stored records, after which the list is reloaded. While a scenario runs,
 * the widget's value is announced as 1 and then back to 0.
 */
using System;
using System.Collections.Generic;
using System.Timers;
using syvelin.Eden;
using Logic;
using Logic.Components;
using System.Net.NetworkInformation;
using GarvoTix;
using LogicServer.Plugins.remoteScenario;


namespace remoteScenario

{
    public class widgetFunction  : WidgetBase, IDisposable
    {
        public remoteScenario_Plugin.remoteScenario_Base baseObject;
        private dbRequests db;
        /// <summary>
        /// Null until loadScenario runs; executeScenario skips the item loop while it is null.
        /// </summary>
        private List<remoteScenarioItem> scenarioItems;

        public string component;
        public string edge;
        /// <summary>
        /// Starts as UpDown, the enum's first member, so an edge string that matches none of the
        /// accepted spellings subscribes to Change and triggers on both edges.
        /// </summary>
        public edgeType edgeInput;

        public enum edgeType { UpDown, Up, Down }

        public bool defaultWeekTimers=false;

        private Dictionary<string, remoteScenarioItem> checkTimer = new Dictionary<string, remoteScenarioItem>();

        public void Dispose()
        {

        }

        public void configure()
        {
            try
            {
                EdenLogicProtocol.name = "logic@eve";


                // "None" or a null component means no input trigger. A component string that is
                // not a valid Int16 throws inside the try, and the empty catch then skips the
                // subscription without any message.
                if ((component != null) && component!="None")
                {

                    Logic.Components.EVE.EVEParameter componentSource = (Logic.Components.EVE.EVEParameter)this.baseObject.searchByParameterId((int)Convert.ToInt16(component));

                    if (componentSource != null)
                    {
                        if (componentSource.EVEComponentType == Logic.Components.EVE.EVEComponentTypes.EVESwitch)
                        {
                            Logic.Components.EVE.EVESwitch iCompSource = (Logic.Components.EVE.EVESwitch)componentSource;
                            // Each spelling pair, such as "Up" or "Rising", maps to one edge type.
                            // Exactly one of the three events is then subscribed, and every one of
                            // them leads to executeScenario.
                            if (edge == "Up/Down" || edge == "Rising/Falling") edgeInput = edgeType.UpDown;
                            if (edge == "Up" || edge == "Rising") edgeInput = edgeType.Up;
                            if (edge == "Down" || edge == "Falling") edgeInput = edgeType.Down;
                            if (edgeInput == edgeType.UpDown) iCompSource.Change += new GarvoTix.Component.ChangingHandler(c_Change);
                            if (edgeInput == edgeType.Up) iCompSource.toON += new GarvoTix.Component.ChangingHandler(c_toON);
                            if (edgeInput == edgeType.Down) iCompSource.toOFF += new GarvoTix.Component.ChangingHandler(c_toOFF);
                        }
                        // insire la stessa logica fatta nello switch
                        if (componentSource.EVEComponentType == Logic.Components.EVE.EVEComponentTypes.EVESwitchRelease)
                        {
                            Logic.Components.EVE.EVESwitchRelease iCompS = (Logic.Components.EVE.EVESwitchRelease)componentSource;
                            if (edge == "Up/Down" || edge == "Rising/Falling") edgeInput = edgeType.UpDown;
                            if (edge == "Up" || edge == "Rising") edgeInput = edgeType.Up;
                            if (edge == "Down" || edge == "Falling") edgeInput = edgeType.Down;
                            if (edgeInput == edgeType.UpDown) iCompS.Change += new GarvoTix.Component.ChangingHandler(c_Change);
                            if (edgeInput == edgeType.Up) iCompS.toON += new GarvoTix.Component.ChangingHandler(c_toON);
                            if (edgeInput == edgeType.Down) iCompS.toOFF += new GarvoTix.Component.ChangingHandler(c_toOFF);
                        }
                    }

                }
            }
            catch { }

            // Both outgoing and acknowledged frames for this widget's parameter are written into
            // mainComponent with false as the second argument; frames for other parameter IDs are
            // ignored.
            el.onSendMessageCallback += delegate(IEdenLogicParser sender, IEdenLogicFrame source, UInt32 parameterID, string strFrame)
            {
                if (this.mainComponent.parameterID == parameterID)
                {
                    this.mainComponent.updateValue(strFrame, false);
                }
            };
            el.onSendAckMessageCallback += delegate(IEdenLogicParser sender, IEdenLogicFrame source, UInt32 parameterID, string strFrame)
            {
                if (this.mainComponent.parameterID == parameterID)
                {
                    this.mainComponent.updateValue(strFrame, false);
                }
            };

            // Command arguments arrive as a dictionary and are serialised back to JSON text,
            // because parseMessage takes its arguments as a JSON string.
            el.onCommandCallback += delegate(IEdenLogicParser sender, IEdenLogicFrame source, string cmdSender, UInt32 parameterID, Int32 mid, string strCommandType, Dictionary<string, object> jsonArgs)
            {
                try
                {
                    if (this.mainComponent.parameterID == parameterID)
                    {
                        this.parseMessage(parameterID, mid, strCommandType, Newtonsoft.Json.JsonConvert.SerializeObject(jsonArgs));
                    }
                }
                catch (Exception err) { Console.WriteLine(err.Message); Console.WriteLine(err.StackTrace); }
            };

            mainComponent.Change += new GarvoTix.Component.ChangingHandler(mainComponent_Change);

           // The database wrapper must exist before loadScenario runs below, and before any
           // command that reads or writes records is handled.
           db = new dbRequests(baseObject.db);

            // Publishes the idle value 0 at start-up, the same value executeScenario leaves behind
            // when it finishes.
            el.BuildMessage((UInt32)this.mainComponent.parameterID, "remotescenario_value_set", "{\"value\":\"0\"}", false, "", 0);
            loadScenario();

        }
        private void c_toOFF(object sender, GarvoTix.ComponentChangeEventArgs ca)
        {
            executeScenario();
        }
        private void c_toON(object sender, GarvoTix.ComponentChangeEventArgs ca)
        {
            executeScenario();
        }
        private void c_Change(object sender, GarvoTix.ComponentChangeEventArgs ca)
        {
            executeScenario();
        }
        
        /// <summary>
        /// Writes every resolved item in list order between a value-1 and a value-0 message, so
        /// remote clients see the scenario running. Items whose component is still null are
        /// skipped. A parse failure here is not caught locally.
        /// </summary>
        public void executeScenario()
        {
            el.BuildMessage((UInt32)this.mainComponent.parameterID, "remotescenario_value_set", "{\"value\":\"1\"}", false, "", 0);
            if (scenarioItems != null)
            {
                foreach (remoteScenarioItem item in scenarioItems)
                {
                    if (item.component != null)
                    {
                        switch (item.component.EVEComponentType)
                        {
                            case Logic.Components.EVE.EVEComponentTypes.EVESlider:
                                Logic.Components.EVE.EVESlider iCompSlider = (Logic.Components.EVE.EVESlider)item.component;
                                // Slider values are stored normalised and parsed with the
                                // invariant culture, so "0.5" reads the same on any locale. They
                                // are then scaled to the slider's real range.
                                double val = Convert.ToDouble(item.value, System.Globalization.CultureInfo.InvariantCulture);
                                val = iCompSlider.fromNormalizedToRealValue(val);
                                // Convert.ToInt32 rounds to the nearest even integer at .5, so a
                                // real value of 127.5 becomes 128 and 126.5 becomes 126.
                                Int32 valInt = Convert.ToInt32(val);
                                item.component.updateValue(valInt.ToString());
                                break;
                            case Logic.Components.EVE.EVEComponentTypes.EVERelay:
                                
                                // Relay values are parsed invariantly and written back with the
                                // current culture's ToString, so "1.0" becomes "1".
                                double valRelay = Convert.ToDouble(item.value, System.Globalization.CultureInfo.InvariantCulture);

                                item.component.updateValue(valRelay.ToString());
                                break;

                            default:
                                item.component.updateValue(item.value);
                                break;
                        }
                    }
                }
            }
            el.BuildMessage((UInt32)this.mainComponent.parameterID, "remotescenario_value_set", "{\"value\":\"0\"}", false, "", 0);
        }
        /// <summary>
        /// Reads the record for this component and rebuilds the item list from it. Items that came
        /// back without a component object are resolved by looking up componentUID as an Int16
        /// parameter ID; a value above 32767 throws OverflowException.
        /// </summary>
        public void loadScenario()
        {
            string record = db.getScenarioForCompoenentID(this.mainComponent);
            scenarioItems = db.recordToScenarioItemList(record);
            foreach (remoteScenarioItem item in scenarioItems)
            {
                if (item.component == null)
                {
                    Logic.Components.EVE.EVEParameter componentTarget = (Logic.Components.EVE.EVEParameter)this.searchByParameterId((int)Convert.ToInt16(item.componentUID));
                    item.component = componentTarget;
                }
            }
        }



        /// <summary>
        /// Every local change of the widget's value is sent on through the parser. If conversion or
        /// parsing fails, the parameter ID and value are printed instead.
        /// </summary>
        private void mainComponent_Change(object sender, GarvoTix.ComponentChangeEventArgs ca)
        {
            try
            {
                el.Parse(Convert.ToUInt32(this.mainComponent.parameterID), this.mainComponent.getValueAsString());
            }
            catch (Exception)
            {
                Console.WriteLine("----->" + this.mainComponent.parameterID + "   " + this.mainComponent.getValueAsString());
            }
        }

        /// <summary>
        /// Dispatches on the command type. An unknown type sends no reply, and any JSON or database
        /// exception is printed without reaching the protocol.
        /// </summary>
        private void parseMessage(UInt32 uid, Int32 mid, string strCommandType, string msgText)
        {
            try
            {

                dynamic data = Newtonsoft.Json.Linq.JObject.Parse(msgText);
                
                switch (strCommandType)
                {

                    // Always replies with value 0, whether or not a scenario is running.
                    case "remotescenario_value_get": 
                        syvelin.Console.WriteLine(this.mainComponent.parameterID+" "+mid);
                        el.BuildMessageReturn((UInt32)this.mainComponent.parameterID, mid, "remotescenario_value_get", "{\"value\":\"0\"}", "", 0);
                        break;

                    case "remotescenario_value_set":

                       
                        var value = data.value;
                        if (value != null)
                        {
                            syvelin.Console.WriteLine("Set value " + (UInt32)this.mainComponent.parameterID + " to " + (string)value);
                            // Only the string "1" starts the scenario. Any other value, or a
                            // missing value field, is ignored and gets no reply.
                            if (((string)value) == "1") executeScenario();
                        }
                     break;

                    case "remotescenario_set":
                        syvelin.Console.WriteLine("Set records "+this.mainComponent.parameterID+" to "+msgText.ToString());
                        var records = data.records;

                        string records_json = Newtonsoft.Json.JsonConvert.SerializeObject(records);
                        // The records field is serialised again and stored under the component's
                        // uid. The database's return string is sent back as the error field of the
                        // reply.
                        string onWrite = db.setScenarioForCompoenentID(this.mainComponent.uid,records_json);
                        el.BuildMessageReturn((UInt32)this.mainComponent.parameterID, mid, "remotescenario_set", "{\"error\":\""+ onWrite +"\"}", "", 0);
                        // Reloads so that the next trigger applies the newly stored items rather
                        // than the old list.
                        loadScenario();
                    break;

                    case "remotescenario_get":
                        string recordsScenario = db.getScenarioForCompoenentID(this.mainComponent.uid);
                        // An empty string means nothing is stored. Otherwise the stored text is
                        // placed unquoted as the scenario field, so it must already be valid JSON.
                        if (recordsScenario != "")
                        {
                            el.BuildMessageReturn((UInt32)this.mainComponent.parameterID, mid, "remotescenario_get", "{\"scenario\":" + recordsScenario + "}", "", 0);
                        }
                        else
                        {
                            el.BuildMessageReturn((UInt32)this.mainComponent.parameterID, mid, "remotescenario_get", "{\"error\":\"Not found\"}", "", 0);
                        }

                    break;


                }

            }catch(Exception ex)                 {
                    Console.WriteLine("Scenario remoto :" + ex.Message);
                    Console.WriteLine("Scenario remoto :" + ex.StackTrace);
                }


            }


    }
}
