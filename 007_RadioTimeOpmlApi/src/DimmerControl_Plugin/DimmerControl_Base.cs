/*
 * Builds the dimmer widgets for this plugin once the host's other components are ready. The base
 * class locates every component tagged for the DimmerControl plugin and reads each one's user data
 * as a JSON configuration. The "mode" field decides whether a single-button widget or a widget
 * with separate up and down inputs is created. Each widget is then wired to its related components
 * by ID, given its timing and step settings, configured, and stored in the widgets list.
 * Initialisation is reported complete after every tagged component has been tried.
 */
using System;
using System.Collections.Generic;
using GarvoTix;
using Logic;
using Logic.Components;
using Logic.Components.EVE;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.ComponentModel.Composition;
using System.Diagnostics;
using Renci.SshNet;
using DimmerControl;

namespace DimmerControl_Plugin
{
    /// <summary>
    /// Entry point the host drives through overrides: it sets the identity in setComponentInitVar,
    /// calls start, then startAfterComponentsReady.
    /// </summary>
    public class DimmerControl_Base : EVESuperBase
    {
        public DimmerControl_Base()
        {
        }

        /// <summary>
        /// Starts at -1 and is not set anywhere in this class.
        /// </summary>
        public int parameterID = -1;
        public bool firstRequest = true;
        /// <summary>
        /// Formats numbers with "." as the decimal separator and "," as the group separator,
        /// whatever the machine's culture.
        /// </summary>
        static readonly System.Globalization.NumberFormatInfo DecimalSeparatorFormat = new System.Globalization.NumberFormatInfo { NumberDecimalSeparator = ".", NumberGroupSeparator = "," };
        /// <summary>
        /// Plugin configuration as a JSON string, with the plugin status set to enabled and the
        /// error set to 0.
        /// </summary>
        string defaultConfig = "{\"configFileVersion\":\"1.0\",\"error\":0,\"description\":\"DimmerControl_Plugin\",\"pluginStatus\":\"enabled\"}";

        // ========================================================================================================================
        // ================                        SPECIFIQUE POUR LE CHARGEMENT DES WIDGETS                 ======================
        // ========================================================================================================================
        public List<WidgetBase> widgets = new List<WidgetBase>();

        /// <summary>
        /// Calls the parent first, so the name and UID set below override any defaults it assigns.
        /// </summary>
        public override void setComponentInitVar()
        {
            // Fin de l'initialisation du composant

            // Appelle methode parente 
            base.setComponentInitVar();

            // Precision du nom du composant et de l'entreprise ayant cree le composant
            name = "DimmerControl_Base";
            company = "JALROVEX";

            // Precision du UID original du composant
            originalUID = "DimmerControl_Base";
        }

        /// <summary>
        /// Returns 0, and no setup happens here; widget building waits for
        /// startAfterComponentsReady, when the referenced components can be looked up.
        /// </summary>
        public override int start()
        {
            //Fonction de demarrage du composant

            return 0;
        }

        public override void startAfterComponentsReady()
        {
            // Fonction d'initialisation du composant
            widgets.Clear();
            // Clearing first means a repeated call rebuilds the list instead of adding the same
            // widgets twice.
            System.Collections.Generic.List<GarvoTix.Component> dimmers = GarvoTix.PlugIn.globalComponentList.searchByUserDataPlugin("DimmerControl");
            foreach (GarvoTix.Component c in dimmers)
            {
                string config = c.userData;
                try
                {
                    // A parse error, a failed cast or a bad number below only skips this
                    // component, because the catch is inside the loop.
                    dynamic json = JsonConvert.DeserializeObject(config);
                    if (json != null)
                    {
                        string mode = (string)(json["mode"]);
                        // Any other mode value, including a missing one, builds the widget with
                        // separate up and down inputs.
                        if(mode == "singleButton")
                        {
                            widgetDimmerOneButton w = new widgetDimmerOneButton();
                            w.baseObject = this;
                            w.mainComponent = (EVEParameter)c;
                            
                            Console.WriteLine("OBJ : " + w.mainComponent.uid);
                            w.dimmerComponent = EVESuperBase.searchByParameterId((string)(json["dimmerComponent"]));
                            w.pulsecomponent = EVESuperBase.searchByParameterId((string)(json["pulseComponent"]));
                            // If no dimmer component is found for the ID, the widget changes the
                            // level of its own main component.
                            if(w.dimmerComponent == null) w.dimmerComponent = w.mainComponent; //default to main component if no dimmer component is set

                            w.longPressTime = Convert.ToInt32((json["longPressTime"]));
                            w.delayBetweenDimmingStepsMs = Convert.ToInt32((json["delayBetweenDimmingStepsMs"]));
                            w.stepValue = Convert.ToInt32((json["stepValue"]));

                            // This lookup uses the integer overload of searchByParameterId, while
                            // the other references are looked up by string ID.
                            w.switchComponent = (EVESwitch)searchByParameterId(Convert.ToInt32((json["switchComponent"])));

                            w.scenarioUp = EVESuperBase.searchByParameterId((string)(json["scenarioUpComponent"]));
                            w.scenarioDown = EVESuperBase.searchByParameterId((string)(json["scenarioDownComponent"]));
                            // Called only after every reference and setting above has been
                            // assigned.
                            w.configure();
                            widgets.Add(w);
                            Console.WriteLine(w.mainComponent.uid);
                        } else
                        {
                            DimmerControl.widgetFunction w = new DimmerControl.widgetFunction();
                            w.baseObject = this;
                            w.mainComponent = (EVEParameter)c;

                            Console.WriteLine("OBJ : " + w.mainComponent.uid);
                            w.downComponent = EVESuperBase.searchByParameterId((string)(json["downComponent"]));

                            w.upComponent = EVESuperBase.searchByParameterId((string)(json["upComponent"]));

                            w.dimmerComponent = EVESuperBase.searchByParameterId((string)(json["dimmerComponent"]));

                            w.component = EVESuperBase.searchByParameterId((string)(json["component"]));
                            if (w.dimmerComponent == null) w.dimmerComponent = w.mainComponent; //default to main component if no dimmer component is set

                            w.longPressTime = Convert.ToInt32((json["longPressTime"]));
                            w.delayBetweenDimmingStepsMs = Convert.ToInt32((json["delayBetweenDimmingStepsMs"]));
                            w.stepValue = Convert.ToInt32((json["stepValue"]));

                            // If the found component is not an EVESwitch, the cast throws and the
                            // handler below skips this component.
                            w.onOffComponent = (EVESwitch)searchByParameterId(Convert.ToInt32((json["onOffComponent"])));

                            w.scenarioUp = EVESuperBase.searchByParameterId((string)(json["scenarioUpComponent"]));
                            w.scenarioDown = EVESuperBase.searchByParameterId((string)(json["scenarioDownComponent"]));
                            w.configure();
                            widgets.Add(w);
                            Console.WriteLine(w.mainComponent.uid);
                        }
                    }



                }
                catch (Exception ex)
                {
                    // The message goes to the console and, together with the stack trace, to the
                    // component's debug output.
                    Console.WriteLine(ex.Message);
                    EVEdebug(ex.Message, this);
                    EVEdebug(ex.StackTrace, this);
                }
                
            }
            // Runs after the loop even if some components failed, so init is always reported as
            // finished.
            OnInitComplete();
        }
    }
}
