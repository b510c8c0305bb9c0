namespace jalrovex.Cloud.SDK.CloudIoTSDK
{
    /// <summary>
    /// Registered like CloudIoTAcUnit; only the device type differs ("devices.types.Speaker").
    /// </summary>
    public class CloudIoTSpeaker : CloudIoTAcUnit
    {
        public override CloudIoTItemType ItemType { get; } = CloudIoTItemType.Speaker;
        public CloudIoTSpeaker(string ID) : base(ID)
        {
        }
    }
}
