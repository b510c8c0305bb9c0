using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using GarvoTix;
using Logic.Components.EVE;
using Newtonsoft.Json;

namespace Form_Plugin
{
    /// <summary>
    /// Panel forms: a form request on the data tunnel (plugin "form", componentreference = the form
    /// uid) reaches the formBaseLogic subscribed under that uid. Parameters: "pressedButton",
    /// "isReset", "components" (JSON list of {"id","isChanged"}); "open" calls OnOpenAction instead.
    /// </summary>
    public class Form_Base : EVESuperBase
    {
        class PluginConfig
        {
            public string configFileVersion = null;
            public string error = null;
            public string description = null;
            public string pluginStatus = null;
        }

        private PluginConfig pluginConfig;
        private string defaultConfig = "{\"configFileVersion\":\"1.0\",\"error\":0,\"description\":\"Form_Plugin\",\"pluginStatus\":\"disabled\"}";
        private bool alreadyStarted = false;

        // Storage Form Events
        private static Dictionary<string, formBaseLogic> _formBaseLogic = new Dictionary<string, formBaseLogic>();

        /// <summary>
        /// The registry is static and shared by all instances. The first subscriber for an id wins,
        /// and duplicates, empty ids or null forms return false.
        /// </summary>
        public static bool Subscribe(string id, formBaseLogic form)
        {
            lock (_formBaseLogic)
            {
                if (!string.IsNullOrEmpty(id) && form != null && !_formBaseLogic.ContainsKey(id))
                {
                    _formBaseLogic.Add(id, form);
                    return true;
                }
                return false;
            }
        }

        public static bool Unsubscribe(string id, formBaseLogic form)
        {
            lock (_formBaseLogic)
            {
                if (!string.IsNullOrEmpty(id) && form != null && _formBaseLogic.ContainsKey(id))
                {
                    _formBaseLogic.Remove(id);
                    return true;
                }
                return false;
            }
        }

        public override void setComponentInitVar()
        {
            base.setComponentInitVar();
            name = "Form_Base";
            company = "JALROVEX";
            originalUID = "Form_Base";
        }

        public override int start()
        {
            basePath = PlugIn.exeFolder();
            configFileFolder = Path.Combine(basePath, "plugins", "Form", "config");
            pluginConfig = JsonConvert.DeserializeObject<PluginConfig>(PlugIn.loadPluginConfig(configFileFolder, defaultConfig));
            if (!Directory.Exists(configFileFolder)) Directory.CreateDirectory(configFileFolder);
            return 0;
        }

        public override void EVEcomponentsReady(object s = null, EventArgs e = null)
        {
            try
            {
                EVEdebug("Form plugin Started", this);
                startAfterComponentsReady();
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }

        public override void updateComponentFromLogic(Component c)
        {
            if (c.uid == "FormOnOff")
            {
                if (c.value.ToString().ToLower() == "true")
                {
                    pluginConfig.pluginStatus = "enabled";
                }
                if (c.value.ToString().ToLower() == "false")
                {
                    pluginConfig.pluginStatus = "disabled";
                }
                updateInfo(JsonConvert.SerializeObject(pluginConfig));
            }
        }

        public override string updateInfo(string json)
        {
            json = json.Replace("\\\"", "\"");
            pluginConfig = JsonConvert.DeserializeObject<PluginConfig>(json);
            Component cmp = PlugIn.globalComponentList.searchUID("FormOnOff");
            if (pluginConfig.pluginStatus == "disabled")
            {
                if (cmp.value.ToString().ToLower() == "true")
                {
                    cmp.updateValue("false");
                }
            }
            else
            {
                if (cmp.value.ToString().ToLower() == "false")
                {
                    cmp.updateValue("true");
                }
            }
            PlugIn.savePluginConfig(configFileFolder, json);
            EVEdebug("New configuration saved", this);
            return "";
        }

        public override string getInfo()
        {
            return PlugIn.loadPluginConfig(configFileFolder, defaultConfig);
        }

        public override void addedComponentFromLogic(Component c)
        {
        }

        public override void startAfterComponentsReady()
        {
            if (alreadyStarted) return;
            alreadyStarted = true;

            EVEInfo logicDataTunnel = PlugIn.globalComponentList.searchUID("EVEInfo999998") as EVEInfo;
            if (logicDataTunnel != null)
            {
                logicDataTunnel.Change += LogicDataTunnel_Change;
            }

            OnInitComplete();
        }

        private void LogicDataTunnel_Change(object sender, ComponentChangeEventArgs ca)
        {
            if (ca._msg.changeType != Component.eChangeType.write) return;

            LogicDataTunnelProtocol request = LogicDataTunnelProtocol.ToLogicDataTunnelProtocol(((EVEInfo)sender).getValueAsString(), LogicDataTunnelProtocol.EVELogicID);
            if (request == null || request.plugin != ELogicDataTunnelPluginType.Form || request.command != ELogicDataTunnelCommandType.Request)
                return;

            formBaseLogic form;
            lock (_formBaseLogic)
            {
                if (!_formBaseLogic.TryGetValue(request.componentReference, out form))
                    return;
            }

            try
            {
                Dictionary<string, string> parameters = msUPnPMessage.DecodeMessageParameters(request.parameters);
                if (parameters.ContainsKey("open"))
                {
                    ThreadPool.QueueUserWorkItem(delegate { RunLogic(form, null); });
                    return;
                }

                int pressedButton = -1;
                if (parameters.ContainsKey("pressedButton"))
                    int.TryParse(parameters["pressedButton"], out pressedButton);

                bool isReset = parameters.ContainsKey("isReset") && parameters["isReset"].ToLower() == "true";

                List<msFormComponentModel> components = new List<msFormComponentModel>();
                if (parameters.ContainsKey("components"))
                {
                    List<object> list = fastJSON.JSON.Parse(parameters["components"]) as List<object>;
                    if (list != null)
                    {
                        foreach (object o in list)
                        {
                            Dictionary<string, object> c = o as Dictionary<string, object>;
                            if (c != null && c.ContainsKey("id"))
                            {
                                bool isChanged = c.ContainsKey("isChanged") && c["isChanged"].ToString().ToLower() == "true";
                                components.Add(new msFormComponentModel(c["id"].ToString(), isChanged));
                            }
                        }
                    }
                }

                msFormModel model = new msFormModel(request.componentReference, pressedButton, components, isReset, request.senderID);
                // The form logic may wait on a device (a fingerprint enrol waits up to 120 s), so it
                // runs off the thread that delivers the component changes.
                ThreadPool.QueueUserWorkItem(delegate { RunLogic(form, model); });
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }

        private void RunLogic(formBaseLogic form, msFormModel model)
        {
            try
            {
                if (model == null)
                    form.OnOpenAction();
                else
                    form.ExecuteLogic(model);
            }
            catch (Exception ex)
            {
                EVEdebug("Form logic error: " + ex.Message, this);
            }
        }
    }
}
