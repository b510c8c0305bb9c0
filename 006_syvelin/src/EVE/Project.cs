using System;
using System.IO;
using Newtonsoft.Json;

namespace EVE
{
    /// <summary>
    /// The EVE project the server hands out (downloaded to &lt;exe dir&gt;/project/db.eve): the JSON
    /// of EVE.JSONUtils.Root. The last project read is shared through JSON_Project.
    /// </summary>
    public class Project
    {
        public static JSONUtils.Root JSON_Project = null;

        /// <summary>
        /// Path of &lt;exe dir&gt;/project/db.eve, or "" when the file is not there.
        /// </summary>
        public static string findProjectPath()
        {
            string exePath = GarvoTix.PlugIn.exeFolder();
            string dbPath = Path.Combine(exePath, "project", "db.eve");
            return File.Exists(dbPath) ? dbPath : "";
        }

        public void readProjectFromFile(string path)
        {
            JSON_Project = JsonConvert.DeserializeObject<JSONUtils.Root>(File.ReadAllText(path));
        }
    }
}
