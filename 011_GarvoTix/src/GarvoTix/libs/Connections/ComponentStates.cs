/*
 * Caches the last known value of each component and reports whether a new value equals it, so
 * callers can skip unchanged values. A lookup that misses or cannot convert gives false or null
 * rather than throwing. The bool compare is the exception: it can throw when the cached value
 * cannot be converted.
 */
using System;
using System.Collections.Generic;

namespace GarvoTix.libs.Connections
{
    public class ComponentStates
    {
        /// <summary>
        /// Keyed by component reference. Only set and the int compare write to it.
        /// </summary>
        private Dictionary<Component, object> cacheValue = new Dictionary<Component, object>();

        public bool compare(Component c, bool value)
        {
            // Returns false when c has no cached value; this overload has no try.
            if (!cacheValue.ContainsKey(c)) return false;
            bool value2 = Convert.ToBoolean(cacheValue[c]);
            if (value2 == value) return true;
            else return false;
        }

        public bool compare(Component c, string value)
        {
            try
            {
                // A missing key throws KeyNotFoundException, which is caught below and turned into
                // false. Unlike the int overload, nothing is cached here.
                string value2 = Convert.ToString(cacheValue[c]);
                if (value2 == value)
                {
                    return true;
                }
                return false;
            }
            catch (Exception ex)
            {
                return false;
            }
        }

        public bool compare(Component c, byte value)
        {
            return compare(c, Convert.ToInt32(value));
        }

        public bool compare(Component c, int value)
        {
            try
            {
                if (cacheValue.ContainsKey(c))
                {
                    int value2 = Convert.ToInt32(cacheValue[c]);
                    if (value2 == value)
                    {
                        return true;
                    }
                    return false;
                }
                else
                {
                    // The first compare seeds the cache: compare(c, 5) returns false and stores 5,
                    // so a second compare(c, 5) returns true.
                    cacheValue[c] = value;
                    return false;
                }
            }
            catch (Exception ex)
            {
                return false;
            }
        }

        public void set(Component c, object value)
        {
            cacheValue[c] = value;
        }

        public object get(Component c)
        {
            try
            {
                return cacheValue[c];
            }
            catch (Exception ex)
            {
                return null;
            }
        }
    }
}
