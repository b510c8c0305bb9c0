/*
 * Holds the credentials returned by the provisioning service, read from the client_id, username
 * and password JSON fields through their JsonProperty names.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace jalrovex.SDK.IoT.Provisioning {
    public class ProvisioningData {
        [JsonProperty ( "client_id" )]
        public string ClientID {
            get;
            set;
        }
        [JsonProperty ( "username" )]
        public string Username {
            get;
            set;
        }
        [JsonProperty ( "password" )]
        public string Password {
            get;
            set;
        }
    }
}
