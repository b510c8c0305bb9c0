using System;

namespace GarvoTix
{
    /// <summary>
    /// Levels of the EVEdebug messages (lower is more important)
    /// </summary>
    public static class EveLog
    {
        public const short ERROR = 1;
        public const short WARNING = 3;
        public const short INFO = 5;
        public const short INFO_LOW = 7;
        public const short DEBUG = 9;
    }

    /// <summary>
    /// Component with the plug-in folder and the debug output shared by the plug-in bases
    /// </summary>
    public class ComponentBase : Component
    {
        public PlugIn plugIn { get { return plugin; } set { plugin = value; } }
        /// <summary>
        /// The folder of the program, the plug-in folders are under it
        /// </summary>
        public string basePath;

        public ComponentBase() : base()
        {
        }

        public override int init(PlugIn p)
        {
            plugIn = p;
            // As the generic components do in their init: name, company and originalUID of the base
            setComponentInitVar();
            return base.init(p);
        }

        /// <summary>
        /// Print a debug message, filtered by LogicDebug level and type
        /// </summary>
        public virtual void EVEdebug(string message, Component component = null, int level = EveLog.INFO)
        {
            Component c = component ?? this;
            if (!LogicDebug.isEnabled(level, c)) return;
            string who = c.plugin != null ? c.plugin.name : c.name;
            Console.WriteLine("[" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "] " + who + ": " + message);
        }
    }
}
