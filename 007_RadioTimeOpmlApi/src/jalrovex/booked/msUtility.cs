/*
 * Small helpers shared by the booked parsers: a debug flag that decides whether swallowed
 * exceptions are printed, lenient bool and duration parsers that return fallback values instead of
 * throwing, and a string extension that strips whitespace. TryParseDuration relies on
 * RemoveWhitespace to tidy the number chunks before handing them to int.TryParse.
 */
using System;
using System.Linq;

namespace jalrovex.booked
{

    public static class msUtility
    {
        public const string version = "1.0.0";
        /// <summary>
        /// Static and mutable, so changing it alters the catch blocks of every parser at once.
        /// </summary>
        public static bool debugMode = true;

        public static bool TryParseBool(string value)
        {
            if (string.IsNullOrEmpty(value) == false)
            {
                // Case-insensitive match; null, empty, "yes" or "0" all give false.
                if (value.ToLower() == "1" || value.ToLower()=="true")
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }

            return false;
        }

        /// <summary>
        /// Tries to parse a duration string into a Timespan object (eg: 2 Hours, 20 Minutes)
        /// </summary>
        /// <param name="duration">Duration string value</param>
        /// <returns>System.Timespan</returns>
        public static TimeSpan TryParseDuration(string duration)
        {
            // TimeSpan.MaxValue is the failure result, so callers must compare against it rather
            // than expect an exception. Only the plural words "hours" and "minutes" are
            // recognised.
            TimeSpan ts = TimeSpan.MaxValue;

            if (string.IsNullOrEmpty(duration) == false)
            {

                //hours
                if (duration.ToLower().Contains("hours"))
                {
                    string hoursChunk = "";
                    hoursChunk = duration.ToLower().Replace("hours", "").RemoveWhitespace();
                    int theHours = -1;
                    int theExtraMinutes = 0;
                    bool minutesOk = true;
                    string lowered = duration.ToLower();
                    int hoursPos = lowered.IndexOf("hours");
                    int minutesPos = lowered.IndexOf("minutes");
                    // When "minutes" is absent, IndexOf returns -1, so a plain form such as "3
                    // hours" keeps the chunk built above and gives 3:00:00.
                    if (minutesPos > hoursPos)
                    {
                        // Combined form, eg: 2 Hours, 20 Minutes
                        hoursChunk = lowered.Substring(0, hoursPos).RemoveWhitespace();
                        // Trace of "2 Hours, 20 Minutes": the lowered text has hoursPos 2 and
                        // minutesPos 12, so hoursChunk is "2". This slice starts at index 7 and
                        // runs 5 characters, giving ", 20 ", which becomes "20", and the result is
                        // 2:20:00.
                        string extraChunk = lowered.Substring(hoursPos + 5, minutesPos - hoursPos - 5).Replace(",", "").RemoveWhitespace();
                        minutesOk = int.TryParse(extraChunk, out theExtraMinutes);
                    }
                    if (minutesOk && int.TryParse(hoursChunk, out theHours))
                    {
                        ts = new TimeSpan(theHours, theExtraMinutes, 0);
                    }
                }
                //minutes
                else if (duration.ToLower().Contains("minutes"))
                {
                    string minutesChunk = "";
                    minutesChunk = duration.ToLower().Replace("minutes", "").RemoveWhitespace();
                    int theMinutes = -1;

                    if (int.TryParse(minutesChunk, out theMinutes))
                    {
                        // The TimeSpan constructor carries excess minutes into hours, so "90
                        // minutes" yields 1:30:00.
                        ts = new TimeSpan(0, theMinutes, 0);
                    }
                }
            }
            return (ts);
        }

        /// <summary>
        /// Extension method; it drops every character that Char.IsWhiteSpace accepts, including
        /// tabs and newlines, not just spaces.
        /// </summary>
        public static string RemoveWhitespace(this string input)
        {
            return new string(input.ToCharArray()
                .Where(c => !Char.IsWhiteSpace(c))
                .ToArray());
        }
    }
}
