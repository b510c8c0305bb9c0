/*
 * Linked account kinds numbered 0 to 7, used by LinkedAccountAPI.Type.
 */
namespace jalrovex.Cloud.API.Client
{
    public enum ELinkedAccounType
    {
        NUMBER, TELEGRAM, GOOGLE, MICROSOFT, EVESERVER , LINKEDIN, AMAZON, UNKNOWN
    }
}
