/*
 * Plugin entry point that builds one Calculator_Base component, gives it an on/off Switch child
 * and starts it. newComponent is the factory: it upper-cases the class name, supplies a fresh GUID
 * when no UID is passed, and copies the remaining arguments onto the component after init. Setup
 * calls newComponent, registers the result in componentList, hands that list back through the out
 * parameter, starts the parent, and then loads optional metadata from JSON.
 */
using System;
using GarvoTix;
using GarvoTix.Components;

namespace Calculator_Plugin
{
  public class Calculator_Plugin : PlugIn
  {

    public override Component newComponent(string componentClass, string componentUID="", string componentName="", string par="")
    {
      Component c = null;
 
      // A null or empty UID is replaced by a new GUID string, so Setup's null argument still
      // yields a unique id.
      if (componentUID == null || componentUID == "")componentUID = Guid.NewGuid().ToString();

      // Upper-casing makes the match case-insensitive: "Calculator_Base" from Setup becomes
      // "CALCULATOR_BASE". An unrecognised class leaves c null, and null is returned.
      componentClass = componentClass.ToUpper();
 
      switch (componentClass)
      {
        case "CALCULATOR_BASE":
          c = new Calculator_Base();
          break;
      }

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
    public override String Setup(out ComponentList comp)
    {
        UID = "Calculator Plugin";
        name = "Calculator";

        Component parent = newComponent("Calculator_Base",null, "Calculator_Base");
        componentList.Add(parent);
         
    
        Component componentOnOff = new Switch(this, "CalculatorOnOff", "CalculatorOnOff");

        parent.subComponents.Add(componentOnOff);
 
        comp = componentList;
        parent.start();
        externalEditing = true;

        // Any exception while reading these JSON properties is swallowed, so a failed read leaves
        // the rest of them unset.
        try
            {
              version = readPropertyFromJson("Calculator", "version");
              iconPath = readPropertyFromJson("Calculator", "icon");
              initScript = readPropertyFromJson("Calculator", "initscript");
              configScript = readPropertyFromJson("Calculator", "configscript");
            }
        catch{}

  
        string retStr = @"
            <Plugin>
              <FirstName status=""required"">Jim</FirstName>
              <LastName status=""required"">Smith</LastName>
            </Plugin>
            ";

        return retStr;
      }

            public override int Init()
      {
        base.Init();
        UID = "Calculator Plugin";
        name = "Calculator Plugin";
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
        string x = "<plugin title='Calculator Plugin' v='0.0.1'>";
 
        x += "</plugin>";
      return x;
      }
    }
}
