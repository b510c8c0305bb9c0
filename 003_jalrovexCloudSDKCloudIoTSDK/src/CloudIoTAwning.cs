namespace jalrovex.Cloud.SDK.CloudIoTSDK
{
    /// <summary>
    /// Registered like CloudIoTAcUnit; only the device type differs ("devices.types.Awning").
    /// </summary>
    public class CloudIoTAwning : CloudIoTAcUnit
    {
        public override CloudIoTItemType ItemType { get; } = CloudIoTItemType.Awning;
        public CloudIoTAwning(string ID) : base(ID)
        {
        }
    }
}
