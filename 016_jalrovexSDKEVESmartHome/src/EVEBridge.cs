using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;

namespace jalrovex.SDK.EVE.SmartHome
{
    /// <summary>
    /// I server associati ad un account Jalrovex, ognuna con i propri pacchetti smart home (e.g. EVEComponentLIGHT)
    /// </summary>
    public class EVEBridge
    {
        /// <summary>
        /// Getter-only list: JSON reads fill the existing list, so it is never null after
        /// construction and is never replaced.
        /// </summary>
        [JsonProperty(PropertyName = "eveServers")]
        public List<EVEServer> EVEServers { get; } = new List<EVEServer>();

        #region Updater

        public void UpdateValue(string licenseID, string parameterID, object data)
        {
            // Every server with a matching licence gets the update. No match means nothing
            // happens.
            var eveServers = EVEServers?.Where(x=>x.LicenseID == licenseID).ToList();
            if(eveServers != null) foreach(EVEServer eveServer in eveServers)
                {
                    // A failure on one server is swallowed so the remaining servers with the same
                    // licence are still updated.
                    try
                    {
                        eveServer.UpdateValue(parameterID, data);
                    }
                    catch
                    {

                    }
                }
        }

        #endregion
    }
}
