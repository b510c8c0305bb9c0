namespace RGBSwitch_Plugin
{
    using System;
    using System.Collections.Generic;
    using System.Net.NetworkInformation;
    using System.Net.Sockets;
    using GarvoTix;
    using GarvoTix.Components;
    using Logic.Components.EVE;
    using RGBSwitch;

    #region EVESuperBase

    public class RGBSwitch_Base : EVESuperBase
    {
        public override void setComponentInitVar()
        {
            base.setComponentInitVar();
            name = "RGBSwitch_Base";
            company = "JALROVEX";
            originalUID = "RGBSwitch_Base";
        }

        // THIS FUNCTION MUST BE IN ALL GATEWAY COMPONENTS!!!!
        public override int start()
        {
            // Returns immediately, so the real startup happens later in EVEcomponentsReady.
            return 0; // Do not remove!
        }

        /// <summary>
        /// When all components have been inited by Logic, this function
        /// is called to start up the component and the EVE stuff.
        /// </summary>
        public override void EVEcomponentsReady(Object s = null, EventArgs e = null)
        {
            try
            {
                EVEdebug("RGBSwitch plugin Started", this);

                // Call the function to start everything else. This makes it easier to port the EVE system
                // to Logic because most EVE code is the same. Replace this with any other custom startup code
                // needed for your gateway.
                startAfterComponentsReady();
            }

            catch (Exception ex)
            {
                // Any startup failure is only written to the console and goes no further, so the
                // plugin can keep running half-started.
                Console.WriteLine(ex.Message);
            }
        }

        bool isMyComponent(Component c)
        {
            return true;
        }

        #region Private Members

        List<widgetFunction> widgets = new List<widgetFunction>();
        private bool alreadyStarted = false;
        #endregion
        public override void startAfterComponentsReady()
        {
            // This guard stops a second call from subscribing the same components again, which
            // would run every handler twice.
            if (alreadyStarted)
                return;
            alreadyStarted = true;

            // Each component here may belong to the "rgb" plugin and carries JSON customData that
            // names its linked switch.
            List<Component> componentsWithcustomData = PlugIn.globalComponentList.findComponentsForSpecificPlugin("rgb");
            foreach (var c in componentsWithcustomData)
            {
                string customData = c.customData;
                try
                {
                    dynamic jcontent = Newtonsoft.Json.JsonConvert.DeserializeObject(customData);
                    // DeserializeObject returns null for empty JSON text, and such components are
                    // skipped without an error.
                    if ((bool)(jcontent != null))
                    {
                        widgetFunction wgt = new widgetFunction();
                        wgt.baseObject = this;

                        // The cast assumes every matched component is an EVEColor; any other type
                        // throws and lands in the catch below.
                        wgt.rgb = (EVEColor)c;

                        string targetComponent = (string)jcontent["switch"];
                        // A missing "switch" key gives null, which is not "None", so the search
                        // still runs with a null argument.
                        if (targetComponent != "None")
                        {
                            wgt.switchOnOff = (EVESwitch)searchByParameterId(targetComponent);
                        }

                        wgt.configure();

                        widgets.Add(wgt);
                    }
                }
                catch
                {
                    // One bad component is logged and skipped while the loop carries on, so the
                    // remaining widgets still get configured.
                    EVEdebug("Error checking input parameters", null);
                }

            }

            // This call must be made to continue the opening of the Status and Config pages.
            OnInitComplete();
        }

    }

    #endregion EVESuperBase
}
