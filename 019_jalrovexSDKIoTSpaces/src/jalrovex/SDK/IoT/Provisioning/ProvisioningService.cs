/*
 * Registers devices, modules and service links with a remote provisioning service over HTTP. Each
 * call builds a JSON body, posts it to ServiceURL plus a fixed path and blocks until the result
 * arrives. The device and module calls parse the reply into ProvisioningData, while the service
 * call only reports success. Input checks run first, and a wrong item type or an empty ID returns
 * null or false without sending any request.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;

namespace jalrovex.SDK.IoT.Provisioning {
    public class ProvisioningService {

        /// <summary>
        /// Every call shares this value and appends relative paths such as connect/devices directly
        /// to it, so it must end with a slash.
        /// </summary>
        public static string ServiceURL { get; set; } = "https://iot.cloud-host.example/provisioning_service/api/v1/";

        public enum ProvisioningItemType {
            EVE_SERVER,
            EVE_SERVER_MODULE,
            DEBUG_AGENT,
            UNKNOWN
        }

        public enum ProvisioningServiceType {
            SPACES,
            UNKNOWN
        }


        /// <summary>
        /// Proceeds only for EVE_SERVER; any other type or an empty ID returns null. Network and
        /// deserialisation exceptions are not caught here and reach the caller, unlike in
        /// ProvisioningToService.
        /// </summary>
        public static ProvisioningData ProvisioningDevice ( string deviceID, ProvisioningItemType itemType ) {
            if ( ! string.IsNullOrEmpty ( deviceID ) && itemType == ProvisioningItemType.EVE_SERVER ) {
                using ( HttpClient httpClient = new HttpClient () ) {
                    JObject postJson = new JObject () {
                        ["client_id"] = deviceID,
                        ["device_type"] = itemType.ToString (),
                        ["certificate"] = "YOUR_PROVISIONING_CERTIFICATE"
                    };

                    // GetAwaiter().GetResult() blocks the calling thread until the response
                    // arrives, and it rethrows the original exception rather than an
                    // AggregateException.
                    HttpResponseMessage postResult = httpClient.PostAsync ( ServiceURL + "connect/devices", new StringContent ( postJson.ToString (), Encoding.UTF8, "application/json" ) ).GetAwaiter ().GetResult ();
                    // A non-success status returns null, the same result as rejected input, so
                    // callers cannot tell the two apart.
                    if ( postResult != null && postResult.IsSuccessStatusCode ) {
                        string resultContent = postResult.Content.ReadAsStringAsync ().GetAwaiter ().GetResult ();
                        return JsonConvert.DeserializeObject<ProvisioningData> ( resultContent );
                    }
                    else
                        return null;
                }
            }
            else
                return null;
        }

        /// <summary>
        /// Follows the same flow as ProvisioningDevice but requires EVE_SERVER_MODULE and both IDs.
        /// It sends the module as client_id and its parent as device_id to connect/modules.
        /// </summary>
        public static ProvisioningData ProvisioningModule ( string moduleID, string deviceID, ProvisioningItemType itemType ) {
            if ( ! string.IsNullOrEmpty ( moduleID ) && ! string.IsNullOrEmpty ( deviceID ) && itemType == ProvisioningItemType.EVE_SERVER_MODULE ) {
                using ( HttpClient httpClient = new HttpClient () ) {
                    JObject postJson = new JObject () {
                        ["client_id"] = moduleID,
                        ["device_id"] = deviceID,
                        ["device_type"] = itemType.ToString (),
                        ["certificate"] = "YOUR_PROVISIONING_CERTIFICATE"
                    };

                    HttpResponseMessage postResult = httpClient.PostAsync ( ServiceURL + "connect/modules", new StringContent ( postJson.ToString (), Encoding.UTF8, "application/json" ) ).GetAwaiter ().GetResult ();
                    if ( postResult != null && postResult.IsSuccessStatusCode ) {
                        string resultContent = postResult.Content.ReadAsStringAsync ().GetAwaiter ().GetResult ();
                        return JsonConvert.DeserializeObject<ProvisioningData> ( resultContent );
                    }
                    else
                        return null;
                }
            }
            else
                return null;
        }

        public static ProvisioningData ProvisioningDebugAgent ( string agentID ) {
            return null;
        }

        /// <summary>
        /// Returns false for an empty ID or the UNKNOWN service type before touching the network.
        /// </summary>
        public static bool ProvisioningToService ( string clientID, ProvisioningServiceType serviceType, string resourceID ) {
            if ( string.IsNullOrEmpty ( clientID ) ||
                 string.IsNullOrEmpty ( resourceID ) ||
                 serviceType == ProvisioningServiceType.UNKNOWN )
                return false;

            // Any exception thrown inside the block, including one from the request, is caught and
            // reported as false, so a transport failure looks the same as a rejected request.
            try {
                using ( HttpClient httpClient = new HttpClient () ) {
                    JObject postJson = new JObject () {
                        ["client_id"] = clientID,
                        ["service_type"] = serviceType.ToString (),
                        ["resource_id"] = resourceID,
                        ["certificate"] = "YOUR_PROVISIONING_CERTIFICATE"
                    };

                    HttpResponseMessage postResult = httpClient.PostAsync ( ServiceURL + "connect/services", new StringContent ( postJson.ToString (), Encoding.UTF8, "application/json" ) ).GetAwaiter ().GetResult ();
                    if ( postResult != null && postResult.IsSuccessStatusCode )
                        return true;
                    else
                        return false;
                }
            }
            catch {
                return false;
            }
        }
    }
}
