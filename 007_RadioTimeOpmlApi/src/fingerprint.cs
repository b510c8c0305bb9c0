/*
 * Turns a submitted fingerprint form into enroll or delete requests on a fingerprint device, and
 * keeps a local SQLite table that maps each enrolled finger to a scenario ID. msFingerPrintForm
 * reads the form's selector parameters, calls the blocking msFingerPrintServer methods and sends a
 * result text with the client ID through onMessage. msFingerPrintServer starts the device bridge
 * on its own thread. Each request is sent to the bridge and then waits up to 120 seconds on one
 * shared ManualResetEvent, which onResponse sets after storing whether the reply was FP_OK. When
 * the device reports a logged finger, onLogged reads this device's rows and raises
 * onActivateScenario for every row with that finger. Init must run first, because requests return
 * false until onConnected has fired.
 */
using System;
using System.Collections.Generic;
using Logic.Components.EVE;

/// <summary>
/// Form logic for one fingerprint form component. _formType decides whether a submission enrolls or
/// deletes, and all device work goes through the server passed in.
/// </summary>
public class msFingerPrintForm : formBaseLogic
{
    private const string okEnrollFingerMessage = "Finger enroll done";
    private const string errorEnrollFingerMessage = "Finger enroll  error";
    private const string okRemoveFingerMessage = "Finger removed";
    private const string errorRemoveFingerMessage = "Finger error";
    private const string okRemoveAllFingersMessage = "Remove all done";
    private const string errorRemoveAllFingersMessage = "Remove all error";
    private EmsFingerPrintFormType _formType = EmsFingerPrintFormType.Unknown;
    private msFingerPrintServer _server = null;
    /// <summary>
    /// Receives the result text and the form's clientID. When it is unset, results are still
    /// computed but not reported.
    /// </summary>
    private msFingerPrintFormMessageEvent _onMessage = null;


    public msFingerPrintForm(string formComponentID, EmsFingerPrintFormType formType, msFingerPrintServer server) : base(formComponentID)
    {
        _formType = formType;
        _server = server;
    }
    /// <summary>
    /// Runs only when a server is set and pressedButton is 3. It blocks for as long as the server
    /// call takes, which can be up to 120 seconds.
    /// </summary>
    public override void ExecuteLogic(msFormModel form)
    {
        if (_server != null && form.pressedButton == 3)
        {
            bool operationResult = false;
            string componentMessage = "";
            switch (_formType)
            {
                case EmsFingerPrintFormType.Enroll:
                    int fingerID = -1;
                    bool isAdmin = false;
                    int releIndex = -1;
                    int scenarioIndex = -1;
                    try
                    {

                        // Each selector is looked up under the "callerio" plugin by the form's uid
                        // plus a fixed suffix, so a form with uid "f1" reads "f1_fingerSelector".
                        // A missing selector leaves fingerID at -1, and no enroll is attempted.
                        EVEParameter formFID = (EVEParameter)GarvoTix.PlugIn.globalComponentList.findComponentsByUserDataPluginAndUID("callerio", form.uid + "_fingerSelector");
                        EVEParameter formIsAdmin = (EVEParameter)GarvoTix.PlugIn.globalComponentList.findComponentsByUserDataPluginAndUID("callerio", form.uid + "_userTypeSelector");
                        EVEParameter formRemoteScenario = (EVEParameter)GarvoTix.PlugIn.globalComponentList.findComponentsByUserDataPluginAndUID("callerio", form.uid + "_remoteScenarioSelector");
                        EVEParameter formRele = (EVEParameter)GarvoTix.PlugIn.globalComponentList.findComponentsByUserDataPluginAndUID("callerio", form.uid + "_releAssociatedSelector");
                        if (formFID != null && formIsAdmin != null && formRemoteScenario != null && formRele != null)
                        {
                            fingerID = formFID.getValueAsInt();
                            isAdmin = formIsAdmin.getValueAsBoolean();
                            // The selector value is zero-based. Adding 1 makes selector values 0
                            // to 2 into releIndex 1 to 3; a value of 3 gives 4, which the check
                            // below rejects.
                            releIndex = formRele.getValueAsInt() + 1;
                            scenarioIndex = formRemoteScenario.getValueAsInt();
                            // Finger IDs must be positive, and the server also caps them at 400. A
                            // scenarioIndex past the end of the server's scenario list still
                            // enrolls the finger but stores no scenario row.
                            if (fingerID > 0 && releIndex > 0 && releIndex <= 3 && scenarioIndex >= 0)
                            {
                                // The user-type selector value true selects Admin enrollment and
                                // false selects User enrollment.
                                if (isAdmin)
                                {
                                    operationResult = _server.EnrollFinger(fingerID, EmsFingerType.Admin, releIndex, scenarioIndex);
                                }
                                else
                                {
                                    operationResult = _server.EnrollFinger(fingerID, EmsFingerType.User, releIndex, scenarioIndex);
                                }
                            }
                        }

                    }
                    catch (Exception)
                    {

                    }
                    // An exception in the lookups or in the enrollment leaves operationResult
                    // false, so the enroll error text is sent.
                    componentMessage = operationResult ? okEnrollFingerMessage : errorEnrollFingerMessage;
                    break;
                // The remove-all selector takes priority: when it is true, the finger value is
                // read but ignored.
                case EmsFingerPrintFormType.Delete:
                    int fingerIndex = -1;
                    bool isDeleteAll = false;
                    EVEParameter _formFID = (EVEParameter)GarvoTix.PlugIn.globalComponentList.findComponentsByUserDataPluginAndUID("callerio", form.uid + "_fingerSelector");
                    EVEParameter _formRemoveAll = (EVEParameter)GarvoTix.PlugIn.globalComponentList.findComponentsByUserDataPluginAndUID("callerio", form.uid + "_removeAllSelector");
                    if (_formFID != null && _formRemoveAll != null)
                    {
                        fingerIndex = _formFID.getValueAsInt();
                        isDeleteAll = _formRemoveAll.getValueAsBoolean();
                        if (isDeleteAll)
                        {
                            operationResult = _server.DeleteAllFingers();
                        }
                        else if (fingerIndex > 0)
                        {
                            // With remove-all off and a finger value of 0 or less, no call is made
                            // and the single-finger error text is sent.
                            operationResult = _server.DeleteFinger(fingerIndex);
                        }
                    }
                    // The text pair is chosen by isDeleteAll even when the lookups failed. In that
                    // case isDeleteAll is still false, so the single-finger error is reported.
                    if (isDeleteAll)
                    {
                        componentMessage = operationResult ? okRemoveAllFingersMessage : errorRemoveAllFingersMessage;
                    }
                    else
                    {
                        componentMessage = operationResult ? okRemoveFingerMessage : errorRemoveFingerMessage;
                    }
                    break;
            }
            // Only the Enroll and Delete cases set a message, so any other form type reports
            // nothing.
            if (!string.IsNullOrEmpty(componentMessage))
            {
                if (_onMessage != null)
                {
                    _onMessage(componentMessage, form.clientID);
                }
            }
        }
    }
    public msFingerPrintFormMessageEvent onMessage
    {
        get { return _onMessage; }
        set { _onMessage = value; }
    }
}
/// <summary>
/// One instance per device address. It owns the bridge, the thread that starts it, and this
/// device's rows in callerio_finger_action, keyed by _deviceUUID.
/// </summary>
public class msFingerPrintServer
{
    public msFingerPrintLoggedServerEvent onActivateScenario
    {
        get { return _onActivateScenario; }
        set { _onActivateScenario = value; }
    }
    public string IP
    {
        get { return _ip; }
    }
    public string deviceUUID
    {
        get { return _deviceUUID; }
    }
    private xsFingerPrint _calleRioFingerBridge = null;
    private syvelinThread _serverThread = null;
    private msFingerPrintLoggedServerEvent _onActivateScenario = null;
    /// <summary>
    /// The single wait handle for every request type. Any reply releases whichever request is
    /// waiting, so requests must not overlap. _responseStatus holds the FP_OK check of the most
    /// recent reply.
    /// </summary>
    private System.Threading.ManualResetEvent _enrollMutex = new System.Threading.ManualResetEvent(false);
    private System.Threading.ManualResetEvent _deleteMutex = null;
    private bool _responseStatus = false;
    private string _ip = "";
    private string _deviceUUID = "";
    /// <summary>
    /// The list that enroll calls index with scenarioIndex. This is the caller's own list, held by
    /// reference.
    /// </summary>
    private List<string> _scenariosID = new List<string>();
    private bool _isConnected = false;
    private SQLite.SQLiteAsyncConnection _databaseConnection = null;

    /// <summary>
    /// If ip does not parse as an IPAddress, the bridge stays null and IP stays empty. Init then
    /// does nothing, and every request returns false.
    /// </summary>
    public msFingerPrintServer(string ip, string uuid, SQLite.SQLiteAsyncConnection databaseConnection, List<string> scenariosID)
    {
        _isConnected = false;
        _deviceUUID = uuid;
        _databaseConnection = databaseConnection;
        _scenariosID = scenariosID;
        System.Net.IPAddress address = null;
        if (System.Net.IPAddress.TryParse(ip, out address))
        {
            _calleRioFingerBridge = new xsFingerPrint(ip);
            _ip = ip;
        }
    }
    public void Init()
    {
        if (_calleRioFingerBridge != null)
        {
            // The bridge is started on its own syvelinThread so that Init returns at once. The
            // connection is signalled later through onConnected.
            _serverThread = new syvelinThread(InitXnServer);
            _serverThread.Start();
        }
    }
    private void InitXnServer(syvelinThread thread)
    {
        // Handlers are attached before Start so that the connect callback and early replies are
        // not missed.
        _calleRioFingerBridge.onConnectedCallback += onConnected;
        _calleRioFingerBridge.onResponse += onResponse;
        _calleRioFingerBridge.onLogged += onLogged;
        _calleRioFingerBridge.Start();
        // After Start, this thread does no more work; it only blocks in WaitForExit with a
        // 10-second timeout.
        while (thread.WaitForExit(10000))
        {
        }
    }

    // Xn Event
    private void onConnected()
    {
        // This flag gates EnrollFinger, DeleteFinger and DeleteAllFingers, which all return false
        // until it is set.
        _isConnected = true;
    }
    private void onResponse(ExsFingerMethod method, ExsFingerResponseStatus responseStatus)
    {
        // Every listed method, including FingerEvent and FingerResponse, stores the FP_OK check
        // and releases the waiting request. A method not listed leaves both untouched, so the
        // request waits until its timeout.
        switch (method)
        {
            case ExsFingerMethod.FingerDelete:
                _responseStatus = responseStatus == ExsFingerResponseStatus.FP_OK;
                _enrollMutex.Set();
                break;
            case ExsFingerMethod.FingerDeleteAll:
                _responseStatus = responseStatus == ExsFingerResponseStatus.FP_OK;
                _enrollMutex.Set();
                break;
            case ExsFingerMethod.FingerEnroll:
                _responseStatus = responseStatus == ExsFingerResponseStatus.FP_OK;
                _enrollMutex.Set();
                break;
            case ExsFingerMethod.FingerEvent:
                _responseStatus = responseStatus == ExsFingerResponseStatus.FP_OK;
                _enrollMutex.Set();
                break;
            case ExsFingerMethod.FingerResponse:
                _responseStatus = responseStatus == ExsFingerResponseStatus.FP_OK;
                _enrollMutex.Set();
                break;
        }
    }
    private void onLogged(int index)
    {
        System.Console.WriteLine("Logged");
        // index is the finger ID reported by the device. Every stored row for this device with
        // that fingerID fires onActivateScenario once, and a finger with no row fires nothing.
        List<msFingerActionDB> _fingers = ReadToDatabase(_deviceUUID);
        foreach (msFingerActionDB _finger in _fingers)
        {
            if (_finger.fingerID == index)
            {
                System.Console.WriteLine("Call scenario: " + _finger.scenarioID);
                if (_onActivateScenario != null)
                {
                    _onActivateScenario(_finger.scenarioID);
                }
            }
        }
    }
    private void WriteToDatabase(msFingerActionModel action)
    {
        // INSERT OR REPLACE only replaces on the id primary key, which autoincrements, so the
        // finger's old row is removed first: re-enrolling the same finger replaces its scenario.
        string r = "INSERT OR REPLACE INTO callerio_finger_action(UUID,scenarioID,fingerID) " +
            "VALUES(?,?,?)";
        RemoveFingerFromDB((int)action.fingerID);
        if (_databaseConnection != null)
        {
            try
            {
                // Wait blocks until the insert finishes. A database exception is swallowed, so
                // EnrollFinger still returns true even though no scenario row was written.
                _databaseConnection.ExecuteAsync(r, action.UUID, action.scenarioID, action.fingerID).Wait();
            }
            catch (Exception er)
            {

            }
        }
    }
    private List<msFingerActionDB> ReadToDatabase(string uuid)
    {
        List<msFingerActionDB> r = new List<msFingerActionDB>();
        // Rows are filtered only by UUID; callers match fingerID themselves.
        string s = "SELECT * FROM callerio_finger_action WHERE UUID = ?";
        if (_databaseConnection != null)
        {
            try
            {
                // Returns an empty list when there is no connection or the query fails.
                r = _databaseConnection.QueryAsync<msFingerActionDB>(s, uuid).GetAwaiter().GetResult();
            }
            catch (Exception er)
            {

            }
        }
        return r;
    }
    /// <summary>
    /// Deletes only this device's row for that finger. A finger with no row is left as it is,
    /// without error.
    /// </summary>
    private void RemoveFingerFromDB(int finger)
    {
        string r = "DELETE FROM callerio_finger_action WHERE UUID = ? AND fingerID = ?; ";
        if (_databaseConnection != null)
        {
            try
            {
                _databaseConnection.ExecuteAsync(r, _deviceUUID, finger).Wait();
            }
            catch (Exception er)
            {

            }
        }
    }
    /// <summary>
    /// Clears every row for _deviceUUID and leaves other devices' rows untouched.
    /// </summary>
    private void RemoveAllFingersFromDB()
    {
        string r = "DELETE FROM callerio_finger_action WHERE UUID = ?; ";
        if (_databaseConnection != null)
        {
            try
            {
                _databaseConnection.ExecuteAsync(r, _deviceUUID).Wait();
            }
            catch (Exception er)
            {

            }
        }
    }

    // Methods
    /// <summary>
    /// WARNING: can freeze the thread when executed ( ~120s )
    /// </summary>
    /// <param name="index"></param>
    /// <param name="fingerType"></param>
    /// <returns></returns>
    public bool EnrollFinger(int index, EmsFingerType fingerType, int releAssociated, int scenarioIndex)
    {
        // The index is bounded only from above here; ExecuteLogic supplies the lower bound of 1.
        // The Admin and User branches differ only in which bridge method is called.
        if (index <= 400 && _calleRioFingerBridge != null && _isConnected)
        {
            if (fingerType == EmsFingerType.Admin)
            {
                if (_enrollMutex == null)
                {
                    _enrollMutex = new System.Threading.ManualResetEvent(false);
                }
                _calleRioFingerBridge.FingerEnrollAdmin(index, releAssociated);
                // Succeeds only if a reply arrives within 120000 ms (two minutes) and that reply
                // was FP_OK. A timeout returns false even if the device enrolls the finger later.
                bool result = _enrollMutex.WaitOne(120000) && _responseStatus;
                // Reset re-arms the handle for the next request. Without it, the next WaitOne
                // would return at once with the stale status.
                _enrollMutex.Reset();
                // Example: with three scenario IDs, scenarioIndex 2 stores the third ID, while
                // scenarioIndex 3 stores nothing but the call still returns true.
                if (result && _scenariosID.Count > scenarioIndex)
                {
                    WriteToDatabase(new msFingerActionModel(_deviceUUID, _scenariosID[scenarioIndex], (uint)index));
                }
                return result;
            }
            else if (fingerType == EmsFingerType.User)
            {
                if (_enrollMutex == null)
                {
                    _enrollMutex = new System.Threading.ManualResetEvent(false);
                }
                _calleRioFingerBridge.FingerEnrollUser(index, releAssociated);
                bool result = _enrollMutex.WaitOne(120000) && _responseStatus;
                _enrollMutex.Reset();
                if (result && _scenariosID.Count > scenarioIndex)
                {
                    WriteToDatabase(new msFingerActionModel(_deviceUUID, _scenariosID[scenarioIndex], (uint)index));
                }
                return result;
            }
        }
        return false;
    }
    /// <summary>
    /// WARNING: can freeze the thread when executed ( ~120s )
    /// </summary>
    /// <param name="index"></param>
    public bool DeleteFinger(int index)
    {
        if (index <= 400 && _calleRioFingerBridge != null && _isConnected)
        {
            if (_enrollMutex == null)
            {
                _enrollMutex = new System.Threading.ManualResetEvent(false);
            }
            // The row is removed only after an FP_OK reply, so a failed or timed-out delete keeps
            // the finger's scenario mapping.
            _calleRioFingerBridge.DeleteUser(index);
            bool result = _enrollMutex.WaitOne(120000) && _responseStatus;
            if (result)
            {
                RemoveFingerFromDB(index);
            }
            _enrollMutex.Reset();
            return result;
        }
        return false;
    }
    /// <summary>
    /// WARNING: can freeze the thread when executed ( ~120s )
    /// </summary>
    public bool DeleteAllFingers()
    {
        // There is no index bound here; the call needs only the bridge and a connection.
        if (_calleRioFingerBridge != null && _isConnected)
        {
            if (_enrollMutex == null)
            {
                _enrollMutex = new System.Threading.ManualResetEvent(false);
            }
            _calleRioFingerBridge.DeleteAll();
            bool result = _enrollMutex.WaitOne(120000) && _responseStatus;
            // As in DeleteFinger, the device's rows are removed only after it confirms.
            if (result)
            {
                RemoveAllFingersFromDB();
            }
            _enrollMutex.Reset();
            return result;
        }
        return false;
    }
}
/// <summary>
/// Read-only value passed to WriteToDatabase. Its three properties fill the UUID, scenarioID and
/// fingerID columns.
/// </summary>
public class msFingerActionModel
{
    private string _uuid = "";
    private string _scenarioID = "";
    private uint _fingerID = 0;

    public msFingerActionModel(string uuid, string scenarioID, uint fingerID)
    {
        _uuid = uuid;
        _scenarioID = scenarioID;
        _fingerID = fingerID;
    }
    public string UUID
    {
        get { return _uuid; }
    }
    public string scenarioID
    {
        get { return _scenarioID; }
    }
    public uint fingerID
    {
        get { return _fingerID; }
    }
}
/// <summary>
/// Database manipulation
/// </summary>
[SQLite.Table("callerio_finger_action")]
public class msFingerActionDB
{
    /// <summary>
    /// The mapping attributes make id the autoincrementing primary key. UUID and fingerID have no
    /// unique constraint here.
    /// </summary>
    [SQLite.PrimaryKey, SQLite.NotNull, SQLite.AutoIncrement]
    public int id { get; set; }
    [SQLite.NotNull]
    public string UUID { get; set; }
    [SQLite.NotNull]
    public string scenarioID { get; set; }
    [SQLite.NotNull]
    public uint fingerID { get; set; }
}
