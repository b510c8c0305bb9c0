/*
 * Implements the plugin the host loads for Brivivik_Base. Setup names the plugin and builds one
 * Brivivik_Base through newComponent. It nests an on/off switch inside it, hands the component
 * list back through the out parameter, starts the component and then reads version, icon and
 * script settings from JSON. newComponent is also the factory the host can call by class name, and
 * it fills in the identity fields on whatever it creates. Init and Setup each assign UID and name,
 * with different name values.
 */
using System;


using GarvoTix;

namespace CyroVo
{
    /// <summary>
    /// Plugin entry point that exposes a single component class, BRIVIVIK_BASE, and builds its
    /// default instance in Setup.
    /// </summary>
    public class  CyroVo : GarvoTix.PlugIn
    {
        public override GarvoTix.Component newComponent(string componentClass, string componentUID = "", string componentName = "", string par = "")
        {
            GarvoTix.Component c = null;
            // A null or empty UID is replaced with a fresh GUID string, so Setup's call with null
            // still gives the component a unique id.
            if (componentUID == null || componentUID == "") componentUID = System.Guid.NewGuid().ToString();
            // Upper-casing with the invariant culture lets "Brivivik_Base" from Setup match the
            // case label below. The upper-cased form is also what ends up stored in cclass.
            componentClass = componentClass.ToUpperInvariant();

            switch (componentClass)
            {
                case "BRIVIVIK_BASE":
                    {
                        c = new Brivivik_Base();
                        break;
                    }
                default: break;
            }
            // An unknown class name leaves c null, so null is returned and no init or field
            // assignment happens.
            if (c != null)
            {
                c.init(this);
                c.parameters = par;
                c.plugin = this;
                c.name = componentName;
                c.uid = componentUID;
                c.cclass = componentClass;
            }
            return c;
        }

        public override string Setup(out GarvoTix.ComponentList comp)
        {

            UID = "CyroVo";
            name = "Brivivik";

            GarvoTix.Component objectInAttribute = this.newComponent("Brivivik_Base", null, "Brivivik_Base", "");
            componentList.Add(objectInAttribute);


            GarvoTix.Component objObjekt_On_Off = new GarvoTix.Components.Switch(this, "loadOnOff", "loadOnOff");
            // we put it inside the widget
            objectInAttribute.subComponents.Add(objObjekt_On_Off);

            comp = this.componentList;
            // The component is started only after it and its switch are in the list handed back.
            // Brivivik_Base.start itself returns 0 without doing anything.
            objectInAttribute.start();
            this.externalEditing = true;
            ////////version
            try
            {
                // An exception from any of the four reads is swallowed, so the fields not yet read
                // keep their earlier values.
                version = GarvoTix.PlugIn.readPropertyFromJson("Brivivik", "version");
                // icona
                iconPath = GarvoTix.PlugIn.readPropertyFromJson("Brivivik", "icon");
                // script iniziali
                initScript = GarvoTix.PlugIn.readPropertyFromJson("Brivivik", "initscript");
                configScript = GarvoTix.PlugIn.readPropertyFromJson("Brivivik", "configscript");
            }
            catch { }

            return "\r\n            <Plugin>\r\n              <FirstName status=\"required\">Jim</FirstName>\r\n              <LastName status=\"required\">Smith</LastName>\r\n            </Plugin>\r\n            ";
        }
        public override int Init()
        {

            base.Init();
            this.UID = "CyroVo";
            this.name = "CyroVo";
            return 0;
        }
        public override int Execute() { return 0; }

        public override int Term() { return 0; }
        public override string GetXmlDescription()
        {

            // Title and version are fixed text here, independent of the version value read from
            // JSON in Setup.
            System.String s = "<plugin title='CyroVo' v='0.0.1'>";
            s += "</plugin>";
            return s;
        }
    }
}
