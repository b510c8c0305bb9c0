/*
 * Declares a webhook response that reports its type and serializes itself through ToJSON.
 */
namespace jalrovex.SDK.EVE.SmartHome.Webhook
{
    public interface EVESmartHomeWebhookResponse
    {
        EVESmartHomeWebhookResponseType ResponseType { get; }

        string ToJSON();
    }

    /// <summary>
    /// Neither enum in this file has StringEnumConverter, so Newtonsoft.Json writes them as
    /// integers.
    /// </summary>
    public enum EVESmartHomeWebhookResponseType
    {
        ACK,
        UNKNOWN

    }

    public enum EVESmartHomeWebhookResponseACKType
    {
        OK,
        ERROR,
        UNKNOWN
    }
}
