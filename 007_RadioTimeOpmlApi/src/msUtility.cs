using System;
using System.Globalization;
using System.IO;

/// <summary>
/// Helpers shared by the program's top-level classes (the push notification server logs through it,
/// the room booking widget trims and formats its dates with it).
/// </summary>
static class msUtility
{
    static readonly object logLock = new object();

    /// <summary>
    /// How ToStringWithCulture writes a date: eve is the locale's short date and time ("g"), the text an
    /// EVE info parameter shows.
    /// </summary>
    public enum EDateTimeCultureType
    {
        eve
    }

    /// <summary>
    /// Cuts the date down to a whole multiple of the given ticks (600000000 = one minute).
    /// </summary>
    public static DateTime Trim(DateTime date, long ticks)
    {
        return new DateTime(date.Ticks - (date.Ticks % ticks), date.Kind);
    }

    /// <summary>
    /// The date as text in the locale's format (e.g. "en-us", "it-it"); an empty or unknown locale takes
    /// the machine's own.
    /// </summary>
    public static string ToStringWithCulture(this DateTime date, string locale, EDateTimeCultureType type)
    {
        CultureInfo culture = CultureInfo.CurrentCulture;
        try
        {
            if (!string.IsNullOrEmpty(locale))
                culture = CultureInfo.GetCultureInfo(locale);
        }
        catch (CultureNotFoundException)
        {
        }
        return date.ToString("g", culture);
    }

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
