/*
 * Holds one irrigation zone's schedule entry (zone number, day mask, enabled flag, run duration)
 * plus runtime state: a seconds countdown seeded from the duration and a started flag. ToJSON and
 * FromJSON turn lists of entries into and out of a JSON array whose values are all written as
 * strings, using the same four keys both ways. The countdown and started flag are not serialized.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LogicServer;
using Newtonsoft.Json;

namespace LogicServer.Plugins.Irrigation
{
    class GardenModel
    {
        int _zoneSelected = -1;
        int _maskDays =0;
        bool _enabled=true;
        TimeSpan _duration=TimeSpan.MinValue;
        int _inprogresscountdown=0;
        public GardenModel(int zoneSelected, int maskDays, bool enabled, TimeSpan duration)
        {
            _zoneSelected = zoneSelected;
            _maskDays = maskDays;
            _enabled = enabled;
            _duration = duration;
            // Countdown is in whole seconds, rounded by Convert.ToInt32; for example a duration of
            // 00:30:00 gives 1800, and entries read by FromJSON restart from the full duration.
            _inprogresscountdown = Convert.ToInt32(duration.TotalSeconds);
        }

        public int inprogresscountdown
        {
            get { return _inprogresscountdown; }
            set { _inprogresscountdown = value; }
        }

        public int zone
        {
            get { return _zoneSelected;}
            set { _zoneSelected = value;}
        }

        public int maskDays
        {
            get { return _maskDays;}
            set { _maskDays = value;}
        }

        public bool enabled
        {
            get { return _enabled;}
            set { _enabled = value;}
        }

        public TimeSpan duration
        {
            get { return _duration;}
            set { _duration = value;}
        }


        public static string ToJSON(List<GardenModel> data)
        {
            string json = "[";
            foreach (GardenModel gm in data)
            {
                // Every value is quoted as a string: booleans come out as "True" or "False" and
                // durations in TimeSpan's default form such as "00:30:00", both of which the
                // TryParse calls in FromJSON accept.
                json += "{ \"zoneSelected\":\"" + gm.zone.ToString()
                      + "\",\"maskDays\":\"" + gm.maskDays.ToString()
                      + "\",\"enabled\":\"" + gm.enabled.ToString()
                      + "\",\"duration\":\"" + gm.duration.ToString() + "\"},";
            }
            if (data != null && data.Count > 0)
            {
                // Drops the comma left after the last entry; an empty list skips this step and
                // yields "[]".
                json = json.Substring(0, json.Length - 1);
            }
             json = json + "]";
            return json;
        }

        public static List<GardenModel> FromJSON(string json)
        {
            List<GardenModel> model = new List < GardenModel >();
            try
            {
                dynamic m = JsonConvert.DeserializeObject<dynamic>(json);
                if (m != null)
                {
                    foreach (dynamic d in m)
                    {
                        if (d != null)
                        {
                            int zoneSelected = -1;
                            int maskDays = 0;
                            bool enabled = true;
                            TimeSpan duration = TimeSpan.MinValue;

                            // All four fields must parse for an entry to be added; an entry whose
                            // value fails to parse is skipped without stopping the others.
                            if (int.TryParse(d["zoneSelected"].ToString(), out zoneSelected) == true)
                            {
                                if (int.TryParse(d["maskDays"].ToString(), out maskDays) == true)
                                {
                                    if (bool.TryParse(d["enabled"].ToString(), out enabled) == true)
                                    {
                                        if (TimeSpan.TryParse(d["duration"].ToString(), out duration) == true)
                                        {
                                            model.Add(new GardenModel(zoneSelected, maskDays, enabled, duration));
                                        }
                                    }
                                }
                            } 

                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Malformed JSON or a missing key ends parsing here, and the list returned holds
                // only the entries added before the failure.
                Console.WriteLine("Error on parse GardenModel from json: " + ex.Message);
            }
            return model;
        }

        public bool started
        {
            get { return _started; }
            set { _started = value; }
        }

        /// <summary>
        /// Not part of the JSON, so it is false for every entry that FromJSON creates.
        /// </summary>
        bool _started = false;
    }
}
