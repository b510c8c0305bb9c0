using System;
using System.Collections.Generic;
using System.Linq;
using jalrovex.Cloud.API.Client;
using jalrovex.Cloud.SDK.CloudIoTSDK;
using jalrovex.SDK.Google.SmartHome.Device;
using jalrovex.SDK.EVE.SmartHome;
using jalrovex.SDK.EVE.SmartHome.Webhook;
using jalrovex.SDK.IoT.Provisioning;
using MQTTnet.Extensions.ManagedClient;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Logic.Tests
{
    /// <summary>The cloud API stand-in on loopback, shared by the tests of this class.</summary>
    public class CloudApiFixture : IDisposable
    {
        public CloudApiServer.CloudApiServer Server { get; } = new CloudApiServer.CloudApiServer();

        public CloudApiFixture()
        {
            Server.AddAccount("mario", "secret");
            Server.Start();
        }

        public TokenAPI Login()
        {
            JalriRix.ServerURL = Server.BaseUrl;
            return TokenAPI.GetToken("mario", "secret");
        }

        public void Dispose() => Server.Stop();
    }

    [Collection("JalriRix.ServerURL")]
    public class SdkTests : IClassFixture<CloudApiFixture>
    {
        private readonly CloudApiFixture cloud;

        public SdkTests(CloudApiFixture cloud) { this.cloud = cloud; }

        // ---- 017 cloud API client ----

        [Fact]
        public void Cloud_LogsInAndRefusesWrongPassword()
        {
            var token = cloud.Login();
            Assert.False(string.IsNullOrEmpty(token.Token));
            Assert.True(token.ValidTo > DateTime.UtcNow);
            Assert.Null(TokenAPI.GetToken("mario", "wrong"));
            Assert.Equal(System.Net.HttpStatusCode.OK, JalriRix.GetAccessToken(token.Token).StatusCode);
        }

        [Fact]
        public void Cloud_UsersCrud()
        {
            var token = cloud.Login();
            Assert.True(UserAPI.AddUser(token, new UserAPI { UUID = "u1", Email = "a@b.it", SubID = 7 }));
            Assert.Equal("a@b.it", UserAPI.GetUserBySubID(token, 7).Email);
            Assert.False(UserAPI.CheckEmail(token, "a@b.it"));
            Assert.True(UserAPI.UpdateUser(token, "u1", new UserAPI { Email = "c@d.it" }));
            Assert.Equal("c@d.it", UserAPI.GetUser(token, "u1").Email);
            Assert.True(UserAPI.DeleteUser(token, new UserAPI { UUID = "u1" }));
            Assert.Null(UserAPI.GetUser(token, "u1"));
        }

        [Fact]
        public void Cloud_JalrovexIdAddAndDisable()
        {
            var token = cloud.Login();
            var added = ILEVIAIDApi.AddILEVIAID(token, new ILEVIAIDApi { Email = "x@y.it" });
            Assert.True(added.Successfully);
            Assert.True(ILEVIAIDApi.DeleteILEVIAID(token, added.CodeID));
            Assert.False(ILEVIAIDApi.GetILEVIAID(token, added.CodeID).ISEnable);
        }

        [Fact]
        public void Cloud_LogsBySourceKeepsOnlyThatSource()
        {
            var token = cloud.Login();
            Assert.True(LoggerAPI.AddLogs(token, new LoggerAPI { Log = "alexa", LogSource = LogSource.Alexa }));
            Assert.True(LoggerAPI.AddLogs(token, new LoggerAPI { Log = "other", LogSource = LogSource.Unknown }));
            var logs = LoggerAPI.GetLogsBySource(token, LogSource.Alexa);
            Assert.NotEmpty(logs);
            Assert.All(logs, l => Assert.Equal(LogSource.Alexa, l.LogSource));
        }

        [Fact]
        public void Cloud_MqttCredentialsAndPublish()
        {
            var info = MqttAPI.GetMqttConnectionInfo(cloud.Login());
            Assert.Equal("mqtt", info.Username);
            Assert.True(info.ValidTo > info.IssuedAt);
            Assert.True(MqttAPI.PublishMessage(new MqttAPI.MqttMessage { Topic = "t/1", Payload = new byte[] { 1 } }));
            Assert.Contains(cloud.Server.PublishedMessages, m => (string)m["Topic"] == "t/1");
        }

        [Fact]
        public void Cloud_AccessControlByMac()
        {
            cloud.Server.SetAccessControl("AA:BB", "[{\"ID\":\"door\",\"relays\":[1,2],\"accessMethods\":[{\"type\":\"pin\",\"value\":\"1234\"}]}]");
            var list = AccessControlAPI.GetAccessControl(cloud.Login(), "AA:BB");
            Assert.Equal("1234", list.Single().AccessMethods[0].Value);
        }

        // ---- 010 Google Smart Home devices ----

        [Fact]
        public void Google_LightKeepsAllowedTraitsAndMergesAttributes()
        {
            var light = new GoogleSmartHomeLight { ID = "l1", RoomHint = "Cucina" };
            light.AddTrait(GoogleSmartHomeDeviceTraitType.OnOff);
            light.AddTrait(GoogleSmartHomeDeviceTraitType.Dock);
            light.AddTrait(GoogleSmartHomeDeviceTraitType.Brightness);
            light.RemoveTrait(GoogleSmartHomeDeviceTraitType.Brightness);
            light.SetAttribute(new { colorModel = "rgb", commandOnlyColorSetting = (string)null });
            light.SetAttribute(new { colorModel = "hsv", temperatureMinK = 2000 });
            var json = JObject.Parse(light.ToJSON());
            Assert.Equal("l1", (string)json["id"]);
            Assert.Equal("action.devices.types.LIGHT", (string)json["type"]);
            Assert.Equal(new[] { "action.devices.traits.OnOff" }, json["traits"].Select(t => (string)t));
            Assert.Equal("{\"colorModel\":\"rgb\",\"temperatureMinK\":2000}", json["attributes"].ToString(Newtonsoft.Json.Formatting.None));
        }

        [Fact]
        public void Google_JsonIgnoredKeysStayOutAndOtherDevicesKeepTheCallersValues()
        {
            var json = JObject.Parse(new GoogleSmartHomeAirConditioningUnit { ID = "ac1", RoomHint = "Sala", Pin = "1234" }.ToJSON());
            foreach (string key in new[] { "otherDeviceIds", "roomHint", "pin", "ackNeeded" })
                Assert.Null(json[key]);
            Assert.Equal("Cucina", (string)JObject.Parse(new GoogleSmartHomeLight { RoomHint = "Cucina" }.ToJSON())["roomHint"]);
        }

        [Fact]
        public void Google_RemoveTraitDropsTheTraitOnEveryDevice()
        {
            var t = GoogleSmartHomeDeviceTraitType.OnOff;
            var ac = new GoogleSmartHomeAirConditioningUnit(); ac.AddTrait(t); ac.RemoveTrait(t);
            var freshener = new GoogleSmartHomeAirFreshener(); freshener.AddTrait(t); freshener.RemoveTrait(t);
            var purifier = new GoogleSmartHomeAirPurifier(); purifier.AddTrait(t); purifier.RemoveTrait(t);
            var bathtub = new GoogleSmartHomeBathtub(); bathtub.AddTrait(t); bathtub.RemoveTrait(t);
            var bed = new GoogleSmartHomeBed(); bed.AddTrait(GoogleSmartHomeDeviceTraitType.Modes); bed.RemoveTrait(GoogleSmartHomeDeviceTraitType.Modes);
            var blender = new GoogleSmartHomeBlender(); blender.AddTrait(t); blender.RemoveTrait(t);
            Assert.All(new[] { ac.Traits, freshener.Traits, purifier.Traits, bathtub.Traits, bed.Traits, blender.Traits }, traits => Assert.Empty(traits));
        }

        // ---- 019 / 021 IoT spaces ----

        private const string VoiceExport = @"{""voiceUuid"":""ab-cd"",""items"":[{""id"":""r1"",""name"":""Sala"",""nodeType"":""ROOM"",""items"":[
            {""id"":""d1"",""name"":""Tenda"",""deviceType"":""BLINDS"",""nicknames"":[""tapparella""],""security"":{""ack"":""true"",""pin"":""1234""},
             ""traits"":[{""traitType"":""OPEN_CLOSE"",""eveBind"":""P1"",""directions"":[""up"",""Down""]}]}]}]}";

        private static string OpenDirection(JToken device) =>
            (string)device["attributes"].Single(a => (string)a["name"] == "openDirection")["value"];

        [Fact]
        public void Spaces_VoiceExportToSpaceJson()
        {
            var json = jalrovex.SDK.IoT.Spaces.Space.FromVoiceControl(VoiceExport).ToJson();
            Assert.Equal("abcd", (string)json["id"]);
            Assert.Equal("Sala", (string)json["rooms"][0]["name"]["name"]);
            var device = json["devices"].Single();
            Assert.Equal("Blinds", (string)device["item_type"]);
            Assert.Equal("[\"UP\",\"DOWN\"]", OpenDirection(device));
            var gateway = new jalrovex.SDK.IoT.Spaces.Gateway("g");
            Assert.True(gateway.InitFromVoiceControlJson(VoiceExport));
            Assert.Equal("[\"UP\",\"DOWN\"]", OpenDirection(gateway.Devices.Single().ToJson()));
        }

        [Fact]
        public void Spaces_OldCopyVoiceExportToSpaceJson()
        {
            var space = new jalrovex.iot.spaces.Space("");
            Assert.True(space.InitFromVoiceControlJson(VoiceExport));
            var device = space.ToJson()["devices"].Single();
            Assert.Equal("Blinds", (string)device["item_type"]);
            Assert.Equal("[\"UP\",\"DOWN\"]", OpenDirection(device));
            var gateway = new jalrovex.iot.spaces.Gateway("g");
            Assert.True(gateway.InitFromVoiceControlJson(VoiceExport));
            Assert.Equal("[\"UP\",\"DOWN\"]", OpenDirection(gateway.Devices.Single().ToJson()));
        }

        [Fact]
        public void Spaces_GatewayReportsAVoiceExportItCouldNotRead()
        {
            const string voice = @"{""voiceUuid"":""ab-cd"",""items"":[{""id"":""d2"",""name"":""Luce"",""nodeType"":""DEVICE"",""traits"":[]}]}";
            Assert.False(new jalrovex.SDK.IoT.Spaces.Gateway("g").InitFromVoiceControlJson(voice));
            Assert.False(new jalrovex.iot.spaces.Gateway("g").InitFromVoiceControlJson(voice));
        }

        [Fact]
        public void Spaces_VolumeDefaultIsNoStepSize()
        {
            string voice = VoiceExport.Replace(@"""Down""]}", @"""Down""]},{""traitType"":""VOLUME"",""eveBind"":""P2"",""incrementStep"":5,""defaultValue"":30}");
            var g1 = new jalrovex.SDK.IoT.Spaces.Gateway("g"); g1.InitFromVoiceControlJson(voice);
            var s2 = new jalrovex.iot.spaces.Space(""); s2.InitFromVoiceControlJson(voice);
            var g2 = new jalrovex.iot.spaces.Gateway("g"); g2.InitFromVoiceControlJson(voice);
            foreach (var device in new[] { jalrovex.SDK.IoT.Spaces.Space.FromVoiceControl(voice).ToJson()["devices"].Single(), g1.Devices.Single().ToJson(), s2.ToJson()["devices"].Single(), g2.Devices.Single().ToJson() })
                Assert.Equal(new[] { "5" }, device["attributes"].Where(a => (string)a["name"] == "levelStepSize").Select(a => (string)a["value"]));
        }

        [Fact]
        public void Spaces_ProvisioningAgainstService()
        {
            using (var service = new ProvisioningServer.ProvisioningServer())
            {
                service.Start();
                ProvisioningService.ServiceURL = service.BaseUrl;
                Assert.False(ProvisioningService.ProvisioningToService("dev1", ProvisioningService.ProvisioningServiceType.SPACES, "space1"));
                var device = ProvisioningService.ProvisioningDevice("dev1", ProvisioningService.ProvisioningItemType.EVE_SERVER);
                Assert.Equal("dev1", device.ClientID);
                Assert.False(string.IsNullOrEmpty(device.Password));
                Assert.Equal("mod1", ProvisioningService.ProvisioningModule("mod1", "dev1", ProvisioningService.ProvisioningItemType.EVE_SERVER_MODULE).ClientID);
                Assert.True(ProvisioningService.ProvisioningToService("dev1", ProvisioningService.ProvisioningServiceType.SPACES, "space1"));
            }
        }

        // ---- 020 Satel ----

        [Fact]
        public void Satel_MessageCodesAreDistinct()
        {
            var codes = Enum.GetValues(typeof(Satel_system.SATEL_Messages.eSatelMessages)).Cast<byte>().ToList();
            Assert.Equal(Enum.GetNames(typeof(Satel_system.SATEL_Messages.eSatelMessages)).Length, codes.Distinct().Count());
        }

        // ---- 016 EVE Smart Home model ----

        private const string LightJson = @"{""UUID"":""u1"",""componentType"":""LIGHT"",""name"":{""name"":""Luce"",""defaultNames"":[],""nicknames"":[""Lampada Sala""]},
            ""traits"":[{""parameterName"":""OnOff"",""parameterID"":""10"",""traitType"":""ON_OFF"",""topic"":""lic/10""},
                        {""parameterName"":""ColorSpectrum"",""parameterID"":""12"",""traitType"":""COLOR_SPECTRUM"",""topic"":""lic/12""}],
            ""children"":[{""UUID"":""c1"",""componentType"":""WINDOW"",""traits"":[{""parameterName"":""OpenClose"",""parameterID"":""20"",""traitType"":""OPEN_CLOSE"",""topic"":""lic/20""}]},
                          {""UUID"":""c2"",""componentType"":""SPACESHIP""}],
            ""smartHomePlugins"":[""googlehome""],""updateStateTopic"":""lic/u1""}";

        [Fact]
        public void Eve_ComponentTreeRoundTrip()
        {
            var light = (EVEComponentLight)EVEComponentBase.FromJSON(LightJson);
            Assert.True(light.ItsMe("lampadasala"));
            Assert.Equal(new[] { EVETraitType.ON_OFF, EVETraitType.COLOR_SPECTRUM }, light.Traits.Select(t => t.TraitType).ToArray());
            Assert.IsType<EVEComponentWindow>(light.Children[0]);
            Assert.Equal(EVEComponentType.WINDOW, light.Children[0].ComponentType);
            Assert.IsType<EVEComponentUnknown>(light.Children[1]);
            var json = light.ToJSON();
            Assert.Equal(json, EVEComponentBase.FromJSON(json).ToJSON());
        }

        [Fact]
        public void Eve_BridgeMirrorsIncomingValues()
        {
            var bridge = new EVEBridge();
            var server = new EVEServer { LicenseID = "lic", EVEProject = new EVEProject() };
            server.EVEProject.Components.Add(EVEComponentBase.FromJSON(LightJson));
            bridge.EVEServers.Add(server);
            bridge.UpdateValue("lic", "10", "1");
            bridge.UpdateValue("lic", "12", "#FF8000");
            var light = (EVEComponentLight)server.EVEProject.Components[0];
            Assert.True(light.PowerValue);
            Assert.Equal("#FF8000", light.ColorValue.ToHexColor());
            var info = light.UpdateTraitByTopic("lic/10", "0");
            Assert.Equal("10", info.ID);
            Assert.False(light.PowerValue);
            Assert.True(light.UpdateValue(EVETraitType.COLOR_SPECTRUM, "{\"hue\":120,\"saturation\":1,\"brightness\":1}"));
            Assert.Equal("#00FF00", light.ColorValue.ToHexColor());
            var window = (EVEComponentWindow)light.Children[0];
            var update = window.UpdateTraitByTopic("lic/20", "{\"openState\":[{\"openPercent\":40,\"openDirection\":\"UP\"}]}");
            Assert.Equal("20", update.ID);
            Assert.Equal(40, window.OpenState[0].OpenPercent);
        }

        [Fact]
        public void Eve_HsbColourByTopicHexColourStateAndFanSpeedMessage()
        {
            var light = (EVEComponentLight)EVEComponentBase.FromJSON(LightJson);
            light.UpdateTraitByTopic("lic/12", "{\"hue\":120,\"saturation\":1,\"brightness\":1}");
            Assert.Equal("#00FF00", light.ColorValue.ToHexColor());
            light.SetStates(new Dictionary<string, object> { { "colorValue", "#102030" } });
            Assert.Equal("#102030", light.ColorValue.ToHexColor());
            var ac = new EVEComponentAirConditioningUnit();
            ac.AddTrait(EVETraitType.FAN_SPEED, "5", "lic/5");
            Assert.Equal("lic/5", ac.UpdateMqtt("5", "{\"currentFanSpeedSetting\":\"high\"}").Topic);
            Assert.Equal("high", ac.FanSpeedState.CurrentFanSpeedSetting);
        }

        [Fact]
        public void Eve_GoogleStatesOfTwoOpenCloseTraitsWithOneEntry()
        {
            var blinds = new EVEComponentBlinds { OpenState = new List<OpenState> { new OpenState { OpenPercent = 40 } } };
            blinds.AddTrait(EVETraitType.OPEN_CLOSE, "1");
            blinds.AddTrait(EVETraitType.OPEN_CLOSE, "2");
            Assert.Equal(40, blinds.GetStates(EVEStateFormatType.GOOGLE)["openPercent"]);
        }

        [Fact]
        public void Eve_BuildsOutgoingMqttMessages()
        {
            var light = (EVEComponentLight)EVEComponentBase.FromJSON(LightJson);
            var message = light.UpdateMqtt("10", "true");
            Assert.Equal("lic/10", message.Topic);
            Assert.Equal(jalrovex.SDK.EVE.MQTT.MqttQualityOfServiceLevel.AtLeastOnce, message.QualityOfServiceLevel);
            Assert.True((bool)JObject.Parse(System.Text.Encoding.UTF8.GetString(message.Payload))["powerValue"]);
            Assert.Equal("lic/u1/QUERY_COMPONENT_STATUS_REQUEST", light.UpdateStates().Topic);
            var shell = new EVEServer { LicenseID = "lic" }.ShellCommand(new EVEShellCommand { Command = EVEShellCommandType.PING });
            Assert.Equal("lic/ShellCommandRequest", shell.Topic);
            Assert.Equal("PING", (string)JObject.Parse(System.Text.Encoding.UTF8.GetString(shell.Payload))["command"]);
        }

        [Fact]
        public void Eve_ExportAndRestoreStates()
        {
            var light = (EVEComponentLight)EVEComponentBase.FromJSON(LightJson);
            light.UpdateValue("12", "#102030");
            light.UpdateValue("10", "true");
            Assert.Equal(true, light.GetStates(EVEStateFormatType.GOOGLE)["on"]);
            var saved = Newtonsoft.Json.JsonConvert.SerializeObject(light.GetStates());
            var other = (EVEComponentLight)EVEComponentBase.FromJSON(LightJson);
            other.SetStates(Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<string, object>>(saved));
            Assert.True(other.PowerValue);
            Assert.Equal("#102030", other.ColorValue.ToHexColor());
        }

        [Fact]
        public void Eve_ServerModelToCloudModelAndBack()
        {
            var server = new EVEServer { UUID = "s1", LicenseID = "lic", Name = "Casa", GoogleEnabled = true, EVEProject = new EVEProject() };
            server.EVEProject.Components.Add(EVEComponentBase.FromJSON(LightJson));
            ServerAPI api = EVEServer.EVEServerToServerAPI(server);
            Assert.Equal("lic", api.LicenseID);
            var back = EVEServer.ServerAPIToEVEServer(api);
            Assert.True(back.GoogleEnabled);
            Assert.IsType<EVEComponentLight>(back.EVEProject.Components.Single());
            Assert.Equal("lic/10", back.EVEProject.Components[0].Traits[0].Topic);
        }

        [Fact]
        public void Eve_WebhookRequestAndAck()
        {
            var request = EVESmartHomeWebhookRequest.FromJSON("{\"requestType\":\"ADD\",\"payload\":{\"devices\":[" + LightJson.Replace("\"componentType\"", "\"deviceType\":\"LIGHT\",\"componentType\"") + "]}}");
            Assert.Equal(EVESmartHomeRequestType.ADD, request.RequestType);
            Assert.IsType<EVEComponentLight>(((EVESmartHomeWebhookRequestPayloadAdd)request.Payload).Devices.Single());
            Assert.Equal("{\"responseType\":\"ACK\",\"status\":\"OK\"}", new EVESmartHomeWebhookResponseACK { Status = EVESmartHomeWebhookResponseACKType.OK }.ToJSON());
        }

        // ---- 003 Cloud IoT ----

        private static CloudIotRegistry.CloudIotRegistry StartRegistry()
        {
            var registry = new CloudIotRegistry.CloudIotRegistry();
            registry.Start();
            CloudIoTSDKBase.ServiceURL = registry.BaseUrl;
            CloudIoTSDKBase.ProjectID = "casa";
            CloudIoTSDKBase.Region = "europe-west1";
            CloudIoTSDKBase.RegistryID = "reg";
            return registry;
        }

        [Fact]
        public void CloudIoT_DeviceRegistersWithConfigAndMetadata()
        {
            using (var registry = StartRegistry())
            {
                var light = new CloudIoTLight("l1")
                {
                    RoomName = "Cucina",
                    Name = new CloudIoTItemName { Name = "Luce" },
                    Traits = new List<CloudIoTDeviceTrait> { new CloudIoTDeviceTrait { TraitType = jalrovex.SDK.IoT.Spaces.TraitType.OnOff } },
                    Attributes = new List<CloudIoTDeviceAttribute> { new CloudIoTDeviceAttribute { Name = "colorModel", Value = "\"rgb\"" },
                        new CloudIoTDeviceAttribute { Name = "commandOnlyOnOff", Value = true }, new CloudIoTDeviceAttribute { Name = "note" } }
                };
                Assert.True(light.Init());
                Assert.False(light.Init());
                var stored = registry.Device("casa", "europe-west1", "reg", "l1");
                Assert.Equal("devices.types.Light", (string)stored["metadata"]["device_type"]);
                var config = System.Text.Encoding.UTF8.GetString(Convert.FromBase64String((string)stored["config"]["binaryData"]));
                Assert.Equal("{\"traits\":[\"OnOff\"],\"roomHint\":\"Cucina\",\"attributes\":{\"colorModel\":\"rgb\",\"commandOnlyOnOff\":true,\"note\":\"\"}}", config);
                foreach (CloudIoTDevice other in new CloudIoTDevice[] { new CloudIoTAcUnit("d1"), new CloudIoTFan("d2"), new CloudIoTGarageDoor("d3"), new CloudIoTKettle("d4"),
                    new CloudIoTOutlet("d5"), new CloudIoTScene("d6"), new CloudIoTSmokeDetector("d7"), new CloudIoTSoundBar("d8"), new CloudIoTSprinkler("d9"), new CloudIoTTelevision("d10"), new CloudIoTThermostat("d11") })
                {
                    other.RoomName = "Cucina"; other.Traits = light.Traits; other.Attributes = light.Attributes;
                    Assert.True(other.Init());
                    Assert.Equal(config, System.Text.Encoding.UTF8.GetString(Convert.FromBase64String((string)registry.Device("casa", "europe-west1", "reg", other.ID)["config"]["binaryData"])));
                }
            }
        }

        [Fact]
        public void CloudIoT_GatewayFromVoiceExportRegistersBindsAndBridgesMqtt()
        {
            using (var registry = StartRegistry())
            using (var broker = new Mosquitto())
            {
                CloudIoTSDKBase.MQTTBridgeHost = "127.0.0.1";
                CloudIoTSDKBase.MQTTBridgePort = broker.Port;
                var gateway = new CloudIoTGateway("");
                var peer = new MQTTnet.MqttFactory().CreateManagedMqttClient();
                try
                {
                    Assert.True(gateway.InitFromVoiceControlJson(VoiceExport));
                    var device = gateway.Devices.Single();
                    Assert.Equal("g_abcd_d_d1", device.ID);
                    Assert.Contains("g_abcd g_abcd_d_d1", registry.Bindings);
                    var config = JObject.Parse(System.Text.Encoding.UTF8.GetString(Convert.FromBase64String((string)registry.Device("casa", "europe-west1", "reg", device.ID)["config"]["binaryData"])));
                    Assert.Equal(new[] { "UP", "DOWN" }, config["attributes"]["openDirection"].Select(d => (string)d).ToArray());

                    var commands = new System.Collections.Concurrent.ConcurrentQueue<string>();
                    device.OnMessage = (d, topic, payload) => commands.Enqueue(d.ID + " " + topic);
                    var events = new System.Collections.Concurrent.ConcurrentQueue<string>();
                    peer.ApplicationMessageReceivedAsync += e => { events.Enqueue(e.ApplicationMessage.Topic); return System.Threading.Tasks.Task.CompletedTask; };
                    peer.StartAsync(new ManagedMqttClientOptionsBuilder()
                        .WithClientOptions(new MQTTnet.Client.MqttClientOptionsBuilder().WithTcpServer("127.0.0.1", broker.Port).Build()).Build()).Wait();
                    peer.SubscribeAsync("/devices/+/events").Wait();
                    for (int i = 0; i < 100 && (commands.IsEmpty || events.IsEmpty); i++)
                    {
                        peer.EnqueueAsync(new MQTTnet.MqttApplicationMessage { Topic = "/devices/g_abcd_d_d1/commands/open", Payload = new byte[] { 1 } }).Wait();
                        gateway.SendMessage("/devices/g_abcd_d_d1/events", new byte[] { 2 });
                        System.Threading.Thread.Sleep(100);
                    }
                    Assert.Contains("g_abcd_d_d1 /devices/g_abcd_d_d1/commands/open", commands);
                    Assert.Contains("/devices/g_abcd_d_d1/events", events);
                }
                finally
                {
                    peer.Dispose();
                    typeof(CloudIoTGateway).GetMethod("StopMQTTConnection", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(gateway, null);
                }
            }
        }
    }
}
