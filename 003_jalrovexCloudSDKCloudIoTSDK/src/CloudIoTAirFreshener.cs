namespace jalrovex.Cloud.SDK.CloudIoTSDK
{
    /// <summary>
    /// Registered like CloudIoTAcUnit; only the device type differs ("devices.types.AirFreshener").
    /// </summary>
    public class CloudIoTAirFreshener : CloudIoTAcUnit
    {
        public override CloudIoTItemType ItemType { get; } = CloudIoTItemType.AirFreshener;
        public CloudIoTAirFreshener(string ID) : base(ID)
        {
        }
    }
}
