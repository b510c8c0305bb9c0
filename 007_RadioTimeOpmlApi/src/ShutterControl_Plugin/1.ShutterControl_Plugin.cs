/*
 * Creates the plugin's components by class name and registers one of them. newComponent maps an
 * upper-cased class name to a ShutterControl_Base and fills in its uid, name and parameters. Setup
 * builds one such component, adds it to componentList and starts it, then reads the plugin's
 * metadata and returns a fixed XML block. Init only sets identifiers, and Execute and Term return
 * 0.
 */
using System;
using GarvoTix;

namespace ShutterControl_Plugin
{
    public class ShutterControl_Plugin : PlugIn
    {
        //#################################

        public override Component newComponent(string componentClass, string componentUID="", string componentName="", string par="")
        {
            Component c=null;
            // A null or empty uid gets a fresh GUID, so every created component has one.
            if (componentUID==null || componentUID=="") componentUID=Guid.NewGuid().ToString();
            // Upper-casing makes the match case-insensitive, and the upper-cased name is what gets
            // stored in cclass.
            componentClass = componentClass.ToUpper();
            switch (componentClass)
            {
                case "SHUTTERCONTROL_BASE":
                    {
                        c = new ShutterControl_Base();
                        break;
                    }
                
                

            }

            // An unknown class yields null with no init or assignment, so callers must check the
            // result.
            if (c!=null)
            {
                // init runs before parameters, plugin, name, uid and class are assigned.
                c.init(this);
                
                c.parameters    = par;
                c.plugin        = this;
                c.name          = componentName;
                c.uid           = componentUID;
                c.cclass        = componentClass;
                
            }
            return c;
        }

        //#################################

        public override string Setup(out ComponentList comp)
        {
         comp=null;
         UID="ShutterControl Plugin";
         name="ShutterControl";
         
         // Passing null as uid makes newComponent generate a GUID.
         Component cA=newComponent("ShutterControl_Base", null, "ShutterControl_Base", "");
         
          
             
         
         componentList.Add(cA);
         comp=componentList;
         cA.start();

         // If reading a property throws, the message is logged and the same XML is returned from
         // the fallback below. Any metadata already read stays set.
         try
         {
            this.externalEditing= true;  
            this.version        = readPropertyFromJson("ShutterControl", "version");
            this.iconPath       = readPropertyFromJson("ShutterControl", "icon");
            this.initScript     = readPropertyFromJson("ShutterControl", "initscript");
            this.configScript   = readPropertyFromJson("ShutterControl", "configscript");
            string xml       =   @"
            <Plugin>
              <FirstName status=""required"">Jim</FirstName>
              <LastName status=""required"">Smith</LastName>
            </Plugin>
            ";
            return xml;
         }
         catch(Exception e)
         {
           Console.WriteLine(e.Message);
         }

            string xml1         = @"
            <Plugin>
              <FirstName status=""required"">Jim</FirstName>
              <LastName status=""required"">Smith</LastName>
            </Plugin>
            ";
            return xml1;
        }

        //#################################

        //#################################

        public override Int32 Init()
        {
         base.Init();
         UID       = "ShutterControl Plugin";
         name      = "ShutterControl Plugin";

         return 0;
        }
        
        //#################################
        public override Int32 Execute()
        {
         return 0;
        }
        
        //#################################

        public override Int32 Term()
        {
         return 0;
        }
                
        //#################################

        public override String GetXmlDescription()
        {
         String s;

         // Returns a fixed description string; it does not use the version read in Setup.
         s="<plugin title='ShutterControl Plugin' v='0.0.1'>";
         s=s+ String.Format("</plugin>");
         
         return s;

        }
        

        //#################################

    }
}
