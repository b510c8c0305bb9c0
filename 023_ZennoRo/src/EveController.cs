/*
 * Drives a Z-Wave controller on a serial port through the ZWave basic application library.
 * BeginConfiguration loads the command class XML, opens and queries the controller, and starts a
 * background thread that drains a command queue. Once the controller is open, registered
 * responders answer incoming Get requests, and every received frame goes through LogCommand, which
 * unwraps multi channel and CRC-16 encapsulations and raises NodeUpdated. Outgoing frames go
 * through SendCommand and SendData, and can be secured by a SecurityManager that
 * InitSecurityManager adds and SetupSecurityManagerInfo configures from ConfigurationItem.
 * Inclusion and exclusion run on their own threads and report through NodeIncluded and
 * NodeExcluded. All of these paths share myController, so OpenController must succeed first; the
 * queue exit flag and queue worker are static and shared by every instance.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Text;
using System.Threading;
using System.Linq;
using Newtonsoft.Json;
using ZWave;
using ZWave.BasicApplication;
using ZWave.BasicApplication.CommandClasses;
using ZWave.BasicApplication.Devices;
using ZWave.BasicApplication.Enums;
using ZWave.BasicApplication.Operations;
using ZWave.BasicApplication.Security;
using ZWave.BasicApplication.Tasks;
using ZWave.BasicApplication.TransportService;
using ZWave.Configuration;
using ZWave.CommandClasses;
using ZWave.Devices;
using ZWave.Enums;
using ZWave.Layers;
using ZWave.Layers.Application;
using ZWave.Layers.Session;
using ZWave.Layers.Transport;
using ZWave.Xml.Application;

using Utils;
using Utils.UI;
using Utils.UI.Bind;

using ZWaveController.Models;
using ZWaveController.ViewModels;
using ZWaveController.Workers;

using System.Diagnostics;
using static ZWave.CommandClasses.COMMAND_CLASS_MULTI_CHANNEL_V4;
using ThreadState = System.Threading.ThreadState;

namespace ZennoRo
{
    /// <summary>
    /// Holds a single controller connection in myController, and most public members dereference
    /// it. BeginConfiguration, or at least OpenController, must therefore succeed before anything
    /// else is called, and InitSecurityManager must run before any path that touches
    /// SecurityManager.
    /// </summary>
    public class EveController
    {
        /// <summary>
        /// Queue entry that pairs a destination node id with raw command bytes.
        /// ZWaveQueuedCommands.DoWork passes both unchanged to the two-argument SendCommand, which
        /// uses the default frame size and no substitution flags.
        /// </summary>
        private struct zwave_command
        {
            public byte nodeId;
            public byte[] data;
        }

        /// <summary>
        /// Payload of NodeUpdated as LogCommand fills it: the source node, the frame after any
        /// multi channel or CRC-16 unwrapping, and the direction. sourceEndpoint is set only in the
        /// default branch, so it stays 0 for manufacturer specific frames.
        /// </summary>
        public class UpdateArgs : EventArgs
        {
            public byte SrcNode { get; set; }
            public byte[] Data { get; set; }
            public bool IsIncome { get; set; }

            public byte sourceEndpoint { get; set; }
        }

        /// <summary>
        /// Carries the library ActionResult to NodeIncluded and NodeExcluded handlers. The event
        /// fires on failure as well as success, so handlers must check the result's state rather
        /// than treat the event itself as success.
        /// </summary>
        public class NodeArgs : EventArgs
        {
            public ActionResult result { get; set; }
        }



        /// <summary>
        /// NodeUpdated is raised from LogCommand on whatever thread called it, either the
        /// ListenData callback or the security manager's receive callback. Slow handlers therefore
        /// hold up that delivery path.
        /// </summary>
        public event EventHandler<UpdateArgs> NodeUpdated;
        /// <summary>
        /// NodeIncluded is raised on the AddNode worker thread and NodeExcluded on the RemoveNode
        /// worker thread. Each fires once per attempt, whatever the outcome.
        /// </summary>
        public event EventHandler<NodeArgs> NodeIncluded;
        public event EventHandler<NodeArgs> NodeExcluded;
        public event EventHandler<NodeArgs> CommandSent;
        public event EventHandler<string> SerialPortError;

        /// <summary>
        /// Receives the schemes a joining node requests during S2 key exchange and returns the
        /// schemes to grant. It is called from the KEXSetConfirmCallback that
        /// ApplyS2SenderSideCallbacks installs, and that callback uses its return value unchanged
        /// as the granted list.
        /// </summary>
        public delegate List<SecuritySchemes> SecurityKexDelegate(IEnumerable<SecuritySchemes> security);
        /// <summary>
        /// Returns the text the user typed for the DSK PIN. The DSKNeededCallback parses it as an
        /// integer and sends its two low-order bytes.
        /// </summary>
        public delegate string SecurityPinDelegate();
        public delegate void TestDelegate(string pin);

        public SecurityKexDelegate securityKexDelegate;
        public SecurityPinDelegate securityPinDelegate;

        static public int ZWAVEPLUS_WAKE_UP_INTERVAL = 5;

        /// <summary>
        /// Pause after an add or remove operation completes and before the worker reports its
        /// result. It is passed to Thread.Sleep, so the unit is milliseconds.
        /// </summary>
        private const int WAIT_AFTER_ADD_REMOVE_NODE_TIMEOUT = 300;

        /// <summary>
        /// Command classes that InitSecurityManager registers as secure through
        /// SetCommandClassesSecure. Callers read them through the read-only SECURED_COMMAND_CLASSES
        /// wrapper.
        /// </summary>
        byte[] _securedCommandClasses = new byte[] { 
                (byte)CommandClass.VERSION,
                (byte)CommandClass.POWERLEVEL,
                0x59, // ASSOCIATION_GRP_INFO
                (byte)CommandClass.ASSOCIATION,
                (byte)CommandClass.SUPERVISION,};

        /// <summary>
        /// Counterpart list that InitSecurityManager hands to SetCommandClassesSecureVirtual,
        /// exposed through SECURED_COMMAND_CLASSES_VIRTUAL.
        /// </summary>
        byte[] _securedCommandClassesVirtual = new byte[]
        {
            (byte)CommandClass.BASIC,
            (byte)CommandClass.VERSION,
            (byte)CommandClass.MANUFACTURER_SPECIFIC
        };

        /// <summary>
        /// Set by OpenController, which replaces it with a bridge controller wrapper when the
        /// version result reports a bridge library.
        /// </summary>
        private Controller _myController;

        private ZWaveController.Models.BasicControllerModel basicControllerModel;

        byte[] _controllerSupportedCC = null;

        /// <summary>
        /// Created on first read by the ConfigurationItem getter, so callers never see null.
        /// OpenController reloads it using the network home id and the controller node id.
        /// </summary>
        private ConfigurationItem _configurationItem;
        string _commandClassesXmlFilePath;
        private ZWaveDefinition _zwaveDefinition;

        /// <summary>
        /// Optional. It must be assigned before OpenController runs, because StartNodesListener
        /// registers the wake-up responder only when it is non-null. StartListener checks it on
        /// every frame.
        /// </summary>
        private WakeUpNodesWorker _wakeUpNodesWorker;

        /// <summary>
        /// Assigned only by InitSecurityManager. AddNode, BusySmartStartCallback,
        /// SetupSecurityManagerInfo and the S2 callback helpers dereference it, so they need that
        /// call to have run first.
        /// </summary>
        public ZWave.BasicApplication.SecurityManager SecurityManager;
        /// <summary>
        /// SupervisionManager and TransportServiceManager are assigned in InitSubstituteManagers
        /// while OpenController runs, after the controller has passed every init step.
        /// </summary>
        public ZWave.BasicApplication.SupervisionManager SupervisionManager;
        public ZWave.BasicApplication.TransportService.TransportServiceManager TransportServiceManager;

        /// <summary>
        /// Tokens for long-lived library operations started by this class. Keeping them makes
        /// cancellation possible, as StopListener does with _listenDataToken and the Smart Start
        /// helpers do with _smartStartSupportToken.
        /// </summary>
        private ActionToken _controllerUpdateActionToken;
        private ActionToken _smartStartSupportToken;
        private ActionToken _listenDataToken;
        private ActionToken _versionCCGetResponseToken;
        private ActionToken _versionGetResponseToken;
        private ActionToken _basicSupportToken;
        private ActionToken _powerLevelSupportToken;
        private ActionToken _manufacturerResponseToken;
        private ActionToken _wakeUpResponseToken;
        private ActionToken _deviceResetLocallyResponseToken;
        private ActionToken _configurationNameGetResponseToken;
        private ActionToken _configurationPropertiesGetResponseToken;
        private ActionToken _configurationInfoGetResponseToken;
        private ActionToken _configurationGetResponseToken;
        private ActionToken _removeFailedToken;
        private ActionToken _ZWavePlusInfoGetResponseToken;

        private ActionToken _associationSupportToken;
        private ActionToken _associationGroupInfoSupportToken;

        private ActionToken _wakeupNoMoreToken = null;

        private string comPort;
        private bool isVerbose;
        private bool isOnStartup;
        private bool isOnAddNode;

        #region getters and setters
        /// <summary>
        /// Array.AsReadOnly wraps the field without copying it, so the wrapper reflects the array's
        /// contents and callers cannot change them through it.
        /// </summary>
        public ReadOnlyCollection<byte> SECURED_COMMAND_CLASSES
        {
            get
            {
                return Array.AsReadOnly<byte>(_securedCommandClasses);
            }
        }

        public ReadOnlyCollection<byte> SECURED_COMMAND_CLASSES_VIRTUAL
        {
            get
            {
                return Array.AsReadOnly<byte>(_securedCommandClassesVirtual);
            }
        }

        /// <summary>
        /// Swapped for a bridge controller inside OpenController. Code that captured the earlier
        /// reference keeps the pre-bridge object.
        /// </summary>
        public Controller myController
        {
            get
            {
                return _myController;
            }
            set
            {
                _myController = value;
            }

        }
        /// <summary>
        /// Rebuilt by every OpenController call as a new session, frame and serial transport stack.
        /// Both CreateController and CreateBridgeController are called on it.
        /// </summary>
        public BasicApplicationLayer basicApplicationLayer { get; set; }
        /// <summary>
        /// Filled by BeginConfiguration from the generic devices of the loaded XML definition, one
        /// entry per device.
        /// </summary>
        public List<GenericDeviceTypeColorItem> GenericDeviceTypeColorItems { get; set; }
        /// <summary>
        /// False while no controller exists. For a bridge, OpenController copies Library from the
        /// version result onto the new bridge object, which is what makes this true.
        /// </summary>
        public bool IsBridgeControllerLibrary
        {
            get
            {
                return myController != null && myController.Library == ZWave.Enums.Libraries.BridgeController;
            }
        }

        /// <summary>
        /// The lazy creation means ConfigurationItem.Load in OpenController and the security setup
        /// always have an object to work on.
        /// </summary>
        public ConfigurationItem ConfigurationItem
        {
            get
            {
                if (_configurationItem == null)
                {
                    _configurationItem = new ConfigurationItem();
                }
                return _configurationItem;
            }
            set
            {
                _configurationItem = value;
            }
        }

        public string CommandClassesXmlFilePath
        {
            get
            {
                return _commandClassesXmlFilePath;
            }
            set
            {
                _commandClassesXmlFilePath = value;
            }
        }

        public ZWaveDefinition ZWaveDefinition
        {
            get
            {
                return _zwaveDefinition;
            }
            set
            {
                _zwaveDefinition = value;
            }
        }

        public IControllerModel ControllerModel
        {
            get
            {
                return this.basicControllerModel;
            }
        }

        /// <summary>
        /// Default transmit options: request an acknowledgement, with auto routing and explore
        /// frames. SendCommand, the responders, the support tasks and the transport service manager
        /// use them.
        /// </summary>
        private TransmitOptions _txOptions = TransmitOptions.TransmitOptionAck | TransmitOptions.TransmitOptionAutoRoute | TransmitOptions.TransmitOptionExplore;
        public TransmitOptions TxOptions
        {
            get
            {
                return _txOptions;
            }
            set
            {
                _txOptions = value;
            }
        }

        /// <summary>
        /// Second options set passed next to TxOptions to the responders and support tasks; it
        /// defaults to explore only.
        /// </summary>
        private TransmitOptions2 _txOptions2 = TransmitOptions2.TransmitOptions2Explore;
        public TransmitOptions2 TxOptions2
        {
            get
            {
                return _txOptions2;
            }
            set
            {
                _txOptions2 = value;
            }
        }

        public WakeupIntervalSetChecker WakeupIntervalSets { get; private set; }

        public WakeUpNodesWorker WakeUpNodesWorker
        {
            get
            {
                return _wakeUpNodesWorker;
            }
            set
            {
                _wakeUpNodesWorker = value;
            }
        }

        public string ComPort { get => comPort; set => comPort = value; }
        public bool IsVerbose { get => isVerbose; set => isVerbose = value; }
        public bool IsOnStartup { get => isOnStartup; set => isOnStartup = value; }
        public bool IsOnAddNode { get => isOnAddNode; set => isOnAddNode = value; }
        public List<byte> StartupQueue { get; set; }
        #endregion

        #region threads definition
        /// <summary>
        /// Worker threads for inclusion and exclusion. A Thread can be started only once, so
        /// IncludeNode and ExcludeNode create a fresh one after the previous one has stopped.
        /// </summary>
        Thread tAddNode { get; set; }
        Thread tRemoveNode { get; set; }
        #endregion

        #region commands
        #region constructor and destructor
        /// <summary>
        /// Only stores the settings, creates an empty startup queue and builds the unstarted worker
        /// threads; no serial port is opened until BeginConfiguration. An empty COM string is
        /// reported on the console but is still stored and used later.
        /// </summary>
        public EveController(string COM, SecurityKexDelegate sKex, SecurityPinDelegate sPin, bool Verbose = true)
        {
            securityKexDelegate = sKex;
            securityPinDelegate = sPin;
            StartupQueue = new List<byte>();

            if (COM == string.Empty)
            {
                Console.WriteLine("[" + DateTime.Now.ToString() + "][CONSTRUCTOR] COM value is EMPTY. Press enter to exit");
            }

            ComPort = COM;
            IsVerbose = Verbose;

            // Both threads are created unstarted. RemoveNode receives the node id as the Start
            // argument, while AddNode takes none.
            tAddNode = new Thread(AddNode);
            tRemoveNode = new Thread(RemoveNode);

            Console.WriteLine("[" + DateTime.Now.ToString() + "][CONSTRUCTOR] Verbose is " + (IsVerbose ? "enabled" : "disabled"));
        }
        #endregion

        /// <summary>
        /// Writes one console line prefixed with the timestamp and the name of the method that
        /// called Print.
        /// </summary>
        void Print(string message, int criticLevel = 0)
        {
            StackTrace st = new StackTrace();
            // Frame 0 is Print itself and frame 1 is its direct caller, so each message is tagged
            // with the method that logged it.
            Console.WriteLine($"[{DateTime.Now.ToString()}][{st.GetFrame(1).GetMethod().Name}][LOG] {message}");
        }
        private ISubscribeCollectionFactory scf { get; set; }
        private IDispatch d { get; set; }
        /// <summary>
        /// Entry point. It loads zwave/ZWave_custom_cmd_classes.xml from the application base
        /// directory, builds colour items, opens the controller on ComPort and starts the queue
        /// thread. Any exception from the XML load returns Disconnected before the port is touched.
        /// A failed open still starts the queue thread and returns the failing status.
        /// </summary>
        public ZWave.Enums.CommunicationStatuses BeginConfiguration()
        {
            IsOnStartup = true;
            CommandClassesXmlFilePath = Path.Combine((AppDomain.CurrentDomain.BaseDirectory), Path.Combine("zwave", "ZWave_custom_cmd_classes.xml"));
            try
            {
                LoadZWaveDefinition(CommandClassesXmlFilePath);
            }
            catch (Exception)
            {
                Console.WriteLine("ZWave command class xml file definition missing");
                return ZWave.Enums.CommunicationStatuses.Disconnected;
            }

            GenericDeviceTypeColorItems = new List<GenericDeviceTypeColorItem>();
            if (GenericDeviceTypeColorItems.Count == 0)
            {
                if (ZWaveDefinition != null && ZWaveDefinition.GenericDevices != null)
                {
                    foreach (GenericDevice gd in ZWaveDefinition.GenericDevices)
                    {
                        // Each generic device gets one entry holding its key id and text, with
                        // uint.MaxValue as the colour value.
                        GenericDeviceTypeColorItems.Add(new GenericDeviceTypeColorItem(gd.KeyId, gd.Text, uint.MaxValue));
                    }
                }
            }

            ZWave.Enums.CommunicationStatuses commStatus = OpenController(ComPort);

            if (commStatus == ZWave.Enums.CommunicationStatuses.Done)
            {
                Print("CommunicationStatus with controller OK, now retrieving nodes info");
                Print("Waiting...");
            }
            else
            {
                Print("Controller not initialized");
            }

            ZWaveQueuedCommands dispatcher = new ZWaveQueuedCommands();
            // DoWork reads only the static eCon, so it has to be set before the thread starts. A
            // second EveController would redirect the same static to itself.
            ZWaveQueuedCommands.eCon = this;
            // Clears the static exit flag so a new loop can run after an earlier StopListener has
            // set it.
            ZWaveQueuedCommands_exit = false;
            Thread dispatcherQueueThread = new Thread(ZWaveQueuedCommands.DoWork);
            // Marked as a background thread so it does not keep the process alive on exit.
            dispatcherQueueThread.IsBackground = true;
            dispatcherQueueThread.Start();

            return commStatus;
        }

        /// <summary>
        /// Adds CRC-16, supervision and transport service substitute managers to the session
        /// client. The supervision and transport managers ask the callbacks below, per node,
        /// whether to wrap outgoing data.
        /// </summary>
        private void InitSubstituteManagers(Controller controller)
        {
            Crc16EncapManager crc16EncapManger = new Crc16EncapManager();
            controller.SessionClient.AddSubstituteManager(crc16EncapManger);

            SupervisionManager supervisionManager = new SupervisionManager(SupervisionManagerSendDataSubstitutionCallback);
            controller.SessionClient.AddSubstituteManager(supervisionManager);
            this.SupervisionManager = supervisionManager;

            // TxOptions is an enum read by value at this point, so later changes to TxOptions do
            // not reach the transport service manager.
            TransportServiceManagerInfo transportServiceManagerInfo = new TransportServiceManagerInfo(39, TxOptions, TransportServiceManagerSendDataSubstitutionCallback);
            TransportServiceManager transportServiceManager = new TransportServiceManager(transportServiceManagerInfo);
            controller.SessionClient.AddSubstituteManager(transportServiceManager);
            this.TransportServiceManager = transportServiceManager;
        }

        #region supervision callback
        /// <summary>
        /// Lets supervision wrap data only for single-node ids 1 to 254 that the network lists as
        /// supporting SUPERVISION. Example: node 5 with SUPERVISION gives true; id 0 or 0xFF always
        /// gives false.
        /// </summary>
        bool SupervisionManagerSendDataSubstitutionCallback(byte nodeId)
        {
            bool result = false;
            if (nodeId > 0x00 && nodeId < 0xFF)
            {
                if (myController.Network.IsSupported(nodeId, (byte)CommandClass.SUPERVISION))
                {
                    result = true;
                }
            }
            return result;
        }
        #endregion
        #region transport service callback
        /// <summary>
        /// Same rule as the supervision callback, applied to TRANSPORT_SERVICE support: only ids
        /// from 1 to 254, and only if the network lists the class for that node.
        /// </summary>
        bool TransportServiceManagerSendDataSubstitutionCallback(byte nodeId)
        {
            bool result = false;
            if (nodeId > 0x00 && nodeId < 0xFF)
            {
                if (myController.Network.IsSupported(nodeId, (byte)CommandClass.TRANSPORT_SERVICE))
                {
                    result = true;
                }
            }
            return result;
        }

        #endregion

        #endregion

        #region Command classes

        #region start and stop
        #region startup
        /// <summary>
        /// Reads a ZWaveNode from a JSON file. If the file is missing, it writes placeholder text
        /// to that path and returns null. The placeholder is not JSON, so reading the unedited file
        /// later fails inside JsonConvert.
        /// </summary>
        public ZWaveNode getNodeFromJsonPath(string path)
        {
            ZWaveNode node = null;
            if (!File.Exists(path))
            {
                this.Print("File [" + path + "] doesnt exist. Can't load node");
                var value = "Insert your json here" + Environment.NewLine;
                File.WriteAllText(path, value, Encoding.UTF8);
                this.Print("File [" + path + "] created, now insert the node specific inside it");
            }
            else
            {
                var value = File.ReadAllText(path);
                // An existing file with empty content deserializes to null instead of throwing.
                node = JsonConvert.DeserializeObject<ZWaveNode>(value);
            }
            return node;
        }
        #endregion

        #region reset
        /// <summary>
        /// Reset all devices ,delete all info about related to this controller
        /// </summary>
        public CommandExecutionResult SetDefault()
        {
            // Smart Start listening is paused around the reset and restarted afterwards, but only
            // on serial API version 8 or higher. The reset result is mapped through ReportAction.
            string messTitle = "Reset Controller";

            string messContent = "The controller is being reset. Please wait.";
            StopSmartListener();
            ActionResult result = myController.SetDefault();

            StartSmartListener();

            return ReportAction(messTitle, result);
        }
        #endregion

        #region prints

        /// <summary>
        /// Lists the ids in the controller's IncludedNodes collection, one console line each.
        /// </summary>
        public void PrintControllerNodesId()
        {
            Print($"Controller include the following nodes:");
            foreach (byte i in myController.IncludedNodes)
            {
                Print($"Node id: {i}");
            }
        }
        #endregion


        /// <summary>
        /// Sends BASIC_SET inside a multi channel command encapsulation addressed to the given
        /// endpoint, using 0xFF for on and 0x00 for off. Endpoint 0 still gets the encapsulation.
        /// The result of SendCommand is not returned.
        /// </summary>
        public void SendBasicSet(byte node, bool onOff, byte endpoint = 0)
        {
            Print($"Sending BasicSet with value = {onOff} ({(onOff ? "0xFF" : "0x00")})");
            byte command = 0;
            if (onOff) command = 0xFF; else command = 0x00;
            ActionToken token;

            // Header bytes are MULTI_CHANNEL, 0x0D (the command byte LogCommand unwraps as an
            // encapsulation), source endpoint 0, then the destination endpoint. Example: endpoint
            // 2 with true gives [MULTI_CHANNEL, 0x0D, 0, 2] followed by the BASIC_SET bytes
            // carrying 0xFF.
            byte[] multiChanBytes = new byte[] { (byte)CommandClass.MULTI_CHANNEL, (byte)0x0D, 0, endpoint };
            byte[] basicSetCommand = new COMMAND_CLASS_BASIC.BASIC_SET() { value = command };

            List<byte> multiChanList = new List<byte>(multiChanBytes);
            List<byte> basicSetList = new List<byte>(basicSetCommand);
            multiChanList.AddRange(basicSetList);
            byte[] multi_data = multiChanList.ToArray();

            // 29 is the maximum bytes per frame handed to the substitute settings, the same value
            // the two-argument SendCommand uses.
            this.SendCommand(node, multi_data, 29, SubstituteFlags.None, out token);
        }

        /// <summary>
        /// Maps a percentage or a preset code to a BASIC_SET value, sent without multi channel
        /// encapsulation. Codes -1 to -4 pick fixed values 0x10 to 0x40 and are logged as 25 to 100
        /// percent. Any other input is clamped (above 100 becomes 100, below -4 becomes 0) and
        /// scaled into 0x10 to 0x40.
        /// </summary>
        public void SendBasicSet(byte node, int percentual)
        {
            byte basicValue;
            switch (percentual)
            {
                case (-1): basicValue = (byte)0x10; percentual = 25; break;
                case (-2): basicValue = (byte)0x20; percentual = 50; break;
                case (-3): basicValue = (byte)0x30; percentual = 75; break;
                case (-4): basicValue = (byte)0x40; percentual = 100; break;

                default:
                    {
                        if (percentual > 100)
                        {
                            if (IsVerbose) this.Print("Value inserted is major of 100. Set value to 100", 1);
                            percentual = 100;
                        }
                        else if (percentual < -4)
                        {
                            this.Print("Value inserted is minor of -4. Set value to 0", 1);
                            percentual = 0;
                        }
                        // Integer arithmetic. Example: 50 gives 50*48/100 = 24, plus 16 = 40
                        // (0x28); 100 gives 64 (0x40); 0 gives 16 (0x10).
                        basicValue = (byte)((percentual * 0x30 / 100) + 0x10);
                        this.Print($"Value mapped = {basicValue}");
                        break;
                    }
            }
            this.Print($"Sending BasicSet with value = {percentual}%");
            this.Print($"Value mapped = {basicValue}");

            ActionToken token;
            this.SendCommand(node, new COMMAND_CLASS_BASIC.BASIC_SET() { value = basicValue }, 29, SubstituteFlags.None, out token);
        }


        #region controller functions
        /// <summary>
        /// Builds the layer stack and connects on the port, then runs the init steps: version, PRK,
        /// bridge upgrade, init data, capabilities and, for controller libraries, controller
        /// capabilities, memory id, NVR hardware byte, stored settings, SUC id and the controller's
        /// own protocol info. If any required step fails, OnDeviceInitFailed disconnects and
        /// returns Disconnected. On success it adds the substitute managers, starts the responders
        /// and listener, and subscribes to controller updates.
        /// </summary>
        public ZWave.Enums.CommunicationStatuses OpenController(string port)
        {
            bool isShowErrorMessage = true;
            bool isSecurityInit = false;

            CommunicationStatuses status = ZWave.Enums.CommunicationStatuses.Disconnected;

            basicApplicationLayer = new BasicApplicationLayer(
                new SessionLayer(),
                new BasicFrameLayer(),
                new SerialPortTransportLayer());

            myController = basicApplicationLayer.CreateController();
            SerialPortDataSource dataSource = new SerialPortDataSource(port);
            status = myController.Connect(dataSource);

            if (status != CommunicationStatuses.Done)
            {
                return OnDeviceInitFailed(myController, isShowErrorMessage);
            }


            VersionResult resultVersion = myController.GetVersion();
            if (!resultVersion)
            {
                // The loop body runs once, so the version request gets one retry after a
                // one-second pause. A controller that answers neither attempt is treated as not
                // found.
                for (int i = 0; i < 1; i++)
                {
                    Thread.Sleep(1000);
                    resultVersion = myController.GetVersion();
                    if (resultVersion)
                    {
                        break;
                    }
                }
            }
            if (!resultVersion)
            {
                return OnDeviceInitFailed(myController, isShowErrorMessage);
            }

            // Reads the controller's PRK early; InitSecurityManager later copies a non-null PRK
            // into the S2 secret key.
            myController.GetPRK();

            // A bridge library needs the bridge controller wrapper. Library and Version are copied
            // from the version result onto the new object explicitly.
            if (resultVersion.Library == Libraries.BridgeController)
            {
                myController = basicApplicationLayer.CreateBridgeController(myController);
                myController.Library = resultVersion.Library;
                myController.Version = resultVersion.Version;
            }

            SerialApiGetInitDataResult resultInitData = myController.SerialApiGetInitData();
            if (!resultInitData)
            {
                return OnDeviceInitFailed(myController, isShowErrorMessage);
            }
            
            SerialApiGetCapabilitiesResult resultCaps = myController.SerialApiGetCapabilities();
            if (!resultCaps)
            {
                return OnDeviceInitFailed(myController, isShowErrorMessage);
            }


            // Only static, plain and bridge controller libraries continue past this point; any
            // other library is closed as a failed device.
            if (myController.Library == Libraries.StaticController ||
                myController.Library == Libraries.Controller ||
                myController.Library == Libraries.BridgeController
                )
            {
                GetControllerCapabilitiesResult result = myController.GetControllerCapabilities();
                if (!result)
                {
                    return OnDeviceInitFailed(myController, isShowErrorMessage);
                }

                MemoryGetIdResult resultMemory = myController.MemoryGetId();
                if (!resultMemory)
                {
                    return OnDeviceInitFailed(myController, isShowErrorMessage);
                }

                // Reads one NVR byte at the given offset into HardwareVersion, which the
                // VERSION_REPORT responder returns later. A failed read leaves the value unchanged
                // and does not fail the open.
                NVRGetValueResult nvrResult = myController.NVRGetValue(112, 1);
                if (nvrResult)
                {
                    myController.HardwareVersion = nvrResult.NVRValue[0];
                }

                // Settings are keyed by this network's home id and the controller's node id, so
                // each network keeps its own security settings.
                ConfigurationItem.Load(myController.HomeId, myController.Id);

                myController.GetSucNodeId();

                bool isNodeSecureS0 = false;
                bool isNodeSecureS2 = false;

                bool isNodeDeleted = false;

                if (ConfigurationItem != null)
                {
                    if (isNodeDeleted)
                    {
                        ConfigurationItem.SecuritySettings.IsPaused = false;
                    }

                    // The controller's own protocol info fills Basic, Generic, Capability,
                    // Security and Specific. An incomplete request fails the whole open.
                    GetNodeProtocolInfoResult resultProtocolInfo = myController.GetProtocolInfo(myController.Id, false);
                    if (resultProtocolInfo.IsStateCompleted)
                    {
                        myController.Basic = resultProtocolInfo.Basic;
                        myController.Generic = resultProtocolInfo.Generic;
                        myController.Capability = resultProtocolInfo.Capability;
                        myController.Security = resultProtocolInfo.Security;
                        myController.Specific = resultProtocolInfo.Specific;
                    }
                    else
                    {
                        return OnDeviceInitFailed(myController, isShowErrorMessage);
                    }
                }

                InitNodes();

                // Only CRC-16, supervision and transport service managers are added here. The
                // security manager needs a separate InitSecurityManager call after this method
                // returns.
                InitSubstituteManagers(myController);

                // Copies the enabled S0 and S2 classes from the loaded settings onto the network
                // before any listener is registered.
                myController.Network.IsEnabledS0 = ConfigurationItem.SecuritySettings.IsEnabledS0;
                myController.Network.IsEnabledS2_UNAUTHENTICATED = ConfigurationItem.SecuritySettings.IsEnabledS2_UNAUTHENTICATED;
                myController.Network.IsEnabledS2_AUTHENTICATED = ConfigurationItem.SecuritySettings.IsEnabledS2_AUTHENTICATED;
                myController.Network.IsEnabledS2_ACCESS = ConfigurationItem.SecuritySettings.IsEnabledS2_ACCESS;

                if (isNodeDeleted)
                {
                    myController.Network.Reset();
                }


                if (isSecurityInit)
                {
                    //  Not previously secure
                    if (!isNodeSecureS0)
                    {
                        myController.Network.ClearNodeSecureS0();
                    }
                    //  Not previously secure
                    if (!isNodeSecureS2)
                    {
                        myController.Network.ClearNodeSecureS2();
                    }
                }

                // Responders and the frame listener are registered only after the network and
                // settings are in place, so their callbacks can read them.
                StartNodesListener();
                StartListener();

                if (IsVerbose)
                {
                    Print($"Controller Home Id: {BitConverter.ToString(myController.HomeId).Replace("-", " ")}");
                    Print($"Controller Node Id: {myController.Id }");
                }

                // Controller update frames, such as node info during adding and SUC changes, are
                // delivered to ControllerUpdateCallback.
                _controllerUpdateActionToken = myController.HandleControllerUpdate(ControllerUpdateCallback);
            }
            else
            {
                return OnDeviceInitFailed(myController, isShowErrorMessage);
            }

            return status;
        }
        #endregion
        #region node functions

        /// <summary>
        /// Only makes sure the file exists, writing the placeholder if it is missing. It neither
        /// reads nor returns a node.
        /// </summary>
        public void getNode(string path)
        {
            if (!File.Exists(path))
            {
                this.Print("File [" + path + "] doesnt exist. Can't load node");
                var value = "Insert your json here" + Environment.NewLine;
                File.WriteAllText(path, value, Encoding.UTF8);
                this.Print("File [" + path + "] created, now insert the node specific inside it");
            }
        }
        #region NODE functions
        /// <summary>
        /// Decodes one application frame, prints it when verbose and routes it. Multi channel and
        /// CRC-16 encapsulations are unwrapped and fed back in recursively; every other class
        /// raises NodeUpdated. Frames from node 0, or with null or empty data, are dropped before
        /// any output or event.
        /// </summary>
        public void LogCommand(byte srcNodeId, byte srcEndPoint, byte[] data, SecuritySchemes scheme, bool isIncome)
        {
            if(IsVerbose) this.Print("Source node: "+ srcNodeId.ToString());
            if (srcNodeId <= 0 || data == null || data.Length == 0)
            {
                return;
            }
            bool isManufSpecificReport = false;
            UpdateArgs args = new UpdateArgs();
            EventHandler<UpdateArgs> handler = NodeUpdated;

            string otherData = string.Empty;
            string data2 = string.Empty;

            string nodesInfo = string.Empty;
            string text = string.Empty;


            // A zero first byte is logged as NOP with the whole frame in hex. It skips XML parsing
            // but still reaches the switch and raises NodeUpdated through the default branch.
            if (data[0] == 0x00)
            {
                nodesInfo = "NOP";
                otherData = @" + " + Tools.GetHex(data.ToArray());
            }
            else
            {
                CommandClassValue[] commandClassValue;

                // Parses against the loaded ZWaveDefinition, so this requires BeginConfiguration's
                // XML load to have succeeded.
                ZWaveDefinition.ParseApplicationObject(data, out commandClassValue);

                // The hex tail leaves out the class and command bytes, so a two-byte frame prints
                // no tail.
                if (data.Length > 2)
                {
                    otherData = @" + " + Tools.GetHex(data.Skip(2).ToArray());
                }
                if (commandClassValue.Length != 0)
                {
                    Command command = commandClassValue[0].CommandValue.CommandDefinition;
                    if (command.Parent != null && command.Name != null)
                    {
                        nodesInfo = command.Parent.Name;

                        data2 = string.Format("{0}({1:X2} {2:X2})",
                                                    command.Name,
                                                    command.Parent.KeyId,
                                                    command.KeyId);

                        if (data2.Equals("MANUFACTURER_SPECIFIC_REPORT(72 05)"))
                        {
                            isManufSpecificReport = true;
                        }
                    }
                    else
                    {
                        if (data.Length > 1)
                        {
                            data2 = "command class : 0x" + Tools.GetHex(data.Take(1).ToArray()) + " not found";
                        }
                    }
                }
            }

            string msgScheme = $" [{scheme.ToString()}]";
            if (scheme == SecuritySchemes.None)
            {
                msgScheme = "";
            }
            text = $"{(isIncome ? "Rx" : "Tx")}{msgScheme} {data2}{otherData}";

            if(IsVerbose) this.Print(text);
            // Routing looks only at the first byte. Each recursive call sees the inner class and
            // applies the same rules again, so nested encapsulations are peeled one layer per
            // call.
            switch (data[0])
            {
                    
                case (byte)CommandClass.MULTI_CHANNEL:
                    
                    if (IsVerbose) this.Print("Messagge encapsulated with COMMAND_CLASS_MULTI_CHANNEL_V4 96, removing encapsulation...");
                    // Only command encapsulations of at least six bytes are unwrapped. Other multi
                    // channel frames are printed but raise no event.
                    if (data.Length >= 6 && data[1] == 0x0D)
                    {
                        MULTI_CHANNEL_CMD_ENCAP cmdEncap = data;

                        // The inner frame is the total length minus the four encapsulation bytes.
                        // Example: [MULTI_CHANNEL, 0x0D, 0x02, 0x00, BASIC, cmd, 0xFF] is 7 bytes
                        // and yields [BASIC, cmd, 0xFF], with the source endpoint taken from
                        // properties1.
                        byte[] cmdEnap = new byte[((byte[])cmdEncap).Length - 4];

                        cmdEnap[0] = (byte)cmdEncap.commandClass;
                        cmdEnap[1] = (byte)cmdEncap.command;
                        byte srcEP = (byte)cmdEncap.properties1.sourceEndPoint;
                        Array.Copy((byte[])cmdEncap, 6, cmdEnap, 2, cmdEnap.Length - 2);
                        CommandClassValue[] cmdRx;
                        ZWaveDefinition.ParseApplicationObject(cmdEnap, out cmdRx);
                        // The recursion carries the source endpoint from the encapsulation, which
                        // ends up in UpdateArgs.sourceEndpoint when the inner frame reaches the
                        // default branch.
                        LogCommand(srcNodeId, srcEP, cmdEnap, scheme, isIncome);
                    } 
                    break;
                case (byte)CommandClass.CRC_16_ENCAP:
                    if (IsVerbose) this.Print("Messagge encapsulated with COMMAND_CLASS_CRC_16_ENCAP 0x56, removing encapsulation...");
                    // Frames shorter than four bytes cannot hold the class, command and two
                    // checksum bytes, so they are dropped without an event.
                    if (data.Length < 4)
                    {
                        break;
                    }

                    /* 
                    Create array 4 bytes less in length, exclude the first two bytes (the command class and the command) and the two checksum bytes
                    */
                    byte[] cmdEncapCRC16 = new byte[data.Length - 4];

                    /*
                    Copy the encapped
                    */
                    Array.Copy(data, 2, cmdEncapCRC16, 0, cmdEncapCRC16.Length);
                    if (IsVerbose) this.Print("Encapsulation removed");
                    if (IsVerbose) this.Print("Verifing checksum... (NOT IMPLEMENTED YET)");
                    if (IsVerbose) this.Print("Checksum DONE... (NOT IMPLEMENTED YET)");
                    // The endpoint is passed as 0 for the unwrapped CRC-16 payload.
                    LogCommand(srcNodeId, 0, cmdEncapCRC16, scheme, isIncome);
                    break;
                // Raises NodeUpdated the same way as the default branch, except that
                // sourceEndpoint is not set and stays 0.
                case (byte)CommandClass.MANUFACTURER_SPECIFIC:
                    if (IsVerbose) this.Print("COMMAND_CLASS_MANUFACTURER_SPECIFIC 0x72");

                    args.SrcNode = srcNodeId;
                    args.Data = data;
                    args.IsIncome = isIncome;

                    if (handler != null)
                    {
                        handler(this, args);
                    }
                    break;
                default:
                    args.SrcNode = srcNodeId;
                    args.Data = data;
                    args.IsIncome = isIncome;

                    args.sourceEndpoint = srcEndPoint;

                    handler = NodeUpdated;

                    if (handler != null)
                    {
                        handler(this, args);
                    }
                    break;
            }
        }
        #endregion

        /// <summary>
        /// Static, so one flag serves every EveController and the single queue loop. StopListener
        /// sets it and BeginConfiguration clears it.
        /// </summary>
        public static bool ZWaveQueuedCommands_exit = false;

        #region Commands Queue
        /// <summary>
        /// Concurrent queue filled by SendCommandToQueue from any thread and drained by
        /// ZWaveQueuedCommands.DoWork, one entry per 50 ms pass.
        /// </summary>
        ConcurrentQueue<zwave_command> commands_queue = new ConcurrentQueue<zwave_command>();
        /// <summary>
        /// Returns at once and gives the caller no result; the queue thread sends the command
        /// later. Entries added before BeginConfiguration wait until the loop is running.
        /// </summary>
        public void SendCommandToQueue(byte nodeId, byte[] data)
        {
            zwave_command zc;
            zc.nodeId = nodeId;
            zc.data = data;
            commands_queue.Enqueue(zc);
        }


        #endregion
        #region Custom Commands

        public CommandExecutionResult SendCommand(byte nodeId, byte[] data)
        {
            ActionToken token;
            return SendCommand(nodeId, data, 29, SubstituteFlags.None, out token);
        }

        /// <summary>
        /// Sends through SendData with the given frame size, substitution flags and TxOptions, then
        /// maps the outcome through ReportAction.
        /// </summary>
        public CommandExecutionResult SendCommand(byte nodeId, byte[] data, int maxBytesPerFrame, SubstituteFlags substituteFlag, out ActionToken token)
        {

            string messTitle = "Send Command";

            token = null;

            TransmitResult transmitResult = null;

            // Null or empty data sends nothing. transmitResult stays null, which ReportAction
            // reports as Canceled.
            if (data != null && data.Length > 0)
            {
                SubstituteSettings substituteSettings = new SubstituteSettings();
                substituteSettings.MaxBytesPerFrameSize = maxBytesPerFrame;
                substituteSettings.SubstituteFlags = substituteFlag;
                transmitResult = (SendDataResult)SendData(nodeId, data, substituteSettings, TxOptions, out token);
            }
            NodeArgs arg = new NodeArgs();
            arg.result = transmitResult;

            return this.ReportAction(messTitle, transmitResult);

        }

        /// <summary>
        /// Return le risposte ai comandi inviati
        /// </summary>
        public ActionResult SendData(byte nodeId, byte[] txData, SubstituteSettings substituteSettings, ZWave.Enums.TransmitOptions txOptions, out ActionToken token)
        {
            // Passes straight to the controller with the caller's transmit options rather than the
            // TxOptions property. The token is handed back through the out parameter.
            SendDataResult res = myController.SendData(nodeId, txData, txOptions, substituteSettings, out token);

            return res;
        }

        bool SendDataSubstitutionCallback(byte nodeId, byte[] data)
        {
            bool result = false;
            result = SendDataSubstitutionCallbackInner(nodeId, data);
            return result;
        }
        /// <summary>
        /// Frames the security manager has handled are logged as incoming with scheme None and
        /// endpoint 0, so they also reach NodeUpdated through LogCommand.
        /// </summary>
        void ReceiveDataSubstitutionCallback(byte srcNodeId, byte[] data, bool isSubstituted)
        {
            LogCommand(srcNodeId, 0, data, SecuritySchemes.None, true);
        }
        /// <summary>
        /// Returns true for a single-node destination when the first byte is one of the listed
        /// classes, or when the network marks that class as securely supported by the node.
        /// Destination 0xFF, null, empty or zero-class data give false. Example: node 3 sending
        /// BASIC gives true even when node 3 lists no secure classes.
        /// </summary>
        bool SendDataSubstitutionCallbackInner(byte nodeId, byte[] data)
        {
            bool result = false;

            if (nodeId != 0xFF)
            {

                byte commandClass = 0;
                if (data != null && data.Length > 0)
                {
                    commandClass = data[0];
                }

                if (commandClass > 0)
                {

                    if (commandClass == (byte)CommandClass.SECURITY ||
                        commandClass == (byte)CommandClass.SECURITY_2 ||
                        commandClass == (byte)CommandClass.BASIC ||
                        commandClass == 0x74 || // INCLUSION_CONTROLLER
                        commandClass == (byte)CommandClass.ZWAVEPLUS_INFO ||
                        commandClass == 0x5B // CENTRAL_SCENE
                        )
                    {
                        result = true;
                    }


                    if (myController.Network.IsSupportedSecure(nodeId, commandClass))
                    {
                        result = true;
                    }

                }
            }

            return result;
        }

        #endregion

        #region thread functions

        /// <summary>
        /// Returns 50000 whether or not IsInclusion is set. AddNode and StartSmartListener pass the
        /// value on as their timeout.
        /// </summary>
        public int GetTimeoutValue(bool IsInclusion)
        {
            int value = 50000;


            return value;
        }

        #endregion
        #region Nodes Listeners and its info, microfunctions

        private void StopNodesListener()
        {
            if (IsVerbose) Print($"STARTED");
        }

        /// <summary>
        /// Registers the controller's automatic replies. Each ResponseDataEx pairs a request
        /// template with a fixed report or with a lambda that builds one, and the token is stored.
        /// Basic, power level, association and association group info support run as library tasks
        /// on the session client.
        /// </summary>
        private void StartNodesListener()
        {
            if (IsVerbose) Print($"STARTED");
            Controller controllerDevice = myController;

            // Each 16-bit id is split high byte first into two bytes. Example: an id of 0x0102
            // becomes {0x01, 0x02}.
            _manufacturerResponseToken = myController.ResponseDataEx(
            new COMMAND_CLASS_MANUFACTURER_SPECIFIC_V2.MANUFACTURER_SPECIFIC_REPORT()
            {
                manufacturerId = new byte[] { (byte)(controllerDevice.ManufacturerId >> 8), (byte)(controllerDevice.ManufacturerId) },
                productId = new byte[] { (byte)(controllerDevice.ManufacturerProductId >> 8), (byte)(controllerDevice.ManufacturerProductId) },
                productTypeId = new byte[] { (byte)(controllerDevice.ManufacturerProductType >> 8), (byte)(controllerDevice.ManufacturerProductType) },
            },
            TxOptions, TxOptions2,
            new COMMAND_CLASS_MANUFACTURER_SPECIFIC_V2.MANUFACTURER_SPECIFIC_GET()
            );

            _basicSupportToken = myController.SessionClient.ExecuteAsync(new BasicSupport(myController.Network, TxOptions, TxOptions2));
            _powerLevelSupportToken = myController.SessionClient.ExecuteAsync(new PowerLevelSupport(myController.Network));
            _associationSupportToken = myController.SessionClient.ExecuteAsync(new AssociationSupport(myController.Network, TxOptions, TxOptions2));
            _associationGroupInfoSupportToken = myController.SessionClient.ExecuteAsync(new AssociationGroupInfoSupport(myController.Network, TxOptions, TxOptions2));


            // Requests shorter than two bytes get an empty report. Otherwise the library type and
            // the version text, with "Z-Wave " removed and split on dots, fill the protocol
            // fields. Example: "Z-Wave 7.15" gives 7 and 15. Text without a dot, or a part above
            // 255, makes Convert.ToByte throw inside the responder.
            _versionGetResponseToken = myController.ResponseDataEx(
                (byte a, byte b, byte c, byte[] inc) =>
                {
                    COMMAND_CLASS_VERSION_V2.VERSION_REPORT outc = new COMMAND_CLASS_VERSION_V2.VERSION_REPORT();
                    if (inc != null && inc.Length >= 2)
                    {
                        outc.zWaveLibraryType = (byte)myController.Library;
                        string data1 = myController.Version.Replace("Z-Wave ", String.Empty);
                        outc.zWaveProtocolVersion = Convert.ToByte(data1.Split(new char[]
                          {
                            '.'
                          })[0]);
                        outc.zWaveProtocolSubVersion = Convert.ToByte(data1.Split(new char[]
                          {
                            '.'
                          })[1]);
                        // Firmware fields come from the serial application version and revision,
                        // the hardware version from the NVR byte read in OpenController, and zero
                        // extra firmware targets are reported.
                        outc.firmware0Version = controllerDevice.SerialApplicationVersion;
                        outc.firmware0SubVersion = controllerDevice.SerialApplicationRevision;
                        outc.hardwareVersion = controllerDevice.HardwareVersion;
                        outc.numberOfFirmwareTargets = Convert.ToByte(0);
                    }
                    return outc;
                },
                TxOptions, TxOptions2,
                new COMMAND_CLASS_VERSION_V2.VERSION_GET()
                );
            // The class being asked about is at byte 2 of the request; requests of two bytes or
            // fewer get an empty report.
            _versionCCGetResponseToken = myController.ResponseDataEx(
                (byte a, byte b, byte c, byte[] inc) =>
            {
                COMMAND_CLASS_VERSION_V2.VERSION_COMMAND_CLASS_REPORT outc = new COMMAND_CLASS_VERSION_V2.VERSION_COMMAND_CLASS_REPORT();
                if (inc != null && inc.Length > 2)
                {
                    outc.requestedCommandClass = inc[2];
                    // Each listed class maps to the version reported for it. Unlisted classes get
                    // both the class and version set to 0. Example: asking about CONFIGURATION
                    // returns version 3.
                    switch (inc[2])
                    {
                        case (byte)CommandClass.VERSION:
                            outc.commandClassVersion = 2;
                            break;
                        case (byte)CommandClass.ZWAVEPLUS_INFO:
                            outc.commandClassVersion = 2;
                            break;
                        case (byte)CommandClass.ASSOCIATION:
                            outc.commandClassVersion = 2;
                            break;
                        case 0x59: // ASSOCIATION_GRP_INFO
                            outc.commandClassVersion = 3;
                            break;
                        case (byte)CommandClass.MANUFACTURER_SPECIFIC:
                            outc.commandClassVersion = 2;
                            break;
                        case (byte)CommandClass.SECURITY:
                            outc.commandClassVersion = 1;
                            break;
                        case (byte)CommandClass.SECURITY_2:
                            outc.commandClassVersion = 1;
                            break;
                        case (byte)CommandClass.DEVICE_RESET_LOCALLY:
                            outc.commandClassVersion = 1;
                            break;
                        case (byte)CommandClass.APPLICATION_STATUS:
                            outc.commandClassVersion = 1;
                            break;
                        case (byte)CommandClass.POWERLEVEL:
                            outc.commandClassVersion = 1;
                            break;
                        case (byte)CommandClass.CRC_16_ENCAP:
                            outc.commandClassVersion = 1;
                            break;
                        case (byte)CommandClass.CONFIGURATION:
                            outc.commandClassVersion = 3;
                            break;
                        case (byte)CommandClass.SUPERVISION:
                            outc.commandClassVersion = 1;
                            break;
                        case (byte)CommandClass.TRANSPORT_SERVICE:
                            outc.commandClassVersion = 2;
                            break;
                        case 0x74: // INCLUSION_CONTROLLER
                            outc.commandClassVersion = 1;
                            break;
                        default:
                            outc.requestedCommandClass = 0;
                            outc.commandClassVersion = 0;
                            break;
                    };
                }
                return outc;
            },
            TxOptions, TxOptions2, new COMMAND_CLASS_VERSION_V2.VERSION_COMMAND_CLASS_GET());

            // The handler forwards each wake-up notification to the worker with the sender and its
            // security scheme, and returns a null reply list.
            if (WakeUpNodesWorker != null)
            {
                _wakeUpResponseToken = myController.ResponseData(
                    (AchData a) =>
                    {
                        WakeUpNodesWorker.WakeUp(a.SrcNodeId, a.SecurityScheme);
                        List<byte[]> output = null;
                        return output;
                    },
                    TxOptions,
                    new COMMAND_CLASS_WAKE_UP.WAKE_UP_NOTIFICATION());
            }
            // Uses the lambda's third argument as the node id. A pool thread waits 1.2 s, sends
            // that node a single 0x00 byte (what LogCommand prints as NOP), then removes it as a
            // failed node. The handler itself returns null at once.
            _deviceResetLocallyResponseToken = myController.ResponseDataEx(
                (byte a, byte b, byte c, byte[] x) =>
                {
                    ThreadPool.QueueUserWorkItem((y) =>
                    {
                        Thread.Sleep(1200);
                        myController.SendData(c, new byte[1],TxOptions);
                        RemoveFailedNode(c,out _removeFailedToken);
                    });

                    return null;

                },
                TxOptions, TxOptions2, new COMMAND_CLASS_DEVICE_RESET_LOCALLY.DEVICE_RESET_LOCALLY_NOTIFICATION());
            // Parameters 1 to 4, each a two-byte big-endian number, get fixed names. Any other
            // number is echoed back with a generic name, so no request goes unanswered.
            _configurationNameGetResponseToken = myController.ResponseDataEx(
                (byte a, byte b, byte c, byte[] x) =>
                {
                    COMMAND_CLASS_CONFIGURATION_V3.CONFIGURATION_NAME_REPORT v = new COMMAND_CLASS_CONFIGURATION_V3.CONFIGURATION_NAME_REPORT();

                    COMMAND_CLASS_CONFIGURATION_V3.CONFIGURATION_NAME_GET y = (COMMAND_CLASS_CONFIGURATION_V3.CONFIGURATION_NAME_GET)x;

                    if (y.parameterNumber.SequenceEqual(new byte[] { 0x00, 0x01 }))
                    {
                        v.parameterNumber = new byte[] { 0x00, 0x01 };
                        v.name = System.Text.Encoding.UTF8.GetBytes("Signed Int Test Param");
                        return v;
                    }
                    else if (y.parameterNumber.SequenceEqual(new byte[] { 0x00, 0x02 }))
                    {
                        v.parameterNumber = new byte[] { 0x00, 0x02 };
                        v.name = System.Text.Encoding.UTF8.GetBytes("Unsigned Int Test Param");
                        return v;
                    }
                    else if (y.parameterNumber.SequenceEqual(new byte[] { 0x00, 0x03 }))
                    {
                        v.parameterNumber = new byte[] { 0x00, 0x03 };
                        v.name = System.Text.Encoding.UTF8.GetBytes("Radio Buttons Test Param");
                        return v;
                    }
                    else if (y.parameterNumber.SequenceEqual(new byte[] { 0x00, 0x04 }))
                    {
                        v.parameterNumber = new byte[] { 0x00, 0x04 };
                        v.name = System.Text.Encoding.UTF8.GetBytes("Check Boxes Test Param");
                        return v;
                    }
                    else
                    {
                        v.parameterNumber = y.parameterNumber;
                        v.name = System.Text.Encoding.UTF8.GetBytes("Test Name");
                        return v;
                    }
                },
                TxOptions, TxOptions2,
                new COMMAND_CLASS_CONFIGURATION_V3.CONFIGURATION_NAME_GET());

            // Parameters 1 to 4 are two bytes wide with formats 0 to 3, and each points to the
            // next; parameter 4 ends the chain with next number 0. Example: asking for 0x0001
            // returns range 0 to 0x7FFF, default 1 and next 0x0002. Other numbers return null.
            _configurationPropertiesGetResponseToken = myController.ResponseDataEx(
                (byte a, byte b, byte c, byte[] x) =>
                {
                    COMMAND_CLASS_CONFIGURATION_V3.CONFIGURATION_PROPERTIES_REPORT v = new COMMAND_CLASS_CONFIGURATION_V3.CONFIGURATION_PROPERTIES_REPORT();

                    COMMAND_CLASS_CONFIGURATION_V3.CONFIGURATION_PROPERTIES_GET y = (COMMAND_CLASS_CONFIGURATION_V3.CONFIGURATION_PROPERTIES_GET)x;

                    if (y.parameterNumber.SequenceEqual(new byte[] { 0x00, 0x01 }))
                    {
                        v.parameterNumber = new byte[] { 0x00, 0x01 };
                        v.properties1.size = 2;
                        v.properties1.reserved = 1;
                        v.properties1.format = 0;
                        v.defaultValue = new byte[] { 0x00, 0x01 };
                        v.minValue = new byte[] { 0x00, 0x00 };
                        v.maxValue = new byte[] { 0x7F, 0xFF };
                        v.nextParameterNumber = new byte[] { 0x00, 0x02 };
                        return v;
                    }
                    else if (y.parameterNumber.SequenceEqual(new byte[] { 0x00, 0x02 }))
                    {
                        v.parameterNumber = new byte[] { 0x00, 0x02 };
                        v.properties1.size = 2;
                        v.properties1.reserved = 1;
                        v.properties1.format = 1;
                        v.defaultValue = new byte[] { 0x00, 0x01 };
                        v.minValue = new byte[] { 0x00, 0x00 };
                        v.maxValue = new byte[] { 0x7F, 0xFF };
                        v.nextParameterNumber = new byte[] { 0x00, 0x03 };
                        return v;
                    }
                    else if (y.parameterNumber.SequenceEqual(new byte[] { 0x00, 0x03 }))
                    {
                        v.parameterNumber = new byte[] { 0x00, 0x03 };
                        v.properties1.size = 2;
                        v.properties1.reserved = 1;
                        v.properties1.format = 2;
                        v.defaultValue = new byte[] { 0x00, 0x01 };
                        v.minValue = new byte[] { 0x00, 0x01 };
                        v.maxValue = new byte[] { 0x00, 0x05 };
                        v.nextParameterNumber = new byte[] { 0x00, 0x04 };
                        return v;
                    }
                    else if (y.parameterNumber.SequenceEqual(new byte[] { 0x00, 0x04 }))
                    {
                        v.parameterNumber = new byte[] { 0x00, 0x04 };
                        v.properties1.size = 2;
                        v.properties1.reserved = 1;
                        v.properties1.format = 3;
                        v.defaultValue = new byte[] { 0x00, 0x01 };
                        v.minValue = new byte[] { 0x00, 0x01 };
                        v.maxValue = new byte[] { 0x00, 0x04 };
                        v.nextParameterNumber = new byte[] { 0x00, 0x00 };
                        return v;
                    }
                    return null;
                },
                TxOptions, TxOptions2,
                new COMMAND_CLASS_CONFIGURATION_V3.CONFIGURATION_PROPERTIES_GET());

            // Same parameter numbering as the name responder, returning fixed info text for
            // parameters 1 to 4 and a generic text for any other.
            _configurationInfoGetResponseToken = myController.ResponseDataEx(
                (byte a, byte b, byte c, byte[] x) =>
                {
                    COMMAND_CLASS_CONFIGURATION_V3.CONFIGURATION_INFO_REPORT v = new COMMAND_CLASS_CONFIGURATION_V3.CONFIGURATION_INFO_REPORT();

                    COMMAND_CLASS_CONFIGURATION_V3.CONFIGURATION_INFO_GET y = (COMMAND_CLASS_CONFIGURATION_V3.CONFIGURATION_INFO_GET)x;

                    if (y.parameterNumber.SequenceEqual(new byte[] { 0x00, 0x01 }))
                    {
                        v.parameterNumber = new byte[] { 0x00, 0x01 };
                        v.info = System.Text.Encoding.UTF8.GetBytes("Signed Int Test Param Information");
                        return v;
                    }
                    else if (y.parameterNumber.SequenceEqual(new byte[] { 0x00, 0x02 }))
                    {
                        v.parameterNumber = new byte[] { 0x00, 0x02 };
                        v.info = System.Text.Encoding.UTF8.GetBytes("Unsigned Int Test Param Information");
                        return v;
                    }
                    else if (y.parameterNumber.SequenceEqual(new byte[] { 0x00, 0x03 }))
                    {
                        v.parameterNumber = new byte[] { 0x00, 0x03 };
                        v.info = System.Text.Encoding.UTF8.GetBytes("Radio Buttons Test Param Information");
                        return v;
                    }
                    else if (y.parameterNumber.SequenceEqual(new byte[] { 0x00, 0x04 }))
                    {
                        v.parameterNumber = new byte[] { 0x00, 0x04 };
                        v.info = System.Text.Encoding.UTF8.GetBytes("Check Boxes Test Param Information");
                        return v;
                    }
                    else
                    {
                        v.parameterNumber = y.parameterNumber;
                        v.info = System.Text.Encoding.UTF8.GetBytes("Test Info");
                        return v;
                    }
                },
                TxOptions, TxOptions2,
                new COMMAND_CLASS_CONFIGURATION_V3.CONFIGURATION_INFO_GET());
            // Whatever parameter is asked for, the reply is parameter 1 with a one-byte value of
            // 1.
            _configurationGetResponseToken = myController.ResponseDataEx(
                (byte a, byte b, byte c, byte[] x) =>
                {
                    COMMAND_CLASS_CONFIGURATION_V3.CONFIGURATION_REPORT v = new COMMAND_CLASS_CONFIGURATION_V3.CONFIGURATION_REPORT();
                    v.properties1.size = 0x01;
                    v.configurationValue = new byte[] { 0x01 };
                    v.parameterNumber = 0x1;
                    return v;
                },
                TxOptions, TxOptions2,
                new COMMAND_CLASS_CONFIGURATION_V3.CONFIGURATION_GET());
            // Fixed Z-Wave Plus info reply: version 1, with role and node type both 0.
            _ZWavePlusInfoGetResponseToken = myController.ResponseDataEx(
                (byte a, byte b, byte c, byte[] x) =>
                {
                    COMMAND_CLASS_ZWAVEPLUS_INFO_V2.ZWAVEPLUS_INFO_REPORT v = new COMMAND_CLASS_ZWAVEPLUS_INFO_V2.ZWAVEPLUS_INFO_REPORT();

                    v.zWaveVersion = 1;
                    v.roleType = 0x00; // central static controller
                    v.nodeType = 0x00; // Z-Wave Plus node

                    return v;
                },
                TxOptions, TxOptions2,
                new COMMAND_CLASS_ZWAVEPLUS_INFO_V2.ZWAVEPLUS_INFO_GET());




        }

        /// <summary>
        /// Also sets the static exit flag, so the queue loop ends after its current pass, then
        /// cancels the frame listener if it was started. Responders and the controller-update
        /// subscription stay registered.
        /// </summary>
        public void StopListener()
        {
            ZWaveQueuedCommands_exit = true;
            if (IsVerbose) this.Print("StopListener Called");
            if (_listenDataToken != null) myController.Cancel(_listenDataToken);
        }
        /// <summary>
        /// Every incoming frame is logged through LogCommand with endpoint 0 and its security
        /// scheme, which can raise NodeUpdated. After that, the wake-up worker, if set, is told the
        /// node sent real traffic.
        /// </summary>
        private void StartListener()
        {
            if(IsVerbose)this.Print("StartListener STARTED...");
            _listenDataToken = myController.ListenData((AchData x) =>
            {
                LogCommand(x.SrcNodeId, 0, x.Command, (SecuritySchemes)x.SecurityScheme, true);
                if (WakeUpNodesWorker != null)
                {
                    // Wake up notifications and security nonce exchanges don't count as received traffic
                    bool isWakeUpOrNonce = x.Command != null && x.Command.Length > 1 &&
                        ((x.Command[0] == 0x84 && x.Command[1] == 0x07) ||
                         (x.Command[0] == 0x98 && x.Command[1] == 0x80) ||
                         (x.Command[0] == 0x98 && x.Command[1] == 0x40) ||
                         (x.Command[0] == 0x9F && x.Command[1] == 0x02) ||
                         (x.Command[0] == 0x9F && x.Command[1] == 0x01));
                    if (!isWakeUpOrNonce)
                    {
                        WakeUpNodesWorker.RxSet(x.SrcNodeId);
                    }
                }
            });
           
        }
        #endregion
        #region general



        /// <summary>
        /// Waits for the controller to finish the removal before mapping the result. The token is
        /// also returned for callers that keep it.
        /// </summary>
        public CommandExecutionResult RemoveFailedNode(byte nodeId, out ActionToken token)
        {
            string messTitle = "Remove Failed Node";
            string messContent = "Removing the non-responding node.";

            token = myController.RemoveFailedNodeId(nodeId);
            ActionResult result = token.WaitCompletedSignal();
            return ReportAction(messTitle, result);
        }

        /// <summary>
        /// Reads the request state right after the call. On completion it copies the plain, S0 and
        /// S2 command class lists into a local DeviceInfo; the caller receives the NodeInfoResult
        /// itself.
        /// </summary>
        public NodeInfoResult RequestNodeInfo(byte nodeId, out ActionToken requestToken)
        {
            if (IsVerbose) this.Print("Request Node information from the network Started...");
            DeviceInfo nodeInfo = new DeviceInfo();
            NodeInfoResult result = myController.NodeInfo(nodeId, out requestToken);
            RequestNodeInfoResult infoResult = result.RequestNodeInfo;
            if (infoResult.State == ActionStates.Completed)
            {
                nodeInfo.SupportedCommandClasses = infoResult.SupportedCommandClasses;
                nodeInfo.SecurelyS0SupportedCommandClasses = infoResult.SupportedCommandClassesS0;
                nodeInfo.SecurelyS2SupportedCommandClasses = infoResult.SupportedCommandClassesS2;


                if (IsVerbose) this.Print("Node Info received");

                if (result.RequestEndPointCapabilities != null)
                {
                    AddEndPointsForMultiChannelNode(nodeInfo, result.RequestEndPointCapabilities);
                }
            }
            else
            {
                if (IsVerbose) this.Print("Request Node Info failed. Status:" + infoResult.State);
            }
            return result;
        }

        private void AddEndPointsForMultiChannelNode(DeviceInfo parentDeviceInfo, List<RequestDataResult> requestEPCapabilities)
        {
            for (byte epRefNum = 0; epRefNum < requestEPCapabilities.Count; epRefNum++)
            {
                byte endPoint = (byte)(epRefNum + 0x01); // EP identifiers start from '1'


                MULTI_CHANNEL_CAPABILITY_REPORT epCapabilties = requestEPCapabilities[epRefNum].Command;
            }
        }

        /// <summary>
        /// Prints the update on the library's callback thread, then moves the handling to a pool
        /// thread so the callback returns quickly. Only AddingNodeInProgress and SucIdChangeDone
        /// are handled; other statuses are logged only.
        /// </summary>
        public void ControllerUpdateCallback(ApplicationControllerUpdateResult result)
        {
            
            if (IsVerbose) this.Print("Payload: " + result.Payload.GetHex());
            if (IsVerbose) this.Print("Status: " + result.Status);
            if (IsVerbose) this.Print("Node id: " + result.NodeId);
            ThreadPool.QueueUserWorkItem(delegate
            {
                if (IsVerbose) this.Print($"Controller Update {result.Status} from node {result.NodeId} received: { (result.Payload != null ? result.Payload.GetHex() : "")}");
                switch (result.Status)
                {
                    case ControllerUpdateStatuses.AddingNodeInProgress:
                        // Byte 2 holds a length L, followed by basic, generic, specific and L-3
                        // command classes, and the payload must be longer than 2+L. Example: [x,
                        // y, 5, 4, 0x10, 0x01, 0x25, 0x27] gives basic 4, generic 0x10, specific 1
                        // and classes {0x25, 0x27}.
                        int offset = 2;
                        if (result.Payload != null && result.Payload.Length > offset && result.Payload.Length > offset + result.Payload[offset])
                        {
                            try
                            {

                                byte basic = 0;
                                byte generic = 0;
                                byte specific = 0;
                                byte[] commandClasses = null;

                                if (result.Payload[offset] > 0)
                                {
                                    basic = result.Payload[offset + 1];
                                }
                                if (result.Payload[offset] > 1)
                                {
                                    generic = result.Payload[offset + 2];
                                }
                                if (result.Payload[offset] > 2)
                                {
                                    specific = result.Payload[offset + 3];
                                }
                                if (result.Payload[offset] > 3)
                                {
                                    commandClasses = new byte[result.Payload[offset] - 3];
                                    Array.Copy(result.Payload, offset + 4, commandClasses, 0, result.Payload[offset] - 3);
                                }
                            }
                            catch
                            {
                            }
                        }
                        break;

                    case ControllerUpdateStatuses.SucIdChangeDone:
                        byte nodeId = result.NodeId;
                        // Acts only when the new SUC is this controller's own id. It records the
                        // SUC and then refreshes the capability flags that depend on it.
                        if (nodeId == myController.Id)
                        {
                            myController.SucNodeId = nodeId;
                            myController.GetControllerCapabilities();
                        }

                        break;
                }
            });
        }

        /// <summary>
        /// Disconnects and disposes the controller it is given and returns Disconnected. The
        /// message is printed only when both isShowErrorMessage and IsVerbose are true.
        /// </summary>
        private ZWave.Enums.CommunicationStatuses OnDeviceInitFailed(IApplicationClient controller, bool isShowErrorMessage)
        {
            if (isShowErrorMessage)
            {
                if(IsVerbose) this.Print("The required Z-Wave controller device was not found." + Environment.NewLine + "Use Settings dialog to select the COM port that has the controller connected to.");
            }
            controller.Disconnect();
            (controller as IDisposable).Dispose();
            controller = null;
            return CommunicationStatuses.Disconnected;
        }


        /// <summary>
        /// Exceptions from ZWaveDefinition.Load reach BeginConfiguration, which reports the XML as
        /// missing. After a load, a specific device 0xFF named VALUE is added under generic device
        /// 0xFF, but only if that generic device has a specific list and lacks the entry, so
        /// repeated loads never duplicate it.
        /// </summary>
        private void LoadZWaveDefinition(string xmlFilePath)
        {
            ZWaveDefinition = ZWaveDefinition.Load(xmlFilePath);

            if (ZWaveDefinition.GenericDevices != null)
            {
                // GenericDevice.KeyId == 255(0xFF)
                GenericDevice genericDevice = ZWaveDefinition.GenericDevices.FirstOrDefault(x => x.KeyId == 0xFF);
                if (genericDevice != null && genericDevice.SpecificDevice != null)
                {
                    // SpecificDevice.KeyId == 255(0xFF)
                    if (genericDevice.SpecificDevice.FirstOrDefault(x => x.KeyId == 0xFF) == null)
                    {
                        genericDevice.SpecificDevice.Add(new SpecificDevice
                        {
                            KeyId = 0xFF,
                            Name = "VALUE",
                            Text = "Value",
                            Parent = genericDevice
                        }
                        );
                    }
                }
            }
        }

        /// <summary>
        /// Throws if no controller exists; OpenController calls it before the substitute managers
        /// are added.
        /// </summary>
        public void InitNodes()
        {
            if (myController == null)
                throw new Exception("Controller isn't initialized");
        }
        #endregion
        #endregion

        #region Exclude, include, execute action

        /// <summary>
        /// Starts RemoveNode on tRemoveNode with nodeId, where 0 excludes whichever node's button
        /// is pressed. The switch matches exact ThreadState values: unstarted states start the
        /// existing thread and stopped states build and start a new one. Running, sleeping and
        /// other states only print, so a call made during an exclusion does nothing. Flag
        /// combinations not listed fall through with no action.
        /// </summary>
        public void ExcludeNode(byte nodeId=0)
        {
            Print("Thread Remove Node Started");

            switch (tRemoveNode.ThreadState)
            {
                case ThreadState.Aborted:
                    Print($"Thread state {ThreadState.Aborted}");
                    break;
                case ThreadState.AbortRequested:
                    Print($"Thread state {ThreadState.AbortRequested}");
                    break;
                case ThreadState.Background:
                    Print($"Thread state {ThreadState.Background}");
                    break;
                case ThreadState.Running:
                    Print($"Thread state {ThreadState.Running}");
                    break;
                case ThreadState.AbortRequested|ThreadState.Stopped:
                    Print($"Thread state {ThreadState.Stopped}");
                    Print($"Creating a new Thread");
                    tRemoveNode = new Thread(RemoveNode);
                    tRemoveNode.Start(nodeId);
                    break;
                case ThreadState.Stopped:
                    Print($"Thread state {ThreadState.Stopped}");
                    Print($"Creating a new Thread");
                    tRemoveNode = new Thread(RemoveNode);
                    tRemoveNode.Start(nodeId);
                    break;
                case ThreadState.StopRequested:
                    Print($"Thread state {ThreadState.StopRequested}");
                    break;
                case ThreadState.Suspended:
                    Print($"Thread state {ThreadState.Suspended}");
                    break;
                case ThreadState.SuspendRequested:
                    Print($"Thread state {ThreadState.SuspendRequested}");
                    break;
                case ThreadState.Unstarted|ThreadState.AbortRequested:
                    Print($"Thread state {ThreadState.Unstarted}");
                    tRemoveNode.Start(nodeId);
                    break;
                case ThreadState.Unstarted:
                    Print($"Thread state {ThreadState.Unstarted}");
                    tRemoveNode.Start(nodeId);
                    break;
                case ThreadState.WaitSleepJoin:
                    Print($"Thread state {ThreadState.WaitSleepJoin}");
                    break;
            }
        }

        /// <summary>
        /// Requests an abort of the exclusion thread; any exception from Abort is printed rather
        /// than rethrown.
        /// </summary>
        public void ExcludeNodeAbort()
        {
            try
            {
                tRemoveNode.Abort();
                Print("Exclude Node Aborted");
            }catch(Exception e)
            {
                Print(e.Message);
                Print(e.StackTrace);
            }
        }

        /// <summary>
        ///  Remove node either by nodeid or by without nodeId
        /// </summary>
        private void RemoveNode(object data)
        {
            // The Start argument must be a boxed byte. ExcludeNode passes its byte parameter; any
            // other type would throw on this cast.
            byte nodeId =(byte)data;


            if(IsVerbose) this.Print($"Controller is waiting for the node information (30 seconds timeout).\nPress shortly the pushbutton on the node to be excluded from the network.");

            AddRemoveNodeResult result;
            ActionToken token;
            // A non-zero id removes that one node. Zero starts a general exclusion in Any and
            // HighPower mode. Both use a 30000 timeout, in line with the 30-second message.
            if (nodeId != 0)
            {
                token = myController.RemoveNodeIdFromNetwork(Modes.None, nodeId, 30000);
                result = (AddRemoveNodeResult)token.WaitCompletedSignal();
            }
            else
            {
                token = myController.ExcludeNode(Modes.Any | Modes.HighPower, 30000);
                result = ((ExclusionResult)token.WaitCompletedSignal()).AddRemoveNode;
            }
            // Pauses before building the event arguments so the controller can settle after the
            // add or remove operation.
            Thread.Sleep(WAIT_AFTER_ADD_REMOVE_NODE_TIMEOUT);
            if(result)
            {
                if (IsVerbose) this.Print("Node excluded from Controller");
            }
            EveController.NodeArgs arg = new NodeArgs();
            arg.result = result;
            // NodeExcluded fires for every outcome and carries the result, so handlers must check
            // its state.
            NodeExcluded?.Invoke(this, arg);

        }

        /// <summary>
        /// Same thread-state dispatch as ExcludeNode, applied to tAddNode and AddNode with no
        /// argument. It also treats the combined Aborted, AbortRequested and Stopped value as
        /// restartable.
        /// </summary>
        public void IncludeNode()
        {
            Print("Thread Include Node Started");
            switch (tAddNode.ThreadState)
            {
                case ThreadState.Aborted:
                    Print($"Thread state {ThreadState.Aborted}");
                    break;
                case ThreadState.AbortRequested:
                    Print($"Thread state {ThreadState.AbortRequested}");
                    break;
                case ThreadState.Background:
                    Print($"Thread state {ThreadState.Background}");
                    break;
                case ThreadState.Running:
                    Print($"Thread state {ThreadState.Running}");
                    break;
                case ThreadState.Aborted|ThreadState.AbortRequested|ThreadState.Stopped:
                    Print($"Thread state {ThreadState.Stopped}");
                    Print($"Creating a new Thread");
                    tAddNode = new Thread(AddNode);
                    tAddNode.Start();
                    break;
                case ThreadState.AbortRequested|ThreadState.Stopped:
                    Print($"Thread state {ThreadState.Stopped}");
                    Print($"Creating a new Thread");
                    tAddNode = new Thread(AddNode);
                    tAddNode.Start();
                    break;
                case ThreadState.Stopped:
                    Print($"Thread state {ThreadState.Stopped}");
                    Print($"Creating a new Thread");
                    tAddNode = new Thread(AddNode);
                    tAddNode.Start();
                    break;
                case ThreadState.StopRequested:
                    Print($"Thread state {ThreadState.StopRequested}");
                    break;
                case ThreadState.Suspended:
                    Print($"Thread state {ThreadState.Suspended}");
                    break;
                case ThreadState.SuspendRequested:
                    Print($"Thread state {ThreadState.SuspendRequested}");
                    break;
                case ThreadState.Unstarted|ThreadState.AbortRequested:
                    Print($"Thread state {ThreadState.Unstarted}");
                    tAddNode.Start();
                    break;
                case ThreadState.Unstarted:
                    Print($"Thread state {ThreadState.Unstarted}");
                    tAddNode.Start();
                    break;
                case ThreadState.WaitSleepJoin:
                    Print($"Thread state {ThreadState.WaitSleepJoin}");
                    break;
            }
        }
        /// <summary>
        /// Prints the thread state, then requests an abort; any exception from Abort is printed
        /// rather than rethrown.
        /// </summary>
        public void IncludeNodeAbort()
        {
            try
            {
                Console.WriteLine(tAddNode.ThreadState);
                tAddNode.Abort();
                Print("Include Node Aborted");
            }
            catch (Exception e)
            {
                Print(e.Message);
                Print(e.StackTrace);
            }
        }
        /// <summary>
        /// Runs one inclusion. It pauses Smart Start, includes any node in Any and HighPower mode,
        /// waits for the result and pauses briefly. If S2 or S0 bootstrapping failed for an added
        /// node, it clears that node's secure flags. It then restarts Smart Start and raises
        /// NodeIncluded with the full result.
        /// </summary>
        private void AddNode()
        {
            IsOnAddNode = true;
            string messTitle = "Add Node";

            string messContent = "Controller is waiting for the node information(30 seconds timeout).\nPress shortly the pushbutton on the node to be included in the network.";
            this.Print(messContent);
            StopSmartListener();
            // Blocks this worker thread until the library signals completion or the
            // GetTimeoutValue timeout ends the inclusion.
            ActionToken token = myController.IncludeNode(Modes.Any | Modes.HighPower, GetTimeoutValue(true));
            InclusionResult result = (InclusionResult)token.WaitCompletedSignal();

            Thread.Sleep(WAIT_AFTER_ADD_REMOVE_NODE_TIMEOUT);

            // Runs when the add succeeded with a non-zero id, or when any add status other than
            // None was reached. The block reads SecurityManager, which is only assigned by
            // InitSecurityManager.
            if (result.AddRemoveNode != null && ((result.AddRemoveNode && result.AddRemoveNode.Id > 0) || result.AddRemoveNode.AddRemoveNodeStatus != AddRemoveNodeStatuses.None))
            {
                if (result.AddRemoveNode.SubstituteStatus == SubstituteStatuses.Failed)
                {
                    // Clears the node's secure state, then marks its security schemes as
                    // specified, so the failed bootstrap is recorded on the network for that node
                    // id.
                    SecurityManager.SecurityManagerInfo.Network.ClearNodeSecure(result.AddRemoveNode.Id);
                    SecurityManager.SecurityManagerInfo.Network.SetNodeSecuritySchemesSpecified(result.AddRemoveNode.Id);
                    messTitle += " (Security Failed)";
                }
            }
            // Restarted whatever the outcome, so Smart Start listening resumes after every manual
            // inclusion attempt on serial API version 8 or higher.
            StartSmartListener();
            EveController.NodeArgs arg = new NodeArgs();
            arg.result = result;
            NodeIncluded?.Invoke(this, arg);
        }
        #endregion


        #region Utilities
        /// <summary>
        /// Completed maps to OK, ReceiveFailed to Inconclusive, any other state to Failed, and a
        /// null result to Canceled. The state is printed only when verbose.
        /// </summary>
        public CommandExecutionResult ReportAction(string caption, ActionResult result)
        {
            CommandExecutionResult viewExcResult = CommandExecutionResult.Canceled;
            if (result != null)
            {
                switch (result.State)
                {

                    case ActionStates.Completed:
                        if(IsVerbose) this.Print($"'{caption}' {(((object)result.State))}");
                        viewExcResult = CommandExecutionResult.OK;
                        break;

                    case ActionStates.ReceiveFailed:
                        if (IsVerbose) this.Print($"'{caption}' {(((object)result.State))}");
                        viewExcResult = CommandExecutionResult.Inconclusive;
                        break;

                    default:
                        if (IsVerbose) this.Print($"'{caption}' {(((object)result.State))}");
                        viewExcResult = CommandExecutionResult.Failed;
                        break;
                }
            }
            return viewExcResult;
        }
        /// <summary>
        /// Sends a two-byte MANUFACTURER_SPECIFIC 0x04 frame to the added node, with null
        /// substitute settings and fixed ack, auto-route and explore options instead of TxOptions.
        /// </summary>
        private void InitializeNode(InclusionResult result)
        {
            ActionToken token;
            ActionResult res = SendData(result.AddRemoveNode.Id, new byte[2] { (byte)CommandClass.MANUFACTURER_SPECIFIC, 0x04 }, null, ZWave.Enums.TransmitOptions.TransmitOptionAck | ZWave.Enums.TransmitOptions.TransmitOptionAutoRoute | ZWave.Enums.TransmitOptions.TransmitOptionExplore, out token);
        }

        /// <summary>
        /// Sends WAKE_UP_NO_MORE_INFORMATION in the given scheme with S2 delivery verification; the
        /// token is kept in _wakeupNoMoreToken.
        /// </summary>
        private void SendWakeUpNoMore(byte nodeId, SecuritySchemes scheme)
        {
            _wakeupNoMoreToken = myController.SendDataEx(nodeId,
                new COMMAND_CLASS_WAKE_UP.WAKE_UP_NO_MORE_INFORMATION(),
                TxOptions,
                TransmitSecurityOptions.S2_TXOPTION_VERIFY_DELIVERY,
                scheme,
                TxOptions2,
                null
                );
        }

        /// <summary>
        /// Smart Start is used only when the serial API version is 8 or higher; lower versions skip
        /// both stop and start. Stopping turns the mode off and cancels the current support token.
        /// </summary>
        void StopSmartListener()
        {
            if (myController.SerialApiVersion >= 0x08)
            {
                myController.SetSmartStartMode(false);
                myController.Cancel(_smartStartSupportToken);
            }
        }

        /// <summary>
        /// Cancels the previous support token before creating a new one, so repeated starts keep
        /// only one Smart Start listener.
        /// </summary>
        void StartSmartListener()
        {
            if (myController.SerialApiVersion >= 0x08)
            {
                myController.SetSmartStartMode(true);
                myController.Cancel(_smartStartSupportToken);
                _smartStartSupportToken = myController.SmartStartSupport(LookupForDsk, BusySmartStartCallback, GetTimeoutValue(true));
            }
        }

        /// <summary>
        /// Applies the same post-inclusion security cleanup as AddNode to nodes added through Smart
        /// Start. Other result types are ignored, and no NodeIncluded event is raised.
        /// </summary>
        private void BusySmartStartCallback(bool isBusy, byte[] dsk, ActionResult res)
        {
            if (res is InclusionResult)
            {
                InclusionResult result = res as InclusionResult;
                if (result.AddRemoveNode != null && ((result.AddRemoveNode && result.AddRemoveNode.Id > 0) || result.AddRemoveNode.AddRemoveNodeStatus != AddRemoveNodeStatuses.None))
                {
                    if (result.AddRemoveNode.SubstituteStatus == SubstituteStatuses.Failed)
                    {
                        SecurityManager.SecurityManagerInfo.Network.ClearNodeSecure(result.AddRemoveNode.Id);
                        SecurityManager.SecurityManagerInfo.Network.SetNodeSecuritySchemesSpecified(result.AddRemoveNode.Id);
                    }
                }
            }
        }

        Pair<byte, byte[]> LookupForDsk(byte[] homeId)
        {
            Pair<byte, byte[]> inc = new Pair<byte, byte[]>();
            return inc;

        }
        #region Security manager
        /// <summary>
        /// Needs a controller opened by OpenController. It registers the secure class lists, builds
        /// a SecurityManager with the stored network keys and the send and receive substitution
        /// callbacks, and adds it with the S0 and S2 report tasks and the inclusion controller
        /// task. It then turns on the security class check and applies key and test settings.
        /// </summary>
        public void InitSecurityManager(IApplicationClient controller, TransmitOptions txOptions)
        {
            if(IsVerbose) this.Print("[InitSecurityManager] STARTED");
            if (controller == null)
                throw new Exception("Controller is not initialized");

            // The secure class lists are set on the network before the manager is created, so the
            // manager starts with them in place.
            myController.Network.SetCommandClassesSecure(SECURED_COMMAND_CLASSES.ToArray());
            myController.Network.SetCommandClassesSecureVirtual(SECURED_COMMAND_CLASSES_VIRTUAL.ToArray());
            if(IsVerbose) this.Print("[InitSecurityManager] Inizializzo SecurityManager");
            ZWave.BasicApplication.SecurityManager securityManager = new ZWave.BasicApplication.SecurityManager(myController.Network,
                ConfigurationItem.SecuritySettings.NetworkKeys,
                SendDataSubstitutionCallback,
                ReceiveDataSubstitutionCallback);


            // The PRK read in OpenController becomes the S2 secret key; a null PRK leaves the
            // manager's own value.
            if ((controller as Controller).PRK != null)
            {
                securityManager.SecurityManagerInfo.NVRSecretKeyS2 = (controller as Controller).PRK;
            }

            if (controller is IController)
            {
                securityManager.SerialApiVersion = (int)(controller as Controller).SerialApiVersion;
            }

            // The report tasks are added together with the manager so it can answer S0 and S2
            // requests. The inclusion controller task routes its updates to the two callbacks
            // below.
            controller.SessionClient.AddSubstituteManager(securityManager,
                securityManager.CreateSecurityReportTask(),
                securityManager.CreateSecurityS2ReportTask(),
                securityManager.CreateInclusionControllerSupportTask(InclusionControllerUpdateCallback, InclusionControllerStatusUpdateCallback));

            this.SecurityManager = securityManager;


            // Set after the manager is added to the session client and before
            // SetupSecurityManagerInfo applies keys and test settings.
            SecurityManager.SecurityManagerInfo.CheckIfSupportSecurityCC = true;

            SetupSecurityManagerInfo();
        }

        public void SetupSecurityManagerInfo()
        {
            SetupSecurityManagerInfo(true);
        }

        /// <summary>
        /// Prints whether the controller itself is S0 or S2 secure. It then installs the configured
        /// key for S0 and for each S2 class and activates them, with the S2 keys activated for node
        /// 0. When test settings are active it also applies S0 overrides and S2 test frames and
        /// extensions.
        /// </summary>
        public void SetupSecurityManagerInfo(bool isNodesSecurityUpdate)
        {
            if (IsVerbose) Print("[SetupSecurityManagerInfo] STARTED");

            if (myController.Network.IsNodeSecureS0())
            {
                if(IsVerbose) Print("[SetupSecurityManagerInfo] myController.Network.IsNodeSecureS0() = TRUE\n Node secure, it support S0 Command Class");
            }
            else
            {
                if(IsVerbose) Print("[SetupSecurityManagerInfo] myController.Network.IsNodeSecureS0() = FALSE\n Node not secure, it does not support S0 Command Class");
            }
            if (myController.Network.IsNodeSecureS2())
            {
                if(IsVerbose) Print("[SetupSecurityManagerInfo] myController.Network.IsNodeSecureS2() = TRUE\n Node secure, it support S2 Command Class");
            }
            else
            {
                if(IsVerbose) Print("[SetupSecurityManagerInfo] myController.Network.IsNodeSecureS@() = FALSE\n Node not secure, it does not support S2 Command Class");
            }


            if(IsVerbose) Print("[SetupSecurityManagerInfo] Qui MainVM aggiorna la sua versione grafica aggiungendo le classi sicure all'oggetto Nodo");
            if (ConfigurationItem != null && ConfigurationItem.SecuritySettings != null)
            {
                SecuritySettings securitySettings = ConfigurationItem.SecuritySettings;


                // The TestValue of each configured network key is what gets installed for every
                // class.
                SecurityManager.SecurityManagerInfo.SetTestNetworkKey(securitySettings.GetNetworkKey(SecuritySchemes.S0).TestValue, SecuritySchemes.S0);
                SecurityManager.SecurityManagerInfo.ActivateNetworkKeyS0();

                SecurityManager.SecurityManagerInfo.SetTestNetworkKey(securitySettings.GetNetworkKey(SecuritySchemes.S2_UNAUTHENTICATED).TestValue, SecuritySchemes.S2_UNAUTHENTICATED);
                SecurityManager.SecurityManagerInfo.ActivateNetworkKeyS2ForNode(0, SecuritySchemes.S2_UNAUTHENTICATED);

                SecurityManager.SecurityManagerInfo.SetTestNetworkKey(securitySettings.GetNetworkKey(SecuritySchemes.S2_AUTHENTICATED).TestValue, SecuritySchemes.S2_AUTHENTICATED);
                SecurityManager.SecurityManagerInfo.ActivateNetworkKeyS2ForNode(0, SecuritySchemes.S2_AUTHENTICATED);

                SecurityManager.SecurityManagerInfo.SetTestNetworkKey(securitySettings.GetNetworkKey(SecuritySchemes.S2_ACCESS).TestValue, SecuritySchemes.S2_ACCESS);
                SecurityManager.SecurityManagerInfo.ActivateNetworkKeyS2ForNode(0, SecuritySchemes.S2_ACCESS);

                // Each S0 override applies only when present: byte arrays must be non-null and
                // non-empty, and enums and delays need their Specified flag. Delays are stored in
                // seconds and multiplied by 1000. Example: DelayNonceGet 2 sets NONCE_GET_SEND to
                // 2000.
                if (ConfigurationItem.SecuritySettings.TestS0Settings.IsActive)
                {
                    if (securitySettings.TestS0Settings.NonceInNetworkKeySet != null && securitySettings.TestS0Settings.NonceInNetworkKeySet.Length != 0)
                    {
                        SecurityManager.SecurityManagerInfo.SetTestReceiverNonceS0((byte[])securitySettings.TestS0Settings.NonceInNetworkKeySet);
                    }
                    if (securitySettings.TestS0Settings.MACInNetworkKeySet != null && securitySettings.TestS0Settings.MACInNetworkKeySet.Length != 0)
                    {
                        SecurityManager.SecurityManagerInfo.SetTestMacS0((byte[])securitySettings.TestS0Settings.MACInNetworkKeySet);
                    }
                    if (securitySettings.TestS0Settings.ValueInNetworkKeySet != null && securitySettings.TestS0Settings.ValueInNetworkKeySet.Length != 0)
                    {
                        SecurityManager.SecurityManagerInfo.SetTestNetworkKeyS0InSet((byte[])securitySettings.TestS0Settings.ValueInNetworkKeySet);
                    }
                    if (securitySettings.TestS0Settings.ValueInSchemeGetSpecified)
                    {
                        SecurityManager.SecurityManagerInfo.SetTestSecuritySchemeS0((SecuritySchemes)securitySettings.TestS0Settings.ValueInSchemeGet);
                    }
                    if (securitySettings.TestS0Settings.ValueInSchemeInheritSpecified)
                    {
                        SecurityManager.SecurityManagerInfo.SetTestSecuritySchemeInInheritS0((SecuritySchemes)securitySettings.TestS0Settings.ValueInSchemeInherit);
                    }
                    if (securitySettings.TestS0Settings.DelaySchemeGetSpecified)
                    {
                        SecurityManager.SecurityManagerInfo.SetDelayS0(SecurityS0Delays.SCHEME_GET_SEND, securitySettings.TestS0Settings.DelaySchemeGet * 1000);
                    }
                    if (securitySettings.TestS0Settings.DelayNonceGetSpecified)
                    {
                        SecurityManager.SecurityManagerInfo.SetDelayS0(SecurityS0Delays.NONCE_GET_SEND, securitySettings.TestS0Settings.DelayNonceGet * 1000);
                    }
                    if (securitySettings.TestS0Settings.DelayNetworkKeySetSpecified)
                    {
                        SecurityManager.SecurityManagerInfo.SetDelayS0(SecurityS0Delays.NETWORK_KEY_SET_OUT_SEND, securitySettings.TestS0Settings.DelayNetworkKeySet * 1000);
                    }
                    if (securitySettings.TestS0Settings.DelayNonceReportSpecified)
                    {
                        SecurityManager.SecurityManagerInfo.SetDelayS0(SecurityS0Delays.NONCE_REPORT_SEND, securitySettings.TestS0Settings.DelayNonceReport * 1000);
                    }
                    if (securitySettings.TestS0Settings.DelaySchemeInheritSpecified)
                    {
                        SecurityManager.SecurityManagerInfo.SetDelayS0(SecurityS0Delays.SCHEME_INHERIT_SEND, securitySettings.TestS0Settings.DelaySchemeInherit * 1000);
                    }
                    // These reuse the setters called for the NetworkKeySet values, so when both
                    // are present the Verify values replace them. A Verify key also replaces the
                    // S0 key installed above.
                    if (securitySettings.TestS0Settings.NonceInNetworkKeyVerify != null && securitySettings.TestS0Settings.NonceInNetworkKeyVerify.Length != 0)
                    {
                        SecurityManager.SecurityManagerInfo.SetTestReceiverNonceS0((byte[])securitySettings.TestS0Settings.NonceInNetworkKeyVerify);
                    }
                    if (securitySettings.TestS0Settings.MACInNetworkKeyVerify != null && securitySettings.TestS0Settings.MACInNetworkKeyVerify.Length != 0)
                    {
                        SecurityManager.SecurityManagerInfo.SetTestMacS0((byte[])securitySettings.TestS0Settings.MACInNetworkKeyVerify);
                    }
                    if (securitySettings.TestS0Settings.ValueInNetworkKeyVerify != null && securitySettings.TestS0Settings.ValueInNetworkKeyVerify.Length != 0)
                    {
                        SecurityManager.SecurityManagerInfo.SetTestNetworkKey(securitySettings.TestS0Settings.ValueInNetworkKeyVerify, SecuritySchemes.S0);
                        SecurityManager.SecurityManagerInfo.ActivateNetworkKeyS0();
                    }
                    if (securitySettings.TestS0Settings.ValueInSchemeReportSpecified)
                    {
                        SecurityManager.SecurityManagerInfo.SetTestSecuritySchemeS0((SecuritySchemes)securitySettings.TestS0Settings.ValueInSchemeReport);
                    }
                    if (securitySettings.TestS0Settings.DelaySchemeReportSpecified)
                    {
                        SecurityManager.SecurityManagerInfo.SetDelayS0(SecurityS0Delays.SCHEME_REPORT_SEND, securitySettings.TestS0Settings.DelaySchemeReport * 1000);
                    }
                    // NONCE_REPORT_SEND is also set from DelayNonceReport above; when both are
                    // specified, this later value is the one that stays.
                    if (securitySettings.TestS0Settings.DelayNonceReportINSpecified)
                    {
                        SecurityManager.SecurityManagerInfo.SetDelayS0(SecurityS0Delays.NONCE_REPORT_SEND, securitySettings.TestS0Settings.DelayNonceReportIN * 1000);
                    }
                    // NONCE_GET_SEND is also set from DelayNonceGet above; when both are
                    // specified, this later value is the one that stays.
                    if (securitySettings.TestS0Settings.DelayNonceGetINSpecified)
                    {
                        SecurityManager.SecurityManagerInfo.SetDelayS0(SecurityS0Delays.NONCE_GET_SEND, securitySettings.TestS0Settings.DelayNonceGetIN * 1000);
                    }
                    if (securitySettings.TestS0Settings.DelayNetworkKeyVerifySpecified)
                    {
                        SecurityManager.SecurityManagerInfo.SetDelayS0(SecurityS0Delays.NETWORK_KEY_VERIFY_SEND, securitySettings.TestS0Settings.DelayNetworkKeyVerify * 1000);
                    }
                    if (securitySettings.TestS0Settings.DelaySchemeInheritReportSpecified)
                    {
                        SecurityManager.SecurityManagerInfo.SetDelayS0(SecurityS0Delays.SCHEME_INHERIT_REPORT_SEND, securitySettings.TestS0Settings.DelaySchemeInheritReport * 1000);
                    }
                }

                // Client-side authentication is only switched on here, never off, so a value set
                // earlier on the same manager stays on even if the setting is later cleared.
                if (securitySettings.IsCsaEnabled)
                {
                    SecurityManager.SecurityManagerInfo.TestEnableClientSideAuthS2 = true;
                }

                // Test frames and extensions replace earlier ones only when their lists are
                // non-empty; an empty list leaves what was set before.
                if (ConfigurationItem.SecuritySettings.TestS2Settings.IsActive)
                {
                    // Sets the user-specified test frames and delays before transmitting an encapsulated CC that are associated with a specific frame type.
                    if (ConfigurationItem.SecuritySettings.TestS2Settings.Frames.Count > 0)
                    {
                        SecurityManager.SecurityManagerInfo.ClearTestFramesS2();

                        foreach (var t in ConfigurationItem.SecuritySettings.TestS2Settings.Frames)
                        {
                            SecurityManager.SecurityManagerInfo.SetTestFrameCommandS2(t.FrameTypeV, t.Command);
                            // Delays are given in seconds and converted to milliseconds; an
                            // unspecified delay becomes 0.
                            SecurityManager.SecurityManagerInfo.SetTestFrameDelayS2(t.FrameTypeV, t.DelaySpecified ? t.Delay * 1000 : 0);
                            SecurityManager.SecurityManagerInfo.SetTestFrameEncryptedS2(t.FrameTypeV, t.IsEncrypted);
                            SecurityManager.SecurityManagerInfo.SetTestFrameMulticastS2(t.FrameTypeV, t.IsMulticast);
                            SecurityManager.SecurityManagerInfo.SetTestFrameBroadcastS2(t.FrameTypeV, t.IsBroadcast);
                            SecurityManager.SecurityManagerInfo.SetTestFrameNetworkKeyS2(t.FrameTypeV, t.NetworkKey, t.IsTemp);
                        }
                    }

                    // Sets the user-specified test extensions inserted in SPAN frames.
                    if (ConfigurationItem.SecuritySettings.TestS2Settings.Extensions.Count > 0)
                    { 
                        SecurityManager.SecurityManagerInfo.ClearTestExtensionsS2();

                        foreach (var t in ConfigurationItem.SecuritySettings.TestS2Settings.Extensions)
                        {
                            SecurityManager.SecurityManagerInfo.AddTestExtensionS2(t);
                        }
                        // Applied only when at least one extension was added, so the override flag
                        // goes unchanged when the list is empty.
                        SecurityManager.SecurityManagerInfo.SetTestIsOverrideExistingExtensionsS2(ConfigurationItem.SecuritySettings.TestS2Settings.IsOverrideExistingExtensions);
                    }
                }
            }
        }


        /// <summary>
        /// Clears the S2 DSK, key exchange and CSA PIN callbacks, leaving the manager without any
        /// of those handlers.
        /// </summary>
        private void RemoveS2SenderSideCallbacks()
        {
            Console.WriteLine("[RemoveS2SenderSideCallbacks] Called ");
            SecurityManager.SecurityManagerInfo.DSKNeededCallback = null;
            SecurityManager.SecurityManagerInfo.KEXSetConfirmCallback = null;
            SecurityManager.SecurityManagerInfo.CsaPinCallback = null;
        }
        private void RemoveS2ReceiverSideCallbacks()
        {
            Console.WriteLine("[RemoveS2ReceiverSideCallbacks] Called ");
            SecurityManager.SecurityManagerInfo.DSKVerificationOnReceiverCallback = null;
        }
        /// <summary>
        /// Installs the prompts used when including an S2 node. The DSK callback shows the DSK and
        /// returns the typed PIN as two bytes. The key exchange callback grants whatever
        /// securityKexDelegate returns and never allows CSA. SecurityManager must already exist.
        /// </summary>
        private void ApplyS2SenderSideCallbacks()
        {
            Console.WriteLine("[ApplyS2SenderSideCallbacks] Called ");
            // DSK needed callback
            SecurityManager.SecurityManagerInfo.DSKNeededCallback = (byte nodeId, byte[] DSKFull) =>
            {
                // The first two DSK bytes form the PIN, padded to five digits. The remaining bytes
                // follow two per group, each group ending with a dash except the last.
                string pin = Tools.GetInt32(DSKFull.Take(2).ToArray()).ToString("00000");
                StringBuilder sb = new StringBuilder();
                for (int i = 2; i < DSKFull.Length; i = i + 2)
                {
                    if(i >= DSKFull.Length - 2) sb.AppendLine(Tools.GetInt32(DSKFull.Skip(i).Take(2).ToArray()).ToString("00000"));
                    else sb.AppendLine(Tools.GetInt32(DSKFull.Skip(i).Take(2).ToArray()).ToString("00000")+"-");
                }
                
                pin += "\n"+sb.ToString();
                Console.WriteLine("Partial DSK: " + pin);

                Console.WriteLine("Enter first five digits and verify all other numbers: ");
                string v = securityPinDelegate();
                // True for any non-empty input. Text that does not parse, including whitespace
                // only, leaves i at 0 and returns two zero bytes. Example: "12345" gives {0x30,
                // 0x39}. Null or empty input returns null.
                if(!string.IsNullOrEmpty(v) || !string.IsNullOrWhiteSpace(v))
                {
                    int i = 0;
                    int.TryParse(v, out i);
                    byte[] s = new byte[] { (byte)(i >> 8), (byte)(i) };
                    Console.WriteLine("Byte che tornano = "+s[0].ToString()+s[1].ToString());
                    return new byte[] { (byte)(i >> 8), (byte)(i) };
                }
                return null;
            };
            //Key Exchange Request callback
            SecurityManager.SecurityManagerInfo.KEXSetConfirmCallback = (requestedSchemes, isClientSideAuthRequested) =>
            {
                // Always confirms and never allows client-side authentication. The granted list is
                // exactly what securityKexDelegate returns for the requested schemes, so that
                // delegate must be set.
                KEXSetConfirmResult confirmResult = new KEXSetConfirmResult();
                confirmResult.IsConfirmed = true;
                confirmResult.IsAllowedCSA = false;
                confirmResult.GrantedSchemes = new List<SecuritySchemes>();

                confirmResult.GrantedSchemes = securityKexDelegate(requestedSchemes);

                return confirmResult;
            };
        }
        private void ApplyS2ReceiverSideCallbacks()
        {
            Console.WriteLine("[ApplyS2SenderSideCallbacks] Called");
            SecurityManager.SecurityManagerInfo.DSKVerificationOnReceiverCallback = () =>
            {
                Console.WriteLine("[ApplyS2ReceiverSideCallbacks] Chiunque legga questo log informi chi di dovere, manca l'implementazione per l'oggetto che richiede le prime 10 cifre dell'DSK");
                byte[] v = null;

                return v;
            };
            SecurityManager.SecurityManagerInfo.DskPinCallback = () =>
            {
                Console.WriteLine("[ApplyS2ReceiverSideCallbacks] Chiunque legga questo log informi chi di dovere, manca l'implementazione per l'oggetto che dice di inserire il pin sul controller che sta includendo");
            };
        }



        public void InclusionControllerStatusUpdateCallback(ActionToken token, bool isCompleted)
        {
            if (!isCompleted)
            {
                Console.WriteLine("InclusionControllerStatusUpdateCallback da verificare quando viene chiamata FALSE");
            }
            else
            {
                Console.WriteLine("InclusionControllerStatusUpdateCallback da verificare quando viene chiamata TRUE");
            }
        }

        /// <summary>
        /// Works on a pool thread. It takes node info either directly or from a lifeline setup
        /// result, and for a non-zero node id asks the controller for that node's protocol info.
        /// The lifeline case also calls RegisterWakeupIntervalForNode when the result requests a
        /// wake-up interval.
        /// </summary>
        public void InclusionControllerUpdateCallback(ActionResult result)
        {
            ThreadPool.QueueUserWorkItem(delegate
            {
                RequestNodeInfoResult includedNodeInfo = null;
                if (result is RequestNodeInfoResult)
                {
                    includedNodeInfo = (RequestNodeInfoResult)result;
                }
                else if (result is SetupNodeLifelineResult)
                {
                    includedNodeInfo = ((SetupNodeLifelineResult)result).NodeInfo.RequestNodeInfo;

                    if (((SetupNodeLifelineResult)result).SetWakeUpInterval)
                    {
                        RegisterWakeupIntervalForNode(includedNodeInfo.NodeId);
                    }

                }

                if (includedNodeInfo != null && includedNodeInfo.NodeId > 0)
                {
                    {
                        GetNodeProtocolInfoResult infoResult = myController.GetProtocolInfo(includedNodeInfo.NodeId, false);
                    }
                }
            });
        }

        private void RegisterWakeupIntervalForNode(byte nodeId)
        {

        }

        #endregion
        #endregion
        #endregion
        #endregion
        #region Queue handling
        /// <summary>
        /// Polling loop over the static eCon. Each pass sends at most one queued command and then
        /// sleeps 50 ms, so N queued commands take at least N×50 ms plus send time. SendCommand
        /// returns only after SendData does, so a slow send holds back the rest.
        /// </summary>
        public class ZWaveQueuedCommands
        {
            public static EveController eCon;
            public static void DoWork()
            {
                // The exit flag is checked once per pass, so after StopListener sets it the loop
                // finishes its current sleep before ending.
                while (!EveController.ZWaveQueuedCommands_exit)
                {
                    if (eCon.commands_queue.Count > 0)
                    {
                        zwave_command zc;
                        eCon.commands_queue.TryDequeue(out zc);
                        eCon.SendCommand(zc.nodeId, zc.data);
                    }
                    // Sleeps after every pass, including ones that sent a command, which sets the
                    // 50 ms spacing between consecutive sends.
                    Thread.Sleep(50);
                }
            }
        }
        #endregion
    }
}
