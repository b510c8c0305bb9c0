namespace jalrovex.Cloud.SDK.CloudIoTSDK
{
    /// <summary>
    /// Registered like CloudIoTAcUnit; only the device type differs ("devices.types.Hood").
    /// </summary>
    public class CloudIoTHood : CloudIoTAcUnit
    {
        public override CloudIoTItemType ItemType { get; } = CloudIoTItemType.Hood;
        public CloudIoTHood(string ID) : base(ID)
        {
        }
    }
}
