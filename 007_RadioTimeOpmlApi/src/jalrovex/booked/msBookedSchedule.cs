/*
 * Builds a read-only schedule object from JSON, given either as raw text or as a dictionary that
 * fastJSON has already produced. Both constructors pass their input to the dictionary parser. That
 * parser copies each recognised key into a private field and leaves the field at its initial value
 * when the key is absent or null. Nested period entries become msBookedSchedulePeriod objects, and
 * link entries are reduced to their href strings. Parse failures are swallowed, so a caller always
 * gets an object back and can only spot bad input by checking for the default values.
 */
using System.Collections.Generic;
using fastJSON;

namespace jalrovex.booked
{
    public class msBookedSchedule
    {
        /// <summary>
        /// -1 marks that no usable daysVisible value has been read; _weekDayStart uses the same
        /// marker.
        /// </summary>
        private int _daysVisible = -1;

        private string _id = "";

        private bool _isDefault = false;

        private string _name = "";

        private string _timezone = "";

        private int _weekDayStart = -1;

        private string _icsURL = "";

        /// <summary>
        /// Filled in the order the JSON lists the periods, flattened across the nested arrays.
        /// </summary>
        private List<msBookedSchedulePeriod> _periods = new List<msBookedSchedulePeriod>();

        private List<string> _links = new List<string>();

        public int DaysVisible
        {
            get
            {
                return (this._daysVisible);
            }
        }

        public string ID
        {
            get
            {
                return (this._id);
            }
        }

        public bool IsDefault
        {
            get
            {
                return (this._isDefault);
            }
        }

        public string Name
        {
            get
            {
                return (this._name);
            }
        }

        public string Timezone
        {
            get
            {
                return (this._timezone);
            }
        }

        public int WeekDayStart
        {
            get
            {
                return (this._weekDayStart);
            }
        }

        private string icsURL
        {
            get
            {
                return (this._icsURL);
            }
        }

        private List<msBookedSchedulePeriod> periods
        {
            get
            {
                return (this._periods);
            }
        }
        /// <summary>
        /// The live list is returned, so a caller that adds or removes entries changes this
        /// schedule's own state.
        /// </summary>
        public List<string> Links
        {
            get
            {
                return (this._links);
            }
        }

        public msBookedSchedule(string json)
        {
            Parse(json);
        }

        /// <summary>
        /// Used when the schedule is embedded in a larger response that has already been parsed
        /// into dictionaries.
        /// </summary>
        public msBookedSchedule(Dictionary<string, object> json)
        {
            Parse(json);
        }

        private void Parse(string json)
        {
            if (string.IsNullOrEmpty(json) == false)
            {
                try
                {
                    // The cast yields null when the top-level JSON is an array or a scalar rather
                    // than an object; nothing is then read and every field keeps its default.
                    Dictionary<string, object> obj = JSON.Parse(json) as Dictionary<string, object>;
                    if (obj != null)
                    {
                        Parse(obj);
                    }
                }
                catch (System.Exception exc)
                {
                    // Exceptions are printed only while the shared debug flag is on; otherwise
                    // they vanish and the object keeps whatever was set before the failure.
                    if (msUtility.debugMode)
                    {
                        System.Console.WriteLine(exc.Message);
                    }
                }

            }
        }

        private void Parse(Dictionary<string, object> json)
        {
            if (json != null)
            {
                try
                {
                    if (json != null)
                    {
                        if (json.ContainsKey("daysVisible") == true)
                        {
                            if (json["daysVisible"] != null)
                            {

                                // int.TryParse sets the field to 0 when the text is not an
                                // integer. A present but malformed value such as "abc" therefore
                                // replaces the -1 default with 0, while a missing key keeps -1.
                                int.TryParse(json["daysVisible"].ToString(), out this._daysVisible);
                            }
                        }

                        if (json.ContainsKey("id") == true)
                        {
                            if (json["id"] != null)
                            {
                                _id = json["id"].ToString();
                            }
                        }

                        if (json.ContainsKey("isDefault") == true)
                        {
                            if (json["isDefault"] != null)
                            {
                                // Both a JSON boolean, whose ToString is "True", and the strings
                                // "1" or "true" end up true; any other value gives false.
                                _isDefault = msUtility.TryParseBool(json["isDefault"].ToString());
                            }
                        }

                        if (json.ContainsKey("name") == true)
                        {
                            if (json["name"] != null)
                            {
                                _name = json["name"].ToString();
                            }
                        }

                        if (json.ContainsKey("timezone") == true)
                        {
                            if (json["timezone"] != null)
                            {
                                _timezone = json["timezone"].ToString();
                            }
                        }

                        if (json.ContainsKey("weekdayStart") == true)
                        {
                            if (json["weekdayStart"] != null)
                            {
                                // The JSON key is spelled with a lower-case d, unlike the property
                                // name. The same 0-on-failure rule applies as for daysVisible.
                                int.TryParse(json["weekdayStart"].ToString(), out _weekDayStart);
                            }
                        }

                        if (json.ContainsKey("icsUrl") == true)
                        {
                            if (json["icsUrl"] != null)
                            {
                                _icsURL = json["icsUrl"].ToString();
                            }
                        }

                        if (json.ContainsKey("periods") == true)
                        {
                            if (json["periods"] != null)
                            {
                                // periods is expected as an array of arrays of objects; for
                                // example, [[{...},{...}],[{...}]] yields three periods in that
                                // order.
                                List<object> periods = json["periods"] as List<object>;

                                if (periods != null)
                                {
                                    // The foreach casts each element. An element of any other
                                    // shape throws InvalidCastException, which the outer catch
                                    // absorbs: periods added so far are kept and the links key
                                    // that follows is skipped.
                                    foreach (List<object> period in periods)
                                    {
                                        foreach (Dictionary<string, object> per in period)
                                        {
                                            this._periods.Add(new msBookedSchedulePeriod(per));
                                        }
                                    }
                                }


                            }
                        }

                        if (json.ContainsKey("links") == true)
                        {
                            if (json["links"] != null)
                            {
                                List<object> links = json["links"] as List<object>;
                                foreach (Dictionary<string, object> link in links)
                                {
                                    // Only each link's href is kept. A link object without href
                                    // throws KeyNotFoundException, which the outer catch absorbs,
                                    // and links read before it stay in the list.
                                    this._links.Add(link["href"].ToString());
                                }
                            }
                        }
                    }
                }

                catch (System.Exception exc)
                {
                    if (msUtility.debugMode)
                    {
                        System.Console.WriteLine(exc.Message);
                    }
                }
            }
        }

    }
}
