using Google.Apis.CloudIot.v1.Data;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Text;

namespace jalrovex.Cloud.SDK.CloudIoTSDK
{
    /// <summary>
    /// Registry calls (Cloud IoT REST API v1) and the address of the MQTT bridge.
    /// </summary>
    public static class CloudIoTSDKBase
    {
        public static string ServiceURL { get; set; } = "https://cloudiot.googleapis.com/v1/";
        public static string ProjectID { get; set; } = "";
        public static string Region { get; set; } = "";
        public static string RegistryID { get; set; } = "";

        public static string MQTTBridgeHost { get; set; } = "mqtt.googleapis.com";
        public static int MQTTBridgePort { get; set; } = 8883;

        /// <summary>
        /// projects/{project}/locations/{region}/registries/{registry}
        /// </summary>
        public static string RegistryPath => $"projects/{ProjectID}/locations/{Region}/registries/{RegistryID}";

        /// <summary>
        /// Creates a device in the registry; device is the registry's copy, null when it fails.
        /// </summary>
        public static bool CreateDevice(string id, out Device device, DeviceConfig config, Dictionary<string, string> metadata, string rsaPublicKey)
        {
            return Create(NewDevice(id, config, metadata, rsaPublicKey), out device);
        }

        /// <summary>
        /// Creates a gateway (devices are bound to it, and speak through its MQTT connection).
        /// </summary>
        public static bool CreateGateway(string id, out Device device, DeviceConfig config, Dictionary<string, string> metadata, string rsaPublicKey)
        {
            JObject gateway = NewDevice(id, config, metadata, rsaPublicKey);
            gateway["gatewayConfig"] = new JObject { ["gatewayType"] = "GATEWAY", ["gatewayAuthMethod"] = "ASSOCIATION_ONLY" };
            return Create(gateway, out device);
        }

        public static bool AddDeviceToGateway(string deviceID, string gatewayID)
        {
            return Post(RegistryPath + ":bindDeviceToGateway", new JObject { ["gatewayId"] = gatewayID, ["deviceId"] = deviceID }, out string body);
        }

        private static JObject NewDevice(string id, DeviceConfig config, Dictionary<string, string> metadata, string rsaPublicKey)
        {
            JObject device = new JObject
            {
                ["id"] = id,
                ["config"] = JObject.FromObject(config ?? new DeviceConfig(), new JsonSerializer { NullValueHandling = NullValueHandling.Ignore }),
                ["metadata"] = JObject.FromObject(metadata ?? new Dictionary<string, string>())
            };
            if (!string.IsNullOrEmpty(rsaPublicKey))
                device["credentials"] = new JArray(new JObject { ["publicKey"] = new JObject { ["format"] = "RSA_PEM", ["key"] = rsaPublicKey } });
            return device;
        }

        private static bool Create(JObject request, out Device device)
        {
            device = null;
            if (Post(RegistryPath + "/devices", request, out string body))
                device = JsonConvert.DeserializeObject<Device>(body);
            return device != null;
        }

        private static bool Post(string path, JObject request, out string body)
        {
            body = null;
            try
            {
                using (var httpClient = new HttpClient())
                {
                    var response = httpClient.PostAsync(ServiceURL + path, new StringContent(request.ToString(Formatting.None), Encoding.UTF8, "application/json")).GetAwaiter().GetResult();
                    body = response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                    return response.StatusCode == HttpStatusCode.OK;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
