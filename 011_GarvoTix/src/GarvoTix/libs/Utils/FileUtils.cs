/*
 * Reads a whole text file from the plugins folder beside the entry assembly, returning null when
 * the file is missing or cannot be read.
 */
using System;
using System.IO;
using System.Reflection;

namespace GarvoTix.libs.Utils
{
    public static class FileUtils
    {
        public static string readTextFile(string relativePath)
        {
            string path = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
            string full_path = Path.Combine(path, "plugins", relativePath);
            if (File.Exists(full_path))
            {
                try
                {
                    return File.ReadAllText(full_path);
                }
                catch (Exception ex)
                {
                    // Read failures are only logged to the console, so the caller sees null, the
                    // same as for a missing file.
                    Console.WriteLine(ex.Message + "  " + full_path);
                }
            }
            return null;
        }
    }
}
