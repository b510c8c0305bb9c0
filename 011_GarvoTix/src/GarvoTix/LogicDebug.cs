using System;

namespace GarvoTix
{
    /// <summary>
    /// Debug output settings, changed over HTTP (/debuglevel?debuglevel=N&amp;type=T)
    /// </summary>
    public static class LogicDebug
    {
        /// <summary>
        /// Messages with a level above this one are not printed
        /// </summary>
        public static short debugLevel = EveLog.INFO;
        /// <summary>
        /// When not empty only the messages of the components whose plugin name, type or name contains it are printed
        /// </summary>
        public static string debugType = "";
        public static string debugFilter = "";

        public static void setDebugLevel(short level)
        {
            debugLevel = level;
        }

        public static void setDebugType(string type, string filter)
        {
            debugType = type ?? "";
            debugFilter = filter ?? "";
        }

        /// <summary>
        /// True when a message of this level about this component must be printed
        /// </summary>
        public static bool isEnabled(int level, Component c)
        {
            if (level > debugLevel) return false;
            if (debugType == "" || c == null) return true;
            string t = debugType.ToUpper();
            if (c.plugin != null && c.plugin.name != null && c.plugin.name.ToUpper().Contains(t)) return true;
            if (c.type != null && c.type.ToUpper().Contains(t)) return true;
            if (c.name != null && c.name.ToUpper().Contains(t)) return true;
            return false;
        }
    }
}
