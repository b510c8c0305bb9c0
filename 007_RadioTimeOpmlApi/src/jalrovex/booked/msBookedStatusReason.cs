/*
 * Holds a status reason: its id, a description, the id of the status it belongs to, and link
 * hrefs. It is built from JSON text or a parsed map in the same way as msBookedStatus: text goes
 * through fastJSON, and an object result is passed to the dictionary Parse. That Parse reads id,
 * description, statusId and links in that order, and keys that are missing or null keep empty
 * defaults. An exception ends parsing quietly, printing the message only in debug mode.
 */
namespace jalrovex.booked
{
    using System;
    using System.Collections.Generic;

    public class msBookedStatusReason
    {
        private string _id = string.Empty;
        public string ID { get { return _id; } }

        private string _description = string.Empty;
        public string description { get { return _description; } }

        private List<string> _links = new List<string>();
        public List<string> links { get { return _links; } }

        /// <summary>
        /// Set from the statusId key; it holds the status id only as text and does no lookup of
        /// that status.
        /// </summary>
        private string _statusID = string.Empty;
        public string statusID { get { return _statusID; } }

        /// <summary>
        /// Takes JSON text. Null, empty or malformed input leaves every field empty.
        /// </summary>
        public msBookedStatusReason(string node)
        {
            Parse(node);
        }

        public msBookedStatusReason(Dictionary<string, object> node)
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
                    // The as-cast gives null for a top-level array or single value, and that input
                    // is then skipped.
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
                    // Keys are read in a fixed order, so a failure on links comes after id,
                    // description and statusId are already stored.
                    if (json != null)
                    {
                        if (json.ContainsKey("id"))
                        {
                            if (json["id"] != null)
                            {
                                _id = json["id"].ToString();
                            }
                        }

                        if (json.ContainsKey("description"))
                        {
                            if (json["description"] != null)
                            {
                                _description = json["description"].ToString();
                            }
                        }

                        if (json.ContainsKey("statusId"))
                        {
                            if (json["statusId"] != null)
                            {
                                _statusID = json["statusId"].ToString();
                            }
                        }

                        if (json.ContainsKey("links"))
                        {
                            if (json["links"] != null)
                            {
                                // A links value that is not an array leaves subjson null, and the
                                // foreach then throws into the catch below.
                                List<object> subjson = json["links"] as List<object>;

                                foreach (Dictionary<string, object> i in subjson)
                                {
                                    // Each link object must hold an href key; a missing one
                                    // throws, and only the hrefs read before it are kept.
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
