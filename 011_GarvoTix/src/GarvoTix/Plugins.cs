using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace GarvoTix
{
    /// <summary>
    /// The plug-ins of the program, built-in and external
    /// </summary>
    public static class Plugins
    {
        public static List<PlugIn> pluginList = new List<PlugIn>();

        /// <summary>
        /// Search a plug-in by UID, ignoring case (the editor payloads are upper-cased)
        /// </summary>
        public static PlugIn FindByUID(string uid)
        {
            if (uid == null) return null;
            foreach (PlugIn p in pluginList)
            {
                if (p.UID != null && string.Equals(p.UID, uid, StringComparison.OrdinalIgnoreCase))
                    return p;
            }
            return null;
        }

        /// <summary>
        /// JSON array of all the plug-ins with their components
        /// </summary>
        public static string pluginsToJSON()
        {
            return pluginsToJSON(null);
        }

        /// <summary>
        /// JSON array of the plug-ins whose UID or name is plugin (all of them when plugin is null)
        /// </summary>
        public static string pluginsToJSON(string plugin)
        {
            List<object> list = new List<object>();
            foreach (PlugIn p in pluginList)
            {
                if (plugin != null && !string.Equals(p.UID, plugin, StringComparison.OrdinalIgnoreCase) && !string.Equals(p.name, plugin, StringComparison.OrdinalIgnoreCase))
                    continue;
                List<object> components = new List<object>();
                if (p.componentList != null)
                {
                    foreach (Component c in p.componentList.toList())
                    {
                        components.Add(new { uid = c.uid, originalUID = c.originalUID, name = c.name, type = c.type, cclass = c.cclass });
                    }
                }
                list.Add(new
                {
                    UID = p.UID,
                    name = p.name,
                    version = p.version,
                    icon = p.iconPath,
                    initScript = p.initScript,
                    configScript = p.configScript,
                    externalEditing = p.externalEditing,
                    components = components
                });
            }
            return JsonConvert.SerializeObject(list);
        }
    }
}
