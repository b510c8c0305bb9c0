using System;
using System.IO;
using System.Reflection;
using Newtonsoft.Json.Linq;

namespace GarvoTix
{
    /// <summary>
    /// Base of every plug-in, built-in or loaded through MEF. The component list exists before
    /// Init, because some plug-ins never call base.Init().
    /// </summary>
    public abstract class PlugIn : GarvoTix
    {
        /// <summary>
        /// File name of the saved plug-in configuration inside its config folder
        /// </summary>
        public const string PLUGIN_CONFIG_FILE = "config.json";

        /// <summary>
        /// The list of all the components of the program, set at start
        /// </summary>
        public static ComponentList globalComponentList = new ComponentList();

        public ComponentList componentList = new ComponentList();

        public string UID = "";
        public string name = "";
        public string version = "";
        public string iconPath = "";
        public string initScript = "";
        public string configScript = "";
        public bool externalEditing = false;
        public PluginConfig pluginConfig = new PluginConfig();

        /// <summary>
        /// The common part of the configuration file of a plug-in
        /// </summary>
        public class PluginConfig
        {
            public string configFileVersion = "1.0";
            public int error = 0;
            public string description = "";
            public string pluginStatus = "";
        }

        public abstract Component newComponent(string componentClass, string componentUID = "", string componentName = "", string par = "");

        public abstract string Setup(out ComponentList comp);

        public virtual int Init()
        {
            if (componentList == null) componentList = new ComponentList();
            componentList.listName = name;
            return 0;
        }

        public virtual int Execute()
        {
            return 0;
        }

        public virtual int Term()
        {
            return 0;
        }

        public virtual string GetXmlDescription()
        {
            return "<Plugin UID=\"" + System.Security.SecurityElement.Escape(UID) + "\" name=\"" + System.Security.SecurityElement.Escape(name) + "\" version=\"" + System.Security.SecurityElement.Escape(version) + "\" />";
        }

        /// <summary>
        /// Called by a component of the plug-in when its initialisation is complete
        /// </summary>
        public virtual void OnInitComplpete()
        {
            Console.WriteLine("Plugin init complete: " + name);
        }

        /// <summary>
        /// The folder of the running program
        /// </summary>
        public static string exeFolder()
        {
            Assembly a = Assembly.GetEntryAssembly();
            if (a == null) return AppDomain.CurrentDomain.BaseDirectory;
            return Path.GetDirectoryName(a.Location);
        }

        /// <summary>
        /// Read a property of plugins/&lt;plugin&gt;/&lt;plugin&gt;.plugin.json; null when the file or the property is absent
        /// </summary>
        public static string readPropertyFromJson(string plugin, string property)
        {
            string file = Path.Combine(exeFolder(), "plugins", plugin, plugin + ".plugin.json");
            if (!File.Exists(file)) return null;
            JObject o = JObject.Parse(File.ReadAllText(file));
            JToken t = o[property];
            if (t == null || t.Type == JTokenType.Null) return null;
            return t.ToString();
        }

        /// <summary>
        /// The saved configuration of the folder, or the default when nothing is saved yet
        /// </summary>
        public static string loadPluginConfig(string folder, string defaultJson)
        {
            string file = Path.Combine(folder, PLUGIN_CONFIG_FILE);
            if (File.Exists(file)) return File.ReadAllText(file);
            return defaultJson;
        }

        /// <summary>
        /// Save the configuration in the folder, the folder is created when missing
        /// </summary>
        public static void savePluginConfig(string folder, string json)
        {
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, PLUGIN_CONFIG_FILE), json);
        }
    }
}
