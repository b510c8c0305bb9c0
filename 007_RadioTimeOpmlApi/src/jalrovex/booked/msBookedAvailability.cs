using System;
using System.Collections.Generic;

namespace jalrovex.booked
{
    /// <summary>
    /// Availability reply for one resource; fields keep their defaults (false, null,
    /// DateTime.MinValue, empty list) for any key that is missing, null or unparsable.
    /// </summary>
    public class msBookedAvailability
    {
        private Boolean _isAvailable = false;
        private msBookedResource _resource = null;
        private DateTime _availableAt = DateTime.MinValue;
        private DateTime _availableUntil = DateTime.MinValue;
        private List<string> _links = new List<string>();

        /// <summary>
        /// create an AvailabilityResponse from a JSON string node, representing a availability response from the Booked API
        /// </summary>
        public msBookedAvailability(String node)
        {
            Parse(node);
        }

        /// <summary>
        /// create an AvailabilityResponse from a parsed JSON node, representing a availability response from the Booked API
        /// </summary>
        public msBookedAvailability(Dictionary<String, Object> node)
        {
            Parse(node);
        }

        /// <summary>
        /// bool representing if a resource has availability for a timespan,
        /// </summary>
        public Boolean isAvailable { get { return _isAvailable; } }

        /// <summary>
        /// resource object contain resource data in a shorthand format
        /// </summary>
        public msBookedResource resource { get { return _resource; } }

        /// <summary>
        /// if a resource has availability later than requested this value contain the earliest date of availability
        /// </summary>
        public DateTime availableAt { get { return _availableAt; } }

        /// <summary>
        /// if a resource has availability earlier than requested this value contain the date of tightest availability
        /// </summary>
        public DateTime availableUntil { get { return _availableUntil; } }

        /// <summary>
        /// links to booking API if the resource is available for the period 
        /// </summary>
        public List<string> links { get { return _links; } }

        /// <summary>
        /// parses Booked JSON availability response
        /// expected JSON format from API: {"available":false,"resource":{"id":100,"name":"WORKSTATION1","type":"computer"},"availableAt":"2016-10-01 07:00:00","availableUntil":"2016-09-20 15:59:00","links":[]}
        /// </summary>
        /// <param name="json"></param>
        private void Parse(String json)
        {
            // Null or empty input leaves every field at its default and throws nothing.
            if (!string.IsNullOrEmpty(json))
            {
                try
                {
                    // Anything other than a JSON object at the top level, such as an array, casts
                    // to null and is ignored.
                    Dictionary<String, Object> projectNode = fastJSON.JSON.Parse(json) as Dictionary<String, Object>;
                    if (projectNode != null)
                    {
                        Parse(projectNode);
                    }
                }
                catch (Exception ex)
                {
                    if (msUtility.debugMode)
                    {
                        Console.WriteLine(ex.Message);
                    }
                }
            }
        }

        /// <summary>
        /// parses Booked JSON availability response
        /// expected JSON format from API: {"available":false,"resource":{"id":100,"name":"WORKSTATION1","type":"computer"},"availableAt":"2016-10-01 07:00:00","availableUntil":"2016-09-20 15:59:00","links":[]}
        /// </summary>
        /// <param name="json"></param>
        private void Parse(Dictionary<String, Object> json)
        {
            if (json != null)
            {
                try
                {
                    // Repeats the outer null check and has no effect of its own.
                    if (json != null)
                    {
                        if (json.ContainsKey("available"))
                        {
                            if (json["available"] != null)
                            {
                                // The value goes through ToString first, so a JSON boolean arrives
                                // here as "True" or "False".
                                _isAvailable = msUtility.TryParseBool(json["available"].ToString());
                            }
                        }

                        if (json.ContainsKey("resource"))
                        {
                            if (json["resource"] != null)
                            {
                                // A resource that is not a JSON object leaves _resource null.
                                Dictionary<string, object> props = json["resource"] as Dictionary<string, object>;
                                if (props != null)
                                {
                                    _resource = new msBookedResource(props);
                                }
                            }
                        }

                        if (json.ContainsKey("availableAt"))
                        {
                            if (json["availableAt"] != null)
                            {
                                // A failed parse sets _availableAt to DateTime.MinValue, the same
                                // as when the key is absent, so callers cannot tell the two cases
                                // apart.
                                DateTime.TryParse(json["availableAt"].ToString(), out _availableAt);
                            }
                        }

                        if (json.ContainsKey("availableUntil"))
                        {
                            if (json["availableUntil"] != null)
                            {
                                DateTime.TryParse(json["availableUntil"].ToString(), out _availableUntil);
                            }
                        }

                        if (json.ContainsKey("links"))
                        {
                            if (json["links"] != null)
                            {
                                // Each entry must be an object with an "href" key. Any other shape
                                // throws partway through the loop, and links added before that
                                // point are kept.
                                List<Object> linkList = json["links"] as List<Object>;
                                foreach (Dictionary<String, Object> l in linkList)
                                {
                                    _links.Add(l["href"].ToString());
                                }
                            }

                        }
                    }
                }
                catch (Exception ex)
                {
                    // An exception here leaves the fields that were parsed before it set, so the
                    // object may be only partly filled.
                    if (msUtility.debugMode)
                    {
                        Console.WriteLine(ex.Message);
                    }
                }
            }

        }
    }    
}
