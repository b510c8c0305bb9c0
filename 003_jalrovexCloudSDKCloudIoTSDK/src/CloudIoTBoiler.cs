namespace jalrovex.Cloud.SDK.CloudIoTSDK
{
    /// <summary>
    /// Registered like CloudIoTAcUnit; only the device type differs ("devices.types.Boiler").
    /// </summary>
    public class CloudIoTBoiler : CloudIoTAcUnit
    {
        public override CloudIoTItemType ItemType { get; } = CloudIoTItemType.Boiler;
        public CloudIoTBoiler(string ID) : base(ID)
        {
        }
    }
}
