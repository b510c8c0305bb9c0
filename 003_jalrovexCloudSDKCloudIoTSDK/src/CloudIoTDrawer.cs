namespace jalrovex.Cloud.SDK.CloudIoTSDK
{
    /// <summary>
    /// Registered like CloudIoTAcUnit; only the device type differs ("devices.types.Drawer").
    /// </summary>
    public class CloudIoTDrawer : CloudIoTAcUnit
    {
        public override CloudIoTItemType ItemType { get; } = CloudIoTItemType.Drawer;
        public CloudIoTDrawer(string ID) : base(ID)
        {
        }
    }
}
