/*
 * Runs a weekly timer widget. Each second, and on every minute change, it fires stored timer items
 * whose HHmm time, weekday bit and optional calendar date match now, then writes values to linked
 * components or runs their scenarios. configure wires the shared WidgetBase.el: messages and acks
 * update the main component, commands go to parseMessage, and main-component changes go back into
 * el.Parse. It also answers calendar set/get requests that arrive through the EVEInfo tunnel
 * component. Timer records live in the database and are reached through the static dbrequests,
 * which configure creates before anything reads timers. activate stops every other widget in
 * baseObject.widgets before enabling its own firing.
 */
using System;
using System.Collections.Generic;
using Logic.Components;
using syvelin;
using Console = System.Console;
using System.Globalization;
using System.Timers;
using LogicServer;
using Newtonsoft.Json.Linq;
using Logic.Components.EVE;
using Newtonsoft.Json;


namespace WeekTimer_Plugin.WeekTimer
{
    public class widgetFunction : WidgetBase, IDisposable
    {
        /// <summary>
        /// Gates secondsTimer_Elapsed: ticks arrive as soon as configure starts the timer, but
        /// nothing fires until activateTimers sets this flag.
        /// </summary>
        private bool active = false;
        /// <summary>
        /// When true at the end of configure, this widget calls activate and so deactivates its
        /// siblings.
        /// </summary>
        public bool defaultWeekTimers = false;
        /// <summary>
        /// Replaced as a whole by prepareTimerList; each item keeps its own lastRun so it fires at
        /// most once per minute.
        /// </summary>
        private List<LogicServer.Plugins.WeekTimer.TimerItem> timers = new List<LogicServer.Plugins.WeekTimer.TimerItem>();
        private string calendar = "";
        public void Dispose()
        {

            secondsTimer.Dispose();
        }
        /// <summary>
        /// A 1000 ms timer whose Elapsed shares secondsTimer_Elapsed with the minute-changed event.
        /// </summary>
        private Timer secondsTimer = new Timer(1000);

        public WeekTimer_Base baseObject;
        /// <summary>
        /// Static, so it is shared by every widget and by the static methods; each configure call
        /// replaces it with one built on that widget's baseObject.db.
        /// </summary>
        private static LogicServer.Plugins.WeekTimer.dbRequests dbrequests;
        private Logic.Components.EVE.EVEInfo logicDataTunnel;

        public List<string> inviati = new List<string>();

        /// <summary>
        /// Order matters: dbrequests must exist before prepareTimerList and updateClientTimers
        /// query it. The component is registered under "weektimer_" plus its parameterID so other
        /// code can find this widget.
        /// </summary>
        public void configure()
        {

            mainComponent.objectContainer.Add("weektimer_" + mainComponent.parameterID, this);
            mainComponent.sendIfEqual = true;
            
            syvelin.Eden.EdenLogicProtocol.name = "logic@eve";
            // el is static and shared, so every widget receives every callback; the parameterID
            // comparison keeps only this widget's frames.
            WidgetBase.el.onSendMessageCallback += (sender, source, parameterID, strFrame) =>
            {
                if (mainComponent.parameterID == parameterID)
                {
                    mainComponent.updateValue(strFrame, false);
                }
            };

            WidgetBase.el.onSendAckMessageCallback += (sender, source, parameterID, strFrame) =>
            {
                if (mainComponent.parameterID == parameterID)
                {
                    mainComponent.updateValue(strFrame, false);
                }
            };

            // jsonArgs is serialized back to text because parseMessage takes a string and reparses
            // it with JObject.Parse; any exception is printed rather than rethrown into el.
            WidgetBase.el.onCommandCallback += (sender, source, cmdSender, parameterID, mid, strCommandType, jsonArgs) =>
            {
                try
                {
                    if (mainComponent.parameterID == parameterID)
                    {
                        parseMessage(parameterID, mid, strCommandType, JsonConvert.SerializeObject(jsonArgs));
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.Message);
                    Console.WriteLine(ex.StackTrace);
                }
            };

            mainComponent.Change += mainComponent_Change;

            dbrequests = new LogicServer.Plugins.WeekTimer.dbRequests(baseObject.db);

            prepareTimerList();
            // Both triggers call the same handler; the per-item lastRun check stops a timer firing
            // twice in one minute when both arrive.
            GarvoTix.libs.Utils.TimingEvents.MinuteChanged +=secondsTimer_Elapsed;
            secondsTimer.Elapsed += secondsTimer_Elapsed;
            secondsTimer.Start();

            updateClientTimers(mainComponent);
            if (defaultWeekTimers) activate();

            // If no component has this uid, calendar requests from the tunnel are simply not
            // served.
            logicDataTunnel = (EVEInfo)GarvoTix.PlugIn.globalComponentList.searchUID("EVEInfo999998");
            if (logicDataTunnel != null)
            {

                logicDataTunnel.Change += LogicDataTunnel_Change1; 
            }


        }

        /// <summary>
        /// Handles only Request messages for the Timer plugin. days_set stores a calendar string
        /// for message.componentReference. days_get reads it back and writes a Response, addressed
        /// to message.senderID, into the same tunnel component. If that write raises Change again,
        /// the Response command makes this handler ignore it.
        /// </summary>
        private void LogicDataTunnel_Change1(object sender, GarvoTix.ComponentChangeEventArgs ca)
        {
                      
            string string_value = ((GarvoTix.Component)sender).getValueAsString();
            if (string.IsNullOrEmpty(string_value) || string.IsNullOrWhiteSpace(string_value)) return;

            LogicDataTunnelProtocol message = LogicDataTunnelProtocol.ToLogicDataTunnelProtocol(string_value, LogicDataTunnelProtocol.EVELogicID);
            if (message == null) return;


            if (message.command == ELogicDataTunnelCommandType.Request)
            {
                if (message.plugin == ELogicDataTunnelPluginType.Timer)
                {
                    Dictionary<string, string> parameters = msUPnPMessage.DecodeMessageParameters(message.parameters);


                    // Both keys may appear in one message; set runs first, so days_get then
                    // returns the calendar just stored.
                    if (parameters.ContainsKey("days_set"))
                    {

                        LogicServer.Plugins.WeekTimer.dbRequests.setCalendarCompoenentID(message.componentReference, parameters["days_set"]);
                    }


                    if (parameters.ContainsKey("days_get"))
                    {

                        string daysCalendar = LogicServer.Plugins.WeekTimer.dbRequests.getCalendarForCompoenentID(message.componentReference);

                        Dictionary<string, string> parameters1 = new Dictionary<string, string>();
                        parameters1.Add("days_get", daysCalendar);

                        LogicDataTunnelProtocol messageReponse = new LogicDataTunnelProtocol(ELogicDataTunnelPluginType.Timer, ELogicDataTunnelCommandType.Response, LogicDataTunnelProtocol.EVELogicID, message.senderID, message.componentReference, parameters1);
                        if (messageReponse != null)
                        {
                            if (logicDataTunnel != null)
                            {
                                logicDataTunnel.updateValue(messageReponse.ToString());
                            }
                        }
                    }
                }
            }
                        

                }

        /// <summary>
        /// Pushes one timer_get message per component linked to mainComponent. With no stored value
        /// the default is enabled with no events. A stored value is appended straight after "pid",
        /// so it must carry the rest of the object including the closing brace. Linked components
        /// not found are skipped, and the first exception ends the loop and prints "Error".
        /// </summary>
        private static void updateClientTimers(Logic.Components.EVE.EVEParameter mainComponent)
        {
            List<LogicServer.Plugins.WeekTimer.dbRequests.timerRecord> iit = dbrequests.getCompoenentsInWeekTimer(mainComponent);
            try
            {
                foreach (LogicServer.Plugins.WeekTimer.dbRequests.timerRecord tr in iit)
                {
                    string val = dbrequests.getTimerForCompoenentID(mainComponent, tr.componentUid);

                    // Vado a cercare il componente collegato
                    EVEParameter comp = (EVEParameter)GarvoTix.PlugIn.globalComponentList.searchUID(tr.componentUid);
                    if (comp != null)
                    {
                        string message = "{\"tid\": \"" + mainComponent.parameterID + "\",\"pid\": \"" + comp.parameterID + "\",\"enable\":\"1\",\"events\":[]}";

                        if (val != "")
                        {
                            message = "{\"tid\": \"" + mainComponent.parameterID + "\",\"pid\": \"" + comp.parameterID + "\"," + val;
                        }
                        // Mando il messaggio...
                         WidgetBase.el.BuildMessage(Convert.ToUInt32(mainComponent.parameterID), "timer_get", message, false, "", 0);
                    }
                }
            }
            catch
            {
                Console.WriteLine("Error");
            }
        }

        /// <summary>
        /// Builds the current "HHmm" once per tick and compares it with each item's stringTime,
        /// which prepareTimerList sets only for enabled items.
        /// </summary>
        private void secondsTimer_Elapsed(object sender, EventArgs e)
        {
            if (active)
            {
                // Timers are matched on an "HHmm" string; this handler runs every second, so each
                // timer remembers the minute it last ran in and runs once in it.
                string orarioAdesso = string.Format("{0:HHmm}", DateTime.Now);
                foreach (LogicServer.Plugins.WeekTimer.TimerItem ti in timers)
                {
                        if (ti.stringTime == orarioAdesso && ti.lastRun != orarioAdesso)
                        {
                            // lastRun is set before the weekday test, so an item not scheduled
                            // today is also marked for this minute and not rechecked until the
                            // minute changes.
                            ti.lastRun = orarioAdesso;
                            // DayOfWeek counts Sunday as 0; adding 6 modulo 7 makes Monday 0 and
                            // Sunday 6. Example: Wednesday is 3, (3+6)%7 = 2, so mask = 4 and bit
                            // 2 of ti.days must be set.
                            int dayOfTheWeek = (((int)DateTime.Now.DayOfWeek + 6) % 7);
                            int mask = 1 << dayOfTheWeek;
                            int daysInTheWeek = ti.days;
                            if ((daysInTheWeek & mask) > 0)
                            {
                                if (ti != null)
                                {
                                // Log all timer events
                                baseObject.EVEdebug("WEEK Timer event: :[" + mainComponent.originalUID + "] " + mainComponent.parameterName, null);

                                // Today's date is rendered in the same text form the calendar
                                // stores, e.g. month/day/year followed by " 00:00:00".
                                string strData = string.Format("{0:MM/dd/yyyy} 00:00:00", DateTime.Now.Date);
                                // The calendar key is the first run of digits in componentUID,
                                // e.g. "ab12c7" gives "12".
                                string r = System.Text.RegularExpressions.Regex.Match(ti.componentUID, @"\d+").Value;
                                string days = LogicServer.Plugins.WeekTimer.dbRequests.getCalendarForCompoenentID(r);
                                // An empty calendar "[]" places no restriction. Otherwise today's
                                // date, formatted as "MM/dd/yyyy 00:00:00", must appear in the
                                // calendar text, or this event is skipped.
                                if (days != "[]") if (days.IndexOf(strData) == -1) continue;
                                    // A component used in a remote scenario runs that scenario
                                    // instead of taking ti.value; the type checks below are then
                                    // skipped.
                                    if (ti.component.usedIn.ContainsKey("remoteScenario"))
                                    {
                                        remoteScenario.widgetFunction bas = (remoteScenario.widgetFunction)ti.component.usedIn["remoteScenario"];
                                        bas.executeScenario();

                                    }
                                    else
                                if (ti.component.EVEComponentType == EVEComponentTypes.PARAMETER_DEFINITION)
                                {

                                    // Controllo che il componente destinazione sia un numerico!
                                    string val = ti.value.ToString();
                                    // A comma decimal is turned into a dot and parsed with the
                                    // invariant culture, e.g. "21,5" becomes 21.5, then 21500
                                    // thousandths. If parsing fails, value stays 0 and "0" is
                                    // sent.
                                    val = val.Replace(",", ".");
                                    Double value;
                                    Double.TryParse(val, System.Globalization.NumberStyles.Number, CultureInfo.InvariantCulture, out value);
                                    value *= 1000.0;
                                    // Convert.ToInt16 rounds to the nearest integer and throws
                                    // OverflowException outside -32768..32767, so source values
                                    // beyond about ±32.767 raise it out of this handler, and the
                                    // remaining items of this tick are not processed.
                                    int thousandths = Convert.ToInt16(value);
                                    ti.component.updateValue(thousandths.ToString(), true);
                                    baseObject.EVEdebug("Par:" + ti.component.parameterID + " " + ti.component.parameterName + "->" + thousandths, null);
                                }
                                else if (ti.component.EVEComponentType == EVEComponentTypes.PROCEDURE)
                                {
                                    // Procedures are triggered by writing "1"; the stored ti.value
                                    // appears only in the debug log.
                                    ti.component.updateValue("1", true);
                                    baseObject.EVEdebug("Par:" + ti.component.parameterID + " " + ti.component.parameterName + "->" + ti.value, null);
                                }
                                else
                                {
                                    // For SEEKER components, customData is JSON holding parameter
                                    // ids. A value of "0" triggers the id under "scenarioPrev",
                                    // "3" triggers the one under "scenarioNext", and any other
                                    // value does nothing. Bad JSON, a missing key or a non-numeric
                                    // id is swallowed by the empty catch.
                                    if (ti.component.customDataPluginName == "SEEKER")
                                    {

                                        // Questo componente è abbastanza customizzato...
                                        try
                                        {
                                            dynamic _customData = JsonConvert.DeserializeObject<object>(ti.component.customData);
                                            if (_customData != null)
                                            {
                                                if (ti.value == "0")
                                                {
                                                    string scenarioNext = (string)_customData["scenarioPrev"];
                                                    EVEParameter p1 = base.searchByParameterId(Convert.ToInt32(scenarioNext));
                                                    if (p1 != null)
                                                    {
                                                        p1.updateValue(1);
                                                    }
                                                }
                                                if (ti.value == "3")
                                                {
                                                    string scenarioNext = (string)_customData["scenarioNext"];
                                                    EVEParameter p1 = base.searchByParameterId(Convert.ToInt32(scenarioNext));
                                                    if (p1 != null)
                                                    {
                                                        p1.updateValue(1);
                                                    }
                                                }
                                            }
                                        }
                                        catch { }
                                    }
                                    else
                                    {
                                        {
                                            // Every other component type receives the stored value
                                            // text unchanged.
                                            ti.component.updateValue(ti.value, true);
                                            baseObject.EVEdebug("Par:" + ti.component.parameterID + " " + ti.component.parameterName + "->" + ti.value, null);
                                        }
                                    }

                                }
                            }
                        }
                    }
                }
                }



        
        }
        /// <summary>
        /// Reloads all items for mainComponent.uid and precomputes stringTime for enabled ones,
        /// e.g. hour 7 and minutes 5 give "0705", matching the "HHmm" format used when firing. A
        /// formatting failure leaves that item's stringTime as loaded.
        /// </summary>
        private void prepareTimerList()
        {
            timers.Clear();
            timers = dbrequests.getTimers(mainComponent.uid);
            foreach (LogicServer.Plugins.WeekTimer.TimerItem ti in timers)
            {
                if (ti.enabled)
                {
                    try
                    {
                        string formatted = ti.hour.ToString("D2") + ti.minutes.ToString("D2");
                        ti.stringTime = formatted;
                    }
                    catch { }
                }
            }
        }

        /// <summary>
        /// Restarts the timer as well, since deactivate stops it.
        /// </summary>
        public void activateTimers()
        {
            active = true;
            secondsTimer.Start();
        }

        /// <summary>
        /// Stopping the timer does not detach MinuteChanged; clearing active is what keeps those
        /// calls from firing anything.
        /// </summary>
        public void deactivate()
        {

            secondsTimer.Stop();
            active = false;
        }

        /// <summary>
        /// Deactivates every other widget of the same baseObject first, then starts this one.
        /// </summary>
        public void activate()
        {
            foreach (widgetFunction baseFunction in baseObject.widgets)
            {
                if (baseFunction != this) baseFunction.deactivate();
            }

            activateTimers();
        }

        /// <summary>
        /// Each new value of the main component is handed to el as a frame for this parameterID; a
        /// parse failure prints the id and value.
        /// </summary>
        private void mainComponent_Change(object sender, GarvoTix.ComponentChangeEventArgs ca)
        {
            try
            {
                WidgetBase.el.Parse(Convert.ToUInt32(mainComponent.parameterID), mainComponent.getValueAsString());
            }
            catch (Exception)
            {
                Console.WriteLine("----->" + mainComponent.parameterID + "   " + mainComponent.getValueAsString());
            }
        }

        /// <summary>
        /// Reads a hex number whose bit 0 is the enabled flag and bits 1 to 7 are days, and returns
        /// the seven day bits with the lowest one last. Example: "0B" is 11 = 1011 binary; after
        /// dropping bit 0, value 5 gives "0000101". Invalid hex makes int.Parse throw
        /// FormatException.
        /// </summary>
        public string getEventDaysFromTimerTime(string time)
        {
            int value = int.Parse(time, System.Globalization.NumberStyles.HexNumber);
            string enabled = (value & 1).ToString();
            value = value / 2;
            string days = "";
            for (int i = 0; i < 7; ++i)
            {
                if ((value & 1) == 1) days = "1" + days;
                else days = "0" + days;
                value = value / 2;
            }
            return days;
        }

        /// <summary>
        /// Returns bit 0 of the same hex value as "0" or "1".
        /// </summary>
        public string getEventEnabledFromTimerTime(string time)
        {
            int value = int.Parse(time, System.Globalization.NumberStyles.HexNumber);
            string enabled = (value & 1).ToString();
            return enabled;
        }

        /// <summary>
        /// Dispatches a command already filtered to this widget's parameterID; unknown command
        /// types do nothing. Any exception, including a JSON parse failure or an unknown pid, is
        /// caught and the inputs are printed.
        /// </summary>
        void parseMessage(UInt32 uid, int mid, string strCommandType, string msgText)
        {
            try
            {
                Console.WriteLine("parseMessage arrivata: " + strCommandType);
                Console.WriteLine(">" + msgText);
                Console.WriteLine("mid:" + mid);
                Console.WriteLine("uid:" + uid);

                // Convert the parameters to a JOject to access them easily
                dynamic test = JObject.Parse(msgText);

                switch (strCommandType)
                {
                    // Pushes one timer_get per linked component, building each message exactly as
                    // updateClientTimers does.
                    case "timer_getall":
                        {
                            // Ho ricevuto richiesta di inviare tutti i timer relativi ai componenti conencssi..
                            // recupero la lista dei componenti
                            List<LogicServer.Plugins.WeekTimer.dbRequests.timerRecord> iit = dbrequests.getCompoenentsInWeekTimer(mainComponent);

                            try
                            // Invio i timer relativi...
                            {
                                foreach (LogicServer.Plugins.WeekTimer.dbRequests.timerRecord tr in iit)
                                {
                                    // Cerco per il componente, il valore relativo al timer
                                    string val = dbrequests.getTimerForCompoenentID(mainComponent, tr.componentUid);

                                    // Vado a cercare il componente collegato
                                    EVEParameter comp = (EVEParameter)GarvoTix.PlugIn.globalComponentList.searchUID(tr.componentUid);
                                    if (comp != null)
                                    {
                                        string message = "{\"tid\": \"" + mainComponent.parameterID + "\",\"pid\": \"" + comp.parameterID + "\",\"enable\":\"1\",\"events\":[]}";

                                        if (val != "")
                                        {
                                            message = "{\"tid\": \"" + mainComponent.parameterID + "\",\"pid\": \"" + comp.parameterID + "\"," + val;
                                        }
                                        // Mando il messaggio...
                                        el.BuildMessage(Convert.ToUInt32(mainComponent.parameterID), "timer_get", message, false, "", 0);
                                    }
                                }
                            }
                            catch
                            {
                                Console.WriteLine("Error");
                            }
                            break;
                        }
                    case "timer_set":
                        {
                            // Imposto valori
                            string enable = (string)test.enable;
                            string pid = (string)test.pid;
                            // pid must parse into Int16 range; if no parameter has that id,
                            // componente is null and the uid access below throws into the outer
                            // catch.
                            EVEParameter componente = baseObject.searchByParameterId((int)Convert.ToInt16(pid));

                            dynamic eventi = test.events;
                            string msgVal = JsonConvert.SerializeObject(eventi);

                            // The events array is stored as serialized JSON together with the
                            // enable text as received.
                            dbrequests.setTimerForCompoenentID(mainComponent.uid, componente.uid, enable, msgVal);

                            // Reloading the list makes new times effective on the next tick;
                            // sendEvents is then called for the changed component.
                            prepareTimerList();
                            WeekTimer_Base.sendEvents(componente.uid);

                            break;
                        }
                    case "timer_get":
                        {
                            string pid = (string)test.pid;
                            EVEParameter componente = baseObject.searchByParameterId((int)Convert.ToInt16(pid));
                            string val = dbrequests.getTimerForCompoenentID(mainComponent, componente.uid);
                            string message = "{\"tid\": \"" + mainComponent.parameterID + "\",\"pid\": \"" + pid + "\",\"enable\":\"1\",\"events\":[]}";

                            if (val != "")
                            {
                                message = "{\"tid\": \"" + mainComponent.parameterID + "\",\"pid\": \"" + pid + "\"," + val;
                            }

                            // BuildMessageReturn carries the request's mid so the reply pairs with
                            // the request; the pid echoed is the request text, not the looked-up
                            // component's id.
                            el.BuildMessageReturn(Convert.ToUInt32(mainComponent.parameterID), mid, strCommandType, message, "", 0);
                            break;
                        }
                }
            }
            catch (Exception)
            {
                Console.WriteLine("parseMessage eccezzione: " + strCommandType);
                Console.WriteLine(">" + msgText);
                Console.WriteLine("mid:" + mid);
                Console.WriteLine("uid:" + uid);
            }
        }

        /// <summary>
        /// Moves every stored record of sourceparam.uid onto destinationParam under
        /// weektimerDestination, saves them, then pushes the destination's timer_get message. It
        /// returns false only when weektimerDestination is null. It relies on the static
        /// dbrequests, so some widget's configure must have run first.
        /// </summary>
        public static bool copyTimers(Logic.Components.EVE.EVEParameter weektimerSource, Logic.Components.EVE.EVEParameter sourceparam, Logic.Components.EVE.EVEParameter weektimerDestination, Logic.Components.EVE.EVEParameter destinationParam)
        {
            if (weektimerDestination == null) return false;
            
            List<LogicServer.Plugins.WeekTimer.dbRequests.timerRecord> lst = new List<LogicServer.Plugins.WeekTimer.dbRequests.timerRecord>();
            List<LogicServer.Plugins.WeekTimer.dbRequests.timerRecord> lst1 = new List<LogicServer.Plugins.WeekTimer.dbRequests.timerRecord>();
            lst = LogicServer.Plugins.WeekTimer.dbRequests.getAllTimersForCompoenentID(sourceparam.uid);
            foreach (LogicServer.Plugins.WeekTimer.dbRequests.timerRecord tr in lst)
            {
                tr.componentUid = destinationParam.uid;
                // Every copied record points at the destination week timer, whichever week timer
                // it belonged to before.
                tr.weekUid = weektimerDestination.uid;
                lst1.Add(tr);
            }
            LogicServer.Plugins.WeekTimer.dbRequests.setAllTimersForCompoenentID(lst1);

            string val = dbrequests.getTimerForCompoenentID(weektimerDestination, destinationParam.uid);

            string message = "{\"tid\": \"" + weektimerDestination.parameterID + "\",\"pid\": \"" + destinationParam.parameterID + "\",\"enable\":\"1\",\"events\":[]}";

            if (val != "")
            {
                message = "{\"tid\": \"" + weektimerDestination.parameterID + "\",\"pid\": \"" + destinationParam.parameterID + "\"," + val;
            }
            // Mando il messaggio...
            WidgetBase.el.BuildMessage(Convert.ToUInt32(weektimerDestination.parameterID), "timer_get", message, false, "", 0);
            return true;

        }
    }
}
