namespace jalrovex.Cloud.SDK.CloudIoTSDK
{
    /// <summary>
    /// Registered like CloudIoTAcUnit; only the device type differs ("devices.types.Refrigerator").
    /// </summary>
    public class CloudIoTRefrigerator : CloudIoTAcUnit
    {
        public override CloudIoTItemType ItemType { get; } = CloudIoTItemType.Refrigerator;
        public CloudIoTRefrigerator(string ID) : base(ID)
        {
        }
    }
}
