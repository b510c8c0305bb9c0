/*
 * Registers a plugin that can build one component class, DimmerControl_Base, and hands it to the
 * host. Setup creates that component through newComponent with a generated GUID, adds it to the
 * plugin's component list, returns that list through the out parameter and starts it. It then
 * reads the version, icon and script settings from JSON. Init only sets identifiers, and Execute
 * and Term return 0 without doing any work.
 */
using System;
using GarvoTix;

namespace DimmerControl_Plugin
{
    public class DimmerControl_Plugin: PlugIn 	//plugin class
    {
        public override Component newComponent(string componentClass, string componentUID = "", string componentName = "", string par = "")
        {
            Component tr = null;
            // A null or empty UID is replaced by a new GUID, so Setup's call with null still gets
            // a unique identifier.
            if (componentUID == null || componentUID == "") componentUID = Guid.NewGuid().ToString();
            // Matching is case-insensitive. The class name is upper-cased before the switch, and
            // that upper-cased form is what ends up in cclass.
            componentClass = componentClass.ToUpperInvariant();
            switch (componentClass)
            {
                case "DIMMERCONTROL_BASE":
                    tr = new DimmerControl_Base();
                    break;
            }

            // An unknown class name leaves tr null, which is returned without any initialisation.
            if (tr != null)
            {
                tr.init(this);
                tr.parameters = par;
                tr.plugin = this;
                tr.name = componentName;
                tr.uid = componentUID;
                tr.cclass = componentClass;
            }

            return tr;
        }

        public override string Setup(out GarvoTix.ComponentList comp)
        {
            comp = null;

            //carica componenti iniziali del plugin
            UID = "DimmerControl Plugin";
            name = "DimmerControl";
            // Passing null as the UID makes newComponent generate a GUID. The name matches the
            // switch case, so a component is returned.
            GarvoTix.Component or = newComponent("DimmerControl_Base", null, "DimmerControl_Base");
            componentList.Add(or);
            comp = componentList;
            //avvio componenti
            or.start();

            //passa la descrizione xml del plugin
            try
            {
                // If any of these JSON reads throws, the message is printed and the identical XML
                // below is returned. Setup's result is therefore the same either way, and
                // properties set before the failing read keep their new values.
                externalEditing = true;
                version = readPropertyFromJson("DimmerControl", "version");
                iconPath = readPropertyFromJson("DimmerControl", "icon");
                initScript = readPropertyFromJson("DimmerControl", "initscript");
                configScript = readPropertyFromJson("DimmerControl", "configscript");

                return @"
            <Plugin>
              <FirstName status=""required"">Jim</FirstName>
              <LastName status=""required"">Smith</LastName>
            </Plugin>
            ";
            }
            catch (System.Exception e)
            {
                System.Console.WriteLine(e.Message);
            }

            return @"
            <Plugin>
              <FirstName status=""required"">Jim</FirstName>
              <LastName status=""required"">Smith</LastName>
            </Plugin>
            ";
        }

        public override int Init()
        {
            base.Init();

            UID = "DimmerControl Plugin";
            // This name differs from the "DimmerControl" that Setup assigns, so whichever of the
            // two runs later decides the name.
            name = "DimmerControl Plugin";

            return 0;
        }

        public override int Execute()
        {
            return 0;
        }

        public override int Term()
        {

            return 0;
        }
        public override string GetXmlDescription()
        {
            // The description has no body, only the opening and closing tags.
            string x = "<plugin title='DimmerControl Plugin' v='0.0.1'>";

            x += "</plugin>";

            return x;
        }

    }
}
