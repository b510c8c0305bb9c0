namespace jalrovex.SDK.EVE.SmartHome.Webhook
{
    /// <summary>
    /// Payload of a webhook request: EVESmartHomeWebhookRequestPayloadAdd, ...Remove or ...Update.
    /// </summary>
    public interface EVESmartHomeWebhookRequestPayload
    {
    }
}
