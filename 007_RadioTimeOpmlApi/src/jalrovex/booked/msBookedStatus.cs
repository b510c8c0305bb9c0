/*
 * Holds a status id, its name and the hrefs of its links, parsed from JSON text or from an already
 * parsed map. Text goes through fastJSON, and only an object result reaches the dictionary Parse,
 * which reads id, name and links in that order. Keys that are missing or null keep empty defaults,
 * and an exception stops parsing, printing output only in debug mode.
 */
namespace jalrovex.booked
{
    using System;
    using System.Collections.Generic;

    public class msBookedStatus
    {
        private string _id = string.Empty;
        public string ID { get { return _id; } }

        private string _name = string.Empty;
        public string name { get { return _name; } }

        private List<string> _links = new List<string>();
        public List<string> links { get { return _links; } }

        /// <summary>
        /// Takes JSON text. Null, empty or malformed input leaves ID and name empty and links with
        /// no entries.
        /// </summary>
        public msBookedStatus(string node)
        {
            Parse(node);
        }

        public msBookedStatus(Dictionary<string, object> node)
        {
            Parse(node);
        }

        // PRIVATE //////////////////////////////////////////////////////////
        private void Parse(string json)
        {
            if (!String.IsNullOrEmpty(json))
            {
                try
                {
                    // A top-level array or single value makes the cast null, and the input is then
                    // ignored.
                    Dictionary<string, object> parsedJson = fastJSON.JSON.Parse(json) as Dictionary<string, object>;

                    if (parsedJson != null)
                    {
                        Parse(parsedJson);
                    }
                }
                catch (Exception e)
                {
                    if (msUtility.debugMode)
                    {
                        Console.WriteLine(e.Message);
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
                        if (json.ContainsKey("id"))
                        {
                            if (json["id"] != null)
                            {
                                _id = json["id"].ToString();
                            }
                        }

                        if (json.ContainsKey("name"))
                        {
                            if (json["name"] != null)
                            {
                                _name = json["name"].ToString();
                            }
                        }

                        if (json.ContainsKey("links"))
                        {
                            if (json["links"] != null)
                            {
                                // links must be an array of objects that each hold href; otherwise
                                // an exception stops parsing, after id and name are already set.
                                List<object> subjson = json["links"] as List<object>;

                                foreach (Dictionary<string, object> i in subjson)
                                {
                                    _links.Add(i["href"].ToString());
                                }
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    if (msUtility.debugMode)
                    {
                        Console.WriteLine(e.Message);
                    }
                }
            }
        }
    }
}
