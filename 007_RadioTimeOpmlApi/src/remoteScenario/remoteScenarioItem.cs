/*
 * Pairs a component UID with a value. The two-argument constructor also looks the UID up in the
 * global component list and casts the result to EVEParameter. The parameterless constructor leaves
 * all three fields null.
 */
using GarvoTix;


namespace remoteScenario
{
   public class remoteScenarioItem
  {
            public string componentUID;
            public string value;
            public Logic.Components.EVE.EVEParameter component;
            public remoteScenarioItem(string pComponentUID,  string pValue)
            {
              this.componentUID = pComponentUID;
              this.component =(Logic.Components.EVE.EVEParameter) GarvoTix.PlugIn.globalComponentList.searchUID(this.componentUID);
              this.value = pValue;
            }
            public remoteScenarioItem() {}
  }

}
