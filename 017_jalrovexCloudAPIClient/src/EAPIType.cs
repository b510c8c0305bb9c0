/*
 * Account role codes with fixed integer values, carried by UserAPI.APIType.
 */
namespace jalrovex.Cloud.API.Client
{
    public enum EAPIType
    {
        ROOT = 0, ADMINISTRATOR = 1, DEVELOPER = 2, CUSTOMER = 3, GUEST = 4, UNKNOWN = 5, INSTALLER = 6
    }
}
