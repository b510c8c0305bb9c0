namespace jalrovex.SDK.EVE.SmartHome
{
    /// <summary>
    /// Finestra: si apre e si chiude come le tapparelle (EVEComponentBlinds).
    /// </summary>
    public class EVEComponentWindow : EVEComponentBlinds
    {
        public override EVEComponentType ComponentType { get; set; } = EVEComponentType.WINDOW;
    }
}
