namespace UDPClientDebugger
{
    public enum EUDPMessageType
    {
        Message,
        Error,
        Timeout,
    }
    public delegate void UDPServerEvent(string message, UDPClientDebugger.EUDPMessageType eMessageType);
}
