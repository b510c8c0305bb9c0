namespace jalrovex.Cloud.SDK.CloudIoTSDK
{
    /// <summary>
    /// Registered like CloudIoTAcUnit; only the device type differs ("devices.types.Closet").
    /// </summary>
    public class CloudIoTCloset : CloudIoTAcUnit
    {
        public override CloudIoTItemType ItemType { get; } = CloudIoTItemType.Closet;
        public CloudIoTCloset(string ID) : base(ID)
        {
        }
    }
}
