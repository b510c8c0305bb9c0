/*
 * Smart home plugin kinds, numbered Alexa 0, GoogleHome 1 and IFTTT 2.
 */
namespace jalrovex.Cloud.API.Client
{
    public enum EVESmartHomePluginType
    {
        Alexa,
        GoogleHome,
        IFTTT
    }
}
