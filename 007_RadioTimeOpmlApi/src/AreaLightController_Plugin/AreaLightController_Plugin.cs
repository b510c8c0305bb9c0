/*
 * Creates the plug-in's components from a class name and registers a base component with an on/off
 * switch beneath it. newComponent upper-cases the class name, builds the matching component, and
 * fills in its shared fields. Setup calls newComponent, attaches a switch, starts the base
 * component and returns the list through its out parameter. Setup then reads settings from JSON
 * under the "Area" key. Init, Execute, Term and GetXmlDescription each return a fixed answer to
 * the host.
 */
using System;





using System.Net.Mail;

using GarvoTix;





namespace AreaLightController_Plugin

{
    public class AreaLightController_Plugin : PlugIn

    {

        public override Component newComponent(String componentClass, String componentUID = "", String componentName = "", String par = "")

        {

            Component output = null;



            // A null or empty UID gets a fresh GUID, so each created component has a UID; Setup
            // passes null and relies on this.
            if (componentUID == null || componentUID == "")

                componentUID = System.Guid.NewGuid().ToString();

            // Upper-casing makes the match case-insensitive, so Setup's "AreaLightController_Base"
            // hits the single case; any other name leaves output null, skips initialisation and
            // returns null.
            componentClass = componentClass.ToUpperInvariant();

            switch (componentClass)

            {

                case "AREALIGHTCONTROLLER_BASE":

                        output = new AreaLightController_Base();

                        break;



            }



            if (output != null)

            {

                // The fields below are set after init(this), so these values replace any the same
                // fields get during init.
                output.init(this);

                output.parameters = par;

                output.plugin = this;

                output.name = componentName;

                output.uid = componentUID;

                // cclass stores the upper-cased name, not the caller's spelling.
                output.cclass = componentClass;

            }



            return output;

        }



        public override String Setup(out GarvoTix.ComponentList comp)

        {

            UID = "AreaLightController Plugin";

            name = "AreaLightController";



            // The cast holds because newComponent maps this name to an AreaLightController_Base;
            // componentList is the same list later handed out through comp.
            Component c = (AreaLightController_Base)newComponent("AreaLightController_Base", null, "AreaLightController_Base");
		    componentList.Add(c);	



            Component s = new GarvoTix.Components.Switch(this, "AreaLightControllerOnOff", "AreaLightControllerOnOff");
		    c.subComponents.Add(s);	



			comp = componentList;

			// start runs only after the switch is attached and the list is assigned to comp.
			c.start();



            externalEditing = true;

            // If any read throws, the remaining properties are left unread, the exception is
            // caught, and Setup still returns normally.
            try

            {

                version = readPropertyFromJson("Area", "version");

                iconPath = readPropertyFromJson("Area", "icon");

                initScript = readPropertyFromJson("Area", "initscript");

                configScript = readPropertyFromJson("Area", "configscript");

            }

            catch (Exception ex)

            {

                System.Diagnostics.StackTrace trace = new System.Diagnostics.StackTrace(ex, true);

                System.Diagnostics.StackFrame frame = trace.GetFrame(0);

                int onFileLine = frame.GetFileLineNumber();



            }

            return

            @"

            <Plugin>

              <FirstName status=""required"">Jim</FirstName>

              <LastName status=""required"">Smith</LastName>

            </Plugin>

            ";

        }



        public override int Init()

        {

            base.Init();

            // These values differ from the ones Setup assigns, so whichever of the two runs last
            // decides UID and name.
            UID = "Area Plugin";

            name = "Area Plugin";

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



        public override String GetXmlDescription()

        {

            String xml = "<plugin title='Area Plugin' v='0.0.1'>";
            xml += "</plugin>";



            return xml;

        }

    }

}
