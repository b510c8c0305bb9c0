namespace jalrovex.Cloud.SDK.CloudIoTSDK
{
    /// <summary>
    /// Registered like CloudIoTAcUnit; only the device type differs ("devices.types.WaterHeater").
    /// </summary>
    public class CloudIoTWaterHeater : CloudIoTAcUnit
    {
        public override CloudIoTItemType ItemType { get; } = CloudIoTItemType.WaterHeater;
        public CloudIoTWaterHeater(string ID) : base(ID)
        {
        }
    }
}
