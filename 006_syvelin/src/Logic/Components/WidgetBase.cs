/*
 * Holds a widget's main parameter component and a static list of widgets. It looks up parameter
 * components by numeric ID through the plug-in's globalComponentList.getByEVE_ID and casts the
 * result to EVEParameter.
 */
using syvelin.Eden;
using Logic.Components.EVE;
using System.Collections.Generic;

namespace Logic.Components
{
    public class WidgetBase
    {
        public EVEParameter mainComponent = null;
        public static List<WidgetBase> widgetList = new List<WidgetBase>();
        public static EdenLogicParser el = new EdenLogicParser();

        public EVEParameter searchByParameterId(int id)
        {
            EVEParameter param = (EVEParameter)GarvoTix.PlugIn.globalComponentList.getByEVE_ID(id);

            return param;
        }
    }
}
