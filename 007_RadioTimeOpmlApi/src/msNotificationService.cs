/*
 * Sends push notifications to the devices of a list of users under one license.
 * DispatchNotificationToAll asks GetIDsByUsernames for the matching device IDs, each tagged with
 * its push platform and server type. For every device it reloads that server type's credentials
 * from msNotificationSettings, builds a fresh msPushNotificationServer and dispatches with a
 * profile chosen for that device. GetIDsByUsernames downloads the license's device registry over
 * HTTP and filters its JSON down to known platforms, known server types and listed users. The
 * static serverType is shared by all instances and is overwritten for each dispatched device.
 */
using System;
using System.Collections.Generic;
using fastJSON;
using syvelin;
using System.Net;

class msNotificationService
{
    /// <summary>
    /// Static and rewritten inside the dispatch loop, so the field initializers and constructor of
    /// an instance created later read the server type of the last device dispatched by any
    /// instance, rather than the initial EVE.
    /// </summary>
    static ENotificationServerType serverType = ENotificationServerType.EVE;
    private msPushNotificationServer _pushServer = null;
    private List<string> _userList = new List<string>();
    /// <summary>
    /// Static and never changed in this class, so every credential lookup and push server here uses
    /// the non-debug settings.
    /// </summary>
    static bool isDebug = false;

    private string androidSenderID  = msNotificationSettings.getDataByTypeAndServerType(serverType, ENotificationDataType.androidSenderID, isDebug);
    private string androidAuthToken = msNotificationSettings.getDataByTypeAndServerType(serverType, ENotificationDataType.androidAuthToken, isDebug);
    private string WNSpackageName   = msNotificationSettings.getDataByTypeAndServerType(serverType, ENotificationDataType.WNSpackageName, isDebug);
    private string WNSpackageSecurityIdentifier = msNotificationSettings.getDataByTypeAndServerType(serverType, ENotificationDataType.WNSpackageSecurityIdentifier, isDebug);
    private string WNSclientSecret              = msNotificationSettings.getDataByTypeAndServerType(serverType, ENotificationDataType.WNSclientSecret, isDebug);
    private string APNS_Path        = msNotificationSettings.getDataByTypeAndServerType(serverType, ENotificationDataType.APNSCertificatePath, isDebug);

    /// <summary>
    /// usersList is kept by reference, so later changes to the caller's list change which users
    /// dispatches target; the credentials come from the current static serverType.
    /// </summary>
    public msNotificationService(List<string> usersList)
    {
        androidSenderID = msNotificationSettings.getDataByTypeAndServerType(serverType, ENotificationDataType.androidSenderID, isDebug);
        androidAuthToken = msNotificationSettings.getDataByTypeAndServerType(serverType, ENotificationDataType.androidAuthToken, isDebug);
        WNSpackageName = msNotificationSettings.getDataByTypeAndServerType(serverType, ENotificationDataType.WNSpackageName, isDebug);
        WNSpackageSecurityIdentifier = msNotificationSettings.getDataByTypeAndServerType(serverType, ENotificationDataType.WNSpackageSecurityIdentifier, isDebug);
        WNSclientSecret = msNotificationSettings.getDataByTypeAndServerType(serverType, ENotificationDataType.WNSclientSecret, isDebug);
        APNS_Path = msNotificationSettings.getDataByTypeAndServerType(serverType, ENotificationDataType.APNSCertificatePath, isDebug);
        this._pushServer = new msPushNotificationServer(ENotificationPlatformType.All, isDebug, androidSenderID, androidAuthToken, APNS_Path, WNSpackageName, WNSpackageSecurityIdentifier, WNSclientSecret);
        this._userList = usersList;
    }

    /*
     * @metodo       : DispatchNotificationToAll
     * @parametri    : title, message, licenseID
     * @descrizione  : invia una notifica aa tutti gli utenti appartenenti alla lista
     *                 Se viene passato il parametro <notification_profile> viene usato in automatico
     *                 altrimenti viene usato un profilo di default in base al tipo di server
     * @ritorna      : void
    */
    public void DispatchNotificationToAll(string title, string message, string licenseID, string notification_profile = "", string referenceCmp = "")
    {

        // Preparo una stringa  in modo da non andarmela a perdere  il cambiamento di notification_profile...
        string tmpNotProfile = notification_profile; 

        // An empty dictionary, whether from no matches or a failed download, means the loop runs
        // zero times and nothing is sent.
        Dictionary<string, NotificationData> dizRisultato = GetIDsByUsernames(_userList, licenseID);
        foreach (string deviceId in dizRisultato.Keys)
        {
            // A failure for one device is caught below and logged, so the remaining devices still
            // get their notification.
            try
            {
                // Credentials and the push server are rebuilt for every device because each device
                // may belong to a different server type; this replaces the constructor's push
                // server on the first iteration.
                serverType = dizRisultato[deviceId].serverType;
                androidSenderID = msNotificationSettings.getDataByTypeAndServerType(serverType, ENotificationDataType.androidSenderID, isDebug);
                androidAuthToken = msNotificationSettings.getDataByTypeAndServerType(serverType, ENotificationDataType.androidAuthToken, isDebug);
                WNSpackageName = msNotificationSettings.getDataByTypeAndServerType(serverType, ENotificationDataType.WNSpackageName, isDebug);
                WNSpackageSecurityIdentifier = msNotificationSettings.getDataByTypeAndServerType(serverType, ENotificationDataType.WNSpackageSecurityIdentifier, isDebug);
                WNSclientSecret = msNotificationSettings.getDataByTypeAndServerType(serverType, ENotificationDataType.WNSclientSecret, isDebug);
                APNS_Path = msNotificationSettings.getDataByTypeAndServerType(serverType, ENotificationDataType.APNSCertificatePath, isDebug);
                _pushServer = new msPushNotificationServer(ENotificationPlatformType.All, isDebug, androidSenderID, androidAuthToken, APNS_Path, WNSpackageName, WNSpackageSecurityIdentifier, WNSclientSecret);

                // Restoring the caller's profile matters because a blank profile is replaced with
                // a default below. For example, with a blank profile a Giove device gets "giove";
                // without this line, the next EVE device would also get "giove" instead of "eve".
                notification_profile = tmpNotProfile; //Reinizializzo il profilo di notifica per la prossima chiamata

                // A null, empty or whitespace-only profile counts as blank; the server type then
                // picks the profile, and a type not listed keeps "eve".
                if(string.IsNullOrEmpty(notification_profile) || string.IsNullOrWhiteSpace(notification_profile))
                {
                    notification_profile = "eve"; //Default Profile
                    switch (dizRisultato[deviceId].serverType)
                    {
                        case ENotificationServerType.EVE:
                            notification_profile = "eve";
                            break;
                        case ENotificationServerType.Giove:
                            notification_profile = "giove";
                            break;
                        case ENotificationServerType.iotGaltenex:
                            notification_profile = "iotgaltenex";
                            break;
                        case ENotificationServerType.Ecool_i:
                            notification_profile = "artecoecooli";
                            break;
                    }
                }
                _pushServer.DispatchNotification(deviceId, dizRisultato[deviceId].notificationPlatformType, message, title, notification_profile, referenceCmp, _userList);
            }
            catch (Exception ex)
            {
                System.Console.WriteLine("[Notification][Exception][{0}]", ex.Message);
            }
        }
    }

    /*
     * @metodo       : GetIDsByUsernames
     * @parametri    : usernames (List), licenseID
     * @descrizione  : restituisce i device_id corrispondenti agli utenti appartenenti alla lista passata come
     *                 parametro aventi <licenseID> come uid.
     * @ritorna      : Dictionary<string, NotificationData>
    */
    private Dictionary<String, NotificationData> GetIDsByUsernames(List<string> usernames, string licenseID)
    {
        // Keys are device IDs, so a device listed under several matching users is added only once,
        // with the platform and server type of its first match.
        Dictionary<String, NotificationData> Tmp = new Dictionary<String, NotificationData>();

        // A null licenseID is sent as an empty par1 value, and escaping keeps characters such as &
        // or spaces from breaking the query.
        string webResponseUrl = string.Format(msNotificationSettings.registryUrl + "?par1={0}", Uri.EscapeDataString(licenseID ?? ""));

        try
        {
            //Recupero i valori nella tabella DEVICE_LOGIN lato server
            //Apro una WebRequest e leggo il valore della risposta
            WebClient wc = new WebClient();

            // DownloadString blocks until the whole response arrives, and any network error jumps
            // to the catch below.
            string gcmIdResults = wc.DownloadString(new Uri(webResponseUrl));

            //parso la stringa restituita con fastJSON
            List<object> results = fastJSON.JSON.Parse(gcmIdResults) as List<object>;

            // Each item must be an object with devicetype, accounts and applicationtype. A missing
            // key or a non-object item throws and stops the whole scan, but entries added before
            // that are still returned.
            foreach (Dictionary<string, object> item in results)
            {
                string devicetype = item["devicetype"].ToString();
                string accounts = item["accounts"].ToString();
                string applicationtype = item["applicationtype"].ToString();

                
                ENotificationServerType currentServerType = ENotificationServerType.Unknown;
                // Only these four application labels are recognised, matched exactly and
                // case-sensitively; "_Eccol_i" maps to Ecool_i as written. Any other label leaves
                // Unknown, which later excludes all of that item's users.
                switch (applicationtype)
                {
                    case "_EVE":
                        currentServerType = ENotificationServerType.EVE;
                        break;
                    case "_Giove":
                        currentServerType = ENotificationServerType.Giove;
                        break;
                    case "_iotGaltenex":
                        currentServerType = ENotificationServerType.iotGaltenex;
                        break;
                    case "_Eccol_i":
                        currentServerType = ENotificationServerType.Ecool_i;
                        break;
                }

                //Se la tabella accounts non e' vuota
                if (accounts != "{}")
                {

                    //Recupero direttamente l'oggetto REPEATER->user (il parsing di REPEATER restituisce una Dictionary eventualmente vuota )
                    Dictionary<string, object> repeater = fastJSON.JSON.Parse(accounts) as Dictionary<string, object>;
                    // accounts is read as JSON text and parsed a second time; only a data object
                    // holding a user list is used, and the literal "{}" has already been skipped.
                    repeater = repeater["data"] as Dictionary<string, object>;

                    // il parsing di user sara' sicuramente una lista di Dictionary ( List<Dictionary<string, object>> )
                    List<object> results_user = repeater["user"] as List<object>;

                    string currUsername = "";
                    ENotificationPlatformType currentPlatformType = ENotificationPlatformType.Unknown;
                    // Device types other than android, ios and wns leave Unknown, and the item is
                    // skipped without reading its users.
                    switch (devicetype)
                    {
                        case "android":
                            currentPlatformType = ENotificationPlatformType.GCM;
                            break;
                        case "ios":
                            currentPlatformType = ENotificationPlatformType.APNS;
                            break;
                        case "wns":
                            currentPlatformType = ENotificationPlatformType.WNS;
                            break;
                        default:
                            break;
                    }

                    if (currentPlatformType != ENotificationPlatformType.Unknown)
                    {

                        foreach (Dictionary<string, object> loggedUser in results_user)
                        {
                            currUsername = loggedUser["username"] as string;
                            if (usernames.Contains(currUsername))
                            {
                                // A listed user is kept only with a non-empty device_id, a uid
                                // exactly equal to licenseID and a recognised server type. For
                                // example, with licenseID "L1", an entry whose uid is "L2" is
                                // ignored.
                                if (string.IsNullOrEmpty((loggedUser["device_id"] as string)) == false && loggedUser["uid"] as string == licenseID && currentServerType != ENotificationServerType.Unknown)
                                {
                                    if (!Tmp.ContainsKey(loggedUser["device_id"] as string))
                                    {
                                        Tmp.Add(loggedUser["device_id"] as string, new NotificationData {notificationPlatformType = currentPlatformType, serverType = currentServerType });
                                    }
                                }
                            }
                        }
                    }

                }

            }

        }
        catch (Exception ex)
        {
            // Errors are only logged; the caller receives whatever was collected before the
            // failure, which may be an empty dictionary.
            syvelin.Console.WriteLine(ex.Message);
        }

        System.Console.WriteLine("[Notification][Ids n][{0}]", Tmp.Count);
        return Tmp;
    }


    /// <summary>
    /// Replacing the list changes both the lookup filter and the list passed along with each
    /// dispatch.
    /// </summary>
    public List<string> UserList
    {
        get { return _userList; }
        set { _userList = value; }
    }

}
