namespace jalrovex.Cloud.SDK.CloudIoTSDK
{
    /// <summary>
    /// Registered like CloudIoTAcUnit; only the device type differs ("devices.types.Heater").
    /// </summary>
    public class CloudIoTHeater : CloudIoTAcUnit
    {
        public override CloudIoTItemType ItemType { get; } = CloudIoTItemType.Heater;
        public CloudIoTHeater(string ID) : base(ID)
        {
        }
    }
}
