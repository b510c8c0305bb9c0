/*
 * Wraps an MQTTnet managed client behind a small event-and-message API. There are two modes that
 * share one connection path. The broker-settings constructor sets the client ID and credentials
 * directly. The cloud-login constructor leaves them empty and starts a background loop: it logs in
 * through TokenAPI, fetches broker credentials from MqttAPI, copies them into the broker fields
 * and calls RefreshConnection. Connect, RefreshConnection and Disconnect all work on the shared
 * client and options fields, building, restarting or tearing down the managed client. MQTTnet
 * callbacks are forwarded to the public delegate properties, and publishing or subscribing does
 * nothing while no client exists.
 */
using jalrovex.Cloud.API.Client;
using MQTTnet;
using MQTTnet.Client;
using MQTTnet.Extensions.ManagedClient;
using MQTTnet.Protocol;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net.Mail;
using System.Threading.Tasks;

namespace jalrovex.SDK.EVE.MQTT
{
    /// <summary>
    /// Callback shape for status notices; the string is a result code name, an error description or
    /// empty, depending on which event raises it.
    /// </summary>
    public delegate void MqttClientEvent(string message);
    /// <summary>
    /// Callback for incoming messages; clientID is taken from the MQTTnet receive event, and the
    /// message is converted to the SDK's own type.
    /// </summary>
    public delegate void MqttClientDataEvent(string clientID, MqttMessage message);
    /// <summary>
    /// Both constructors start background threads, so Dispose is what stops them; the managed
    /// client itself exists only between Connect and Disconnect.
    /// </summary>
    public class MqttClient : IDisposable
    {
        #region Public Properties
        public string ClientID { get { return _clientID; } }
        public MqttClientEvent onConnected { get; set; }
        public MqttClientEvent onDisconnected { get; set; }
        public MqttClientEvent onClientReady { get; set; }
        public MqttClientDataEvent onDataArrived { get; set; }
        public MqttClientEvent onLog { get; set; }
        /// <summary>
        /// False before Connect, after Disconnect, and whenever the managed client reports no live
        /// session.
        /// </summary>
        public bool IsConnected { get { return client != null && client.IsConnected; } }
        /// <summary>
        /// Gates every Debug.WriteLine in this class; caught exceptions are otherwise dropped
        /// without any trace.
        /// </summary>
        public bool PrintLogs { get; set; } = true;
        #endregion

        #region Private Properties
        /// <summary>
        /// Null until Connect builds it; Disconnect and Dispose dispose it and set it back to null.
        /// </summary>
        private IManagedMqttClient client;
        /// <summary>
        /// Built by Connect and RefreshConnection; in the cloud-login mode it stays null until
        /// credentials have been fetched, and both methods then skip StartAsync.
        /// </summary>
        private ManagedMqttClientOptions options;
        /// <summary>
        /// Counts disconnect events since the last successful connect or Disconnect call.
        /// </summary>
        private int totalRetryConnection;         
        #endregion

        #region Private Tramsition
        /// <summary>
        /// Set only by the cloud-login constructor; when true, options are built only once fetched
        /// cloud credentials exist.
        /// </summary>
        private bool _useHyperSecurity;
        private syvelinThread _credentialThread;
        private syvelinThread _pingConnectionThread;
        /// <summary>
        /// Broker credentials from MqttAPI; null until a fetch succeeds, and reset to null by
        /// Dispose.
        /// </summary>
        private MqttAPI _mqttCloudCredential;
        /// <summary>
        /// Login token, reused across credential fetches until its ValidTo has passed.
        /// </summary>
        private TokenAPI token;
        private string _clientID = "";
        private string _brokerIPAddress = "";
        private int _brokerPort = 1883;
        private string _brokerUsername = "";
        private string _brokerPassword = "";
        /// <summary>
        /// Milliseconds the credential loop waits between passes: 5000 while no credentials are
        /// held, 60000 once they are.
        /// </summary>
        private int _refreshTime = 10000;
        /// <summary>
        /// Cloud login name and password passed to TokenAPI, distinct from the broker username and
        /// password, which come from the fetched credentials.
        /// </summary>
        private string _username = "";
        private string _password = "";
        #endregion

        #region Public Method

        /// <summary>
        /// CloudAPI login
        /// </summary>
        public MqttClient(string username, string password, string serverIP, string serverAPI)
        {
            // Client ID and broker credentials stay empty here until the credential thread fills
            // them in, so a Connect called before that creates nothing because its client ID check
            // fails.
            _useHyperSecurity = true;
            _username = username;
            _password = password;
            _brokerIPAddress = serverIP;
            // The broker port is fixed at 1883 in this mode.
            _brokerPort = 1883;
            JalriRix.ServerURL = serverAPI;

            // The credential thread's first pass runs immediately, because its loop waits only
            // after each pass.
            _credentialThread = new syvelinThread(th_credentialChecker);
            _credentialThread.Start();
            _pingConnectionThread = new syvelinThread(th_pingConnection);
            _pingConnectionThread.Start();
        }

        /// <summary>
        /// Direct broker mode has no credential thread, so nothing connects until the caller calls
        /// Connect or RefreshConnection.
        /// </summary>
        public MqttClient(string clientID, string brokerIPAddress, string username, string password, int brokerPort)
        {
            _clientID = clientID;
            _brokerIPAddress = brokerIPAddress;
            _brokerPort = brokerPort;
            _brokerUsername = username;
            _brokerPassword = password;

            _pingConnectionThread = new syvelinThread(th_pingConnection);
            _pingConnectionThread.Start();
        }

        public async Task Connect()
        {
            // Stops and releases any running client and clears options first, so every Connect
            // builds and starts a new client below.
            await Disconnect();
            // When the client ID or broker address is empty, everything is skipped and the client
            // stays null; in the cloud-login mode this holds until credentials arrive.
            if (!string.IsNullOrEmpty(_clientID) && !string.IsNullOrEmpty(_brokerIPAddress) && client == null)
            {
                client = new MqttFactory().CreateManagedMqttClient();

                if (_useHyperSecurity)
                {
                    // Without fetched credentials, options stay null because Disconnect just
                    // cleared them, so the handlers below are attached but StartAsync is skipped.
                    if (_mqttCloudCredential != null)
                        options = new ManagedMqttClientOptionsBuilder()
                            .WithAutoReconnectDelay(TimeSpan.FromSeconds(5))
                            .WithClientOptions(new MqttClientOptionsBuilder()
                                .WithClientId(_clientID)
                                .WithTcpServer(_brokerIPAddress, _brokerPort)
                                .WithCleanSession()
                                .WithCredentials(_brokerUsername, _brokerPassword)
                                .Build())
                            .Build();
                }
                else
                {
                    options = new ManagedMqttClientOptionsBuilder()
                            .WithAutoReconnectDelay(TimeSpan.FromSeconds(5))
                            .WithClientOptions(new MqttClientOptionsBuilder()
                                .WithClientId(_clientID)
                                .WithTcpServer(_brokerIPAddress, _brokerPort)
                                .WithCleanSession()
                                .WithCredentials(_brokerUsername, _brokerPassword)
                                .Build())
                            .Build();
                }
                // Each MQTTnet event is forwarded synchronously to a private handler, which then
                // returns a completed task.
                client.ApplicationMessageProcessedAsync += e =>
                {
                    onClientApplicationMessageProcessed(e);
                    return Task.CompletedTask;
                };
                client.ApplicationMessageReceivedAsync += e =>
                {
                    onClientApplicationMessageReceived(e);
                    return Task.CompletedTask;
                };
                client.ApplicationMessageSkippedAsync += e =>
                {
                    onClientApplicationMessageSkipped(e);
                    return Task.CompletedTask;
                };
                client.ConnectedAsync += e =>
                {
                    onClientConnected(e);
                    return Task.CompletedTask;
                };
                client.DisconnectedAsync += e => 
                { 
                   onClientDisconnected(e);
                    return Task.CompletedTask;
                };

                if (options != null)
                {
                    try
                    {
                        // StartAsync hands connecting to the managed client, which retries with
                        // the 5 second auto-reconnect delay set above; exceptions here are only
                        // logged.
                        await client.StartAsync(options);
                    }
                    catch (Exception ex)
                    {
                        if (PrintLogs)
                            Debug.WriteLine("Connect Exception : " + ex.Message);
                    }
                }

                // Fires even when StartAsync threw or was skipped, since only the client's
                // existence is checked.
                if (client != null && onClientReady != null)
                    onClientReady("");
            }

        }

        /// <summary>
        /// Processed and skipped message events are subscribed to, but their handlers do nothing.
        /// </summary>
        private void onClientApplicationMessageProcessed(ApplicationMessageProcessedEventArgs e)
        {
        }

        private void onClientApplicationMessageReceived(MqttApplicationMessageReceivedEventArgs e)
        {
            // Incoming messages are dropped when no onDataArrived handler is set.
            if (onDataArrived != null && e != null && e.ApplicationMessage != null)
            {
                // QoS is converted by numeric cast, which relies on the SDK enum using the same 0,
                // 1, 2 values as MQTTnet.
                onDataArrived(e.ClientId, new MqttMessage()
                {
                    Payload = e.ApplicationMessage.Payload,
                    QualityOfServiceLevel = (MqttQualityOfServiceLevel)e.ApplicationMessage.QualityOfServiceLevel,
                    Retain = e.ApplicationMessage.Retain,
                    Topic = e.ApplicationMessage.Topic
                });
            }
        }

        private void onClientApplicationMessageSkipped(ApplicationMessageSkippedEventArgs e)
        {
        }

        private void onClientConnected(MqttClientConnectedEventArgs e)
        {
            if (onConnected != null)
                onConnected(e.ConnectResult.ResultCode.ToString());
            totalRetryConnection = 0;
        }

        private void onClientDisconnected(MqttClientDisconnectedEventArgs e)
        {
            if (onDisconnected != null)
            {
                if (e != null && e.Exception != null)
                {
                    // Format is [ERROR][inner exception][stack trace][message]; a null inner
                    // exception formats as an empty field.
                    onDisconnected(String.Format("[ERROR][{0}][{1}][{2}]",
                        e.Exception.InnerException,
                        e.Exception.StackTrace,
                        e.Exception.Message));
                }
                else
                {
                    // Used whenever MQTTnet supplies no exception with the disconnect.
                    onDisconnected("UNKNOWN");
                }
                   
            }
            totalRetryConnection++;
        }

        /// <summary>
        /// Restarts the existing client in place with options rebuilt from the current broker
        /// fields, keeping its event handlers. With no client it falls back to Connect, which is
        /// how the credential thread makes the first connection.
        /// </summary>
        public async Task RefreshConnection()
        {
            if (client != null)
            {
                try
                {
                    // The client is stopped first so that the rebuilt options, possibly with a new
                    // client ID and credentials, take effect on the following StartAsync.
                    await client.StopAsync();
                }
                catch (Exception ex)
                {
                    if (PrintLogs)
                        Debug.WriteLine("DisconnectAsync Exception : " + ex.Message);
                }

                if (_useHyperSecurity)
                {
                    // When credentials are missing, options keep their previous value, which is
                    // null if Connect ran without them, and the restart is skipped.
                    if (_mqttCloudCredential != null)
                        options = new ManagedMqttClientOptionsBuilder()
                            .WithAutoReconnectDelay(TimeSpan.FromSeconds(5))
                            .WithClientOptions(new MqttClientOptionsBuilder()
                                .WithClientId(_clientID)
                                .WithTcpServer(_brokerIPAddress, _brokerPort)
                                .WithCleanSession()
                                .WithCredentials(_brokerUsername, _brokerPassword)
                                .Build())
                            .Build();
                }
                else
                {
                    options = new ManagedMqttClientOptionsBuilder()
                            .WithAutoReconnectDelay(TimeSpan.FromSeconds(5))
                            .WithClientOptions(new MqttClientOptionsBuilder()
                                .WithClientId(_clientID)
                                .WithTcpServer(_brokerIPAddress, _brokerPort)
                                .WithCleanSession()
                                .WithCredentials(_brokerUsername, _brokerPassword)
                                .Build())
                            .Build();
                }

                if (options != null)
                {
                    try
                    {
                        await client.StartAsync(options);
                    }
                    catch (Exception ex)
                    {
                        if (PrintLogs)
                            Debug.WriteLine("ConnectAsync Exception : " + ex.Message);
                    }
                }
            }
            else
            {
                // Connect already catches its own StartAsync and Disconnect failures; this catch
                // covers anything else it throws.
                try
                {
                    await Connect();
                }
                catch (Exception ex)
                {
                    if (PrintLogs)
                        Debug.WriteLine("ConnectAsync Exception : " + ex.Message);
                }
            }
        }

        /// <summary>
        /// Also works when no client exists: it then only clears options and the counter.
        /// </summary>
        public async Task Disconnect()
        {
            try
            {
                if (client != null)
                {
                    try
                    {
                        // A StopAsync failure is logged, and disposal still goes ahead.
                        await client.StopAsync();
                    }
                    catch (Exception ex)
                    {
                        if (PrintLogs)
                            Debug.WriteLine("DisconnectAsync Exception : " + ex.Message);
                    }
                    client.Dispose();
                    client = null;
                }
                // With client and options cleared, a later Connect or RefreshConnection builds a
                // new client.
                options = null;
            }
            catch (Exception ex)
            {
                if (PrintLogs)
                    Debug.WriteLine("Disconnect Exception : " + ex.Message);
            }
            totalRetryConnection = 0;
        }

        /// <summary>
        /// Wakes once per second and only reads the client field; it exits once Stop signals the
        /// thread's exit event.
        /// </summary>
        private void th_pingConnection(syvelinThread thread)
        {

            do
            {
                _ = client;
            } while (!thread.WaitForExit(1000));
        }

        /// <summary>
        /// Each pass fetches credentials if none are held and re-fetches them once they have
        /// expired. When a fetch in that pass produced credentials, it copies them into the broker
        /// fields and refreshes the connection.
        /// </summary>
        private async void th_credentialChecker(syvelinThread thread)
        {
            // allow thread run without exit
            do
            {
                // Set only by a credential fetch that succeeds in this pass, so a failed fetch
                // never triggers a reconnect.
                bool isNeedRefreshConnectionProperties = false;
                if (PrintLogs)
                    Debug.WriteLine("Refreshtime");

                //check pertama kali
                if (_mqttCloudCredential == null)
                {
                    // Retry every 5 seconds until the first fetch succeeds.
                    _refreshTime = 5000;
                    try
                    {

                        // A token is requested only when none is held or its ValidTo has passed;
                        // otherwise the cached token is reused.
                        if (token == null || token.ValidTo < DateTime.Now)
                        {
                            if (PrintLogs)
                                Debug.WriteLine("getToken");
                            token = TokenAPI.GetToken(_username, _password);
                        }

                        if (token != null)
                        {
                            try
                            {
                                if (PrintLogs)
                                    Debug.WriteLine("getCloudCred");
                                // A null result leaves credentials null, so the next pass, 5
                                // seconds later, tries again.
                                _mqttCloudCredential = MqttAPI.GetMqttConnectionInfo(token);
                                if (_mqttCloudCredential != null)
                                    isNeedRefreshConnectionProperties = true;
                            }
                            catch (Exception ex)
                            {
                                if (PrintLogs)
                                    Debug.WriteLine("getCloudCred Exception ["+ex.Message+"]");
                                isNeedRefreshConnectionProperties = false;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        if (PrintLogs)
                            Debug.WriteLine("token Exception [" + ex.Message + "]");
                    }
                }

                // Also runs on the pass that just fetched credentials, but re-fetches only if the
                // new ValidTo is already in the past.
                if (_mqttCloudCredential != null)
                {
                    // Example: the first fetch succeeds at t=0 and the loop then wakes at 60 s,
                    // 120 s and so on; if ValidTo is 90 s, the 120 s pass re-fetches and
                    // reconnects.
                    _refreshTime = 60000;
                    // Refresh runs once ValidTo has passed (checked every 60 seconds).
                    if (_mqttCloudCredential.ValidTo < DateTime.UtcNow)
                    {
                        if (PrintLogs)
                            Debug.WriteLine("refresh");
                        try
                        {
                            if (token == null || token.ValidTo < DateTime.Now)
                            {
                                if (PrintLogs)
                                    Debug.WriteLine("getToken");
                                token = TokenAPI.GetToken(_username, _password);
                            }

                            if (token != null)
                            {
                                try
                                {
                                    if (PrintLogs)
                                        Debug.WriteLine("getCloudCred");
                                    // A null result sets credentials back to null, so later passes
                                    // return to the first-fetch path and its 5 second interval,
                                    // after this pass's 60 second wait.
                                    _mqttCloudCredential = MqttAPI.GetMqttConnectionInfo(token);
                                    if (_mqttCloudCredential != null)
                                        isNeedRefreshConnectionProperties = true;
                                }
                                catch (Exception ex)
                                {
                                    if (PrintLogs)
                                        Debug.WriteLine("getCloudCred Exception [" + ex.Message + "]");
                                    // After an exception the old, expired credentials are kept, so
                                    // the next pass, 60 seconds later, tries again.
                                    isNeedRefreshConnectionProperties = false;
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            if (PrintLogs)
                                Debug.WriteLine("token Exception [" + ex.Message + "]");
                        }
                    }
                }

                if (isNeedRefreshConnectionProperties)
                {
                    try
                    {
                        if (PrintLogs)
                            Debug.WriteLine("isNeedRefreshConnectionProperties");

                        // Connect and RefreshConnection build options from these three fields, so
                        // they must be set before the refresh call.
                        _brokerUsername = _mqttCloudCredential.Username;
                        _brokerPassword = _mqttCloudCredential.Password;
                        _clientID = _mqttCloudCredential.ClientUUID;

                        // On the first success the client is null, so this goes through Connect;
                        // later it restarts the existing client with the new credentials.
                        await RefreshConnection();
                    }
                    catch (Exception ex)
                    {
                        if (PrintLogs)
                            Debug.WriteLine("RefreshConnection Exception [{0}]", ex.Message);
                    }
                }
            } while (!thread.WaitForExit(_refreshTime));
        }

        /// <summary>
        /// A null message, or a call made while no client exists, is ignored. Otherwise the message
        /// is queued on the managed client, which sends it when connected; errors are logged, not
        /// thrown.
        /// </summary>
        public async Task PublishAsync(MqttMessage message)
        {
            try
            {
                if (message != null && client != null)
                {
                    // Same conversion as MqttMessage.ToMqttApplicationMessage, written out inline.
                    MqttApplicationMessage mqttMessage = new MqttApplicationMessage();
                    mqttMessage.Topic = message.Topic;
                    mqttMessage.QualityOfServiceLevel = (MQTTnet.Protocol.MqttQualityOfServiceLevel)message.QualityOfServiceLevel;
                    mqttMessage.Retain = message.Retain;
                    mqttMessage.Payload = message.Payload;
                    await client.EnqueueAsync(mqttMessage);
                }
            }
            catch (Exception ex)
            {
                if (PrintLogs)
                    Debug.WriteLine("MqttClient.Publish Exception:" + ex.Message);
            }
        }

        /// <summary>
        /// Messages are enqueued one at a time in list order; a failing message is logged by the
        /// single-message overload and the rest are still sent. A null list throws.
        /// </summary>
        public async Task PublishAsync(List<MqttMessage> messages)
        {
            foreach (MqttMessage message in messages)
                await PublishAsync(message);
        }

        /// <summary>
        /// Subscribes at QoS 0 and does nothing while no client exists; the subscription is made on
        /// the current client instance, so a Connect that builds a new client starts without it.
        /// </summary>
        public async Task SubscribeAsync(string topic)
        {
            if (client != null)
                await client.SubscribeAsync(topic, MQTTnet.Protocol.MqttQualityOfServiceLevel.AtMostOnce);
        }

        /// <summary>
        /// Signals both threads to stop before releasing the client, but signalling does not wait
        /// for a pass already in progress.
        /// </summary>
        public async void Dispose()
        {
            try
            {
                if (_credentialThread != null)
                {
                    _credentialThread.Stop();
                    _credentialThread = null;
                }
                if (_pingConnectionThread != null)
                {
                    _pingConnectionThread.Stop();
                    _pingConnectionThread = null;
                }

                // With credentials null, a later Connect in the cloud-login mode builds no options
                // and never starts the client.
                _mqttCloudCredential = null;
                if (client != null)
                {
                    try
                    {
                        await client.StopAsync();
                        client.Dispose();
                        client = null;
                        options = null;
                    }
                    catch (Exception ex)
                    {
                        if (PrintLogs)
                            Debug.WriteLine("DisconnectAsync Exception : " + ex.Message);
                    }

                }
            }
            catch (Exception ex)
            {
                if (PrintLogs)
                    Debug.WriteLine("Disconnect Exception : " + ex.Message);
            }
        }

        #endregion
    }
}
