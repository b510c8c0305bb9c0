/*
 * Drives a switch and two scenes at sunrise and sunset, with minute offsets, for coordinates held
 * as strings. configure subscribes to the offset tuners and the enable switch if they are
 * assigned. It fetches today's sunrise and sunset at once, then refreshes them every hour and runs
 * a check every minute. The hourly fetch stores the times as UTC DateTimes on today's date.
 * executeCheck runs each minute and on any enable or offset change: it shifts the times by the
 * offsets, shows them as local times, and fires when the current UTC minute equals one of them.
 */
using System;
using System.Net;
using GarvoTix;
using Logic.Components;
using Logic.Components.EVE;
using SunsetSunrise_Plugin;
using Newtonsoft.Json.Linq;
using GarvoTix.libs.Utils;

namespace LogicServer.Plugins.SunsetSunrise
{
    class suncheck
    {
        public EVEInfo mainComponent;
        public SunsetSunrise_Base baseObject;

        public EVESwitch enable;
        public EVESwitch componentSwitch;

        public EVEVRScene componentSceneOn;
        public EVEVRScene componentSceneOff;


        public EVEParameter SunsetSunrise;
        public EVEInfo sunriseTime;
        public EVEInfo sunsetTime;

        /// <summary>
        /// When assigned, a tuner's integer value replaces sunRiseOffset or sunSetOffset as the
        /// offset in minutes.
        /// </summary>
        public EVETuner sunriseOffsetTuner;
        public EVETuner sunsetOffsetTuner;
        public string l_longitude;
        public string l_latitude;
        public string on = "";

        private string alba = "";
        private string tramonto = "";

        /// <summary>
        /// Fallback offsets in minutes, used only while the matching tuner is null; negative values
        /// move the event earlier.
        /// </summary>
        public int sunRiseOffset;
        public int sunSetOffset;


        private object webReq;


        /// <summary>
        /// Only the hourly fetch assigns these; until it first succeeds they hold the DateTime
        /// default and never match the current minute.
        /// </summary>
        private DateTime sunriseUTCDateTime;
        private DateTime sunsetUTCDateTime;

        /// <summary>
        /// Must run after the component fields are assigned, because it subscribes only to those
        /// that are non-null at this moment.
        /// </summary>
        public void configure()
        {

            //Customize your plugin, only subscribe to events if it has been assigned in admin
            if (sunriseOffsetTuner != null)
                sunriseOffsetTuner.Change += Offset_Change; 
            if (sunsetOffsetTuner != null)
                sunsetOffsetTuner.Change += Offset_Change; 

            if (enable != null)
            {
                enable.Change += Enable_Change;
            }

            GarvoTix.libs.Utils.TimingEvents.HourChanged += TimingEvents_HourChanged;
            // Fetch once now so the sun times exist before the first minute tick, instead of
            // waiting for the next hour change.
            TimingEvents_HourChanged();

            GarvoTix.libs.Utils.TimingEvents.MinuteChanged += TimingEvents_MinuteChanged;
        }

        /// <summary>
        /// Firing relies on this one-minute cadence, since an event matches only during its own
        /// minute.
        /// </summary>
        private void TimingEvents_MinuteChanged(object sender, EventArgs e)
        {        
            executeCheck();
           
        }

        private void TimingEvents_HourChanged(object sender = null, EventArgs e = null)
        {
            // Any failure here, whether network, JSON or substring, is swallowed without logging,
            // and the time fields keep whatever was last assigned.
            try
            {
                string jsonString = "";
                alba = "";
                tramonto = "";

                System.IO.MemoryStream ms = new System.IO.MemoryStream();
                double latitude = 0;
                try
                {
                    // Turns every '.' into ',' and then every ',' into '.', so '45,07' and '45.07'
                    // both parse as 45.07 under invariant culture; unparsable or null text becomes
                    // 0.
                    latitude = Double.Parse(l_latitude.Replace(".", ",").Replace(',', '.'), System.Globalization.CultureInfo.InvariantCulture);
                }
                catch
                {
                    latitude = 0;
                }
                double longitude = 0;
                try
                {
                    longitude = Double.Parse(l_longitude.Replace(".", ",").Replace(',', '.'), System.Globalization.CultureInfo.InvariantCulture);
                }
                catch
                {
                    longitude = 0;

                }
                // Asks the local web server for the times at these coordinates, with '.' as the
                // decimal separator in the query.
                HttpWebRequest req = (HttpWebRequest)WebRequest.Create("http://127.0.0.1/webserver/logic/plugins/SunriseSunset/sunTime.php?long=" + longitude.ToString(System.Globalization.CultureInfo.InvariantCulture) + "&lat=" + latitude.ToString(System.Globalization.CultureInfo.InvariantCulture));
                using (WebResponse response = req.GetResponse())
                {
                    using (System.IO.Stream stream = response.GetResponseStream())
                    {

                        stream.CopyTo(ms);
                        byte[] l_response = ms.ToArray();

                        jsonString = System.Text.Encoding.Default.GetString(l_response);
                        JObject o = JObject.Parse(jsonString);
                        alba = o["sunrise"].ToString();
                        tramonto = o["sunset"].ToString();

                        sunriseUTCDateTime = DateTime.UtcNow.Date;
                        // Expects 'HH:mm' text, reading hours from characters 0-1 and minutes from
                        // 3-4. For example, '06:42' gives today at 06:42, treated as UTC.
                        int hour = Convert.ToInt32(alba.Substring(0, 2));
                        sunriseUTCDateTime = sunriseUTCDateTime.AddHours(hour);
                        sunriseUTCDateTime = sunriseUTCDateTime.AddMinutes(Convert.ToInt32(alba.Substring(3, 2)));

                        sunsetUTCDateTime = DateTime.UtcNow.Date; ;
                        hour = Convert.ToInt32(tramonto.Substring(0, 2));
                        sunsetUTCDateTime = sunsetUTCDateTime.AddHours(hour);
                        sunsetUTCDateTime = sunsetUTCDateTime.AddMinutes(Convert.ToInt32(tramonto.Substring(3, 2)));


                    }
                }
            }
            catch (Exception ew)
            {
                //not handled
            }


        }

        private void Enable_Change(object sender, ComponentChangeEventArgs ca)
        {
            executeCheck();

        }

        /// <summary>
        /// Subtracts the seconds and milliseconds, so 17:55:42.318 becomes 17:55:00; ticks below
        /// one millisecond remain.
        /// </summary>
        private DateTime removeSecondsAndMilliseconds(DateTime time)
        {
            time = time.AddSeconds(-time.Second);
            time = time.AddMilliseconds(-time.Millisecond);
            return time;
        }

        private void Offset_Change(object sender, ComponentChangeEventArgs ca)
        {
            executeCheck();
        }




        /// <summary>
        /// Uses the tuner value when a tuner is given, else the plain field, then truncates to the
        /// minute and adds that many minutes. For example, 18:10:00 with -15 gives 17:55:00.
        /// </summary>
        private DateTime addOffset(DateTime date, int value, EVEParameter component)
        {
            int offset = -1;
            if (component == null)
            {
                offset = value;
            }
            else
            {
                offset = component.getValueAsInt();
            }
            //rimuovo secondi e millisecondi e sposto di N minuti.
            date = removeSecondsAndMilliseconds(date);
            var objDate = date.AddMinutes(offset);
            return objDate;
        }


        private void executeCheck()
        {

            //se attivazione non è stata data, non devo fare il check

            try
            {
                // With an enable switch assigned and off, the displays are blanked and nothing
                // fires; with no switch assigned, the check always runs.
                if (enable != null)
                {
                    if (!enable.getValueAsBoolean())
                    {
                        //aggiorno valori su
                        if (sunriseTime != null)
                        {
                            sunriseTime.updateValue("--:--:--");
                        }
                        if (sunsetTime != null)
                        {
                            sunsetTime.updateValue("--:--:--");
                        }
                        baseObject.EVEdebug("Check disabled " + SunsetSunrise.parameterName + " " + SunsetSunrise.parameterID, null);
                        return;
                    }
                }

                DateTime now = DateTime.UtcNow;


                DateTime objSunriseDate = addOffset(sunriseUTCDateTime, sunRiseOffset, sunriseOffsetTuner);
                DateTime objSunsetDate = addOffset(sunsetUTCDateTime, sunSetOffset, sunsetOffsetTuner);

                var timeUtc = now;
                var easternZone = TimeZoneInfo.Local;
                var easternTime = TimeZoneInfo.ConvertTimeFromUtc(timeUtc, easternZone);
                TimeZone tz = TimeZone.CurrentTimeZone;
                System.Globalization.DaylightTime currentDaylight = tz.GetDaylightChanges(DateTime.Today.Year);
                DateTime utcNow = DateTime.UtcNow;
                // Truncated to the minute like the event times, so each difference below is a
                // whole number of minutes apart from the sub-millisecond ticks left in utcNow.
                utcNow = removeSecondsAndMilliseconds(utcNow);

                // baseObject is used on every check and must be set before the first one.
                baseObject.EVEdebug("-> latitude  :" + l_latitude, null);
                baseObject.EVEdebug("-> longitude  :" + l_longitude, null);
                baseObject.EVEdebug("-> SUNRISE ", null);
                baseObject.EVEdebug("-> UTC Now :" + utcNow, null);

                baseObject.EVEdebug("-> Sunrise Time :" + sunriseUTCDateTime, null);


                // For example, a shifted sunrise of 06:27 and utcNow of 06:20 give 7 minutes; a
                // negative value means the event has passed today.
                TimeSpan totaleMinutiAllaAlba = objSunriseDate - utcNow;
                baseObject.EVEdebug("-> Sunrise EVE minutes to change :" + Convert.ToInt32(totaleMinutiAllaAlba.TotalMinutes), null);
                baseObject.EVEdebug("-> SUNSET ", null);
                baseObject.EVEdebug("-> Sunset Time  :" + sunsetUTCDateTime, null);

                TimeSpan totaleMinutiAlTramonto = objSunsetDate - utcNow;
                baseObject.EVEdebug("-> Sunset EVE minutes to change  :" + Convert.ToInt32(totaleMinutiAlTramonto.TotalMinutes), null);


                //aggiorno valori su
                if (sunriseTime != null)
                {

                    // Shown as the local time of day with the offset already applied.
                    DateTime localDateTimeAlba = objSunriseDate.ToLocalTime();
                    sunriseTime.updateValue(localDateTimeAlba.TimeOfDay);
                }
                if (sunsetTime != null)
                {
                    DateTime localDateTimeTramonto = objSunsetDate.ToLocalTime();
                    sunsetTime.updateValue(localDateTimeTramonto.TimeOfDay);
                }


                //SunRise

                if (Convert.ToInt32(totaleMinutiAllaAlba.TotalMinutes) == 0)
                {
                    // Fires only when the rounded difference is zero, that is, in the same minute
                    // as the shifted sunrise; Convert.ToInt32 rounds the sub-millisecond remainder
                    // away. Sunrise turns the switch off and activates the off scene.
                    try
                    {
                        baseObject.EVEdebug("Sunrise detected at : " + DateTime.Now.ToString(), null);
                        if (componentSwitch != null)
                        {
                            componentSwitch.updateValue("FALSE", false);
                            baseObject.EVEdebug("Sunrise switch :" + componentSwitch.parameterID + " FALSE", null);
                        }
                        if (componentSceneOff != null)
                        {
                            componentSceneOff.updateValue("TRUE", false);
                            baseObject.EVEdebug("Sunrise scenario activated :" + componentSceneOff.parameterID, null);
                        }

                    }
                    catch (Exception e)
                    {
                        Console.WriteLine(e.Message);
                    }
                }



                //Sunset

                if (Convert.ToInt32(totaleMinutiAlTramonto.TotalMinutes) == 0)
                {
                    // Sunset mirrors sunrise, turning the switch on and activating the on scene.
                    // Because executeCheck also runs on enable and offset changes, a change made
                    // during the matching minute repeats these updates.
                    try
                    {
                        baseObject.EVEdebug("Sunset detected at at : " + DateTime.Now.ToString(), null);
                        if (componentSwitch != null)
                        {
                            componentSwitch.updateValue("TRUE", false);
                            baseObject.EVEdebug("Sunset switch :" + componentSwitch.parameterID + " TRUE", null);
                        }
                        if (componentSceneOn != null)
                        {
                            componentSceneOn.updateValue("TRUE", false);
                            baseObject.EVEdebug("Sunset scenario activated :" + componentSceneOn.parameterID, null);
                        }
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine(e.Message);
                    }
                }

            }
            catch (Exception e)
            {
                // Any other error in the check is only written to the console, and the next minute
                // tick tries again.
                Console.WriteLine(e.Message);
            }
        }
    }
}
