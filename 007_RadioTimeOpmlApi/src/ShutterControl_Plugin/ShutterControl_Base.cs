/*
 * Builds the shutter widgets once the other components are ready. It scans the global component
 * list twice, once for components whose user data names "ShutterControl" and once for
 * "ShutterButton". Each match has its JSON userData parsed, and the parameter ids it holds are
 * resolved with searchByParameterId. The widget then gets its references, is configured and is
 * appended to the shared widgets list. Failures are caught per component, so one bad entry drops
 * only its own widget before OnInitComplete signals the end of initialisation.
 */
using GarvoTix;
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using Logic;
using Logic.Components;
using System.Diagnostics;
using System.ComponentModel.Composition;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using Logic.Components.EVE;
using System.Globalization;
using ShutterControl;

namespace ShutterControl_Plugin
{
    public class ShutterControl_Base : EVESuperBase
    {

        //Global variable Needed
        private string defaultConfig = "{\"configFileVersion\":\"1.0\",\"error\":0,\"description\":\"ShutterControl_Plugin\",\"pluginStatus\":\"enabled\"}"; // Default config to force get for this plugin
        public int parameterID = -1;
        public bool firstRequest = true;
        /// <summary>
        /// Holds every widget built by startAfterComponentsReady; it is cleared at the start of
        /// that method so a repeated call rebuilds the list instead of adding duplicates.
        /// </summary>
        public List<WidgetBase> widgets = new List<WidgetBase>();

        /// <summary>
        /// Fixes "." as decimal and "," as group separator, so numbers formatted or parsed with it
        /// do not depend on the host machine's culture settings.
        /// </summary>
        private static readonly NumberFormatInfo DecimalSeparatorFormat = new NumberFormatInfo()
        {
            NumberDecimalSeparator = ".",
            NumberGroupSeparator = ",",
        };

        /// <summary>
        /// Start Component (Init General Variables)
        /// </summary>
        public override void setComponentInitVar()
        {
            // The base initialisation runs first, so the identity fields assigned after it are not
            // overwritten by base defaults.
            base.setComponentInitVar();
            name = "ShutterControl_Base";
            company = "JALROVEX";
            originalUID = "ShutterControl_Base";
        }

        /// <summary>
        /// Start function
        /// </summary>
        /// <returns></returns>
        public override int start()
        {
            // Nothing is built here. Widget wiring needs other components to resolve by parameter
            // id, so it happens in startAfterComponentsReady instead.
            return 0;
        }

        /// <summary>
        /// Start Function
        /// </summary>
        public override void startAfterComponentsReady()
        {
            // Parse all Rule
            widgets.Clear();

            // Get Shutter Components
            List<Component> componentList = PlugIn.globalComponentList.searchByUserDataPlugin("ShutterControl");

            // Parse their userData for Website Activated
            foreach (Component component in componentList)
            {
                string userData = component.userData;
                try
                {
                    // The userData is read as a JSON object indexed by key. A null result skips
                    // the component without raising an error.
                    dynamic rule = JsonConvert.DeserializeObject<dynamic>(userData);
                    if (rule != null)
                    {
                        // A missing "mode" key yields null, which falls to the full shutter widget
                        // branch. Only the exact value "singlePulseButton" selects the pulse
                        // button.
                        string mode = (string)rule["mode"];

                        // Simple buttons
                        if (mode == "singlePulseButton")
                        {
                            // Every reference is assigned before configure() runs, so configure
                            // sees the fully wired widget.
                            shutterOnePulseButton pulseButton = new shutterOnePulseButton();
                            pulseButton.baseObject = this;
                            // If the component is not an EVEParameter, this cast throws. The catch
                            // below then skips the component, and no widget is added.
                            pulseButton.mainComponent = (EVEParameter)component;
                            Console.WriteLine("OBJ : " + pulseButton.mainComponent.uid);

                            // First Component
                            pulseButton.pulseButton = EVESuperBase.searchByParameterId((string)rule["pulseComponent"]);

                            // Second Component
                            pulseButton.blindComponent = EVESuperBase.searchByParameterId((string)rule["blindComponent"]);

                            // We configure the widget
                            pulseButton.configure();

                            // Add it to the widget list that will be refresh on every user connection
                            widgets.Add(pulseButton);
                            Console.WriteLine(pulseButton.mainComponent.uid);
                        }
                        else
                        {
                            // We create a new widget
                            ShutterControl.widgetFunction rolet = new ShutterControl.widgetFunction();
                            // This widget takes six parameter references: two buttons, three
                            // commands (down, stop, up) and a position, each read from its own key
                            // in the rule.
                            rolet.baseObject = this;
                            rolet.mainComponent = (EVEParameter)component;
                            Console.WriteLine("OBJ : " + rolet.mainComponent.uid);

                            // First Component
                            rolet.upButton = EVESuperBase.searchByParameterId((string)rule["upButton"]);

                            // Second Component
                            rolet.downButton = EVESuperBase.searchByParameterId((string)rule["downButton"]);

                            // Third Component
                            rolet.downComponent = EVESuperBase.searchByParameterId((string)rule["downComponent"]);

                            // Fourth Component
                            rolet.stopComponent = EVESuperBase.searchByParameterId((string)rule["stopComponent"]);

                            // Fifth Component
                            rolet.upComponent = EVESuperBase.searchByParameterId((string)rule["upComponent"]);

                            // Sixth Component
                            rolet.position = EVESuperBase.searchByParameterId((string)rule["position"]);

                            // We configure the widget
                            rolet.configure();

                            // Add it to the widget list that will be refresh on every user connection
                            widgets.Add(rolet);
                            Console.WriteLine(rolet.mainComponent.uid);

                        }
                    }
                }
                catch (Exception ex)
                {
                    // Errors are logged to the console and to the debug output with their stack
                    // trace, and the loop continues with the next component.
                    Console.WriteLine(ex.Message);
                    base.EVEdebug(ex.Message, this);
                    base.EVEdebug(ex.StackTrace, this);
                }
            }

            // The second pass has no mode switch: every component tagged "ShutterButton" with
            // non-null userData becomes a shutterButton.
            List<Component> componentList2 = PlugIn.globalComponentList.searchByUserDataPlugin("ShutterButton");

            // Parse their userData for Website Activated
            foreach (Component component in componentList2)
            {
                string userData = component.userData;
                try
                {
                    shutterButton rolet;
                    dynamic rule = JsonConvert.DeserializeObject<dynamic>(userData);
                    if (rule != null)
                    {
                        // We create a new widget
                        rolet = new shutterButton();
                        rolet.baseObject = this;
                        rolet.mainComponent = (EVEParameter)component;
                        Console.WriteLine("OBJ : " + rolet.mainComponent.uid);

                        // First Component
                        rolet.upButton = EVESuperBase.searchByParameterId((string)rule["upButton"]);

                        // Second Component
                        rolet.downButton = EVESuperBase.searchByParameterId((string)rule["downButton"]);

                        // Third Component
                        rolet.shutterComponent = EVESuperBase.searchByParameterId((string)rule["shutterComponent"]);

                        // The delay is read as text and converted, so "1500" gives 1500. An absent
                        // key gives a null string, which converts to 0. Non-numeric text throws a
                        // FormatException; the widget is then dropped by the catch, because the
                        // exception comes before it is added.
                        rolet.moveDelayInt = Convert.ToInt32((string)rule["moveDelay"]);

                        rolet.configure();

                        widgets.Add(rolet);
                        Console.WriteLine(rolet.mainComponent.uid);

                    }
                }
                catch (Exception ex)
                {
                    // The handling matches the first pass, so a malformed button entry does not
                    // stop the remaining components from loading.
                    Console.WriteLine(ex.Message);
                    base.EVEdebug(ex.Message, this);
                    base.EVEdebug(ex.StackTrace, this);
                }
            }

            // Called once, after both passes, whether or not any component failed to parse.
            OnInitComplete(); // Using global param
        }
    }
}
