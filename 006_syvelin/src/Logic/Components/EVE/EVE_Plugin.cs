using System;
using GarvoTix;

namespace Logic.Components.EVE
{
    /// <summary>
    /// Built-in plug-in that owns the "EVE Base" component: the connection to the EVE server.
    /// Setup only creates it; Main sets its address (serverConfig.txt) and starts it through
    /// initAfterConfigLoad, and the EVE parameter components appear under it once connected.
    /// </summary>
    public class EVE_Plugin : PlugIn
    {
        public override Component newComponent(string componentClass, string componentUID = "", string componentName = "", string par = "")
        {
            Component C = null;
            if (componentUID == null || componentUID == "")
                componentUID = Guid.NewGuid().ToString();

            switch (componentClass.ToUpper())
            {
                case "EVE BASE":
                    C = new EVEBase();
                    break;
            }

            if (C != null)
            {
                C.init(this);
                C.parameters = par;
                C.plugin = this;
                C.uid = componentUID;
                C.cclass = componentClass.ToUpper();
            }
            return C;
        }

        public override string Setup(out ComponentList comp)
        {
            UID = "EVE Plugin";
            name = "EVE";

            // The connection starts later, from Main, once the server address is known.
            Component eveBase = newComponent("EVE Base", "EVE Base", "EVE Base");
            componentList.Add(eveBase);

            comp = componentList;
            return "";
        }

        public override int Init()
        {
            base.Init();
            UID = "EVE Plugin";
            name = "EVE";
            return 0;
        }

        public override string GetXmlDescription()
        {
            return "<plugin title='EVE Plugin' v='1.0'></plugin>";
        }
    }
}
