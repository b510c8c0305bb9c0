/*
 * Evaluates a formula string over up to four numeric inputs named a, b, c and d, and writes the
 * outcome to a result parameter. configure must run after the inputs, the result and the rec flags
 * are set. For each non-null input it either subscribes to that parameter's Change event or, when
 * the input's rec flag is true, to the Record event of every recorder widget whose recorded
 * parameter has the same parameterID. Both paths end in var_Change, which builds a fresh engine
 * from the current input values, evaluates the formula and converts the value according to the
 * result's component type. Evaluation failures and a sentinel result leave the result untouched.
 */
using System;
using System.Threading;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Globalization;
using Logic.Components.EVE;
using GarvoTix;
using CalcEngine;
using Recorder_Plugin;
using Recorder;

namespace Calculator
{
    public class widgetFunction
    {
        public EVEInfo mainComponent;
        /// <summary>
        /// Optional inputs: a null input is neither subscribed to nor defined as a variable in the
        /// formula.
        /// </summary>
        public EVEParameter varA;
        public EVEParameter varB;
        public EVEParameter varC;
        public EVEParameter varD;

        public EVEParameter result;
        /// <summary>
        /// Formula text without a leading equals sign; var_Change prefixes '=' before passing it to
        /// CalcEngine.Evaluate.
        /// </summary>
        public string function;

        /// <summary>
        /// Owning base component, used for debug output and for the plugin name in console error
        /// logging.
        /// </summary>
        public Calculator_Plugin.Calculator_Base baseObject;


        public int updateTime = -1;

        public CalcEngine.CalcEngine ce;

        /// <summary>
        /// When true, the matching input is followed through recorder Record events instead of its
        /// own Change event; configure reads these flags, so changing one afterwards does not move
        /// subscriptions that already exist.
        /// </summary>
        public bool recA = false;
        public bool recB = false;
        public bool recC = false;
        public bool recD = false;

        public void configure()
        {
            // Looked up by UID and dereferenced only when a rec flag is true for a non-null input.
            Recorder_Plugin.Recorder_Base rb = (Recorder_Plugin.Recorder_Base)PlugIn.globalComponentList.searchOriginalUID("Recorder_Base");

            // Set before any input is wired, so every update made from var_Change sees this flag.
            result.sendIfEqual = true;

            // The same pattern repeats for B, C and D, with each input using its own rec flag.
            if (varA != null)
            {
                if (!recA)
                {
                    varA.Change += new Component.ChangingHandler(var_Change);
                }
                else
                {
                    // Every matching recorder widget gets a handler, so two recorders for the same
                    // parameterID cause two recalculations per recording, and no match leaves this
                    // input unwired.
                    foreach (Recorder.widgetFunction wafunc in rb.widgets)
                    {
                        if (wafunc.componentToRecord.parameterID == varA.parameterID)
                        {
                            wafunc.Record += new Recorder.widgetFunction.RecordingHandler(Recorder_Record);
                        }
                    }
                }
            }
            if (varB != null)
            {
                if (!recB)
                {
                    varB.Change += new Component.ChangingHandler(var_Change);
                }
                else
                {
                    foreach (Recorder.widgetFunction wafunc in rb.widgets)
                    {
                        if (wafunc.componentToRecord.parameterID == varB.parameterID)
                        {
                            wafunc.Record += new Recorder.widgetFunction.RecordingHandler(Recorder_Record);
                        }
                    }
                }
            }
            if (varC != null)
            {
                if (!recC)
                {
                    varC.Change += new Component.ChangingHandler(var_Change);
                }
                else
                {
                    foreach (Recorder.widgetFunction wafunc in rb.widgets)
                    {
                        if (wafunc.componentToRecord.parameterID == varC.parameterID)
                        {
                            wafunc.Record += new Recorder.widgetFunction.RecordingHandler(Recorder_Record);
                        }
                    }
                }
            }
            if (varD != null)
            {
                if (!recD)
                {
                    varD.Change += new Component.ChangingHandler(var_Change);
                }
                else
                {
                    foreach (Recorder.widgetFunction wafunc in rb.widgets)
                    {
                        if (wafunc.componentToRecord.parameterID == varD.parameterID)
                        {
                            wafunc.Record += new Recorder.widgetFunction.RecordingHandler(Recorder_Record);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Routes recorder events into the same recalculation path as direct parameter changes.
        /// </summary>
        private void Recorder_Record(object sender, ComponentChangeEventArgs ca)
        {
            EVEParameter p = (EVEParameter)ca.comp;
            var_Change(sender, ca);
        }

        // This method calculates and sends the result
        private void var_Change(object sender, ComponentChangeEventArgs ca) 
        {
            // The evaluation output is compared to this as text; a match means the inputs are not
            // ready, and nothing is sent.
            string masterEdition = "-214748364.8";
            try
            {
                System.Globalization.CultureInfo customCulture = System.Globalization.CultureInfo.InvariantCulture;
                // Invariant culture on the calling thread makes floats format with a dot; the
                // setting stays on that thread after the method returns.
                Thread.CurrentThread.CurrentCulture = customCulture;

                // A new engine on each call means variables from earlier calls never linger, and
                // each name is added only once.
                CalcEngine.CalcEngine ce = new CalcEngine.CalcEngine();
                 
                // These zero defaults only feed the debug line; a missing or failing input is
                // simply not defined in the engine.
                float a = 0;
                float b = 0;
                float c = 0;
                float d = 0;

                if (varA != null)
                {
                    // A read failure is swallowed for each input separately, so evaluation still
                    // runs with whatever variables did load; if the formula then fails, the catch
                    // below returns without an update.
                    try
                    {
                        a = varA.getValueAsFloat();
                        if (varA != null) ce.Variables.Add("a", a);
                    }
                    catch (Exception f) { }
                }
              
                if (varB != null)
                {
                    try
                    {
                        b = varB.getValueAsFloat();
                        if (varB != null) ce.Variables.Add("b", b);
                    }
                    catch (Exception f) { }
                }
               
                if (varC != null)
                {
                    try
                    {
                        c = varC.getValueAsFloat();
                        if (varC != null) ce.Variables.Add("c", c);
                    }
                    catch (Exception f) { }
                }
               
                if (varD != null)
                {
                    try
                    {
                        d = varD.getValueAsFloat();
                        if (varD != null) ce.Variables.Add("d", d);
                    }
                    catch (Exception f) { }
                }

                Object calculatedResult;
                try
                {
                    string temp_calculatedResult = "";
                    // Example: function 'a+b' with a=2 and b=3 is evaluated as '=a+b' and yields
                    // 5.
                    calculatedResult = ce.Evaluate(("=" + function));

                     temp_calculatedResult = calculatedResult.ToString();
                    baseObject.EVEdebug("Values:" + a + " " + b + " " + c + " " + d + "  Result: " + calculatedResult, null);
                    if (temp_calculatedResult == masterEdition)
                    {
                        // It's not ready
                        return;                        
                    }
                }
                catch (Exception f)
                {
                    // Any evaluation error drops this update silently, and the result keeps its
                    // previous value.
                    return;
                }

                if (result.EVEComponentType == EVEComponentTypes.Number)
                {
                    baseObject.EVEdebug("f=" + function + "=" + calculatedResult, null);
                    result.updateValue(calculatedResult);
                }
                else if (result.EVEComponentType == EVEComponentTypes.Boolean)
                {
                    // Normalised to uppercase TRUE or FALSE: anything whose text is not 'true' in
                    // any case, including a number such as 1, becomes FALSE.
                    if (calculatedResult.ToString().ToUpper() == "TRUE") result.updateValue("TRUE");
                    else result.updateValue("FALSE");
                }
                else if (result.EVEComponentType == EVEComponentTypes.Rule)
                {
                    // Once evaluation succeeds, a Rule result always receives 'true', whatever
                    // value was computed.
                    result.updateValue("true");
                }
                else if (result.EVEComponentType == EVEComponentTypes.Text)
                {
                    result.updateValue(calculatedResult);
                }
                else
                {
                    // EVE parameters (EVEInfo, EVESwitch ...) take the result as it is.
                    result.updateValue(calculatedResult);
                }
                
            }
            catch (ValueNotReady vnr)
            {
            }
            catch (Exception e)
            {
                // Other failures, such as one thrown by updateValue, are only written to the
                // console together with the plugin name.
                Console.WriteLine("----> " + baseObject.plugin.name);
                Console.WriteLine(e.Message);
            }
      
        }

    }
}
