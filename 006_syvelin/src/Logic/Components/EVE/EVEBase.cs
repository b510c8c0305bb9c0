/*
 * Connects this logic component to a remote EVE server through one syvelinLogic object held in the
 * static oEve field, shared by every instance. updateInfo reads ip, port, login and password from
 * an XML element. initAfterConfigLoad then calls stop and start, and start creates oEve, hands it
 * this instance and its subComponents list, and calls Start on its eve member. When OnReady is
 * called, its handler EVEConnected subscribes EVEcomponentsReady to the event that
 * OnComponentsDataReady raises. Broadcast messages shaped id|sender|cmd|body arrive in
 * BroadcastDataReceived, which looks up components in the global list by cmd and answers through
 * SendBroadcastData.
 */
using syvelin.Eden;
using EVE.Components.EVE;
using GarvoTix;
using Microsoft.Win32;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Threading.Tasks;
using System.Xml;

namespace Logic.Components.EVE
{
    /// <summary>
    /// execute, startAfterComponentsReady and inChanged do nothing here, so the real work is in
    /// start, stop, updateInfo and the broadcast handling.
    /// </summary>
    public class EVEBase : EVESuperBase
    {
        public global::EVE.JSONUtils.Project_Component json_component = null;

        /// <summary>
        /// updateInfo fills these from the ip and port attributes, and start passes them to
        /// oEve.eve.Start; NetworkPort is a UInt16, so updateInfo cannot accept a port above 65535
        /// (Convert.ToUInt16 throws).
        /// </summary>
        public string networkIp;
        public UInt16 NetworkPort;

        /// <summary>
        /// Static, so one connection object serves every EVEBase; start creates it only while it is
        /// null and stop sets it back to null, which is what lets a stop-then-start sequence
        /// reconnect.
        /// </summary>
        public static syvelinLogic oEve; //link a gancio
        /// <summary>
        /// EVETuner and EVEVRScene cast this to uint when they send values, so the default -1 would
        /// be sent as 4294967295.
        /// </summary>
        public int parameterID = -1;

        /// <summary>
        /// updateInfo reads login and password from the XML attributes of the same names; start
        /// writes the login to the console but not the password.
        /// </summary>
        public string login = "";
        public string password = "";

        /// <summary>
        /// The constructor overwrites this on every construction, so it points at the most recently
        /// created EVEBase.
        /// </summary>
        public static EVEBase instance; //usiamo 1 solo EVEBase..

        public bool firstRequest = true;  //variabile injectata da EVE, per sapere se è una prima richiesta o no

        public string EVEManagerType = ""; //EVEA | EVER se arriva da EVE a UDP

        /// <summary>
        /// OnParameterChange raises this with this EVEBase as sender and the changed component
        /// inside the args.
        /// </summary>
        public event EventHandler<ComponentChangeEventArgs> EVEParameterChange; //link al componente.. (SIMETRICO DI QUELLO IN GANCIO)
        
        public event EventHandler EVEReady;  

        /// <summary>
        /// Gives, for example, [12 Volume] when parameterID is 12 and parameterName is Volume.
        /// </summary>
        public string debugString()
        {
            return "[" + parameterID.ToString() + " " + parameterName + "]";
        }

        public string debugStringValue()
        {
            string ret = "[" + parameterID.ToString() + " " + parameterName + " = ";
            // getValueAsString may throw; ValueNotReady and every other exception each get their
            // own bracketed text, so the debug string is still returned instead of propagating the
            // error.
            try
            {
                ret += getValueAsString() + "]";
            }
            catch (ValueNotReady err)
            {
                ret += "[value is not ready yet]]";
            }
            catch (Exception err)
            {
                ret += "[undefined error]]";
            }
            return ret;
        }

        /// <summary>
        /// Parses customData as JSON on every call and reads the named property as a string; if
        /// parsing gives null, or parsing or the lookup throws, it logs the error where there is
        /// one and returns an empty string.
        /// </summary>
        public string getCustomParameter(string paramName)
        {
            try
            {
                dynamic customValues = JsonConvert.DeserializeObject(this.customData);
                if (customValues != null)
                {
                    return (string)customValues[paramName]; //da restituire
                }

            }
            catch (Exception err)
            {
                System.Console.WriteLine(err.Message);
                System.Console.WriteLine(err.StackTrace);
            }
            return "";
        }

        //Chiamata al cambiamento di un parametro remoto da parte di EVE.
        public void OnParameterChange(Component c)
        {
            // Copy to a temporary variable to be thread-safe.
            EventHandler<ComponentChangeEventArgs> OnParameterChange = EVEParameterChange;
            // The args label the change Changed and carry component c with a null message;
            // handlers receive this EVEBase as sender, not c.
            ComponentChangeEventArgs args = new ComponentChangeEventArgs(true, "Changed", c, null);

            if (OnParameterChange != null)
            {
                OnParameterChange(this,args);
            }
        }
        /// <summary>
        /// Raises EVEReady with empty args only when there is a subscriber; start subscribes
        /// EVEConnected to it.
        /// </summary>
        public void OnReady()
        {                        
            EventHandler eveready = EVEReady;
            if (eveready != null)
                eveready(this, EventArgs.Empty);
        }

        public event EventHandler EVEComponentsDataReady;
        /// <summary>
        /// Calls each subscriber separately through GetInvocationList, so a handler that throws is
        /// logged with its method and declaring type and the remaining handlers still run.
        /// </summary>
        public void OnComponentsDataReady()
        {
            try
            {
                Console.WriteLine("Tutti i component sono arrivati");
                if (EVEComponentsDataReady != null)
                {
                    foreach (EventHandler handler in EVEComponentsDataReady.GetInvocationList())
                    {
                        try
                        {
                            handler(this, new EventArgs());
                        }
                        catch (Exception ex)
                        {
                            // Handle exceptions raised by subscribers ( in .NET 4.0 of course ;) )
                            Console.WriteLine("Error in the handler {0}: {1}",
                                                handler.Method.Name, ex.Message);
                            Console.WriteLine("Handler: " + handler.Method.DeclaringType.FullName);
                        }
                    }
                }
                else
                {
                    Console.WriteLine("OnComponentsDataReady handler = null");
                }                
            }
            catch (Exception err)
            {
                Console.WriteLine("Errore nell'evento OnComponentsDataReady");
                Console.WriteLine(err.Message);
                Console.WriteLine(err.StackTrace);
            }
        }
        /// <summary>
        /// sendToEditor is false here, while EVETuner and EVEVRScene set it to true.
        /// </summary>
        public EVEBase()
        {
            instance = this;
            sendToEditor = false;
        }
        public override PlugIn getPlugin()
        {
            return plugIn;
        }

        public override string execute(string info = null)
        {
            return "";
        }

        /// <summary>
        /// Chiamato quando i componenti son arrivati
        /// </summary>
        public override void startAfterComponentsReady()
        {
        }        

        /// <summary>
        /// originalUID starts as the plain name until setOriginalUID rebuilds it from company,
        /// plugin name and name.
        /// </summary>
        public override void setComponentInitVar()
        {
            base.setComponentInitVar();
            type = "Base";
            name = "EVE Base";
            company = "Jalrovex";
            originalUID = "EVE Base";
        }
        /// <summary>
        /// Example: company A, plugin name P and name EVE Base give A.P.EVE Base; plugin must
        /// already be set, which init does.
        /// </summary>
        public override string setOriginalUID()
        {
            string uid = company + "." + plugin.name + "." + name;
            originalUID = uid;
            return uid;
        }

        /// <summary>
        /// The plugin is stored in both plugIn and plugin, because getPlugin returns plugIn while
        /// setOriginalUID reads plugin; type is assigned again after setComponentInitVar.
        /// </summary>
        public override int init(PlugIn p)
        {
            plugIn = p;
            plugin = p;
            setComponentInitVar();
            type = "Base";
            return 0;
        }

        public override void inChanged(object sender, PropertyChangeEventArgs ca)
        {
        }

        /// <summary>
        /// Handler chiamato quando il componente è pronto, arriva da EVE
        /// </summary>
        public override void EVEConnected(object s=null, EventArgs e = null)
        {
            Console.WriteLine("-->EVEConnected");
            // Removing before adding keeps EVEcomponentsReady subscribed only once, even though
            // every start after a stop adds EVEConnected to EVEReady again.
            EVEComponentsDataReady -= EVEcomponentsReady;
            EVEComponentsDataReady += EVEcomponentsReady;
        }

        public override int start()
        {
            try
            {
                // Creates a connection only when none exists, so a second start without a stop
                // does nothing; initAfterConfigLoad calls stop first so that start builds a new
                // one.
                if (oEve == null)
                {
                    Console.WriteLine("---------------------------------------------------------------START EVE");                    
                    oEve = new syvelinLogic();
                    oEve.plugin = plugIn;
                    // Wired before Start is called, so a ready notification raised while or after
                    // connecting finds the handler already attached.
                    EVEReady += this.EVEConnected; //User function, executed when gancio is ready to work.
                    oEve.eveBase = this;
                    // The connection uses this component's own subComponents list object and
                    // renames it.
                    oEve.componentList = subComponents;
                    oEve.componentList.listName = "List EVE Base";
                    Console.WriteLine("Connecting EVE : " + networkIp + ":" + NetworkPort.ToString() + " Login=" + login);
                    // Start is given AddressFamily.InterNetwork (IPv4); any exception is only
                    // logged and start still returns 0.
                    oEve.eve.Start(networkIp, NetworkPort, login, password, AddressFamily.InterNetwork);
                }
            }
            catch (Exception err)
            {
                Console.WriteLine(err);
            }

            return 0;
        }

        public override int stop()
        {            
            Console.WriteLine("EVE Stopped............................................");
            // With no connection this only logs; clearing oEve afterwards lets the next start
            // create a fresh one.
            if (oEve!=null) 
            {
                oEve.eve.Stop();
                // già fermata: all'uscita il finalizzatore non la ferma di nuovo (un thread sospeso può tenerne un lock)
                GC.SuppressFinalize(oEve.eve);
                oEve = null;
            }            
            return 0;
        }

        /// <summary>
        /// Questo componente è di uso diretto EVE<->GANCIO
        /// </summary>
        /// <param name="o"></param>
        /// <returns></returns>
        public virtual int parameterChanged(IFrame o)
        {
            Console.WriteLine("Parametro cambiato:" + parameterName);
            return 0;
        }

        /// <summary>
        /// Marks the component's XML node with type="Info"; EVETuner and EVEVRScene also add their
        /// current value.
        /// </summary>
        public override void specific(XmlDocument xmlLogic, XmlNode comp)
        {
            XmlAttribute xmlAttr;

            xmlAttr = xmlLogic.CreateAttribute("type");
            xmlAttr.Value = "Info";
            comp.Attributes.Append(xmlAttr);
        }

        /// <summary>
        /// Reconnects after every configuration load, so an address stored by updateInfo takes
        /// effect: stop clears oEve and start opens a new connection.
        /// </summary>
        public override int initAfterConfigLoad(ComponentList compList)
        {
            stop();
            start();
            return 0;
        }

        public override string updateInfo(string x)
        {
            XmlDocument xmlConfig = new XmlDocument();
            // An empty string or the text null leaves the stored settings unchanged. Otherwise the
            // root element's attributes are read, e.g. port="5000" gives NetworkPort 5000, while a
            // missing port gives an empty string that Convert.ToUInt16 rejects with an exception.
            if (x != "" && x != "null")
            {
                xmlConfig.LoadXml(x);
                // A well-formed document has only one root element, so the loop normally runs
                // once.
                foreach (XmlElement mynode in xmlConfig.ChildNodes)//Devono essercene solo 1 sicuramente, comunque
                {
                    networkIp = mynode.GetAttribute("ip");
                    NetworkPort = Convert.ToUInt16(mynode.GetAttribute("port"));
                    login = mynode.GetAttribute("login");
                    password = mynode.GetAttribute("password");
                }
            }
            return "";
        }

        //di questi la maggior parte non mi servono se non in lettura
        public void SendBroadcastData(string broadcastId, string sender, string cmd, string data)
        {
            // Double quotes in data become \" before the fields are joined, e.g. data {"a":1}
            // sends id|logic|answerX|{\"a\":1}.
            data = data.Replace("\"", "\\\"");
            String message = broadcastId + "|" + sender + "|" + cmd + "|" + data;
            // Goes through the static oEve, so this throws NullReferenceException when no
            // connection exists, before start or after stop.
            oEve.eve.SendBroadcastData(message);

        }

        /// <summary>
        /// usato per configurazione di EVELogic scritto in C++, inviato come messaggio broadcast dal client c++ a EVEServer.EVELogic è un type=Base nel json
        /// questo method fa il parsing e risponde con i dati richiesti ai vari componenti/parametri
        /// </summary>
        /// <param name="msg"></param>
        public void BroadcastDataReceived(string msg)
        {
            Console.WriteLine("Broadcast data: " + msg);

            // Four |-separated fields are required, and fewer make the indexing below throw
            // IndexOutOfRangeException; a body that contains | is cut at its first |.
            String[] msgSplit = msg.Split('|');
            string eventMsgID = msgSplit[0];
            string eventMsgSrc = msgSplit[1];
            string eventMsgCmd = msgSplit[2];
            string eventMsgBody = msgSplit[3];

            // Commands match case-insensitively through ToLower, and an unknown command gets no
            // answer. Each answer reuses the incoming id, uses logic as sender and names the
            // command answer plus the request name.
            switch (eventMsgCmd.ToLower())
            {
                case "componentlist":
                    // Builds one anonymous object per top-level component with uid, name, the name
                    // again as description, and an array of its sub-components' uid, parameterName
                    // and name, then serializes the whole array to JSON.
                    object[] toCompList = new object[(GarvoTix.PlugIn.globalComponentList).toList().Count];
                    int g = 0;
                    foreach (Component mainComp in GarvoTix.PlugIn.globalComponentList.toList())
                    {
                        object[] subComp = new object[mainComp.subComponents.toList().Count];
                        var toComp = new { uid = mainComp.uid, name = mainComp.name, description = mainComp.name, subComponent = new object[mainComp.subComponents.toList().Count] };
                        toCompList[g++] = toComp;
                        int h = 0;
                        foreach (Component subc in mainComp.subComponents.toList())
                        {
                            var tosubComp = new { uid = subc.uid, parameterName = subc.parameterName, name = subc.name };
                            toComp.subComponent[h++] = tosubComp;
                        }
                    }
                    string jsonSer = JsonConvert.SerializeObject(toCompList);
                    SendBroadcastData(eventMsgID, "logic", "answerComponentList", jsonSer);
                    break;

                case "getinfo":
                    //TAKE PLUGIN
                    String[] toParse = eventMsgBody.Split(new char[] { '?', '&' });
                    // Example: body id=Main+Lamp?x=1 splits on ? and &, Substring(3) drops the
                    // first three characters, and the + and %20 replacements give Main Lamp; a
                    // first field shorter than three characters throws.
                    String compID2 = toParse[0].Substring(3);
                    compID2 = compID2.Replace("+", " ");
                    compID2 = compID2.Replace("%20", " ");
                    String infoResp = "";
                    // Looks up by uid first, then by originalUID; an unknown component still gets
                    // an answer, with an empty body.
                    Component plm = GarvoTix.PlugIn.globalComponentList.searchUID(compID2);
                    if (plm == null)
                        plm = GarvoTix.PlugIn.globalComponentList.searchOriginalUID(compID2);
                    if (plm != null)
                        infoResp = plm.getInfo();
                    SendBroadcastData(eventMsgID, "logic", "answerGetInfo", infoResp);
                    break;

                case "pluginconfig":
                    // The body is uid&config, and everything after the first & goes to that
                    // component's updateInfo. Without any &, IndexOf returns -1 and Substring
                    // throws.
                    String compID = eventMsgBody.Substring(0, eventMsgBody.IndexOf("&"));
                    String value = eventMsgBody.Substring(eventMsgBody.IndexOf("&") + 1);
                    String newConfigurationResp = "";
                    Component comp = GarvoTix.PlugIn.globalComponentList.searchUID(compID);
                    if (comp == null)
                        comp = GarvoTix.PlugIn.globalComponentList.searchOriginalUID(compID);
                    if (comp != null)
                        newConfigurationResp = comp.updateInfo(value);
                    SendBroadcastData(eventMsgID, "logic", "answerPluginConfig", newConfigurationResp);
                    break;

                case "getdata":
                    String[] getData = eventMsgBody.Split(new Char[] { '&' });
                    String getDataResponse = "";
                    // The element is everything after the first & in the whole message, while the
                    // component id is the body's first &-field; when the id, sender and cmd fields
                    // hold no &, body Lamp1&level gives id Lamp1 and element level.
                    String element = msg.Substring(msg.IndexOf("&") + 1);
                    Component compo = GarvoTix.PlugIn.globalComponentList.searchUID(getData[0]);
                    if (compo == null)
                        compo = GarvoTix.PlugIn.globalComponentList.searchOriginalUID(getData[0]);
                    if (compo != null)
                        getDataResponse = compo.getData(element);
                    SendBroadcastData(eventMsgID, "logic", "answerGetData", getDataResponse);
                    break;

                case "getlogiccomponents":
                    String[] respClient = eventMsgBody.Split(new char[] { '?', '&' });
                    String getLogicResp = "";
                    // plugin=Name asks for that plugin only, and an empty first field asks for all
                    // plugins. Any other key leaves the answer empty, and a non-empty first field
                    // without = makes Substring throw.
                    if (respClient[0].Length > 0)
                    {
                        if (respClient[0].Substring(0, respClient[0].IndexOf("=")) == "plugin")
                        {
                            // Example: plugin=Audio has length 12 and = at index 6, so 12-6-1 = 5
                            // characters from index 7 give Audio.
                            String pname = respClient[0].Substring(respClient[0].IndexOf("=") + 1, respClient[0].Length - respClient[0].IndexOf("=") - 1);
                            getLogicResp = Plugins.pluginsToJSON(pname);
                        }
                    }
                    else
                    {
                        getLogicResp = Plugins.pluginsToJSON();
                    }
                    SendBroadcastData(eventMsgID, "logic", "answerGetLogicComponents", getLogicResp);
                    break;

                case "execute":
                    //TAKE PLUGIN
                    String compID3 = eventMsgBody.Substring(0, eventMsgBody.IndexOf("&"));
                    // The body is uid&payload; the payload after the first & goes to the
                    // component's execute, and its return value becomes the answer.
                    String exe = eventMsgBody.Substring(eventMsgBody.IndexOf("&") + 1);
                    String res = "";
                    Component plm2 = GarvoTix.PlugIn.globalComponentList.searchUID(compID3);
                    if (plm2 == null)
                        plm2 = GarvoTix.PlugIn.globalComponentList.searchOriginalUID(compID3);
                    if (plm2 != null)
                    {
                        res = plm2.execute(exe);
                    }
                    SendBroadcastData(eventMsgID, "logic", "answerExecute", res);
                    break;

                case "getevents":
                    //TAKE PLUGIN
                    String compID4 = eventMsgBody.Substring(0, eventMsgBody.IndexOf("&"));
                    // Same uid&text layout as execute, with the text passed as the filter to
                    // getEvents.
                    String filter = eventMsgBody.Substring(eventMsgBody.IndexOf("&") + 1);
                    String res2 = "";
                    Component plm3 = GarvoTix.PlugIn.globalComponentList.searchUID(compID4);
                    if (plm3 == null)
                        plm3 = GarvoTix.PlugIn.globalComponentList.searchOriginalUID(compID4);
                    if (plm3 != null)
                    {
                        res2 = plm3.getEvents(filter);
                    }
                    SendBroadcastData(eventMsgID, "logic", "answerGetEvents", res2);
                    break;

                case "plugins":
                    String pluginSerialized = Plugins.pluginsToJSON();
                    SendBroadcastData(eventMsgID, "logic", "answerPlugins", pluginSerialized);
                    break;

                case "exitevelogic":
                    // Ends the whole process with exit code 0, without answering and without
                    // calling stop.
                    Environment.Exit(0);
                    break;
            }
        }

        /// <summary>
        /// Only calls stop, synchronously, so the returned task has already completed.
        /// </summary>
        public override async Task term_wait()
        {
            stop();
        }
    }
}
