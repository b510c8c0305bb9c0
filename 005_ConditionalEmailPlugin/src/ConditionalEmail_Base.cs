/*
 * Watches component updates from Logic and emails a configured group when a component's value
 * meets a rule in the plugin configuration. start loads the JSON configuration into pluginConfig,
 * updateInfo replaces and saves it, and updateComponentFromLogic reads it on each update, so start
 * has to run before updates arrive. A matching rule either mails at once or, when it has minutes
 * set, mails and starts a MyTimer; while a timer for the same component and rule value sits in
 * runningTimers, later matches are only logged. getData sends a test mail through the same Email
 * setup, queue and send sequence that sendEmail uses.
 */
using Logic.Components.EVE;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Security;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using System.Text.RegularExpressions;
using System.Timers;
using Newtonsoft.Json;
using GarvoTix;
using GarvoTix.Components;
using System.Net.NetworkInformation;
using System.Globalization;

namespace ConditionalEmail_Plugin
{
    public class ConditionalEmail_Base : EVESuperBase
    {
        /// <summary>
        /// Null until start runs, and replaced whole by updateInfo.
        /// </summary>
        PluginConfig pluginConfig;
        public int parameterID = -1;
        public bool firstRequest = true; 
        /// <summary>
        /// One timer per component uid and rule value pair that is waiting out its minutes;
        /// timerEnded removes each one.
        /// </summary>
        List<MyTimer> runningTimers = new List<MyTimer>();

        /// <summary>
        /// Default handed to loadPluginConfig: status disabled with no account, groups or rules, so
        /// updateComponentFromLogic returns early until the configuration is filled in.
        /// </summary>
        string defaultConfig = @"{""configFileVersion"":""1.0"",""error"":0,""description"":""ConditionalEmail_Plugin"",""pluginStatus"":""disabled"",""emailAccountSettings"":{""serverAddress"":"""",""port"":"""",""username"":"""",""password"":""""},""emailGroups"":[],""response"":[]}";
        public override void setComponentInitVar()
        {
            base.setComponentInitVar();
            type = "Base";
            name = "ConditionalEmail_Base";
            company = "JALROVEX";
            originalUID = "ConditionalEmail_Base";
        }
        public override int start()
        {
            // The config folder sits under the executable folder; getInfo and updateInfo read and
            // write the same folder.
            basePath = PlugIn.exeFolder();
            configFileFolder = Path.Combine(basePath, "plugins", "conditionalemail", "config");
            pluginConfig = JsonConvert.DeserializeObject<PluginConfig>(PlugIn.loadPluginConfig(configFileFolder, defaultConfig));
            return 0;
        }

        public override void EVEcomponentsReady(Object s = null, EventArgs e = null)
        {
            EVEdebug("Conditional Email plugin Started", this);
            // pluginConfig is null here if start has not run or the JSON deserialized to null.
            if (pluginConfig != null)
                EVEdebug("Configuration loaded", this);
            else
                EVEdebug("Configuration not found", this);
        }

        public override void addedComponentFromLogic(Component c)
        {
           
        }

        public override void updateComponentFromLogic(Component c)
        {
            // The on/off switch writes its state into the configuration and saves it; values other
            // than true or false leave the status as it is but still save. There is no return, so
            // the switch update then goes through the rule check below like any other component.
            if (c.uid == "ConditionalEmailPluginOnOff")
            {
                if (c.value.ToString().ToLower() == "true")
                {
                    pluginConfig.pluginStatus = "enabled";
                }
                if (c.value.ToString().ToLower() == "false")
                {
                    pluginConfig.pluginStatus = "disabled";
                }
                PlugIn.savePluginConfig(configFileFolder, JsonConvert.SerializeObject(pluginConfig));
            }
            
            // Rules are checked only when the update has a value, a configuration is loaded and
            // its status, compared case-insensitively, is anything but disabled.
            if (c.value != null && pluginConfig != null && pluginConfig.pluginStatus.ToLower() != "disabled")
            {
                // Values containing the text n.d. are skipped before any parsing.
                if (c.value.ToString().ToLower().Contains("n.d.")) return;
                if (pluginConfig.emailGroups == null || pluginConfig.emailGroups.Count < 1) return;
                // Without a group, a server address or a port nothing can be sent, so the whole
                // update is ignored.
                if (pluginConfig.emailAccountSettings == null || pluginConfig.emailAccountSettings.serverAddress == null || pluginConfig.emailAccountSettings.serverAddress == "" || pluginConfig.emailAccountSettings.port == null || pluginConfig.emailAccountSettings.port == "") return;

                // Every rule whose uid matches is checked, so several rules on one component can
                // each send.
                foreach (var componentLogic in pluginConfig.response)
                {
                    if (c.uid == componentLogic.uid)
                    {
                        // The first character of the rule value is the operator and the rest is
                        // the threshold: ">25.5" gives operand ">" and value "25.5". A first
                        // character other than =, > or < reaches the send code on every update,
                        // because the switch has no default.
                        string operand = componentLogic.value.Substring(0,1);
                        string value = componentLogic.value.Substring(1).ToLower().Trim();
                        // For switch rules, on and off in the configuration become the true and
                        // false text that the switch value carries.
                        if (componentLogic.category.ToLower() == "eveswitch" && value == "on") value = "true";
                        if (componentLogic.category.ToLower() == "eveswitch" && value == "off") value = "false";

                        switch (operand)
                        {
                            case "=":
                                // When the updating component's name is eveswitch, its value is
                                // compared as lowercased text. Any other component's value is
                                // stripped to digits, minus signs and dots before float parsing.
                                if (c.name.ToLower() == "eveswitch") //do not convert into float for logic switch comparison
                                {
                                    // continue skips this rule, so only a rule whose condition
                                    // holds reaches the send code below.
                                    if (c.value.ToString().ToLower() != value) continue;
                                }
                                else
                                {
                                    // Both sides keep only digits, minus signs and dots and are
                                    // parsed with the invariant culture: "21.5 °C" against rule
                                    // "=21.5" gives 21.5 == 21.5, so the rule matches.
                                    if (float.Parse(Regex.Replace(c.value.ToString(), "[^-.0-9]", "").Trim(), CultureInfo.InvariantCulture) != float.Parse(Regex.Replace(value, "[^-.0-9]", "").Trim(), CultureInfo.InvariantCulture)) continue;
                                }
                                break;
                            case ">":
                                // Strictly greater: with rule ">30" an update of 30 is skipped and
                                // 30.1 sends.
                                if (float.Parse(Regex.Replace(c.value.ToString(), "[^-.0-9]", "").Trim(), CultureInfo.InvariantCulture) <= float.Parse(Regex.Replace(value, "[^-.0-9]", "").Trim(), CultureInfo.InvariantCulture)) continue;
                                break;
                            case "<":
                                // Strictly less; the mirror of the > case.
                                if (float.Parse(Regex.Replace(c.value.ToString(), "[^-.0-9]", "").Trim(), CultureInfo.InvariantCulture) >= float.Parse(Regex.Replace(value, "[^-.0-9]", "").Trim(), CultureInfo.InvariantCulture)) continue;
                                break;
                        }

                        EVEdebug(c.parameterName + " initializing conditional email logic for value " + componentLogic.value, this);

                        //No minutes, the email is sent immediately
                        if (componentLogic.minutes == 0)
                        {
                            // With minutes 0, every matching update sends again.
                            sendEmail(componentLogic);
                        }
                        else
                        {
                            // A timer for this component uid and the rule's full value text, such
                            // as ">30", means a mail already went out within the last minutes.
                            if (checkTimer(c, componentLogic))
                            {
                                EVEdebug(c.parameterName + " " + componentLogic.value + " timer is still running, email already sent to: " + componentLogic.componentLogicToEmail.emailGroupName, this);
                            }
                            else
                            {
                                sendEmail(componentLogic);

                                // Minutes are converted to milliseconds: 5 gives 300000. When the
                                // timer elapses, timerEnded removes it, and the next match for the
                                // pair sends again.
                                MyTimer t = new MyTimer((double)componentLogic.minutes * 1000 * 60);
                                t.component = c;
                                t.condition = componentLogic.value;
                                t.Elapsed += new ElapsedEventHandler(timerEnded);
                                t.Start();
                                runningTimers.Add(t);

                                EVEdebug(c.parameterName + " " + componentLogic.value + ", timer started: " + componentLogic.minutes, this);
                            }
                        }
                    }
                }                
                
            }
        }

        /// <summary>
        /// Linear scan by component uid and condition text, so two rules on one component with
        /// different values keep separate timers.
        /// </summary>
        bool checkTimer(Component comp, ComponentLogic componentLogic)
        {
            bool result = false;
            for (int i = 0; i < runningTimers.Count; i++)
            {
                MyTimer timer = runningTimers[i];
                if (timer.component.uid == comp.uid && timer.condition == componentLogic.value)
                {
                    result = true;
                    break;
                }
            }
            return result;
        }

        /// <summary>
        /// Raised on a thread-pool thread when the interval elapses. The timer is stopped and
        /// disposed before removal, so it fires only once even though it is never set to run just
        /// once.
        /// </summary>
        public void timerEnded(Object obj, ElapsedEventArgs e)
        {
            MyTimer t = (MyTimer)obj;

            EVEdebug(t.component.parameterName + " " + t.condition + ", timer ended", this);

            t.Enabled = false;
            t.Dispose();

            runningTimers.RemoveAt(runningTimers.IndexOf(t));
        }

        /// <summary>
        /// Recipients come from the first group whose name equals the rule's emailGroupName exactly
        /// (case-sensitive).
        /// </summary>
        void sendEmail(ComponentLogic componentLogic)
        {
            List<string> emails = null;

            //Select recipients
            for (int i = 0; i < pluginConfig.emailGroups.Count; i++)
            {
                if (pluginConfig.emailGroups[i].name == componentLogic.componentLogicToEmail.emailGroupName)
                {
                    emails = pluginConfig.emailGroups[i].emails;
                    break;
                }
            }

            //Send email
            if (emails != null && emails.Count > 0)
            {
                bool _ssl = false;
                // Only the exact text enabled turns SSL on. The username also serves as the sender
                // address, and Convert.ToInt32 throws on a port that is not numeric.
                if (pluginConfig.emailAccountSettings.ssl == "enabled") _ssl = true;
                Email.EmailSetup("Conditional Email Plugin Message", pluginConfig.emailAccountSettings.username, pluginConfig.emailAccountSettings.username, pluginConfig.emailAccountSettings.password, pluginConfig.emailAccountSettings.serverAddress, Convert.ToInt32(pluginConfig.emailAccountSettings.port), _ssl);

                // Each address is queued as its own message.
                foreach(string email in emails)
                    Email.sendMail(email, componentLogic.componentLogicToEmail.emailObject, componentLogic.componentLogicToEmail.emailBody);

                // Email keeps its settings and queue in static fields that this plugin shares, so
                // setup, queueing and sending run together in this order. A mail that could not be
                // sent stays queued and goes out with the next one.
                bool sent = Email.SendPendingEmails();

                EVEdebug(componentLogic.name + " " + componentLogic.value + (sent ? ", email sent to: " : ", email not sent to: ") + componentLogic.componentLogicToEmail.emailGroupName, this);
            }
            else
                EVEdebug(componentLogic.name + " " + componentLogic.value + ", email was not sent, " + componentLogic.componentLogicToEmail.emailGroupName + " not found", this);
        }

        //Logic UI has updated the plugin information
        public override string updateInfo(string json)
        {
            // Quotes escaped by the UI are unescaped before the text is deserialized and saved.
            json = json.Replace("\\\"", "\"");

            //Keep the on/off switch in line with the plugin status
            pluginConfig = JsonConvert.DeserializeObject<PluginConfig>(json);
            // Only the exact, case-sensitive text disabled turns the switch off; any other status
            // turns it on. A change is sent only when the switch value actually differs.
            if (pluginConfig.pluginStatus == "disabled")
            {
                Component c = PlugIn.globalComponentList.searchUID("ConditionalEmailPluginOnOff");
                if (c.value.ToString().ToLower() == "true")
                {
                    c.updateValue("false");
                    c.sendChange("componentChanged", c);
                }
            }
            else
            {
                Component c = PlugIn.globalComponentList.searchUID("ConditionalEmailPluginOnOff");
                if (c.value.ToString().ToLower() == "false")
                {
                    c.updateValue("true");
                    c.sendChange("componentChanged", c);
                }
            }

            //Save config
            PlugIn.savePluginConfig(configFileFolder, json);
            EVEdebug("New configuration saved", this);
            return "";
        }

        //Logic UI requests plugin configuration
        public override string getInfo()
        {
            // Returns the saved JSON text, not a serialization of pluginConfig.
            return PlugIn.loadPluginConfig(configFileFolder, defaultConfig);
        }

        //Logic UI requests custom UI data
        public override string getData(string parameters)
        {
            // parameters is URL-escaped text split on pipes as mode|p1|p2. For testmail, p1 is the
            // group name, used only in the log, and p2 is a comma-separated address list.
            string[] value = Uri.UnescapeDataString(parameters).Split('|');
            string mode = value[0];
            string parameter1 = value[1];
            string parameter2 = value[2];

            string s = "";
            switch (mode)
            {
                case "testmail":
                    string emailGroupName = value[1];
                    string[] emails = parameter2.Split(',');
                    if (emails.Length > 0)
                    {
                        bool _ssl = false;
                        if (pluginConfig.emailAccountSettings.ssl == "enabled") _ssl = true;

                        Email.EmailSetup("Conditional Email Plugin Message", pluginConfig.emailAccountSettings.username, pluginConfig.emailAccountSettings.username, pluginConfig.emailAccountSettings.password, pluginConfig.emailAccountSettings.serverAddress, Convert.ToInt32(pluginConfig.emailAccountSettings.port), _ssl);
                        foreach (string email in emails)
                        {
                            Email.sendMail(email, "EVE ConditionalEmail Plugin - Mail Test", "This email has been sent as a test. Your plugin's email account settings are correct.");
                        }
                        // The reply reports error 1 when SendPendingEmails returns false.
                        if (Email.SendPendingEmails())
                        {
                            EVEdebug("Mail test, an email sent to: " + emailGroupName, this);

                            s = "{\"error\":0,\"description\":\"ConditionalEmail_Plugin\",\"message\":\"test email sent\"}";
                        }
                        else s = "{\"error\":1,\"description\":\"ConditionalEmail_Plugin\",\"message\":\"test email not sent\"}";
                    }
                    else s = "{\"error\":0,\"description\":\"ConditionalEmail_Plugin\",\"message\":\"no mail addresses found\"}";
                    break;
            }

            // An unknown mode returns an empty string.
            return s;
        }

        private class ComponentLogicToEmail
        {
            public string emailGroupName = null;
            public string emailObject = null;
            public string emailBody = null;
        }

        /// <summary>
        /// One entry of the response array: uid selects the component, value packs the operator and
        /// threshold, minutes sets the repeat interval and componentLogicToEmail the group and
        /// message.
        /// </summary>
        private class ComponentLogic
        {
            public string uid = null;
            public string name = null;
            public string category = null;
            public string value = null;
            public int minutes = 0;
            public ComponentLogicToEmail componentLogicToEmail = null;
        }

        private class EmailGroup
        {
            public string name = null;
            public List<string> emails = null;
        }

        /// <summary>
        /// Fields stay strings as they are in the JSON, so port is converted before sending and ssl
        /// is compared with enabled.
        /// </summary>
        private class EmailAccountSettings
        {
            public string serverAddress = null;
            public string port = null;
            public string username = null;
            public string password = null;
            public string ssl = null;
        }

        /// <summary>
        /// Field names match the JSON keys in defaultConfig, which lets Newtonsoft fill them.
        /// </summary>
        private class PluginConfig
        {
            public string configFileVersion = null;
            public string error = null;
            public string description = null;
            public string pluginStatus = null;
            public EmailAccountSettings emailAccountSettings = null;
            public List<EmailGroup> emailGroups = null;
            public List<ComponentLogic> response = null;
        }

        /// <summary>
        /// A System.Timers.Timer that also carries the component and the rule value text that
        /// checkTimer matches on.
        /// </summary>
        public class MyTimer : Timer
        {
            public MyTimer(double interval)
                : base(interval)
            {
               
            }
            public Component component { get; set; }
            public string condition { get; set; }
        }

    }
}
