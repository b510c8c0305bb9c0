/*
 * Connects a plugin to an EVE server and turns the server's parameters into logic components. A
 * TcpClientEve connection delivers completion, frame and download callbacks to one syvelinLogic
 * instance. The instance loads the project database, either from a local path or after an MD5
 * check and a download, then builds one component per parameter from the project JSON or from XML
 * parameter lists. Ids still waiting for a value are kept in infoArrived; when the last one is
 * answered, parametersAlreadyReceived is set and eveBase.OnComponentsDataReady runs. Later frames
 * reach components through busChangeValue, and EdenLogic commands reach handlers registered per
 * id. componentList, plugin and eveBase are read inside the callbacks, so the owner sets them
 * before the connection completes.
 */
using syvelin;
using syvelin.Eden;
using ICSharpCode.SharpZipLib.Zip;
using GarvoTix;
using Logic;
using Logic.Components;
using Logic.Components.EVE;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml;
using Console = System.Console;

namespace EVE.Components.EVE
{
    /// <summary>
    /// Classe principale del plugin EVE.
    /// Gestisce la connessione e lo scambio dati col server EVE.
    /// 
    /// Per contenere le varie versioni di EVE , si mappano i parametri dell'ultima versione dentro il logic programmer, e si
    /// traducono le chiamate per le versioni precedenti.
    /// </summary>
    public class syvelinLogic
    {
        /// <summary>
        /// Receives every component built here. The constructor does not assign it, so the owner
        /// must. searchComponentByParameterID falls back to it for ids that EVEParameterDict does
        /// not hold.
        /// </summary>
        public ComponentList componentList;
        /// <summary>
        /// Copied into each new component's plugin field and passed to its init call. The owner
        /// assigns it, as with componentList.
        /// </summary>
        public PlugIn plugin;
        /// <summary>
        /// The only server connection. Its three callbacks are attached in the constructor, and
        /// every query this class sends goes through it.
        /// </summary>
        public syvelin.Eden.TcpClientEve eve = new TcpClientEve(false, true);
        /// <summary>
        /// Created in the constructor around eve. OnFrameCallback hands it every frame first, and
        /// its command callback dispatches to the handlers in EdenLogicMessagesParsers.
        /// </summary>
        public EdenLogic el = null;

        /// <summary>
        /// L'id univoco della licenza eve
        /// </summary>
        public string licenseID = "";

        /// <summary>
        /// Riferimento al componente base del plugin, uno solo per plugin.
        /// </summary>
        public EVEBase eveBase;

        public int parameterID = -1;

        private List<string> allComponents = new List<string>();
        /// <summary>
        /// Ids still waiting for an answer, stored as decimal strings. It is a list, so it keeps
        /// duplicates and Remove takes out one occurrence at a time. An id added twice must
        /// therefore be answered twice before the count reaches zero and OnComponentsDataReady
        /// fires.
        /// </summary>
        private List<string> infoArrived = new List<string>();
        private List<string> infoNotValid = new List<string>();

        // Nome del server eve connesso
        public string serverName = "";

        // Versione del server eve connesso
        public string serverVersion = "";

        /// <summary>
        /// Flag per indicare che i parametri sono già stati ricevuti.
        /// </summary>
        private bool parametersAlreadyReceived = false;

        /// <summary>
        /// Signature of the per-id command handlers: the arguments of EdenLogic's command callback,
        /// with the EdenLogic instance that parsed the frame added in front.
        /// </summary>
        public delegate void EdenLogicMessageHandler(EdenLogic el, IEdenLogicParser sender, IEdenLogicFrame source, string cmdSender, uint parameterID, int mid, string strCommandType, Dictionary<string, object> jsonArgs);

        /// <summary>
        /// Reused for every load. readProjectFromFile is called on it with either the local project
        /// path or the downloaded db.eve.
        /// </summary>
        public Project project = null;

        /// <summary>
        /// Holds one handler per parameter id. registerForEdenLogicMessages fills it, and the
        /// command callback set up in the constructor reads it.
        /// </summary>
        private Dictionary<uint, EdenLogicMessageHandler> EdenLogicMessagesParsers = new Dictionary<uint, EdenLogicMessageHandler>();

        /// <summary>
        /// Static, so every instance shares it. searchComponentByParameterID looks here before
        /// componentList, and an entry here wins when both sources hold the id.
        /// </summary>
        private static Dictionary<int, EVEParameter> EVEParameterDict = new Dictionary<int, EVEParameter>();

        /// <summary>
        /// Set at the start of QueryParameterConfigurationFromProject so the project components are
        /// built at most once. It does not matter whether the local-project path or the first
        /// ID_EVE_PARAMETER_READY frame calls it first.
        /// </summary>
        private bool QueryParameterConfigurationFromProjectDone = false;

        #region Costruttore
        /// <summary>
        /// Only sets up callbacks, keepalive timing and the EdenLogic parser. Results arrive later
        /// through OnCompletedCallback, OnFrameCallback and onDonwloadConfigurationCallback, each
        /// running against the fields the owner has assigned by then.
        /// </summary>
        public syvelinLogic()
        {
            eve.onCompletedCallback += OnCompletedCallback;
            eve.onFrameCallback += OnFrameCallback;
            eve.onDonwloadConfigurationCallback += onDonwloadConfigurationCallback;
            // Impostiamo il msKeepalive a un valore molto alto per evitare che la connessione viene chiusa
            // in caso di mancata comunicazione dal server, perchè questo caso non significa necessariamente ci sia
            // stato un problema.
            // Il numero sceto è per 61 secondi, che è il timeout del server,
            // va messo un pò più alto per evitare fastidiosi close dal server
            eve.msKeepAliveTimeout = 61000;

            // impostiamo un keepalive a 30s per avere meno traffico
            eve.msKeepAliveHeartBeat = 30000;

            // A single Project instance serves both the local path and the downloaded database.
            project = new Project();
            // Assigned through the type name, so it is shared process-wide. It is set before the
            // EdenLogic instance that uses the protocol is created.
            EdenLogicProtocol.name = "logic@eve";
            el = new EdenLogic(eve);
            // Acknowledgements are accepted without any action.
            el.onAckCallback += delegate (IEdenLogicParser sender, IEdenLogicFrame source, uint parameterID, int fid)
            {};
            // Commands are routed by parameter id. A command for an id with no registered handler
            // is dropped without a log line.
            el.onCommandCallback += delegate (IEdenLogicParser sender, IEdenLogicFrame source, string cmdSender, uint parameterID, int mid, string strCommandType, Dictionary<string, object> jsonArgs)
            {
                if (EdenLogicMessagesParsers.ContainsKey(parameterID))
                {
                    EdenLogicMessagesParsers[parameterID](el, sender, source, cmdSender, parameterID, mid, strCommandType, jsonArgs);
                }
            };
            // Subscribes to the process-wide event bus; the handler reacts to one message only.
            GlobalEvents.globalEventsHandler += GlobalEvents_globalEventsHandler;
        }

        /// <summary>
        /// Compares the message text exactly, so any other wording or letter case is ignored. This
        /// is a second path to eveBase.OnComponentsDataReady besides the pending-id count in
        /// OnFrameCallback, so that method can be called from either place.
        /// </summary>
        private void GlobalEvents_globalEventsHandler(object sender, GlobalEvents.GlobaleEventArgs eventArgs)
        {
            if (eventArgs.Message == "All plugins ready to start")
            {
                eveBase.OnComponentsDataReady();
            }
        }

        /// <summary>
        /// Registers one handler for a parameter id. For an id that is already registered,
        /// Dictionary.Add throws ArgumentException before AddReference runs, so the first handler
        /// stays in place and el is not called again.
        /// </summary>
        public void registerForEdenLogicMessages(uint id, EdenLogicMessageHandler parser)
        {
            EdenLogicMessagesParsers.Add(id, parser);
            el.AddReference(id);
        }
        #endregion


        /// <summary>
        /// Reacts to the end of a connection attempt. Once every parameter value has arrived it
        /// returns immediately, so a later completion neither reloads the project nor sends any
        /// query.
        /// </summary>
        private void OnCompletedCallback(TcpClientEve sender, TcpClient.EState eState, object oInfo)
        {
            if (parametersAlreadyReceived)
                return;
            // These three queries go out before the state is checked, so they are sent on every
            // completion until parametersAlreadyReceived is set. The replies are stored by the
            // ID_EVE_LICENSE_ID, ID_EVE_SERVER_NAME and ID_EVE_SERVER_VERSION branches of
            // OnFrameCallback.
            eve.QueryServerLicenseID();
            eve.QueryServerName();
            eve.QueryServerVersion();
            Console.WriteLine("OnCompletedCallback");
            Console.WriteLine(sender.user);

            // Only Opened starts any work. Disconnected, ConnectionError and every other state log
            // at most, and nothing here retries the connection.
            switch (sender.state)
            {
                case TcpClient.EState.Opened:
                    // La connessione è aperta e non ci sono errori.
                    // Localchiedo il database dalla cartella dell'eseguibile
                    // se la cartella non esiste, la chiedo dal server

                    string prj = Project.findProjectPath();
                    // An empty path means no local database was found. The server's MD5 is
                    // requested instead, and the ID_CHECK_PROJECT branch of OnFrameCallback then
                    // chooses between downloading and loading.
                    if (prj == "")
                    {
                        Console.WriteLine("Remote MD5 check");
                        eve.QueryDbMd5();
                    }
                    else
                    {
                        // Local path: load the file, build the components once, tell eveBase the
                        // project is ready, then ask for the parameter list. OnReady runs after
                        // the build, so the project components are already in componentList when
                        // it is called.
                        Console.WriteLine("DB Found at: " + prj);
                        project.readProjectFromFile(prj);
                        Console.WriteLine("readProjectFromFile done");

                        // Skips the build if an earlier ID_EVE_PARAMETER_READY frame has already
                        // run it.
                        if (!QueryParameterConfigurationFromProjectDone)
                        {
                            QueryParameterConfigurationFromProject();
                        }
                       
                        eveBase.OnReady();
                        eve.QueryParametersUID();
                    }

                    break;
                case TcpClient.EState.Disconnected:
                    // Disconnessioni richieste dal client finiscono qui
                    // non si ha acora ragione di gestire questo evento.
                    break;
                // A connection error is only logged; the state is not acted on further here.
                case TcpClient.EState.ConnectionError:
                    Console.WriteLine("ConnectionError");
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Invoco il metodo OnParameterChange del componente di base, ProjectManager seguendo il pattern Bus-Subs.
        /// </summary>
        /// <param name="c"></param>
        protected void OnParameterChange(Component c)
        {
            eveBase.OnParameterChange(c);
        }

        /// <summary>
        /// Invoco searchComponentByParameterID con ConversioneToInt di sid
        /// </summary>
        /// <param name="sid"></param>
        /// <returns></returns>
        public EVEParameter searchComponentByParameterID(string sid)
        {
            // Convert.ToInt16 accepts decimal text in the Int16 range; for example "120" gives
            // 120, and null gives 0. Text outside -32768..32767 throws OverflowException and
            // non-numeric text throws FormatException. Both happen here, outside the try of the
            // int overload, so they reach the caller.
            int id = Convert.ToInt16(sid);
            return searchComponentByParameterID(id);
        }

        /// <summary>
        /// Cerco il componente nel compomentList tramite il loo EVE_ID
        /// 
        /// </summary>
        /// <param name="sid"></param>
        /// <returns></returns>
        public EVEParameter searchComponentByParameterID(int sid)
        {
            // Stays null when neither the static dictionary nor componentList knows the id.
            EVEParameter result = null;
            try
            {
                // The static dictionary is checked first and returns early on a hit, so
                // componentList is only asked for ids not found there.
                EVEParameterDict.TryGetValue(sid, out result);
                if (result != null)
                {
                    return result;
                }
                // The cast throws InvalidCastException if componentList returns something other
                // than an EVEParameter. The catch logs it and the method returns null, the same
                // result as an unknown id. A null result from getByEVE_ID casts to null without
                // error.
                result = (EVEParameter)componentList.getByEVE_ID(sid);
            }
            catch (Exception ex)
            {
                // Errors are written to the console and not rethrown, so callers always get a
                // value, possibly null.
                Console.WriteLine(ex.Message);
                Console.WriteLine(ex.StackTrace);
            }
            return result;
        }

        /// <summary>
        /// quando si verifica lo scaricaemnto del progetto
        /// viene avviato l'evento dependente dalla percentuale
        /// </summary>
        /// <param name="iDonwload"></param>
        private void onDonwloadConfigurationCallback(TcpClientEve sender, TcpClientEve.IDownloadConfiguration iDonwload)
        {
            //la fine di tutti i download risulta a true
            if (iDonwload.isEnd)
            {
                // A failed download is not asked again, so it cannot loop.
                if (iDonwload.error != EError.NoError)
                {
                    // The error info is logged as it is, and the database file is not read on this
                    // path.
                    Console.WriteLine("Project download failed: " + iDonwload.errorInfo);
                    return;
                }
                // verifico md5
                eve.QueryDbMd5();
            }
            else
            {
                // in corso ci informa la percentuale
                Console.WriteLine("Downloading... " + Convert.ToInt16(iDonwload.percentage * 100).ToString() + "%");
            }
        }

        /// <summary>
        /// Builds one component per entry of the static Project.JSON_Project.Components array. The
        /// entry's type picks the class, UId becomes both parameterID and EVE_ID, and name and
        /// usertitle become parameterName and title. Each entry is handled on its own, so a failure
        /// in one is logged and the loop moves on to the next.
        /// </summary>
        private void QueryParameterConfigurationFromProject()
        {
            // The flag is set before any work, so an exception partway through still prevents a
            // second pass from either caller.
            QueryParameterConfigurationFromProjectDone = true;
            // leggo le componenti
            JArray jsonComponents = Project.JSON_Project.Components;
            Console.WriteLine("Project date " + Project.JSON_Project.Application.date);
            Console.WriteLine("[" + DateTime.Now.ToString() + "]" + "Creating components from database: " + jsonComponents.Count);
            // Walks a copy of the array in file order, so components enter componentList in the
            // order the project lists them.
            JToken[] arrComponent = jsonComponents.ToArray<JToken>();
            foreach (JToken juComponent in arrComponent)
            {
                JObject jComponent = (JObject)juComponent;
                EVEBase oComponent = null;

                // A missing usertitle key gives null, which does not equal "" below. Only an
                // explicit empty string takes the fallback.
                string usertitle = (string)jComponent["usertitle"];

                string name = (string)jComponent["name"];
                // Fallback: take the text after the last dot of name. For example,
                // "Floor1.Kitchen.Light" gives "Light". A name with no dot gives LastIndexOf -1,
                // so the index is 0 and the whole name is used.
                if (usertitle == "")
                {
                    //it seems that sometimes it is not setted
                    int humanLastIndex = name.LastIndexOf('.') + 1;
                    string t = name.Substring(humanLastIndex);
                    usertitle = t;
                }
                // UId is read as text. Each branch converts it with Convert.ToInt32, and text that
                // is not a number throws into the outer catch below.
                string UId = (string)jComponent["UId"];
                string pType = (string)jComponent["type"];

                try
                {
                    // Every creating branch fills the same fields in the same way. uid joins the
                    // class label and the id; for example, "EVESwitch" and 12 give "EVESwitch12".
                    // single is set to true in each branch. A null type, from a missing type key,
                    // matches no case label and takes the default branch.
                    switch (pType)
                    {
                        // Four server types share the switch class, so a lock, a text info and a
                        // colour info all behave as EVESwitch here.
                        case "switch":
                        case "lock":
                        case "info-text":
                        case "info-color":
                            oComponent = new EVESwitch();
                            oComponent.title = usertitle;
                            oComponent.name = "EVESwitch";
                            oComponent.parameterID = Convert.ToInt32(UId);
                            oComponent.parameterName = name;
                            oComponent.uid = oComponent.name + oComponent.parameterID;
                            oComponent.single = true;
                            oComponent.EVE_ID = oComponent.parameterID;
                            oComponent.plugin = plugin;
                            // init(plugin) runs after the identity fields are set, so parameterID,
                            // EVE_ID, names and uid already hold their values when it is called.
                            oComponent.init(plugin);

                            // Links the component to the plugin's single base component.
                            oComponent.subComponentOf = eveBase;

                            componentList.Add(oComponent);
                            break;
                        case "pulse":
                            // pulse is the only project type mapped to EVESwitchRelease.
                            oComponent = new EVESwitchRelease();
                            oComponent.name = "EVESwitchRelease";
                            oComponent.title = usertitle;
                            oComponent.parameterID = Convert.ToInt32(UId);
                            oComponent.EVE_ID = oComponent.parameterID;
                            oComponent.parameterName = name;
                            oComponent.uid = oComponent.name + oComponent.parameterID;
                            oComponent.single = true;
                            oComponent.plugin = plugin;
                            oComponent.init(plugin);
                            oComponent.subComponentOf = eveBase;

                            componentList.Add(oComponent);
                            break;
                        case "slider":
                            oComponent = new EVESlider();
                            oComponent.name = "EVESlider";
                            oComponent.title = usertitle;
                            oComponent.parameterID = Convert.ToInt32(UId);
                            oComponent.EVE_ID = oComponent.parameterID;
                            oComponent.parameterName = name;
                            oComponent.uid = oComponent.name + oComponent.parameterID;
                            oComponent.single = true;
                            oComponent.plugin = plugin;
                            oComponent.init(plugin);
                            componentList.Add(oComponent);
                            oComponent.subComponentOf = eveBase;
                            break;
                        // Both colour types share EVEColor.
                        case "color":
                        case "rgb-light":
                            oComponent = new EVEColor();
                            oComponent.name = "EVEColor";
                            oComponent.title = usertitle;
                            oComponent.parameterID = Convert.ToInt32(UId);
                            oComponent.EVE_ID = oComponent.parameterID;
                            oComponent.parameterName = name;
                            oComponent.uid = oComponent.name + oComponent.parameterID;
                            oComponent.single = true;
                            oComponent.plugin = plugin;
                            oComponent.init(plugin);
                            componentList.Add(oComponent);
                            oComponent.subComponentOf = eveBase;
                            break;
                        // A combo is the only project type that also copies a list of selectable
                        // entries from the JSON.
                        case "combo":
                            oComponent = new EVEByte();
                            oComponent.name = "EVEByte";
                            oComponent.title = usertitle;
                            oComponent.parameterID = Convert.ToInt32(UId);
                            oComponent.EVE_ID = oComponent.parameterID;
                            oComponent.parameterName = name;
                            oComponent.uid = oComponent.name + oComponent.parameterID;
                            oComponent.single = true;
                            oComponent.plugin = plugin;
                            oComponent.init(plugin);
                            componentList.Add(oComponent);
                            oComponent.subComponentOf = eveBase;

                            // EVEByte acquisisci la lista dei valori
                            JArray jsonValues = (JArray)jComponent["values"];
                            // Every entry needs value and description keys. A missing key, or a
                            // missing values array, throws into the outer catch after the
                            // component is already in componentList, so only some of the entries
                            // may have been added.
                            foreach (JToken jsonValue in jsonValues)
                            {
                                JObject jsonV = (JObject)jsonValue;
                                EVEByte.desc_value v = new EVEByte.desc_value();
                                // ToString keeps each value as text whatever its JSON type; for
                                // example, the number 3 becomes "3".
                                v.value = jsonV["value"].ToString();
                                v.description = jsonV["description"].ToString();
                                ((EVEByte)oComponent).combo_values.Add(v);
                            }
                            break;
                        case "shutter":
                            oComponent = new EVEShutter();
                            oComponent.name = "EVEShutter";
                            oComponent.title = usertitle;
                            oComponent.parameterID = Convert.ToInt32(UId);
                            oComponent.EVE_ID = oComponent.parameterID;
                            oComponent.parameterName = name;
                            oComponent.uid = oComponent.name + oComponent.parameterID;
                            oComponent.single = true;
                            oComponent.plugin = plugin;
                            oComponent.init(plugin);
                            componentList.Add(oComponent);
                            oComponent.subComponentOf = eveBase;
                            break;
                        case "thermostat":
                            oComponent = new EVEThermo();
                            oComponent.name = "EVEThermo";
                            oComponent.title = usertitle;
                            oComponent.parameterID = Convert.ToInt32(UId);
                            oComponent.EVE_ID = oComponent.parameterID;
                            oComponent.parameterName = name;
                            oComponent.uid = oComponent.name + oComponent.parameterID;
                            oComponent.single = true;
                            oComponent.plugin = plugin;
                            oComponent.init(plugin);
                            componentList.Add(oComponent);
                            oComponent.subComponentOf = eveBase;

                            break;
                        // The hyphenated timed-thermostat maps to the weekly chrono class, while
                        // timedthermostat without the hyphen falls into the skipped types below.
                        case "timed-thermostat":
                            oComponent = new EVEThermoChronoWeek();
                            oComponent.name = "EVEThermoChronoWeek";
                            oComponent.title = usertitle;
                            oComponent.parameterID = Convert.ToInt32(UId);
                            oComponent.EVE_ID = oComponent.parameterID;
                            oComponent.parameterName = name;
                            oComponent.uid = oComponent.name + oComponent.parameterID;
                            oComponent.single = true;
                            oComponent.plugin = plugin;
                            oComponent.init(plugin);
                            componentList.Add(oComponent);
                            oComponent.subComponentOf = eveBase;

                            break;
                        case "hdscene":
                            oComponent = new EVEHDScene();
                            oComponent.name = "EVEHDScene";
                            oComponent.title = usertitle;
                            oComponent.parameterID = Convert.ToInt32(UId);
                            oComponent.EVE_ID = oComponent.parameterID;
                            oComponent.parameterName = name;
                            oComponent.uid = oComponent.name + oComponent.parameterID;
                            oComponent.single = true;
                            oComponent.plugin = plugin;
                            oComponent.init(plugin);
                            componentList.Add(oComponent);
                            oComponent.subComponentOf = eveBase;
                            break;
                        case "scenario":
                            oComponent = new EVEVRScene();
                            oComponent.name = "EVEVRScene";
                            oComponent.title = usertitle;
                            oComponent.parameterID = Convert.ToInt32(UId);
                            oComponent.EVE_ID = oComponent.parameterID;
                            oComponent.parameterName = name;
                            oComponent.uid = oComponent.name + oComponent.parameterID;
                            oComponent.single = true;
                            oComponent.plugin = plugin;
                            oComponent.init(plugin);
                            componentList.Add(oComponent);
                            oComponent.subComponentOf = eveBase;

                            break;
                        case "alert":
                            oComponent = new EVEAlert();
                            // Only the alert branches set the static EVEBase.oEve, and they set it
                            // to this instance before the component is initialised. Being static,
                            // it then refers to whichever instance last built an alert.
                            EVEBase.oEve = this;
                            oComponent.name = "EVEAlert";
                            oComponent.title = usertitle;
                            oComponent.parameterID = Convert.ToInt32(UId);
                            oComponent.EVE_ID = oComponent.parameterID;
                            oComponent.parameterName = name;
                            oComponent.uid = oComponent.name + oComponent.parameterID;
                            oComponent.single = true;
                            oComponent.plugin = plugin;
                            oComponent.init(plugin);

                            componentList.Add(oComponent);
                            oComponent.subComponentOf = eveBase;

                            break;
                        case "tuner":
                            oComponent = new EVETuner();
                            oComponent.name = "EVETuner";
                            oComponent.title = usertitle;
                            oComponent.parameterID = Convert.ToInt32(UId);
                            oComponent.EVE_ID = oComponent.parameterID;
                            oComponent.parameterName = name;
                            oComponent.uid = oComponent.name + oComponent.parameterID;
                            oComponent.single = true;
                            oComponent.plugin = plugin;
                            oComponent.init(plugin);

                            componentList.Add(oComponent);
                            oComponent.subComponentOf = eveBase;
                            break;
                        // These types create no component. oComponent stays null, so
                        // EVEManagerType and the custom data step below are skipped for them.
                        case "group":
                        case "timedthermostat":
                        case "ipcamera":
                        case "wait":
                        case "label":
                            break;
                        case "ColorSequencerPluginOnOff":
                            break;
                        case "":
                            break;
                        // Any other type, including a null one, becomes an EVEInfo. A failure here
                        // is logged as unsupported with its type and id and does not reach the
                        // outer catch.
                        default:
                            try
                            {
                                oComponent = new EVEInfo();
                                oComponent.name = "EVEInfo";
                                oComponent.title = usertitle;
                                oComponent.parameterID = Convert.ToInt32(UId);
                                oComponent.EVE_ID = oComponent.parameterID;
                                oComponent.parameterName = name;
                                oComponent.uid = oComponent.name + oComponent.parameterID;
                                oComponent.single = true;
                                oComponent.plugin = plugin;
                                oComponent.init(plugin);

                                componentList.Add(oComponent);
                                oComponent.subComponentOf = eveBase;
                            }
                            catch (Exception)
                            {
                                Console.WriteLine("Type not supported in logic: " + pType + " [" + UId + "]");
                            }
                            break;
                    }
                    // Keeps the raw server type on the component. It is only set when the switch
                    // finished without throwing.
                    if (oComponent != null)
                    {
                        //uso questo poichè non mi mantiene il valore del type nome componente serve per i caricamenti della memoria per sapere con che formato va ripreso.
                        oComponent.EVEManagerType = pType;
                    }
                }
                catch (Exception ex)
                {

                    // Failures log the id and type, except for the group type.
                    if (pType != "group")
                    {
                        Console.WriteLine("Skip adding parameter to logic :" + UId + " type:" + pType);
                    }
                }


                // ghost userdata messo in basso tipologie.
                try
                {
                    // customData is applied for every created component, and ghost/userdata for
                    // every type except javascript. Each value is parsed right after it is stored,
                    // and any failure here is logged without affecting the next entry.
                    if (oComponent != null)
                    {
                        if ((string)jComponent["customData"] != null)
                        {
                            oComponent.customData = (string)jComponent["customData"];
                            oComponent.parseCustomData();
                        }

                        // javascript has no branch of its own, so it arrives here as an EVEInfo
                        // from the default case, and only its customData is applied.
                        if (pType != "javascript")
                        {
                            if ((string)jComponent["ghost/userdata"] != null)
                            {
                                oComponent.userData = (string)jComponent["ghost/userdata"];
                                oComponent.parseUserData();
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.Message);
                    Console.WriteLine(ex.StackTrace);
                }
            }
            Console.WriteLine("[" + DateTime.Now.ToString() + "]" + "Creating components complete");

            Console.WriteLine("[" + DateTime.Now.ToString() + "]" + "QueryParameterReady done for all components waiting for server answer");
        }

        /// <summary>
        /// Handles every frame from the server. el.Parse sees the frame first and its errors are
        /// only logged, so the switch on parameterID still runs for the same frame. Fixed protocol
        /// ids drive startup and server metadata, and every other id is treated as a parameter
        /// value for a component.
        /// </summary>
        private void OnFrameCallback(TcpClientEve sender, IFrame iFrame)
        {
            try
            {
                el.Parse(iFrame);
            }
            catch(Exception ex)
            {
                Console.WriteLine(ex);
            };

            switch (iFrame.parameterID)
            {
                // Commands get no handling in this switch; el.Parse above is their only path.
                case (uint)ParameterID.ID_EVE_COMMAND:
                    break;
                case (int)ParameterID.ID_CHECK_PROJECT:
                    Console.WriteLine("-> MD5 arrived from :" + sender.user);
                    // Once all values have arrived, a late MD5 answer is ignored, so it can
                    // trigger neither a download nor a reload.
                    if (parametersAlreadyReceived)
                        return;

                    // This branch always uses <exe folder>/project/db.eve, which is also where a
                    // download is written. The local path of OnCompletedCallback can read a
                    // different file returned by findProjectPath.
                    string ExePath = PlugIn.exeFolder();
                    string projFolder = Path.Combine(ExePath, "project");
                    string dbPath = Path.Combine(projFolder, "db.eve");
                    // The local hash is computed for every frame of this id, even when its scope
                    // is not Response.
                    String md5_local = syvelin.Utility.GetMD5File(dbPath);
                    // Only a Response carries the remote hash; other scopes of this id go no
                    // further.
                    if (iFrame.scope == EProtocolDataFrameScope.Response)
                    {
                        String md5_remote = iFrame.GetAsString();
                        // Any difference in the hash string, including letter case, starts a
                        // download. Its successful end triggers a new MD5 query, which then finds
                        // the hashes matching.
                        if (md5_remote != md5_local)
                        {
                            Console.WriteLine("Start download project");
                            // CreateDirectory does nothing when the folder already exists. It
                            // ensures the target folder is there before the download starts.
                            Directory.CreateDirectory(projFolder);
                            eve.QueryDownloadConfiguration(dbPath, "00000000000000000000000000000000");
                        }
                        else
                        {
                            Console.WriteLine("-> MD5 is verified1");
                            // Matching hashes: the same start as the local path of
                            // OnCompletedCallback, but without building the components. That build
                            // waits for the first ID_EVE_PARAMETER_READY frame.
                            project.readProjectFromFile(dbPath);
                            eveBase.OnReady();
                            eve.QueryParametersUID();
                        }
                    }
                    break;
                case (int)ParameterID.ID_EVE_DOWNLOADCONFIGURATION:
                    // la chiamata in realtè non restituisce frames
                    Console.WriteLine("-> CmdQueryDownloadConfiguration message");
                    break;
                case (int)ParameterID.ID_EVE_PARAMETER_VALUE:
                    uint parameter = 0;
                    // A Response carries a JSON object with id and ready. For example,
                    // {"id":"42","ready":"1"} asks for the value of 42, while ready "0" drops "42"
                    // from the pending list. Frames with other scopes change nothing here.
                    if (iFrame.scope == EProtocolDataFrameScope.Response)
                    {
                        try
                        {
                            // An id that is missing or not a number ends in the catch below,
                            // through uint.Parse or ToString. The pending list is then left as it
                            // was.
                            dynamic o = JsonConvert.DeserializeObject<object>(iFrame.GetAsString());
                            string _parameter = (string)o["id"];
                            string _ready = (string)o["ready"];
                            // Only "1" counts as ready. Any other value removes the id from the
                            // pending list, and removing the last id here also fires
                            // OnComponentsDataReady.
                            if (_ready == "1")
                            {
                                parameter = uint.Parse(_parameter);
                                // The value is consumed by the default branch of this switch,
                                // keyed by the parameter id, which also clears the id from
                                // infoArrived.
                                eve.QueryParameterValue(parameter);
                            }
                            else
                            {
                                // A not-ready id is removed just like an answered one. An id that
                                // is not pending, for example one already removed, is ignored.
                                if (infoArrived.Contains(_parameter.ToString()))
                                {
                                    infoArrived.Remove(_parameter.ToString());
                                    if (infoArrived.Count == 0)
                                    {
                                        // Same completion step as in the default branch. The flag
                                        // is set before OnComponentsDataReady runs, so the early
                                        // returns elsewhere already apply while it runs.
                                        parametersAlreadyReceived = true;
                                        Console.WriteLine("-------------->All components arrived XXXX");
                                        eveBase.OnComponentsDataReady();
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            Console.WriteLine(ex.Message);
                            Console.WriteLine(ex.StackTrace);
                        }
                    }
                    else if (iFrame.scope == EProtocolDataFrameScope.Write)
                    {

                        parameter = (uint)iFrame.GetAsULong();
                    }
                    break;
                // Ignored once all values have arrived. Otherwise the project components are built
                // on the first such frame, if the local path has not already built them.
                case (int)ParameterID.ID_EVE_PARAMETER_READY:
                    if (parametersAlreadyReceived)
                        return;
                    if (!QueryParameterConfigurationFromProjectDone)
                    {
                        QueryParameterConfigurationFromProject();
                    }


                    // Each listed id is recorded as pending before it is queried. Completion is
                    // declared when the last pending id gets a Response in the default branch or is
                    // reported not ready.
                    uint[] ParamID = iFrame.GetDataAsUInt32Array();

                    // Each id is recorded as pending and then asked about with
                    // QueryParameterReady; the ID_EVE_PARAMETER_VALUE branch is the one that reads
                    // a ready flag. An empty array adds nothing and triggers nothing.
                    for (int paramIndex = 0; paramIndex < ParamID.Length; paramIndex++)
                    {
                        uint arrivedParameterId = ParamID[paramIndex];
                        string is_ready = ParamID[paramIndex].ToString();
                        infoArrived.Add(is_ready);
                        eve.QueryParameterReady(arrivedParameterId);

                    }
                    break;
                case (int)ParameterID.ID_EVE_PARAMETER_UI_CONFIGURATION:
                    // An empty payload is skipped and a malformed one is logged. No component or
                    // field is changed in this branch.
                    if (iFrame.scope == EProtocolDataFrameScope.Response)
                    {
                        string is_xmlPS_content = iFrame.GetAsString();
                        if (is_xmlPS_content != "")
                        {
                            XmlDocument xmlPS;
                            xmlPS = new XmlDocument();
                            try
                            {
                                xmlPS.LoadXml(is_xmlPS_content);
                            }
                            catch (Exception ex)
                            {
                                Console.WriteLine("CmdQueryParameterUIConfiguration :" + ex.Message);
                                Console.WriteLine(ex.Message);
                                Console.WriteLine(ex.StackTrace);
                            }
                        }
                    }
                    break;
                case (int)ParameterID.ID_EVE_PARAMETER_SETTINGS:
                    // The payload is an XML document whose root element has an id attribute and,
                    // as its first child, the settings text. A well-formed document has one root
                    // element, so a frame updates at most one component. Unknown ids are ignored.
                    if (iFrame.scope == EProtocolDataFrameScope.Response)
                    {

                        string is_xmlPCD_content = iFrame.GetAsString();
                        XmlDocument xmlPCD;
                        xmlPCD = new XmlDocument();
                        try
                        {
                            xmlPCD.LoadXml(is_xmlPCD_content);
                            string xmlData = "";
                            foreach (XmlElement RootCd in xmlPCD.ChildNodes)
                            {
                                XmlNode IDc = RootCd.Attributes["id"];

                                // A missing id attribute or a non-numeric id throws, and the catch
                                // below logs it.
                                EVEParameter component = searchComponentByParameterID(Convert.ToInt32(IDc.Value));
                                if (component != null)
                                {
                                    String pID = IDc.Value;
                                    // Reads the value of the first child, such as a text or CDATA
                                    // node. With no child, ChildNodes[0] is null and reading Value
                                    // throws into the catch.
                                    XmlNode valor = RootCd.ChildNodes[0];
                                    xmlData = valor.Value;
                                    // An empty text leaves the component's userData and parsed
                                    // state as they were.
                                    if (xmlData != "")
                                    {
                                        Console.WriteLine("User data of :" + xmlData);
                                        component.userData = xmlData;
                                        component.parseUserData();
                                    }
                                }
                            }

                        }
                        catch (Exception ex)
                        {
                            Console.WriteLine("CmdQueryParameterSettings :" + ex.Message);
                            Console.WriteLine(ex.Message);
                            Console.WriteLine(ex.StackTrace);
                        }
                    }
                    break;
                case (int)ParameterID.ID_EVE_PARAMETER_CUSTOM_DATA:
                    // Same layout as ID_EVE_PARAMETER_SETTINGS, but the text goes to customData
                    // with no empty check. An empty CDATA text therefore sets customData to "",
                    // and parseCustomData still runs.
                    if (iFrame.scope == EProtocolDataFrameScope.Response)
                    {

                        string is_xmlPCD_content = iFrame.GetAsString();
                        XmlDocument xmlPCD;
                        xmlPCD = new XmlDocument();
                        try
                        {
                            xmlPCD.LoadXml(is_xmlPCD_content);
                            string xmlData = "";
                            foreach (XmlElement RootCd in xmlPCD.ChildNodes)
                            {
                                XmlNode IDc = RootCd.Attributes["id"];
                                // Convert.ToUInt32 throws for negative or non-numeric ids, and the
                                // catch logs it.
                                uint par_id = Convert.ToUInt32(IDc.Value);
                                EVEParameter component = searchComponentByParameterID((int)par_id);

                                if (component != null)
                                {
                                    String pID = par_id.ToString();
                                    XmlNode valor = RootCd.ChildNodes[0];
                                    xmlData = valor.Value;
                                    component.customData = xmlData;
                                    component.parseCustomData();
                                }
                            }
                            xmlPCD = null;
                        }
                        catch (Exception ex)
                        {
                            Console.WriteLine("CmdQueryParameterCustomData :" + ex.Message);
                            Console.WriteLine(ex.Message);
                            Console.WriteLine(ex.StackTrace);
                        }

                    }
                    break;
                // Passes the reload request to the process-wide event bus as "Reload quit" with no
                // arguments. This class's own handler does not react to that message.
                case (int)ParameterID.ID_EVE_RELOAD:
                    GlobalEvents.publish(this, "Reload quit", null);
                    break;
                // The payload describes one parameter: the root element's name is the server type,
                // for example ParameterSwitch, and its id attribute is the parameter id. A
                // well-formed document has one root element, so each frame handles one parameter.
                case (int)ParameterID.ID_PARAMETERS_UID:
                    string sParametersList = iFrame.GetAsString();

                    XmlDocument xmlParametersList;
                    xmlParametersList = new XmlDocument();
                    try
                    {
                        xmlParametersList.LoadXml(sParametersList);
                        // allinea gli id + nuovi
                        foreach (XmlElement rootPL in xmlParametersList.ChildNodes)
                        {
                            // A missing or non-numeric id throws here. The whole frame then ends
                            // in the catch below, and no query is sent for it.
                            int parameterid = Convert.ToInt32(rootPL.Attributes["id"].Value);

                            string name = "";
                            string usertitle = "";
                            // Starts as the static EVEBase.instance and is replaced only when a
                            // branch below creates a component.
                            EVEBase component = EVEBase.instance;

                            XmlNode xmlName = rootPL.Attributes["name"];
                            XmlNode xmlUserTitle = rootPL.Attributes["usertitle"];
                            // When the name attribute is present and non-empty, both names come
                            // from attributes. usertitle is then taken as it is, and is empty if
                            // its attribute is missing, with no dot fallback.
                            if (xmlName != null && !string.IsNullOrEmpty(xmlName.Value))
                            {
                                name = xmlName.Value;
                                if (xmlUserTitle != null) usertitle = xmlUserTitle.Value;
                            }
                            else
                            {
                                // Otherwise the first child holds the name and the second the
                                // usertitle, as CDATA sections, and the last section of each wins.
                                // A missing child or a non-CDATA node throws, and the empty catch
                                // keeps whatever was read before the throw.
                                try{
                                    XmlNode xParameterInfo = rootPL.ChildNodes[0];
                                    foreach (XmlCDataSection sNAME in xParameterInfo)
                                    {
                                        name = sNAME.Value;
                                    }
                                
                                    XmlNode yUserTitle = rootPL.ChildNodes[1];
                                    foreach (XmlCDataSection sUSERTITLE in yUserTitle)
                                    {
                                        usertitle = sUSERTITLE.Value;
                                    }
                                }
                                catch(Exception e)
                                {

                                }

                                // Same dot fallback as in QueryParameterConfigurationFromProject;
                                // for example, "Floor1.Kitchen.Light" gives "Light". An empty name
                                // leaves usertitle empty.
                                if (usertitle == "")
                                {
                                    //it seems that sometimes it is not setted
                                    int humanLastIndex = name.LastIndexOf('.') + 1;
                                    string t = name.Substring(humanLastIndex);
                                    usertitle = t;
                                }
                            }

                            // Types here carry a Parameter prefix, unlike the lower-case types of
                            // the project JSON, but map to the same component classes.
                            string pType = rootPL.Name;
                            // An id already created from the project keeps its component, so the
                            // second Add cannot throw and skip the queries below.
                            if (searchComponentByParameterID(parameterid) != null)
                                pType = "";
                            // Each branch fills the fields as the project path does, reading the
                            // id attribute again for parameterID. No ParameterByte created here
                            // gets combo values, since this XML carries no values list.
                            switch (pType)
                            {
                                case "ParameterSwitch":
                                    component = new EVESwitch();
                                    component.title = usertitle;
                                    component.name = "EVESwitch";
                                    component.parameterID = Convert.ToInt32(rootPL.Attributes["id"].Value);
                                    component.parameterName = name;
                                    component.uid = component.name + component.parameterID;
                                    component.single = true;
                                    component.EVE_ID = component.parameterID;
                                    component.plugin = plugin;
                                    component.init(plugin);

                                    component.subComponentOf = eveBase;

                                    componentList.Add(component);
                                    break;
                                case "ParameterSwitchRelease":
                                    component = new EVESwitchRelease();
                                    component.name = "EVESwitchRelease";
                                    component.title = usertitle;
                                    component.parameterID = Convert.ToInt32(rootPL.Attributes["id"].Value);
                                    component.EVE_ID = component.parameterID;
                                    component.parameterName = name;
                                    component.uid = component.name + component.parameterID;
                                    component.single = true;
                                    component.plugin = plugin;
                                    component.init(plugin);
                                    component.subComponentOf = eveBase;

                                    componentList.Add(component);
                                    break;
                                case "ParameterSlider":
                                    component = new EVESlider();
                                    component.name = "EVESlider";
                                    component.title = usertitle;
                                    component.parameterID = Convert.ToInt32(rootPL.Attributes["id"].Value);
                                    component.EVE_ID = component.parameterID;
                                    component.parameterName = name;
                                    component.uid = component.name + component.parameterID;
                                    component.single = true;
                                    component.plugin = plugin;
                                    component.init(plugin);
                                    componentList.Add(component);
                                    component.subComponentOf = eveBase;
                                    break;
                                case "ParameterColor":
                                    component = new EVEColor();
                                    component.name = "EVEColor";
                                    component.title = usertitle;
                                    component.parameterID = Convert.ToInt32(rootPL.Attributes["id"].Value);
                                    component.EVE_ID = component.parameterID;
                                    component.parameterName = name;
                                    component.uid = component.name + component.parameterID;
                                    component.single = true;
                                    component.plugin = plugin;
                                    component.init(plugin);
                                    componentList.Add(component);
                                    component.subComponentOf = eveBase;
                                    break;
                                case "ParameterInfo":
                                    component = new EVEInfo();
                                    component.name = "EVEInfo";
                                    component.title = usertitle;
                                    component.parameterID = Convert.ToInt32(rootPL.Attributes["id"].Value);
                                    component.EVE_ID = component.parameterID;
                                    component.parameterName = name;
                                    component.uid = component.name + component.parameterID;
                                    component.single = true;
                                    component.plugin = plugin;
                                    component.init(plugin);
                                    componentList.Add(component);
                                    component.subComponentOf = eveBase;
                                    break;
                                case "ParameterByte":
                                    component = new EVEByte();
                                    component.name = "EVEByte";
                                    component.title = usertitle;
                                    component.parameterID = Convert.ToInt32(rootPL.Attributes["id"].Value);
                                    component.EVE_ID = component.parameterID;
                                    component.parameterName = name;
                                    component.uid = component.name + component.parameterID;
                                    component.single = true;
                                    component.plugin = plugin;
                                    component.init(plugin);
                                    componentList.Add(component);
                                    component.subComponentOf = eveBase;
                                    break;
                                case "ParameterShutter":
                                    component = new EVEShutter();
                                    component.name = "EVEShutter";
                                    component.title = usertitle;
                                    component.parameterID = Convert.ToInt32(rootPL.Attributes["id"].Value);
                                    component.EVE_ID = component.parameterID;
                                    component.parameterName = name;
                                    component.uid = component.name + component.parameterID;
                                    component.single = true;
                                    component.plugin = plugin;
                                    component.init(plugin);
                                    componentList.Add(component);
                                    component.subComponentOf = eveBase;
                                    break;
                                case "ParameterThermo":
                                    component = new EVEThermo();
                                    component.name = "EVEThermo";
                                    component.title = usertitle;
                                    component.parameterID = Convert.ToInt32(rootPL.Attributes["id"].Value);
                                    component.EVE_ID = component.parameterID;
                                    component.parameterName = name;
                                    component.uid = component.name + component.parameterID;
                                    component.single = true;
                                    component.plugin = plugin;
                                    component.init(plugin);
                                    componentList.Add(component);
                                    component.subComponentOf = eveBase;

                                    break;
                                case "ParameterThermoChronoWeek":
                                    component = new EVEThermoChronoWeek();
                                    component.name = "EVEThermoChronoWeek";
                                    component.title = usertitle;
                                    component.parameterID = Convert.ToInt32(rootPL.Attributes["id"].Value);
                                    component.EVE_ID = component.parameterID;
                                    component.parameterName = name;
                                    component.uid = component.name + component.parameterID;
                                    component.single = true;
                                    component.plugin = plugin;
                                    component.init(plugin);
                                    componentList.Add(component);
                                    component.subComponentOf = eveBase;

                                    break;
                                case "ParameterHDScene":
                                    component = new EVEHDScene();
                                    component.name = "EVEHDScene";
                                    component.title = usertitle;
                                    component.parameterID = Convert.ToInt32(rootPL.Attributes["id"].Value);
                                    component.EVE_ID = component.parameterID;
                                    component.parameterName = name;
                                    component.uid = component.name + component.parameterID;
                                    component.single = true;
                                    component.plugin = plugin;
                                    component.init(plugin);
                                    componentList.Add(component);
                                    component.subComponentOf = eveBase;
                                    break;
                                case "ParameterVRScene":
                                    component = new EVEVRScene();
                                    component.name = "EVEVRScene";
                                    component.title = usertitle;
                                    component.parameterID = Convert.ToInt32(rootPL.Attributes["id"].Value);
                                    component.EVE_ID = component.parameterID;
                                    component.parameterName = name;
                                    component.uid = component.name + component.parameterID;
                                    component.single = true;
                                    component.plugin = plugin;
                                    component.init(plugin);
                                    componentList.Add(component);
                                    component.subComponentOf = eveBase;

                                    break;
                                case "ParameterAlert":
                                    component = new EVEAlert();
                                    EVEBase.oEve = this;
                                    component.name = "EVEAlert";
                                    component.title = usertitle;
                                    component.parameterID = Convert.ToInt32(rootPL.Attributes["id"].Value);
                                    component.EVE_ID = component.parameterID;
                                    component.parameterName = name;
                                    component.uid = component.name + component.parameterID;
                                    component.single = true;
                                    component.plugin = plugin;
                                    component.init(plugin);

                                    componentList.Add(component);
                                    component.subComponentOf = eveBase;

                                    break;
                                case "ParameterTuner":
                                    component = new EVETuner();
                                    component.name = "EVETuner";
                                    component.title = usertitle;
                                    component.parameterID = Convert.ToInt32(rootPL.Attributes["id"].Value);
                                    component.EVE_ID = component.parameterID;
                                    component.parameterName = name;
                                    component.uid = component.name + component.parameterID;
                                    component.single = true;
                                    component.plugin = plugin;
                                    component.init(plugin);

                                    componentList.Add(component);
                                    component.subComponentOf = eveBase;
                                    break;
                                // Existing ids land here and create nothing, but they still get
                                // the queries below.
                                case "":
                                    break;
                                // Unknown types are logged with their element name and create
                                // nothing, but their id is still queried below.
                                default:
                                    Console.WriteLine("Non gestito: " + rootPL.Name);
                                    break;
                            }

                            // recupero i dati dei componenti appena creati
                            eve.QueryParameterCustomData((uint)parameterid);
                            // The ID_EVE_PARAMETER_SETTINGS and ID_EVE_PARAMETER_CUSTOM_DATA
                            // branches apply the answers after looking the component up by id, so
                            // the answers only take effect for ids that have a component.
                            eve.QueryParameterSettings((uint)parameterid);
                            // The id waits for its value like the ids of ID_EVE_PARAMETER_READY,
                            // so OnComponentsDataReady also fires after this list.
                            if (!parametersAlreadyReceived)
                                infoArrived.Add(parameterid.ToString());
                            // Sent even after all values have arrived. In that case the id is not
                            // recorded as pending, so its answers only update values.
                            eve.QueryParameterReady((uint)parameterid);


                        }
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine("EVE Base error: ");
                        Console.WriteLine(ex.Message);
                        Console.WriteLine(ex.StackTrace);
                    }

                    xmlParametersList = null;

                    break;
                case (int)ParameterID.ID_EVE_BROADCAST_DATA:
                    // The payload text goes to eveBase without being parsed.
                    eveBase.BroadcastDataReceived(iFrame.GetAsString());
                    break;
                case (int)ParameterID.ID_EVE_LICENSE_ID:
                    // Each of these three replies replaces the stored string, so the last answer
                    // wins.
                    string data = iFrame.GetAsString();
                    licenseID = data;
                    break;
                case (int)ParameterID.ID_EVE_SERVER_NAME:
                    string is_serverName = iFrame.GetAsString();
                    serverName = is_serverName;
                    break;
                case (int)ParameterID.ID_EVE_SERVER_VERSION:
                    string is_serverVersion = iFrame.GetAsString();
                    serverVersion = is_serverVersion;
                    break;
                default:
                    // Any other id is treated as a parameter value. The lookup may return null for
                    // ids without a component, but the pending count is still updated for them.
                    EProtocolDataFrameScope scope = iFrame.scope;
                    int frameParameterID = (int)iFrame.parameterID;
                    EVEBase frameComponent = searchComponentByParameterID(frameParameterID);

                    // Only a Response counts as an answer to a pending id. This check runs before
                    // the value is handed to the component below. So when OnComponentsDataReady
                    // fires, the component owning the last pending id has not yet received this
                    // value.
                    if (scope == EProtocolDataFrameScope.Response)
                    {
                        // Ids are compared as decimal strings, the same form stored by the
                        // ID_EVE_PARAMETER_READY and ID_PARAMETERS_UID branches.
                        if (infoArrived.Contains(frameParameterID.ToString()))
                        {
                            infoArrived.Remove(frameParameterID.ToString());
                            if (infoArrived.Count == 0)
                            {
                                try
                                {
                                    // The flag is set before the call. Even if
                                    // OnComponentsDataReady throws, startup is treated as done and
                                    // the early returns apply.
                                    parametersAlreadyReceived = true;
                                    Console.WriteLine("-------------->All components arrived XXXX");

                                    eveBase.OnComponentsDataReady();
                                    Console.WriteLine("OnComponentsDataReady done starting plugins");
                                }
                                catch (Exception ex)
                                {
                                    Console.WriteLine(ex.Message);
                                    Console.WriteLine(ex.StackTrace);
                                }
                            }
                        }
                    }
                    // Maps the frame scope to a change type: Write to write, Physical to physical
                    // and Response to read. Any other scope, and any frame without a component, is
                    // dropped.
                    switch (scope)
                    {
                        case EProtocolDataFrameScope.Write:
                        case EProtocolDataFrameScope.Response:
                        case EProtocolDataFrameScope.Physical:
                            if (frameComponent != null)
                            {
                                if (scope == EProtocolDataFrameScope.Write)
                                    frameComponent.busChangeValue(iFrame, Component.eChangeType.write);
                                if (scope == EProtocolDataFrameScope.Physical)
                                    frameComponent.busChangeValue(iFrame, Component.eChangeType.physical);
                                if (scope == EProtocolDataFrameScope.Response)
                                    frameComponent.busChangeValue(iFrame, Component.eChangeType.read);
                            }
                            break;
                    }


                    break;
            }

        }
    }
}
