/*
 * Sets up push-notification brokers for Android (GCM), Apple (APNS) and Windows (WNS) through
 * PushSharp and sends single-device notifications through them. The constructor starts one broker
 * per requested platform whose credentials are all present. For Apple it first makes sure a .p12
 * certificate file exists and is current against a remote copy. DispatchNotification builds a
 * per-platform payload and queues it on the matching broker. The three broker fields are the
 * shared state: the GCM and APNS result handlers call StopServices, which stops and nulls every
 * broker, so an Init method must run again before the next dispatch.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;

using System.Xml.Linq;
using Newtonsoft.Json.Linq;

using PushSharp;

using PushSharp.Core;
using PushSharp.Google;
using PushSharp.Apple;
using PushSharp.Windows;


/// <summary>
/// Plain holder pairing a notification platform with a server type; both start as Unknown until a
/// caller sets them.
/// </summary>
public class NotificationData
{
    /// <summary>
    /// Backing field for notificationPlatformType; Unknown is the value until the setter is used.
    /// </summary>
    private ENotificationPlatformType _notificationPlatformType = ENotificationPlatformType.Unknown;
    public ENotificationPlatformType notificationPlatformType
    {
        get
        {
            return _notificationPlatformType;
        }
        set
        {
            _notificationPlatformType = value;
        }
    }

    /// <summary>
    /// Backing field for serverType; Unknown is the value until the setter is used.
    /// </summary>
    private ENotificationServerType _serverType = ENotificationServerType.Unknown;
    public ENotificationServerType serverType
    {
        get
        {
            return _serverType;
        }
        set
        {
            _serverType = value;
        }
    }
}

/// <summary>
/// Owns the three PushSharp brokers, starts them from the constructor or the Init methods, and
/// queues notifications on them. A broker stays null until its Init succeeds and returns to null
/// whenever StopServices runs.
/// </summary>
internal class msPushNotificationServer
{

    //dichiarazione di tutti i servizi push
    GcmServiceBroker GCMbroker = null;
    /// <summary>
    /// The broker fields, GCMbroker above included, are null until the matching Init method assigns
    /// them. DispatchNotification dereferences them without a check, so the platform being sent to
    /// must have a started broker.
    /// </summary>
    ApnsServiceBroker APNSbroker = null;
    WnsServiceBroker WNSbroker = null;

    /// <summary>
    /// Gates console output in the GCM and APNS handlers, and also the file log in InitAPNS's outer
    /// catch; it is set to true here and never changed.
    /// </summary>
    private bool _stackTrace = true;

    /// <summary>
    /// Optional credentials default to empty strings, and a platform whose credentials are empty is
    /// skipped without any error.
    /// </summary>
    public msPushNotificationServer(ENotificationPlatformType platforms, bool isDebug, string androidSenderID = "",
        string androidAuthToken = "", string APNSPathCertificate = "", string WNSpackageName = "", string WNSpackageSecurityIdentifier = "",
        string WNSclientSecret = "")
    {

        //inizio ad inizializzare i servizi richiesti     
        StopServices();//disabilito il broker per evitare di risolevare più eccezioni.

        // platforms is compared for exact equality with each supported flag combination, not
        // tested bit by bit. For example, GCM|APNS enters only this branch. A value matching none
        // of the listed combinations, such as Unknown, starts no broker.
        if (platforms == (ENotificationPlatformType.GCM | ENotificationPlatformType.APNS))
        {
            // Both Android values must be non-empty; otherwise GCMbroker stays null.
            if (!string.IsNullOrEmpty(androidSenderID) && !string.IsNullOrEmpty(androidAuthToken))
            {//GCM -> Android  
                InitGCM(androidSenderID, androidAuthToken);
            }

            if (!string.IsNullOrEmpty(APNSPathCertificate))
            {
                // When the certificate path does not exist locally, a copy named after the path's
                // file name is requested from msNotificationSettings.certificatesUrl into that
                // same path.
                if (!File.Exists(APNSPathCertificate))
                {
                    if (!File.Exists(APNSPathCertificate))
                    {
                        using (WebClient webClient = new WebClient())
                        {
                            try
                            {
                                string url_to_download = msNotificationSettings.certificatesUrl + Path.GetFileName(APNSPathCertificate);
                                // DownloadFileAsync returns once the transfer is started, so
                                // InitAPNS below runs without waiting for this file. Exceptions
                                // thrown while starting the download are only written to the
                                // console.
                                webClient.DownloadFileAsync(new Uri(url_to_download), APNSPathCertificate);
                            }
                            catch (Exception e)
                            {
                                Console.WriteLine("Error on replacing .p12 ios cert --> " + e.Message);
                            }
                        }
                    }
                }

                // InitAPNS fetches the remote certificate again synchronously and compares dates,
                // so it can still pick up a current certificate.
                InitAPNS(APNSPathCertificate, isDebug);//APNS -> Apple
            }
        }
        else if (platforms == (ENotificationPlatformType.GCM | ENotificationPlatformType.WNS))
        {//GCM -> Android         
            // The GCM and WNS setup is the same as in the other branches: each broker starts only
            // when all of its own credentials are non-empty.
            if (!string.IsNullOrEmpty(androidSenderID) && !string.IsNullOrEmpty(androidAuthToken))
            {
                InitGCM(androidSenderID, androidAuthToken);
            }

            if (!string.IsNullOrEmpty(WNSpackageName) && !string.IsNullOrEmpty(WNSpackageSecurityIdentifier) && !string.IsNullOrEmpty(WNSclientSecret))
            {//WNS -> Windows
                InitWNS(WNSpackageName, WNSpackageSecurityIdentifier, WNSclientSecret);
            }
        }
        else if (platforms == (ENotificationPlatformType.APNS | ENotificationPlatformType.WNS))
        {//WNS -> Windows                       
            if (!string.IsNullOrEmpty(WNSpackageName) && !string.IsNullOrEmpty(WNSpackageSecurityIdentifier) && !string.IsNullOrEmpty(WNSclientSecret))
            {//WNS -> Windows
                InitWNS(WNSpackageName, WNSpackageSecurityIdentifier, WNSclientSecret);
            }

            if (!string.IsNullOrEmpty(APNSPathCertificate))
            {
                if (!File.Exists(APNSPathCertificate))
                {
                    if (!File.Exists(APNSPathCertificate))
                    {
                        using (WebClient webClient = new WebClient())
                        {
                            try
                            {
                                string url_to_download = msNotificationSettings.certificatesUrl + Path.GetFileName(APNSPathCertificate);
                                webClient.DownloadFileAsync(new Uri(url_to_download), APNSPathCertificate);
                            }
                            catch (Exception e)
                            {
                                Console.WriteLine("Error on replacing .p12 ios cert --> " + e.Message);
                            }
                        }
                    }
                }

                InitAPNS(APNSPathCertificate, isDebug);//APNS -> Apple
            }
        }
        else if (platforms == (ENotificationPlatformType.GCM | ENotificationPlatformType.APNS | ENotificationPlatformType.WNS))
        {
            // All three platforms requested: each one is initialized independently, so a missing
            // credential set for one platform does not block the others.
            if (!string.IsNullOrEmpty(androidSenderID) && !string.IsNullOrEmpty(androidAuthToken))
            {
                //GCM -> Android
                InitGCM(androidSenderID, androidAuthToken);
            }
            if (!string.IsNullOrEmpty(WNSpackageName) && !string.IsNullOrEmpty(WNSpackageSecurityIdentifier) && !string.IsNullOrEmpty(WNSclientSecret))
            {
                //WNS -> Windows
                InitWNS(WNSpackageName, WNSpackageSecurityIdentifier, WNSclientSecret);
            }
            if (!string.IsNullOrEmpty(APNSPathCertificate))
            {
                if (!File.Exists(APNSPathCertificate))
                {
                    if (!File.Exists(APNSPathCertificate))
                    {
                        using (WebClient webClient = new WebClient())
                        {
                            try
                            {
                                string url_to_download = msNotificationSettings.certificatesUrl + Path.GetFileName(APNSPathCertificate);
                                webClient.DownloadFileAsync(new Uri(url_to_download), APNSPathCertificate);
                            }
                            catch (Exception e)
                            {
                                Console.WriteLine("Error on replacing .p12 ios cert --> " + e.Message);
                            }
                        }
                    }
                }

                InitAPNS(APNSPathCertificate, isDebug);//APNS -> Apple
            }
        }
        else if (platforms == ENotificationPlatformType.APNS)
        {
            // The APNS-only branch follows the same download-then-InitAPNS sequence as the
            // combined branches.
            if (!string.IsNullOrEmpty(APNSPathCertificate))
            {
                if (!File.Exists(APNSPathCertificate))
                {
                    if (!File.Exists(APNSPathCertificate))
                    {
                        using (WebClient webClient = new WebClient())
                        {
                            try
                            {
                                string url_to_download = msNotificationSettings.certificatesUrl + Path.GetFileName(APNSPathCertificate);
                                webClient.DownloadFileAsync(new Uri(url_to_download), APNSPathCertificate);
                            }
                            catch (Exception e)
                            {
                                Console.WriteLine("Error on replacing .p12 ios cert --> " + e.Message);
                            }
                        }
                    }
                }

                InitAPNS(APNSPathCertificate, isDebug);//APNS -> Apple
            }
        }
        else if (platforms == ENotificationPlatformType.GCM)
        {
            // For GCM alone nothing else is set up; with empty credentials the instance ends up
            // with no broker at all.
            if (!string.IsNullOrEmpty(androidSenderID) && !string.IsNullOrEmpty(androidAuthToken))
            {
                //GCM -> Android
                InitGCM(androidSenderID, androidAuthToken);
            }
        }
        else if (platforms == ENotificationPlatformType.WNS)
        {
            if (!string.IsNullOrEmpty(WNSpackageName) && !string.IsNullOrEmpty(WNSpackageSecurityIdentifier) && !string.IsNullOrEmpty(WNSclientSecret))
            {//WNS -> Windows
                InitWNS(WNSpackageName, WNSpackageSecurityIdentifier, WNSclientSecret);
            }
        }
    }

    /// <summary>
    /// Builds a GcmServiceBroker from the sender ID and auth token, wires its result events and
    /// starts it. The broker replaces any existing GCMbroker reference without stopping the old
    /// one.
    /// </summary>
    public void InitGCM(string senderID, string authToken)
    {
        var config = new GcmConfiguration(senderID, authToken, null);
        GCMbroker = new GcmServiceBroker(config);

        // Wire up events
        GCMbroker.OnNotificationFailed += (notification, aggregateEx) =>
        {
            // Handle visits each inner exception of the aggregate. Returning true for every one
            // marks them all handled, so PushSharp rethrows nothing and the failure only shows up
            // in the logs.
            aggregateEx.Handle(ex =>
            {
                // Every failure is first written to the file log with message, HResult and stack
                // trace, and then logged again by type below.
                msUtility.WriteLog("[" + DateTime.Now + "][" + ex.Message + "][" + ex.HResult + "][" + ex.StackTrace + "]");
                // See what kind of exception it was to further diagnose    
                if (ex is GcmNotificationException)
                {
                    var notificationException = (GcmNotificationException)ex;

                    // Deal with the failed notification
                    var gcmNotification = notificationException.Notification;
                    var description = notificationException.Description;

                    if (_stackTrace)
                    {
                        Console.WriteLine($"GCM Notification Failed: ID={gcmNotification.MessageId}, Desc={description}");
                    }
                    msUtility.WriteLog("[" + DateTime.Now + $"][GCM Notification Failed: ID={gcmNotification.MessageId}, Desc={description}]");

                }
                else if (ex is GcmMulticastResultException)
                {
                    var multicastException = (GcmMulticastResultException)ex;

                    foreach (var succeededNotification in multicastException.Succeeded)
                    {
                        if (_stackTrace)
                        {
                            Console.WriteLine($"GCM Notification Failed: ID={succeededNotification.MessageId}");
                        }
                        msUtility.WriteLog("[" + DateTime.Now + $"][GCM Notification Failed: ID={succeededNotification.MessageId}]");
                    }

                    foreach (var failedKvp in multicastException.Failed)
                    {
                        var n = failedKvp.Key;
                        var e = failedKvp.Value;
                        if (_stackTrace)
                        {
                            Console.WriteLine($"GCM Notification Failed: ID={n.MessageId}, Desc={e.Message}");
                        }
                        msUtility.WriteLog("[" + DateTime.Now + $"][GCM Notification Failed: ID={n.MessageId}, Desc={e.Message}]");
                    }

                }
                else if (ex is DeviceSubscriptionExpiredException)
                {
                    var expiredException = (DeviceSubscriptionExpiredException)ex;

                    // The expired-subscription exception carries the old registration ID and
                    // possibly a replacement. Both are only logged here; no stored registration is
                    // updated.
                    var oldId = expiredException.OldSubscriptionId;
                    var newId = expiredException.NewSubscriptionId;

                    if (_stackTrace)
                    {
                        Console.WriteLine($"Device RegistrationId Expired: {oldId}");
                    }
                    msUtility.WriteLog("[" + DateTime.Now + $"][Device RegistrationId Expired: {oldId}]");

                    // A replacement ID is logged only when it is present and not whitespace.
                    if (!string.IsNullOrWhiteSpace(newId))
                    {
                        if (_stackTrace)
                        {
                            Console.WriteLine($"Device RegistrationId Changed To: {newId}");
                        }
                        msUtility.WriteLog("[" + DateTime.Now + $"][Device RegistrationId Changed To: {newId}]");
                    }

                }
                else if (ex is RetryAfterException)
                {
                    var retryException = (RetryAfterException)ex;
                    if (_stackTrace)
                    {
                        Console.WriteLine($"GCM Rate Limited, don't send more until after {retryException.RetryAfterUtc}");
                    }
                    msUtility.WriteLog("[" + DateTime.Now + $"][GCM Rate Limited, don't send more until after {retryException.RetryAfterUtc}]");
                }
                else
                {
                    if (_stackTrace)
                    {
                        Console.WriteLine("GCM Notification Failed for some unknown reason");
                    }
                    msUtility.WriteLog("[" + DateTime.Now + $"][GCM Notification Failed for some unknown reason]");
                }

                // Mark it as handled
                return true;
            });

            // After any failure, StopServices stops and clears all brokers, not just GCM, so the
            // next DispatchNotification needs fresh Init calls.
            StopServices();
        };

        GCMbroker.OnNotificationSucceeded += (notification) =>
        {
            if (_stackTrace)
            {
                Console.WriteLine("GCM Notification Sent!");
            }
            // A success likewise stops every broker, so each started broker set handles one GCM
            // outcome.
            StopServices();
        };

        // Start the broker
        GCMbroker.Start();
    }

    /// <summary>
    /// Builds the APNS configuration from the local certificate, swaps in the remote certificate
    /// when the local one is expired or older, then creates, wires and starts the broker. Any
    /// exception ends initialization with APNSbroker left null, and it is logged only when
    /// _stackTrace is set.
    /// </summary>
    public void InitAPNS(string certificatePath, bool isDebug)
    {
        try
        {
            // Configuration (NOTE: .pfx can also be used here) 
            PushSharp.Apple.ApnsConfiguration.ApnsServerEnvironment environment;
            // isDebug picks Apple's Sandbox environment; otherwise Production is used.
            if (isDebug)
            {
                environment = ApnsConfiguration.ApnsServerEnvironment.Sandbox;
            }
            else
            {
                environment = ApnsConfiguration.ApnsServerEnvironment.Production;
            }
            // Creating the configuration loads the certificate file. A missing or unreadable file
            // throws here and falls through to the outer catch.
            var config = new ApnsConfiguration(environment, certificatePath, "<APNS_CERTIFICATE_PASSWORD>");

            // remoteConfig stays null when the download or the loading of the downloaded
            // certificate fails, and the local certificate is then used unchanged.
            ApnsConfiguration remoteConfig = null;

            using (WebClient webClient = new WebClient())
            {
                try
                {
                    string url_to_download = msNotificationSettings.certificatesUrl + Path.GetFileName(certificatePath);
                    // The remote copy is written next to the real file with a .tmp suffix, so it
                    // can be compared before the local file is overwritten.
                    webClient.DownloadFile(new Uri(url_to_download), certificatePath + ".tmp");
                    remoteConfig = new ApnsConfiguration(environment, certificatePath + ".tmp", "<APNS_CERTIFICATE_PASSWORD>");
                }
                catch (Exception e)
                {
                    Console.WriteLine("Error on replacing .p12 ios cert --> " + e.Message);
                }
            }

            try
            {
                // The local certificate is replaced when it has expired, or when the remote one
                // expires later. For example, a local NotAfter in March and a remote one in
                // September triggers replacement, while an unexpired local file with no remote
                // copy is kept.
                if (config.Certificate.NotAfter < DateTime.Now || (remoteConfig != null && config.Certificate.NotAfter < remoteConfig.Certificate.NotAfter))
                {
                    //se ios cert è scaduto o è meno recente del remoto, lo sostituisco con quello remoto
                    Console.WriteLine("Replacing .p12 ios cert");
                    using (WebClient webClient = new WebClient())
                    {
                        try
                        {
                            string url_to_download = msNotificationSettings.certificatesUrl + Path.GetFileName(certificatePath);
                            // The certificate is downloaded again, this time over the real path,
                            // and the configuration is rebuilt from it. If this fails, config
                            // keeps the earlier local certificate.
                            webClient.DownloadFile(new Uri(url_to_download), certificatePath);
                            config = new ApnsConfiguration(environment, certificatePath, "<APNS_CERTIFICATE_PASSWORD>");
                        }
                        catch (Exception e)
                        {
                            Console.WriteLine("Error on replacing .p12 ios cert --> " + e.Message);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("Error on replacing .p12 ios cert --> " + e.Message);
            }

            // The broker is built from whichever configuration survived the checks above.
            APNSbroker = new ApnsServiceBroker(config);

            // Wire up events
            APNSbroker.OnNotificationFailed += (notification, aggregateEx) =>
            {
                // Each inner exception is logged and marked handled. For non-APNS exceptions,
                // InnerException is printed because it may hold the connection error.
                aggregateEx.Handle(ex =>
                {
                    msUtility.WriteLog("[" + DateTime.Now + "][" + ex.Message + "][" + ex.HResult + "][" + ex.StackTrace + "]");
                    // See what kind of exception it was to further diagnose
                    if (ex is ApnsNotificationException)
                    {
                        var notificationException = (ApnsNotificationException)ex;

                        // Deal with the failed notification
                        var apnsNotification = notificationException.Notification;
                        var statusCode = notificationException.ErrorStatusCode;

                        if (_stackTrace)
                        {
                            Console.WriteLine($"Apple Notification Failed: ID={apnsNotification.Identifier}, Code={statusCode}");
                        }
                        msUtility.WriteLog("[" + DateTime.Now + $"][Apple Notification Failed: ID={apnsNotification.Identifier}, Code={statusCode}]");

                    }
                    else
                    {
                        // Inner exception might hold more useful information like an ApnsConnectionException
                        if (_stackTrace)
                        {
                            Console.WriteLine($"Apple Notification Failed for some unknown reason : {ex.InnerException}");
                        }
                        msUtility.WriteLog("[" + DateTime.Now + $"][Apple Notification Failed for some unknown reason : {ex.InnerException}]");
                    }
                    // Mark it as handled
                    return true;
                });
                // As with GCM, any APNS failure stops and clears every broker.
                StopServices();
            };

            APNSbroker.OnNotificationSucceeded += (notification) =>
            {
                if (_stackTrace)
                {
                    Console.WriteLine("Apple Notification Sent!");
                }
                StopServices();
            };

            // Start the broker
            APNSbroker.Start();
        }
        catch (Exception e)
        {
            // Both the console output and the file log are inside the _stackTrace check, so with
            // it off an APNS init failure leaves no trace.
            if (_stackTrace)
            {
                Console.WriteLine(e.Message + e.StackTrace);
                msUtility.WriteLog("[" + DateTime.Now + $"][APNS init error {e.Message} {e.StackTrace}]");
            }
        }
    }

    /// <summary>
    /// Builds and starts a WnsServiceBroker from the package name, security identifier and client
    /// secret. Unlike the GCM and APNS handlers, its handlers do not call StopServices, so WNS
    /// results leave the brokers running.
    /// </summary>
    public void InitWNS(string packageName, string packageSecurityIdentifier, string clientSecret)
    {
        var config = new WnsConfiguration(packageName, packageSecurityIdentifier, clientSecret);
        WNSbroker = new WnsServiceBroker(config);

        // Wire up events
        WNSbroker.OnNotificationFailed += (notification, aggregateEx) =>
        {
            // Failures are only written to the console, not to the msUtility file log, and all of
            // them are marked handled.
            aggregateEx.Handle(ex =>
            {
                // See what kind of exception it was to further diagnose
                if (ex is WnsNotificationException)
                {
                    var notificationException = (WnsNotificationException)ex;

                    Console.WriteLine($"WNS Notification Failed: {notificationException.Message}");

                }
                else
                {
                    Console.WriteLine("WNS Notification Failed for some (Unknown Reason)");
                }

                // Mark it as handled
                return true;
            });
        };

        // Success only prints to the console.
        WNSbroker.OnNotificationSucceeded += (notification) =>
        {
            Console.WriteLine($"WNS Notification Sent!");
        };

        // Start the broker
        WNSbroker.Start();
    }

    //FUNZIONE NOTIFICA GENERICA
    //Tenere a mente che i payload nelle notifiche vanno obbligatoriamente creati manualmente per ogni tipo di notifica tramite i parametri include nella funzione, ciò va.
    //alterato se si dovessero cambiare i parametri obbligatori nella comunicazione con le smartApp per poter togliere determinati parametri dalla notifica e risparmiare in lunghezza di pacchetto
    public void DispatchNotification(string ID, ENotificationPlatformType serviceType, string message, string title, string notification_profile = "eve", string referenceCmp = "", List<string> users = null, string badgeNumber = "")
    {
        //generazione array di utenti in format: [\"user1\",\"user2\",\"user3\"]
        string users_string = "\"[";
        // users_string becomes a JSON string literal whose content is JSON array text. For
        // example, users a and b give "[\"a\",\"b\"]", whose decoded value is ["a","b"]. Null or
        // empty users gives "[]", and the comma trimming is skipped because there is nothing to
        // trim.
        if (users != null && users.Count > 0)
        {
            foreach (string user in users)
            {
                // The name is escaped twice because it sits inside an array inside a string. For
                // example, x"y becomes x\"y for the array and then x\\\"y for the outer literal,
                // and decoding both layers gives back x"y.
                users_string += "\\\"" + JsonEscape(JsonEscape(user)) + "\\\",";
            }
            //rimuovo la virgola in più
            users_string = users_string.Substring(0, users_string.Length - 1);
        }
        // Closes the array and the surrounding string literal.
        users_string += "]\"";

        // Only the three single-platform values queue anything. Combined flags or Unknown match no
        // case, and the call then does nothing.
        switch (serviceType)
        {
            case ENotificationPlatformType.APNS:
                //SE DEVO FARE UNA NOTIFICA A UN DISPOSITIVO IOS:
                ApnsNotification APNSnotification = new ApnsNotification();
                APNSnotification.DeviceToken = ID;//RegistrationID     
                // The alert shows the title and message on two lines. text and title are repeated
                // as custom keys next to aps, and badge_number is always the string "0".
                // JObject.Parse throws if the assembled text is not valid JSON.
                APNSnotification.Payload = JObject.Parse("{ \"aps\":{ \"alert\":\"" + JsonEscape(title + "\n" + message) + "\"},\"text\":\"" + JsonEscape(message) + "\", \"title\":\"" + JsonEscape(title) + "\", \"notification_profile\":\"" +
                    notification_profile + "\", \"reference_component\":\"" + referenceCmp + "\", \"users\":" + users_string + ", \"badge_number\":\"0\"}");//OBBLIGATORIO PER IOS
                // This throws a NullReferenceException if APNSbroker was never started or has been
                // cleared by StopServices.
                APNSbroker.QueueNotification(APNSnotification);
                break;

            case ENotificationPlatformType.GCM:
                //SE DEVO FARE UNA NOTIFICA A UN DISPOSITIVO ANDROID:
                GcmNotification GCMnotification = new GcmNotification();
                // The notification targets exactly one registration ID, the given ID.
                GCMnotification.RegistrationIds = new List<string>() { ID };
                // Carries the same custom keys as the Apple payload, but as a GCM data object with
                // no aps block.
                GCMnotification.Data = JObject.Parse("{ \"text\" : \"" + JsonEscape(message) + "\", \"title\" : \"" + JsonEscape(title) + "\" , \"notification_profile\" : \"" + notification_profile + "\", \"reference_component\":\"" +
                    referenceCmp + "\", \"users\":" + users_string + ", \"badge_number\":\"0\"}");

                GCMbroker.QueueNotification(GCMnotification);
                break;

            case ENotificationPlatformType.WNS:
                //notifica a applicazioni windows phone e windows 8
                WnsToastNotification WNSnotification = new WnsToastNotification();
                WNSnotification.ChannelUri = ID;
                // XText.ToString escapes characters such as <, & and >, so title and message
                // cannot break the toast XML. A null title or message becomes an empty text
                // element.
                var toast1 = "<toast><visual><binding template=\"ToastGeneric\"><text>" + new XText(title ?? "").ToString() + "</text><text>" + new XText(message ?? "").ToString() + "</text></binding></visual></toast>";
                // ID is used as the WNS channel URI. The toast uses the ToastGeneric template with
                // the title as the first text element and the message as the second.
                WNSnotification.Payload = XElement.Parse(toast1);
                WNSbroker.QueueNotification(WNSnotification);
                break;
        }
    }

    /// <summary>
    /// Returns value escaped for use inside a JSON string, without the quotes. JsonConvert.ToString
    /// produces a quoted literal, and the first and last characters are dropped. For example, He
    /// said "hi" becomes He said \"hi\". Null is treated as empty, which returns an empty string.
    /// </summary>
    private static string JsonEscape(string value)
    {
        string quoted = Newtonsoft.Json.JsonConvert.ToString(value ?? "");
        return quoted.Substring(1, quoted.Length - 2);
    }

    /// <summary>
    /// Stops each broker that is set and nulls its field, so repeated calls are harmless. It runs
    /// from the GCM and APNS result handlers, which means any outcome clears all three brokers.
    /// </summary>
    public void StopServices()
    {
        if (GCMbroker != null)
        {
            GCMbroker.Stop(false);
            GCMbroker = null;
        }
        if (APNSbroker != null)
        {
            APNSbroker.Stop(false);
            APNSbroker = null;
        }
        if (WNSbroker != null)
        {
            WNSbroker.Stop(false);
            WNSbroker = null;
        }
    }
}
