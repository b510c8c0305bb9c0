/*
 * Log source values, numbered Alexa 0 and Unknown 1.
 */
namespace jalrovex.Cloud.API.Client
{
    public enum LogSource
    {
        Alexa,Unknown
    };
}
