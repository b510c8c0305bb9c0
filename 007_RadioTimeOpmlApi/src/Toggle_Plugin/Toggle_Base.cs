/*
 * A base component that, once all components exist, builds a Toggle.widgetFunction for each
 * component tagged for the Toggle plugin. Each tagged component's userData is parsed as JSON, and
 * its "switch" and "togglebutton" entries are looked up as parameter IDs and handed to the widget.
 * Built widgets are kept in widgets. start does nothing, and all wiring happens in
 * startAfterComponentsReady, which ends by calling OnInitComplete.
 */
using System;
using System.Collections.Generic;
using GarvoTix;
using System.Timers;
using System.Globalization;
using Logic.Components.EVE;
using Logic.Components;

namespace Toggle_Plugin
{
    public class Toggle_Base : Logic.Components.EVE.EVESuperBase
    {
        public int parameterID = -1;
        public bool firstRequest = true;

        String defaultConfig = @"{""configFileVersion"":""1.0"",""error"":0,""description"":""Toggle_Plugin"",""pluginStatus"":""enabled""}";

        private static readonly NumberFormatInfo DecimalSeparatorFormat = new NumberFormatInfo { NumberDecimalSeparator = ".", NumberGroupSeparator = "," };

        public List<Toggle.widgetFunction> widgets = new List<Toggle.widgetFunction>();

        public override void setComponentInitVar()
        {
            base.setComponentInitVar();
            name = "Toggle_Base";
            company = "JALROVEX";
            originalUID = "Toggle_Base";
        }

        public override int start()
        {
            return 0;

        }

        public override void startAfterComponentsReady()
        {
            // Clearing first means a repeated call rebuilds the list instead of appending to it.
            widgets.Clear();

            List<Component> parList;

            parList = PlugIn.globalComponentList.searchByUserDataPlugin("Toggle");
            foreach (Component p in parList)
            {
                //for every parametro

                String par = p.userData;


                // A failure in one component's JSON, cast or lookup is logged and skipped, and the
                // remaining components are still processed.
                try
                {
                    Toggle.widgetFunction w;
                    // Newtonsoft.Json parses the text without a fixed type, so the keys below are
                    // read by name at run time.
                    dynamic config = Newtonsoft.Json.JsonConvert.DeserializeObject(par);
                    // A null parse result skips this component without creating a widget.
                    if (config != null)
                    {
                        w = new Toggle.widgetFunction();
                        w.baseObject = this;
                        // The tagged component must be an EVEParameter, or the catch below logs
                        // the cast failure.
                        w.mainComponent = (EVEParameter)p;

                        Console.WriteLine("OBJ : " + w.mainComponent.uid);

                        w.switchButton = searchByParameterId((string)config["switch"]);
                        w.toggleButton = searchByParameterId((string)config["togglebutton"]);

                        // configure runs after both lookups, and it only attaches handlers when
                        // the switch lookup returned a component.
                        w.configure();

                        widgets.Add(w);

                        System.Console.WriteLine(w.mainComponent.uid);
                    }


                }

                catch (Exception ex)
                {
                    Console.WriteLine(ex.Message);
                    EVEdebug(ex.Message);
                    EVEdebug(ex.StackTrace);

                }

            }



            OnInitComplete();  //eseguito quando sono stati inizializzati tutti i componenti

        }
    }
}
