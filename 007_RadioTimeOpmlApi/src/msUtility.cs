using System;
using System.IO;

/// <summary>
/// Helpers shared by the program's top-level classes (the push notification server logs through it).
/// </summary>
static class msUtility
{
    static readonly object logLock = new object();

    /// <summary>
    /// Appends one line to log.txt in the program's folder; a failure to write is only shown on the console.
    /// </summary>
    public static void WriteLog(string line)
    {
        try
        {
            lock (logLock)
            {
                File.AppendAllText(Path.Combine(GarvoTix.PlugIn.exeFolder(), "log.txt"), line + Environment.NewLine);
            }
        }
        catch (Exception ex)
        {
            Console.WriteLine("WriteLog: " + ex.Message);
        }
    }
}
