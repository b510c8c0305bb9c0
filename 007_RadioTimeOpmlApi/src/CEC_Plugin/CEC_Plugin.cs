/*
 * Creates and configures the components of a CEC plugin by class name. Setup builds a CEC_Base
 * through newComponent, adds it to the plugin's component list, hands that list back through the
 * out parameter and starts it, then reads version, icon and script settings from the "CEC" JSON
 * entry. newComponent upper-cases the class name before matching, so matching ignores case, and
 * any class other than CEC_BASE yields null. Init resets the identity fields, while Execute and
 * Term do nothing and return 0.
 */
using GarvoTix;
using Logic.Components.EVE;
using Logic.Components;
using Renci.SshNet;

namespace CEC_Plugin
{

    public class CEC_Plugin : PlugIn
    {
        /// <summary>
        /// Overload new component, for instance CEC_Base
        /// </summary>
        /// <seealso cref="PlugIn.newComponent(string, string, string, string)"/>
        /// <param name="componentClass"></param>
        /// <param name="componentUID"></param>
        /// <param name="componentName"></param>
        /// <param name="par"></param>
        public override GarvoTix.Component newComponent(
            string componentClass,
            string componentUID = "",
            string componentName = "",
            string par = "")
        {

            Component newComp = null;
            // A null or empty UID is replaced with a fresh GUID, so every component this method
            // creates has a nonempty uid.
            if (componentUID == null || componentUID == "") componentUID = System.Guid.NewGuid().ToString();

            // Upper-casing first makes "CEC_Base" and "cec_base" both reach the CEC_BASE case, and
            // the upper-cased form is what ends up in cclass.
            componentClass = componentClass.ToUpper();
            switch (componentClass)
            {
                case "CEC_BASE":
                    newComp = new CEC_Base();
                    break;
            }
            // For an unknown class newComp stays null and is returned without any setup, so
            // callers have to check for null.
            if (newComp != null)
            {
                // init(this) runs before parameters, plugin, name, uid and cclass are assigned, so
                // none of those values are set yet when init runs.
                newComp.init(this);
                newComp.parameters = par;
                newComp.plugin = this;
                newComp.name = componentName;
                newComp.uid = componentUID;
                newComp.cclass = componentClass;

            }
            return newComp;

        }

        /// <summary>
        /// Setup the plugin. That means creating all the default components
        /// Called at first creation of the plugin.
        /// Fill the output componentList with all required components
        /// </summary>
        /// <param name="comp"></param>
        /// <returns></returns>
        public override string Setup(out ComponentList comp)
        {
            comp = null;
            UID = "CEC Plugin";
            name = "CEC";
            // Create CEC_base and start it 
            Component cec_base = newComponent("CEC_Base", null, "CEC_Base", "");
            // The component goes into componentList before comp is assigned, so the returned list
            // already contains it.
            componentList.Add(cec_base);
            comp = componentList;
            cec_base.start();

            try
            {
                // An exception from any of these reads is only printed to the console; the same
                // XML string is returned on both paths.
                externalEditing = true;
                version = readPropertyFromJson("CEC", "version");
                iconPath = readPropertyFromJson("CEC", "icon");
                initScript = readPropertyFromJson("CEC", "initscript");
                configScript = readPropertyFromJson("CEC", "configscript");


                return @"
            <Plugin>
              <FirstName status=""required"">Sam</FirstName>
              <LastName status=""required"">Taylor</LastName>
            </Plugin>
            ";
            }
            catch (System.Exception e)
            {
                System.Console.WriteLine(e.Message);
            }

            return @"
            <Plugin>
              <FirstName status=""required"">Sam</FirstName>
              <LastName status=""required"">Taylor</LastName>
            </Plugin>
            ";

        }

        public override int Init()
        {
            base.Init();
            // Init sets name to "CEC Plugin" while Setup sets "CEC", so whichever of the two runs
            // last decides the name.
            UID = "CEC Plugin";
            name = "CEC Plugin";
            return (0);
        }
        public override int Execute()
        {
            return (0);
        }
        public override int Term()
        {
            return (0);
        }
        public override string GetXmlDescription()
        {
            // The description is a single plugin element carrying only a title and a version
            // attribute.
            string XMLdescription = "<plugin title='CEC Plugin' v='0.0.1'>";

            XMLdescription += "</plugin>";
            return (XMLdescription);
        }


    }
}
