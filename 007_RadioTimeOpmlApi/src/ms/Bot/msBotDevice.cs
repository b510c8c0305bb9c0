using Logic.Components.EVE;

namespace ms.Bot
{
    /// <summary>
    /// A device of a bot room: its normalised name, the step offset for increase/decrease and the
    /// EVE parameter it drives.
    /// </summary>
    public class msBotDevice
    {
        public string name = "";
        public string offset = "";
        public EVEParameter component = null;
    }
}
