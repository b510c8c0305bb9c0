/*
 * Turns each component assigned to the "bluestream" plugin into a configured widget once all
 * components are ready. For each component it reads the component's JSON custom data, binds the
 * IP, port, four byte outputs, four enable switches and the on/off and beep switches, then
 * configures the widget. After the loop it reports initialisation as complete.
 */
using GarvoTix;
using Logic.Components.EVE;
using Bluestream;
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Net.Sockets;
using System.Runtime.CompilerServices;

namespace Bluestream_Plugin
{
    public class Bluestream_Base : EVESuperBase
    {
        public override void setComponentInitVar()
        {
            base.setComponentInitVar();
            name = "Bluestream_Base";
            company = "JALROVEX";
            originalUID = "Bluestream_Base"; //dll name and in file name

        }

        public override int start()
        {
            return 0;
        }

        /// <summary>
        /// Any exception from startup is written only as a message to the console, so it never
        /// reaches the caller that raises this event.
        /// </summary>
        public override void EVEcomponentsReady(Object s = null, EventArgs e = null)
        {
            try
            {
                base.EVEdebug("Bluestream plugin Started", this);
                startAfterComponentsReady();
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }

        private bool isMyComponent(GarvoTix.Component c)
        {
            return true;
        }



        /// <summary>
        /// Holds every widget built at startup, which keeps a reference to each one for the
        /// plugin's lifetime.
        /// </summary>
        List<widgetFunction> widgets = new List<widgetFunction>();
        private bool alreadyStarted = false;

        public override void startAfterComponentsReady()
        {

            // A repeat call returns here, before the loop, so components are not bound twice and
            // OnInitComplete is not raised a second time.
            if (alreadyStarted)
                return;
            alreadyStarted = true;

            List<GarvoTix.Component> clist = PlugIn.globalComponentList.findComponentsForSpecificPlugin("bluestream");

            foreach (GarvoTix.Component c in clist)
            {
                string data = c.customData;
                try
                {
                    dynamic myGenerico = JsonConvert.DeserializeObject(data);
                    // A JSON literal null deserializes to null, and that component is skipped
                    // without any log entry.
                    if (myGenerico != null)
                    {
                        widgetFunction bF = new widgetFunction();
                        bF.baseObject = this;
                        // If the component is not an EVEInfo, this cast throws and the catch below
                        // logs the error and moves on to the next component.
                        bF.mainComponent = (EVEInfo)c;

                        bF.ip = (String)myGenerico["ip"];

                        bF.port = (String)myGenerico["port"];

                        // Each key holds a parameter id that is looked up and cast; a wrong type
                        // throws, and the whole component is skipped.
                        bF.output1 = (EVEByte)EVESuperBase.searchByParameterId((String)myGenerico["output1"]);
                        bF.output2 = (EVEByte)EVESuperBase.searchByParameterId((String)myGenerico["output2"]);
                        bF.output3 = (EVEByte)EVESuperBase.searchByParameterId((String)myGenerico["output3"]);
                        bF.output4 = (EVEByte)EVESuperBase.searchByParameterId((String)myGenerico["output4"]);

                        bF.output1en = (EVESwitch)EVESuperBase.searchByParameterId((String)myGenerico["output1en"]);
                        bF.output2en = (EVESwitch)EVESuperBase.searchByParameterId((String)myGenerico["output2en"]);
                        bF.output3en = (EVESwitch)EVESuperBase.searchByParameterId((String)myGenerico["output3en"]);
                        bF.output4en = (EVESwitch)EVESuperBase.searchByParameterId((String)myGenerico["output4en"]);

                        bF.onoff = (EVESwitch)EVESuperBase.searchByParameterId((String)myGenerico["onoff"]);
                        bF.beep = (EVESwitch)EVESuperBase.searchByParameterId((String)myGenerico["beep"]);
                        // Configure runs only after every field is set, and the widget joins the
                        // list only if configure does not throw.
                        bF.configure();
                        widgets.Add(bF);
                    }
                }
                catch
                {
                    base.EVEdebug("Error checking input parameters", null);
                }
            }
            // Runs after every component has been tried, even if some of them failed.
            base.OnInitComplete();
        }
    }
}
