using System;
using System.Linq;
using Logic.Components.EVE;
using GarvoTix;

namespace EVE
{
    /// <summary>
    /// Gives static lookups of control components in the current Logic model.
    /// </summary>
    public class Utils : EVESuperBase
    {
        #region Public Utils Methods
        /**
        * Gets from the current Logic model a control component (a Button, Radio Button, Gauge...) by its id
        * @param {string} parameterId - Control parameter Id
        * @param {EVEParameter} component - Reference with the founded component
        */
        public static void getComponent(string parameterId, ref EVEParameter component)
        {
            try
            {
                component = null;
                component = search(parameterId);
            }
            catch (Exception)
            {
                component = null;
            }
        }
        #endregion
        #region Private search method
        /**
        * Gets from the current Logic model a control component (a Button, Radio Button, Gauge...) by its id
        * @param {string} idString - Control parameter Id
        * @return {EVEParameter} Founded EVE component
        */
        private static EVEParameter search(string idString)
        {
            // "None" is the id used when nothing is selected, and it returns null before the
            // numeric conversion is tried.
            if (idString == "None")
                return null;

            int id = -1;

            try
            {
                // Convert.ToInt32 throws on text that is not numeric or falls outside the Int32
                // range, and either case gives null.
                id = Convert.ToInt32(idString);
            }
            catch
            {
                return null;
            }

            EVEParameter result = new EVEParameter();

            // Searches top-level components first, then their direct children. Only one level of
            // children is searched.
            foreach (GarvoTix.Component component in global::GarvoTix.PlugIn.globalComponentList.components)
            {
                try
                {
                    // A top-level component that is not an EVEParameter throws here, and the catch
                    // moves on to the next one.
                    EVEParameter eveComponent = (EVEParameter)component;
                    if (eveComponent.parameterID == id)
                        return (EVEParameter)component;

                    foreach (GarvoTix.Component subComponent in component.subComponents.toList())
                    {
                        try
                        {
                            if (((EVEParameter)subComponent).parameterID == id)
                            {
                                return (EVEParameter)subComponent;
                            }
                        }
                        catch
                        { }
                    }
                }
                catch
                { }
                // Repeats the child search for a parent that failed the cast above, so its
                // children are still checked.
                try
                {

                    foreach (GarvoTix.Component subComponent in component.subComponents.toList())
                    {
                        try
                        {
                            EVEParameter eveComponent = (EVEParameter)subComponent;
                            if (eveComponent.parameterID == id)
                            {
                                return (EVEParameter)subComponent;
                            }
                        }
                        catch
                        { }
                    }
                }
                catch
                { }
            }
            return null;
        }
        #endregion
    }
}
