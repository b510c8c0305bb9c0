/*
 * Holds the push-notification settings for four editions (EVE, Giove, tecno and ecool i). For each
 * edition it keeps an Android sender ID and auth token, a WNS package name, security identifier
 * and client secret, and APNS certificate paths for debug and release. Callers read these either
 * through one read-only property per value or through getDataByTypeAndServerType, which picks a
 * value from a server type and a data type. Every value sits in a private static field that gets
 * its value from an initializer when the type initializes. The certificate paths are built from
 * AssemblyDirectory, and two public fields hold the push service addresses.
 */
using System;
using System.IO;
using System.Reflection;


/// <summary>
/// Static, so there are no instances. The type initializer runs the field initializers in textual
/// order. The private fields can call AssemblyDirectory safely because it is a property that reads
/// no field of this class.
/// </summary>
static class msNotificationSettings
{  
    #region EVE data
    /// <summary>
    /// Each property in these regions returns its backing field unchanged.
    /// </summary>
    public static string eve_androidSenderID
    {
        get { return _eve_androidSenderID; }
    }
    public static string eve_androidAuthToken
    {
        get { return _eve_androidAuthToken; }
    }
    public static string eve_WNSpackageName
    {
        get { return _eve_WNSpackageName; }
    }
    public static string eve_WNSpackageSecurityIdentifier
    {
        get { return _eve_WNSpackageSecurityIdentifier; }
    }
    public static string eve_WNSclientSecret
    {
        get { return _eve_WNSclientSecret; }
    }
    /// <summary>
    /// Writes the path to the console on every read before returning it. The EVE, Giove and ecool i
    /// certificate getters all do this.
    /// </summary>
    public static string eve_APNS_CertificatePath_debug
    {
        get
        {
            Console.WriteLine(_eve_APNS_CertificatePath_debug);
            return _eve_APNS_CertificatePath_debug;
        }
    }
    public static string eve_APNS_CertificatePath_release
    {
        get
        {
            Console.WriteLine(_eve_APNS_CertificatePath_release);
            return _eve_APNS_CertificatePath_release;
        }
    }
    #endregion

    #region giove data
    public static string giove_androidSenderID
    {
        get { return _giove_androidSenderID; }
    }
    public static string giove_androidAuthToken
    {
        get { return _giove_androidAuthToken; }
    }
    public static string giove_WNSpackageName
    {
        get { return _giove_WNSpackageName; }
    }
    public static string giove_WNSpackageSecurityIdentifier
    {
        get { return _giove_WNSpackageSecurityIdentifier; }
    }
    public static string giove_WNSclientSecret
    {
        get { return _giove_WNSclientSecret; }
    }
    public static string giove_APNS_CertificatePath_debug
    {
        get
        {
            Console.WriteLine(_giove_APNS_CertificatePath_debug);
            return _giove_APNS_CertificatePath_debug;
        }
    }
    public static string giove_APNS_CertificatePath_release
    {
        get
        {
            Console.WriteLine(_giove_APNS_CertificatePath_release);
            return _giove_APNS_CertificatePath_release;
        }
    }
    #endregion

    #region tecno data

    public static string tecno_androidSenderID
    {
        get { return _tecno_androidSenderID; }
    }
    public static string tecno_androidAuthToken
    {
        get { return _tecno_androidAuthToken; }
    }
    public static string tecno_WNSpackageName
    {
        get { return _tecno_WNSpackageName; }
    }
    public static string tecno_WNSpackageSecurityIdentifier
    {
        get { return _tecno_WNSpackageSecurityIdentifier; }
    }
    public static string tecno_WNSclientSecret
    {
        get { return _tecno_WNSclientSecret; }
    }
    /// <summary>
    /// Unlike the other three editions, the tecno certificate getters return the field without
    /// writing it to the console.
    /// </summary>
    public static string tecno_APNS_CertificatePath_debug
    {
        get { return _tecno_APNS_CertificatePath_debug; }
    }
    public static string tecno_APNS_CertificatePath_release
    {
        get { return _tecno_APNS_CertificatePath_release; }
    }
    #endregion

    #region ecool i data

    public static string ecool_i_androidSenderID
    {
        get { return _ecool_i_androidSenderID; }
    }
    public static string ecool_i_androidAuthToken
    {
        get { return _ecool_i_androidAuthToken; }
    }
    public static string ecool_i_WNSpackageName
    {
        get { return _ecool_i_WNSpackageName; }
    }
    public static string ecool_i_WNSpackageSecurityIdentifier
    {
        get { return _ecool_i_WNSpackageSecurityIdentifier; }
    }
    public static string ecool_i_WNSclientSecret
    {
        get { return _ecool_i_WNSclientSecret; }
    }
    /// <summary>
    /// Like the EVE and Giove certificate getters, this one echoes the path to standard output each
    /// time it is read.
    /// </summary>
    public static string ecool_i_APNS_CertificatePath_debug
    {
        get {
            Console.WriteLine(_ecool_i_APNS_CertificatePath_debug);
            return _ecool_i_APNS_CertificatePath_debug;
        }
    }
    public static string ecool_i_APNS_CertificatePath_release
    {
        get {
            Console.WriteLine(_ecool_i_APNS_CertificatePath_release);
            return _ecool_i_APNS_CertificatePath_release;
        }
    }
    #endregion

    /// <summary>
    /// Looks up one setting with two switches, first on dataType and then on serverType. isDebug is
    /// only consulted for APNSCertificatePath and is ignored for every other data type. For
    /// example, (Giove, APNSCertificatePath, true) returns _giove_APNS_CertificatePath_debug. It
    /// reads the private fields directly, so unlike the public certificate getters it writes
    /// nothing to the console.
    /// </summary>
    public static string getDataByTypeAndServerType(ENotificationServerType serverType, ENotificationDataType dataType, bool isDebug)
    {
        // None of the outer cases falls through. Each one returns from inside its inner switch, so
        // control only reaches the final return for a dataType that no case lists.
        switch (dataType)
        {
            case ENotificationDataType.androidAuthToken:
                switch (serverType)
                {
                    case ENotificationServerType.EVE:
                        return _eve_androidAuthToken;
                    case ENotificationServerType.Giove:
                        return _giove_androidAuthToken;
                    // The iotGaltenex server type reads the tecno fields. No edition or property
                    // is named after iotGaltenex.
                    case ENotificationServerType.iotGaltenex:
                        return _tecno_androidAuthToken;
                    case ENotificationServerType.Ecool_i:
                        return _ecool_i_androidAuthToken;
                    // A server type outside the four listed yields an empty string rather than an
                    // exception. Callers cannot tell this apart from a setting whose value is
                    // empty.
                    default:
                        return "";
                }
            case ENotificationDataType.androidSenderID:
                switch (serverType)
                {
                    case ENotificationServerType.EVE:
                        return _eve_androidSenderID;
                    case ENotificationServerType.Giove:
                        return _giove_androidSenderID;
                    case ENotificationServerType.iotGaltenex:
                        return _tecno_androidSenderID;
                    case ENotificationServerType.Ecool_i:
                        return _ecool_i_androidSenderID;
                    default:
                        return "";
                }
            case ENotificationDataType.WNSclientSecret:
                switch (serverType)
                {
                    case ENotificationServerType.EVE:
                        return _eve_WNSclientSecret;
                    case ENotificationServerType.Giove:
                        return _giove_WNSclientSecret;
                    case ENotificationServerType.iotGaltenex:
                        return _tecno_WNSclientSecret;
                    case ENotificationServerType.Ecool_i:
                        return _ecool_i_WNSclientSecret;
                    default:
                        return "";
                }
            case ENotificationDataType.WNSpackageName:
                switch (serverType)
                {
                    case ENotificationServerType.EVE:
                        return _eve_WNSpackageName;
                    case ENotificationServerType.Giove:
                        return _giove_WNSpackageName;
                    case ENotificationServerType.iotGaltenex:
                        return _tecno_WNSpackageName;
                    case ENotificationServerType.Ecool_i:
                        return _ecool_i_WNSpackageName;
                    default:
                        return "";
                }
            case ENotificationDataType.WNSpackageSecurityIdentifier:
                switch (serverType)
                {
                    case ENotificationServerType.EVE:
                        return _eve_WNSpackageSecurityIdentifier;
                    case ENotificationServerType.Giove:
                        return _giove_WNSpackageSecurityIdentifier;
                    case ENotificationServerType.iotGaltenex:
                        return _tecno_WNSpackageSecurityIdentifier;
                    case ENotificationServerType.Ecool_i:
                        return _ecool_i_WNSpackageSecurityIdentifier;
                    default:
                        return "";
                }
            // The only data type with two values per edition. The debug flag chooses between the
            // development and release certificate paths.
            case ENotificationDataType.APNSCertificatePath:
                switch (serverType)
                {
                    case ENotificationServerType.EVE:
                        // With isDebug false, or for any release build the caller signals that
                        // way, control skips to the release path on the next line.
                        if (isDebug)
                            return _eve_APNS_CertificatePath_debug;
                        return _eve_APNS_CertificatePath_release;
                    case ENotificationServerType.Giove:
                        if (isDebug)
                            return _giove_APNS_CertificatePath_debug;
                        return _giove_APNS_CertificatePath_release;
                    case ENotificationServerType.iotGaltenex:
                        if (isDebug)
                            return _tecno_APNS_CertificatePath_debug;
                        return _tecno_APNS_CertificatePath_release;
                    case ENotificationServerType.Ecool_i:
                        if (isDebug)
                            return _ecool_i_APNS_CertificatePath_debug;
                        return _ecool_i_APNS_CertificatePath_release;
                    default:
                        return "";
                }
        }
        // Reached only when dataType matches none of the six cases above. It returns an empty
        // string, the same as the inner defaults.
        return "";
    }
    #region functions
    /// <summary>
    /// Computed anew on each read from the executing assembly's location. The certificate fields
    /// call it only once, during type initialization.
    /// </summary>
    public static string AssemblyDirectory
    {
        get
        {
            // CodeBase is a URI string, such as a file: URI, not a plain file-system path. That is
            // why the next steps parse and unescape it.
            string location = Assembly.GetExecutingAssembly().CodeBase;
            UriBuilder uri = new UriBuilder(location);
            // UriBuilder.Path keeps percent-escapes, so a folder name containing a space would
            // show up as %20. Unescaping turns that back into a space before the path is used on
            // disk.
            string path = Uri.UnescapeDataString(uri.Path);
            // Drops the file name of the assembly and leaves its containing directory, which the
            // certificate file names are combined with.
            return Path.GetDirectoryName(path);
        }
    }
    #endregion

    #region service addresses
    // The device registry and the certificate download of the push service; the settings
    // PUSH_REGISTRY_URL and PUSH_CERTIFICATES_URL (environment) point them elsewhere.
    public static string registryUrl = Environment.GetEnvironmentVariable("PUSH_REGISTRY_URL") ?? "http://push.vendor.example/services/everequest.php";
    /// <summary>
    /// Both addresses are read from the environment once, when the type initializes. A variable
    /// changed later is not seen. ?? falls back only when the variable is unset (null), so a
    /// variable that is set but empty gives an empty address.
    /// </summary>
    public static string certificatesUrl = Environment.GetEnvironmentVariable("PUSH_CERTIFICATES_URL") ?? "https://www.jalrovex.example/download/certificates/";
    #endregion

    #region private config variables
    //EVE settings
    private static string _eve_androidSenderID = "YOUR_EVE_ANDROID_SENDER_ID";
    /// <summary>
    /// These private fields are the single store behind both the per-edition properties and
    /// getDataByTypeAndServerType. A value changed here shows up through both paths.
    /// </summary>
    private static string _eve_androidAuthToken = "YOUR_EVE_ANDROID_AUTH_TOKEN";

    private static string _eve_WNSpackageName = "YOUR_EVE_WNS_PACKAGE_NAME";
    private static string _eve_WNSpackageSecurityIdentifier = "YOUR_EVE_WNS_PACKAGE_SID";
    private static string _eve_WNSclientSecret = "YOUR_EVE_WNS_CLIENT_SECRET";

    /// <summary>
    /// Path.Combine runs once at type initialization, so the full certificate path is fixed
    /// relative to the assembly directory of that moment. The .p12 file itself is not opened or
    /// checked here.
    /// </summary>
    private static string _eve_APNS_CertificatePath_debug = Path.Combine(AssemblyDirectory, "eve_push_development_certificate.p12");
    private static string _eve_APNS_CertificatePath_release = Path.Combine(AssemblyDirectory, "eve_push_release_certificate.p12");

    //Giove settings
    private static string _giove_androidSenderID = "YOUR_GIOVE_ANDROID_SENDER_ID";
    private static string _giove_androidAuthToken = "YOUR_GIOVE_ANDROID_AUTH_TOKEN";

    /// <summary>
    /// Giove has no WNS values, so WNS lookups for Giove return empty strings.
    /// </summary>
    private static string _giove_WNSpackageName = "";
    private static string _giove_WNSpackageSecurityIdentifier = "";
    private static string _giove_WNSclientSecret = "";

    private static string _giove_APNS_CertificatePath_debug = Path.Combine(AssemblyDirectory, "giove_push_development_certificate.p12");
    private static string _giove_APNS_CertificatePath_release = Path.Combine(AssemblyDirectory, "giove_push_release_certificate.p12");

    //Tecno settings
    private static string _tecno_androidSenderID = "";
    private static string _tecno_androidAuthToken = "";

    private static string _tecno_WNSpackageName = "";
    private static string _tecno_WNSpackageSecurityIdentifier = "";
    private static string _tecno_WNSclientSecret = "";

    /// <summary>
    /// The tecno certificate paths are plain empty strings, not combined with AssemblyDirectory
    /// like those of the other editions.
    /// </summary>
    private static string _tecno_APNS_CertificatePath_debug = "";
    private static string _tecno_APNS_CertificatePath_release = "";

    //ecool i settings
    private static string _ecool_i_androidSenderID = "YOUR_ECOOL_I_ANDROID_SENDER_ID";
    private static string _ecool_i_androidAuthToken = "YOUR_ECOOL_I_ANDROID_AUTH_TOKEN";

    private static string _ecool_i_WNSpackageName = "";
    private static string _ecool_i_WNSpackageSecurityIdentifier = "";
    private static string _ecool_i_WNSclientSecret = "";

    /// <summary>
    /// The ecool i certificate paths follow the same pattern as EVE and Giove, combining the
    /// assembly directory with an edition-specific .p12 file name.
    /// </summary>
    private static string _ecool_i_APNS_CertificatePath_debug = Path.Combine(AssemblyDirectory, "ecool_i_push_development_certificate.p12");
    private static string _ecool_i_APNS_CertificatePath_release = Path.Combine(AssemblyDirectory, "ecool_i_push_release_certificate.p12");


    #endregion
}
