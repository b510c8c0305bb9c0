namespace jalrovex.Cloud.SDK.CloudIoTSDK
{
    /// <summary>
    /// Registered like CloudIoTAcUnit; only the device type differs ("devices.types.Pergola").
    /// </summary>
    public class CloudIoTPergola : CloudIoTAcUnit
    {
        public override CloudIoTItemType ItemType { get; } = CloudIoTItemType.Pergola;
        public CloudIoTPergola(string ID) : base(ID)
        {
        }
    }
}
