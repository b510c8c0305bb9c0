/*
 * Device status values; implicit numbering gives OK 0 through UNKNOWN 3.
 */
namespace jalrovex.Cloud.API.Client
{
    public enum EAccessControlDeviceStatus
    {
        OK,INSYNC, OFFLINE, UNKNOWN
    }
}
