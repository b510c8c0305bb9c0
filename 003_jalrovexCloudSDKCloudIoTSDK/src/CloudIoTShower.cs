namespace jalrovex.Cloud.SDK.CloudIoTSDK
{
    /// <summary>
    /// Registered like CloudIoTAcUnit; only the device type differs ("devices.types.Shower").
    /// </summary>
    public class CloudIoTShower : CloudIoTAcUnit
    {
        public override CloudIoTItemType ItemType { get; } = CloudIoTItemType.Shower;
        public CloudIoTShower(string ID) : base(ID)
        {
        }
    }
}
