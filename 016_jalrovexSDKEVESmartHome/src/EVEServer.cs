/*
 * Server model that is converted to and from the API client's ServerAPI by passing through JSON.
 * UpdateValue spreads an incoming value over every component of the project. ShellCommand wraps a
 * command as an MQTT message addressed by the license ID. EVEServerToServerAPI relies on ServerAPI
 * reading the JSON keys this class writes.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Text;

using jalrovex.SDK.EVE.MQTT;
using jalrovex.Cloud.API.Client;

namespace jalrovex.SDK.EVE.SmartHome
{
    public class EVEServer
    {

        [JsonProperty(PropertyName = "UUID")]
        public string UUID { get; set; } = "";

        [JsonProperty(PropertyName = "licenseID")]
        public string LicenseID { get; set; } = "";

        [JsonProperty(PropertyName = "name")]
        public string Name { get; set; } = "";

        [JsonProperty(PropertyName = "status")]
        public EVEServerStatusType Status { get; set; } = EVEServerStatusType.UNKNOWN;

        [JsonProperty(PropertyName = "firmwareVersion")]
        public string FirmwareVersion { get; set; } = "";

        [JsonProperty(PropertyName = "logicVersion")]
        public string LogicVersion { get; set; }

        [JsonProperty(PropertyName = "eveProject")]
        public EVEProject EVEProject { get; set; }

        [JsonProperty(PropertyName = "googleEnabled")]
        public bool GoogleEnabled { get; set; }

        [JsonProperty(PropertyName = "alexaEnabled")]
        public bool AlexaEnabled { get; set; }

        [JsonProperty(PropertyName = "iftttEnabled")]
        public bool IFTTTEnabled { get; set; }

        /// <summary>
        /// Hands the parameter ID and data to every component and lets each one decide whether it
        /// applies. An exception from one component is swallowed, so the rest still get the update.
        /// A missing project or component list means nothing happens.
        /// </summary>
        public void UpdateValue(string parameterID, object data)
        {
            if (this.EVEProject != null)
            {
                if (this.EVEProject.Components != null)
                {
                    foreach (var component in this.EVEProject.Components)
                    {
                        try
                        {

                            component.UpdateValue(parameterID, data);

                        }
                        catch
                        {

                        }
                    }
                }
            }
        }

        /// <summary>
        /// Builds a new EVEServer from a ServerAPI. Each component is written to JSON and read back
        /// through EVEComponentBase.FromJSON, so the list holds whatever components that method
        /// builds. Users are not carried over, because the new project gets an empty list. Status
        /// is not copied and stays UNKNOWN. A null argument gives null.
        /// </summary>
        public static EVEServer ServerAPIToEVEServer(ServerAPI EVEServer)
        {
            if (EVEServer != null)
            {
                var server = new EVEServer();
                
                var lstComponents = new List<EVEComponent>();

                foreach (var component in EVEServer.EVEProject.Components)
                {
                    var strJson= JsonConvert.SerializeObject(component);
                    
                    // Components whose JSON text is empty are skipped rather than parsed.
                    if (!string.IsNullOrEmpty(strJson))
                    {
                        lstComponents.Add(EVEComponentBase.FromJSON(strJson));
                    }
                }
              
                server.EVEProject = new EVEProject()
                {
                    Components = lstComponents,
                    Users = new List<EVEUser>()
                };

                server.FirmwareVersion = EVEServer.FirmwareVersion;
                server.LicenseID = EVEServer.LicenseID;
                server.LogicVersion = EVEServer.LogicVersion;
                server.Name = EVEServer.Name;
                server.UUID = EVEServer.UUID;
                server.IFTTTEnabled = EVEServer.IFTTTEnabled;
                server.GoogleEnabled = EVEServer.GoogleEnabled;
                server.AlexaEnabled = EVEServer.AlexaEnabled;

                return server;

            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Writes this model to JSON and reads it back as ServerAPI, so only values under keys that
        /// ServerAPI recognizes carry over.
        /// </summary>
        public static ServerAPI EVEServerToServerAPI(EVEServer EVEServer)
        {
            if (EVEServer != null)
            {
                return JsonConvert.DeserializeObject<ServerAPI>(JsonConvert.SerializeObject(EVEServer));

            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Builds the MQTT message for a shell command but does not send it. The payload is the
        /// command's JSON in UTF-8, and the topic is the license ID plus /ShellCommandRequest; with
        /// LicenseID "abc" the topic is abc/ShellCommandRequest. Returns null for a null command or
        /// empty JSON.
        /// </summary>
        public MqttMessage ShellCommand(EVEShellCommand command)
        {
            if (command != null)
            {
                string strJSON = JsonConvert.SerializeObject(command);

                if (!string.IsNullOrEmpty(strJSON))
                {
                    return new MqttMessage()
                    {
                        Payload = Encoding.UTF8.GetBytes(strJSON),
                        Topic = this.LicenseID + "/ShellCommandRequest",
                        QualityOfServiceLevel = MqttQualityOfServiceLevel.AtLeastOnce, //ensure this command gets to the server
                        Retain = false //this command is for the server exclusively NOT ANY FUTURE CLIENT
                    };
                }

            }

            return null;
        }










    }
}
