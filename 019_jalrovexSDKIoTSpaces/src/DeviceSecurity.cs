/*
 * Holds a device's acknowledgement flag and confirmation PIN as plain settable values.
 */
using Newtonsoft.Json.Linq;

namespace jalrovex.SDK.IoT.Spaces
{
    public class DeviceSecurity
    {
        public bool AckRequired { get; set; }
        public string ConfirmationPin { get; set; }
    }
}
