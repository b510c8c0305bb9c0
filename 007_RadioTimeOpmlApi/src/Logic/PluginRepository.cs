using System.Collections.Generic;
using GarvoTix;

using System.Reflection;        //Needed for the Assembly Class
using System.ComponentModel.Composition;       // Needed for the ImportMany and Export attributes
using System.ComponentModel.Composition.Hosting;
using System.ComponentModel.Composition.Primitives;


namespace Logic
{
    /// <summary>
    /// Holds the plugins that the Managed Extensibility Framework imports under the contract name
    /// "GarvoTix".
    /// </summary>
    class PluginRepository
    {

        [ImportMany("GarvoTix")]
        public static IEnumerable<GarvoTix.GarvoTix> PlugINs { get; set; }

        /// <summary>
        /// Returns the first plugin with a matching name, or null. Every plugin must be a PlugIn,
        /// or the cast throws.
        /// </summary>
        public static PlugIn getFromName(string s)
        {
            foreach (GarvoTix.GarvoTix p_ in PluginRepository.PlugINs)
            {
                PlugIn p = (PlugIn)p_;
                if (p.name == s)
                {
                    return p;
                }

            }
            return null;

        }

        /// <summary>
        /// Returns the first plugin with a matching UID, or null.
        /// </summary>
        public static PlugIn getFromUID(string s)
        {
            foreach (GarvoTix.GarvoTix p_ in PluginRepository.PlugINs)
            {
                PlugIn p = (PlugIn)p_;

                if (p.UID == s)
                {

                    return p;
                }

            }
            return null;

        }

       

    }
}
