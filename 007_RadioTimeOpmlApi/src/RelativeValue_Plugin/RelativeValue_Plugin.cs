/*
 * Serves as the plugin entry point for the host. Setup names the plugin and uses newComponent to
 * create one RelativeValue_Base. It adds that component to componentList with an on/off Switch as
 * a subcomponent, starts it, and reads version, icon and script properties. newComponent is a
 * factory keyed on the class name, compared case-insensitively. Execute and Term do nothing and
 * return 0.
 */
#define tr
#define oldway


using System;

using GarvoTix;
using GarvoTix.Components;



namespace RelativeValue_Plugin
{
    public class RelativeValue_Plugin : PlugIn
    {
        /// <summary>
        /// Create a new component of a given class
        /// </summary>
        public override Component newComponent(string componentClass, string componentUID = "", string componentName = "", string par = "")
        {
            Component c = null;

            // Null or empty UIDs get a fresh GUID; Setup passes null, so the base component gets a
            // new random UID on every Setup.
            if (componentUID == null || componentUID == "")
                componentUID = System.Guid.NewGuid().ToString();

            // Uppercasing lets "RelativeValue_Base" match the case label; the uppercase form is
            // also what ends up in cclass.
            componentClass = componentClass.ToUpperInvariant();


            switch (componentClass)
            {
                case "RELATIVEVALUE_BASE":
                    c = new RelativeValue_Base();
                    break;
            }

            // An unrecognised class yields null with no init, so callers must check the result.
            if (c != null)
            {
                // init runs before the properties are assigned, so it sees the component's default
                // name and uid.
                c.init(this);
                c.parameters = par;
                c.plugin = this;
                c.name = componentName;
                c.uid = componentUID;
                c.cclass = componentClass;
            }

            return c;
        }

        /// <summary>
        /// Return plugin settings NUOVA
        /// </summary>
        public override string Setup(out ComponentList comp)
        {
            UID = "RelativeValue Plugin";
            name = "RelativeValue";

            Component MyRelativeValuePlugin = newComponent("RelativeValue_Base", null, "RelativeValue_Base", "");
           
            componentList.Add(MyRelativeValuePlugin);

            // The switch is attached to the base component, not added to componentList directly.
            Component OnOffSwitch = new Switch(this, "RelativeValueOnOff", "RelativeValueOnOff");
            ((RelativeValue_Base)MyRelativeValuePlugin).subComponents.Add(OnOffSwitch);

            comp = componentList;
            ((RelativeValue_Base)MyRelativeValuePlugin).start();

            externalEditing = true;

            // Any failure is swallowed; properties read before the failing one keep their values,
            // and the later ones stay unset.
            try { 
            version = readPropertyFromJson("RelativeValue", "version");
            iconPath = readPropertyFromJson("RelativeValue", "icon");
            initScript = readPropertyFromJson("RelativeValue", "initscript");
            configScript = readPropertyFromJson("RelativeValue", "configscript");
            }
            catch { }

            // Returns a fixed XML literal that does not depend on the plugin state.
            return
            @"
            <Plugin>
              <FirstName status=""required"">Jim</FirstName>
              <LastName status=""required"">Smith</LastName>
            </Plugin>
            ";
        }



        /// <summary>
        /// Plugin initialization
        /// </summary>
        /// <returns>0 on success</returns>
        public override int Init()
        {
            base.Init();

            UID = "RelativeValue Plugin";
            // Same UID as Setup but a different name string, so the final name depends on which of
            // the two ran last.
            name = "RelativeValue Plugin";

            return 0;
        }

        /// <summary>
        /// Execute function - called every cicle by the LOGIC system
        /// </summary>
        public override int Execute()
        {
            return 0;
        }


        /// <summary>
        /// Terminate function
        /// </summary>
        public override int Term()
        {
            return 0;
        }

        public override string GetXmlDescription()
        {
            // Fixed descriptor with a hard-coded title and version attribute.
            string xout = "<plugin title='RelativeValue Plugin' v='0.0.1'>";
            xout = xout + "</plugin>";
            return xout;
        }

    }
}
