namespace jalrovex.Cloud.SDK.CloudIoTSDK
{
    /// <summary>
    /// Registered like CloudIoTAcUnit; only the device type differs ("devices.types.AirPurifier").
    /// </summary>
    public class CloudIoTAirPurifier : CloudIoTAcUnit
    {
        public override CloudIoTItemType ItemType { get; } = CloudIoTItemType.AirPurifier;
        public CloudIoTAirPurifier(string ID) : base(ID)
        {
        }
    }
}
