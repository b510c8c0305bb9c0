/*
 * Evaluates one if/then/else rule over EVE parameters. When a watched parameter changes, it checks
 * an optional AND gate, tests up to two comparison conditions, and writes a value to the THEN or
 * ELSE target. configure must run after the public fields are filled, because it attaches
 * ifComponent_Change to the Change events of whichever parameters are set. The handler calls
 * checkCondition once per IF, and both results must be true for THEN. An evaluation failure
 * surfaces as an exception that the handler catches, so nothing is written and the message goes to
 * the console.
 */
using GarvoTix;
using Logic.Components.EVE;
using System;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Diagnostics;
using System.Net.Http;
using System.Net.Http.Headers;
using Renci.SshNet;
using System.Net.NetworkInformation;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using IfThen_Plugin;

namespace IfThen
{
    /// <summary>
    /// One instance holds one rule; the caller fills the public fields and then calls configure.
    /// </summary>
    public class widgetFunction
    {
        /// <summary>
        /// Only its parameterID and parameterName are read, for the debug header of each run.
        /// </summary>
        public EVEInfo mainComponent;
        public EVEParameter source;
        /// <summary>
        /// Used here only for EVEdebug logging.
        /// </summary>
        public IfThen_Base baseObject;

        //If then
        public EVEParameter ifComponent;
        public EVEParameter ifComponent1;
        public EVEParameter thenComponent;
        public EVEParameter triggerComponent;
        public EVEParameter andComponent;
        /// <summary>
        /// Text the AND component must match: "ON", "TRUE" or "1" (any case) for switches and
        /// buttons, a number for other types, or "undefined" to skip the numeric check.
        /// </summary>
        public string andComponentValue;
        public EVEParameter enableComponent;
        public EVEParameter elseComponent;
        /// <summary>
        /// Source copied into thenComponent when setThenValue is empty, null or "undefined"; its
        /// changes also re-run the rule so the target follows it.
        /// </summary>
        public EVEParameter thenComponentValue;
        public EVEParameter elseComponentValue = null;
        /// <summary>
        /// When set, its numeric value replaces checkValue as the right operand of the first
        /// condition.
        /// </summary>
        public EVEParameter checkComponentValue = null;
        public EVEParameter checkComponentValue1 = null;
        public string checkValue;
        public string checkValue1;
        public double checkValueDouble;
        public double checkValueDouble1;
        /// <summary>
        /// Expected to be "lower", "equal" or "greater"; any other text leaves the condition false.
        /// </summary>
        public string condition;
        public string condition1;
        /// <summary>
        /// Literal written to thenComponent; it takes precedence over thenComponentValue.
        /// </summary>
        public string setThenValue;
        /// <summary>
        /// Exactly "true" makes the condition unevaluable while the left component has no
        /// previousValue, so the first value received causes no action.
        /// </summary>
        public string ignoreStartupValue;
        public string ignoreStartupValue1;
        public string setElseValue;

        public string linkedComponents = "";

        /// <summary>
        /// Attaches the handler to every configured parameter. Each call adds another subscription,
        /// so calling it twice runs the handler twice per change.
        /// </summary>
        public void configure()
        {

            //for triggering with and / or gates
            if (andComponent != null)
            {
                andComponent.Change += ifComponent_Change;
            }
            // With a trigger set, the IF components are not subscribed. Their changes alone never
            // run the rule; only trigger, AND gate and value-source changes do.
            if (triggerComponent != null)
            {
                triggerComponent.Change += ifComponent_Change;
            }
            else
            {
                if (ifComponent != null)
                {
                    ifComponent.sendIfEqual = true;
                    ifComponent.Change += ifComponent_Change;
                }
                if (ifComponent1 != null)
                {
                    ifComponent1.sendIfEqual = true;
                    ifComponent1.Change += ifComponent_Change;
                }
            }
            if (thenComponent != null)
                thenComponent.sendIfEqual = true;
            if (elseComponent != null)
            {
                elseComponent.sendIfEqual = true;
            }

            //Send change event if a source parameter changes
            if (thenComponentValue != null)
            {
                thenComponentValue.Change += ifComponent_Change;
            }
            if (elseComponentValue != null)
            {
                elseComponentValue.Change += ifComponent_Change;
                elseComponent.sendIfEqual = true;
            }

            if (checkComponentValue != null)
            {
                checkComponentValue.Change += ifComponent_Change;
            }
            if (checkComponentValue1 != null)
            {
                checkComponentValue1.Change += ifComponent_Change;
            }
        }
        /// <summary>
        /// Runs the whole rule on any subscribed change: AND gate first, then both conditions, then
        /// the THEN or ELSE write.
        /// </summary>
        private void ifComponent_Change(object sender, ComponentChangeEventArgs ca)
        {
            var eveLatestSensorData = (EVEParameter)sender;


            try
            {
                EVEParameter eveLatestData = (EVEParameter)sender;
                baseObject.EVEdebug("IF : " + mainComponent.parameterID + "  " + mainComponent.parameterName, null);

                //with AND gate
                if (andComponent != null)
                {
                    bool stop = false;
                    // The AND gate must match before anything else happens; a mismatch returns
                    // without writing either branch.
                    switch (andComponent.EVEComponentType)
                    {
                        case EVEComponentTypes.EVESwitch:
                        case EVEComponentTypes.Button:
                            bool valueIsON = andComponent.getValueAsBoolean();

                            bool ON = false;
                            // Case-insensitive match. For example, "on" expects the switch to be
                            // true, while "off" or "0" expects false.
                            if (andComponentValue.ToUpper() == "ON" || andComponentValue.ToUpper() == "TRUE" || andComponentValue.ToUpper() == "1")
                            {
                                ON = true;
                            }
                            if (ON != valueIsON)
                            {
                                stop = true;
                            }
                            break;
                        default:
                            double doubleValue = -10000000000;
                            if (andComponentValue != "undefined")
                            {
                                // TryParse sets doubleValue to 0 when parsing fails, so
                                // unparseable text is compared against 0. With "5", an AND value
                                // of 5.0 passes and 4.0 stops.
                                double.TryParse(andComponentValue,out doubleValue);
                                if (andComponent.getValueAsDouble() != doubleValue)
                                {
                                    stop = true;
                                }
                            }
                            break;
                    }
                    if (stop) return;

                    // When the AND component itself fired and a trigger is configured, the rule
                    // continues only if the AND component is the trigger; otherwise its change
                    // only re-checks the gate.
                    if (eveLatestSensorData == andComponent)
                    {
                        if (triggerComponent != null)
                        {
                            if (andComponent.parameterID != triggerComponent.parameterID) return;
                        }

                    }


                }

                //compare to value
                //1. IF is set
                bool ifResult = checkCondition(ifComponent, condition, checkValue, checkComponentValue, ignoreStartupValue);
                //2. IF is set
                bool if1Result = checkCondition(ifComponent1, condition1, checkValue1, checkComponentValue1, ignoreStartupValue1);

                string debug = "";
                if (ifResult && if1Result)
                {
                    baseObject.EVEdebug("THEN : ", null);
                    if (thenComponent != null)
                    {
                        try
                        {
                            debug += "SET " + thenComponent.debugStringValue() + " to ";
                        }
                        catch (Exception exd)
                        {

                        }
                        // A literal value wins. An empty, null or "undefined" setThenValue falls
                        // through to copying from thenComponentValue.
                        if (setThenValue != "" && setThenValue != "undefined" && setThenValue != null)
                        {
                            if (thenComponent.EVEComponentType == EVEComponentTypes.EVESwitch
                                || thenComponent.EVEComponentType == EVEComponentTypes.Led
                                )
                            {
                                // Switches and LEDs get normalised text: "on", "true" or "1"
                                // becomes "TRUE", and anything else, such as "yes", becomes
                                // "FALSE".
                                if (setThenValue.ToUpper() == "ON" || setThenValue.ToUpper() == "TRUE" || setThenValue.ToUpper() == "1")
                                {
                                    debug += "TRUE ";
                                    thenComponent.updateValue("TRUE");
                                }
                                else
                                {
                                    debug += "FALSE ";
                                    thenComponent.updateValue("FALSE");
                                }
                            }
                            else

                            {
                                debug += setThenValue + " ";
                                thenComponent.updateValue(setThenValue);
                            }
                        }
                        else
                        {
                            // Copy branch: switches and LEDs receive a boolean, other types
                            // receive the source's string value.
                            debug += thenComponentValue.parameterID + " ";
                            if (thenComponent.EVEComponentType == EVEComponentTypes.EVESwitch
                                || thenComponent.EVEComponentType == EVEComponentTypes.Led
                                )
                            {

                                bool switchValue = thenComponentValue.getValueAsBoolean();
                                debug += switchValue + " ";
                                thenComponent.updateValue(switchValue);
                            }
                            else
                            {
                                String val = thenComponentValue.getValueAsString();
                                debug += val + " ";
                                thenComponent.updateValue(val);

                            }
                        }
                    }
                    baseObject.EVEdebug("    " + debug, null);
                    baseObject.EVEdebug("ENDIF", null);
                }
                else
                {
                    baseObject.EVEdebug("ELSE : ", null);
                    if (elseComponent != null)
                    {
                        string eval = "";
                        try
                        {
                            eval = elseComponent.getValueAsString();
                        }
                        catch
                        {

                        }
                        debug += "SET " + elseComponent.debugStringValue() + " to ";

                        //Set a value via widgetcomponent changes
                        if (setElseValue != "" && setElseValue != "undefined")
                        {
                            if (elseComponent.EVEComponentType == EVEComponentTypes.EVESwitch)
                            {
                                if (setElseValue.ToUpper() == "ON" || setElseValue.ToUpper() == "TRUE" || setElseValue.ToUpper() == "1")
                                {
                                    debug += "TRUE";
                                    elseComponent.updateValue("TRUE");
                                }
                                else
                                {
                                    debug += "FALSE";
                                    elseComponent.updateValue("FALSE");
                                }
                            }
                            else
                            {
                                debug += setElseValue + " ";
                                elseComponent.updateValue(setElseValue);
                            }
                            baseObject.EVEdebug("    " + debug, null);
                            baseObject.EVEdebug("ENDIF", null);


                        }
                        else
                        {
                            debug += elseComponentValue.debugStringValue() + " ";

                            // Switch targets receive the source's string value unchanged rather
                            // than a boolean.
                            if (elseComponent.EVEComponentType == EVEComponentTypes.EVESwitch)
                            {
                                if (elseComponentValue != null)
                                {
                                    string switchValue = elseComponentValue.getValueAsString();
                                    debug += switchValue + " ";
                                    elseComponent.updateValue(switchValue);
                                }
                            }

                            else
                            {
                                String val = elseComponentValue.getValueAsString();
                                debug += val + " ";
                                elseComponent.updateValue(val);

                            }
                        }



                    }
                }

            }
            catch (Exception e)
            {
                // The "Can't evaluate" exception from checkCondition lands here, ending the run
                // with no write and only a console message.
                Console.WriteLine("Error " + e.Message);
            }



        }

        /// <summary>
        /// Compares the left component's value, read as a double, against a right operand built
        /// from text or from a component. Every failure is rethrown as "Can't evaluate", which the
        /// caller treats as "do nothing".
        /// </summary>
        private bool checkCondition(EVEParameter leftIfComponent,string condition, string rightIfOperandText, EVEParameter rightIfOperandComponent, string skipStartupValue)
        {
            try
            {
                String debug = "  ";
                if (leftIfComponent != null)
                {
                    // A condition is only evaluated when the left component's last change was a
                    // value from the EVE server (write, physical or read) or a forced send. Any
                    // other change type throws here, and the handler's outer catch then ends the
                    // run with neither THEN nor ELSE applied.
                    if (!(leftIfComponent.lastChangeMessage.changeType == GarvoTix.Component.eChangeType.write
                        || leftIfComponent.lastChangeMessage.changeType == GarvoTix.Component.eChangeType.physical
                        || leftIfComponent.lastChangeMessage.changeType == GarvoTix.Component.eChangeType.read
                        || leftIfComponent.lastChangeMessage.changeType == GarvoTix.Component.eChangeType.ForceSendWidgetcomponentChange))
                    {
                        throw new Exception("Can't evaluate");
                    }
                    // Only the exact lowercase string "true" enables the startup skip.
                    if (skipStartupValue == "true")
                    {
                        if (leftIfComponent.previousValue == null) throw new Exception("Can't evaluate");
                    }
                    // Comparison is always numeric, so switch states must convert to numbers
                    // through getValueAsDouble.
                    double leftOperand = leftIfComponent.getValueAsDouble();

                    string myString = "";
                    if (condition == "lower")
                    {
                        myString += " < ";
                    }
                    if (condition == "equal")
                    {
                        myString += " == ";
                    }
                    if (condition == "greater")
                    {
                        myString += " > ";
                    }

                    var result = false;
                    double checkValue = 0;
                    // Right operand: the parsed number, or 0 if parsing fails. "ON", "TRUE" or "1"
                    // forces 1. A null text throws at ToUpper and is rewrapped as "Can't
                    // evaluate", even when a component operand is set.
                    double.TryParse(rightIfOperandText, out checkValue);
                    if (rightIfOperandText.ToUpper() == "ON" || rightIfOperandText.ToUpper() == "TRUE" || rightIfOperandText.ToUpper() == "1")
                    {
                        checkValue = 1;
                    }

                    // A component operand overrides the text. For example, with "greater", text
                    // "20" and a left value of 21.5, the result is true; if the component reads
                    // 25, the result becomes false.
                    if (rightIfOperandComponent != null)
                    {
                        checkValue = rightIfOperandComponent.getValueAsDouble();
                    }
                    debug += myString + checkValue;
                    if (condition == "lower")
                    {
                        if (leftOperand < checkValue)
                        {
                            result = true;
                        }
                    }
                    if (condition == "equal")
                    {
                        // Exact double equality; it works for whole-number values such as switch
                        // states 0 and 1.
                        if (leftOperand == checkValue)
                        {
                            result = true;
                        }
                    }
                    if (condition == "greater")
                    {
                        if (leftOperand > checkValue)
                        {
                            result = true;
                        }
                    }

                    baseObject.EVEdebug("    Condition: " + leftIfComponent.parameterID + "= " + leftOperand + " " + condition + " " + checkValueDouble + " == " + result.ToString(), null);

                    return result;
                }

                // No left component means there is no constraint, so the condition holds.
                return true;
            }
            catch (Exception ed)
            {
                // Rewraps every inner failure, including failed value reads, so callers see a
                // single exception message.
                throw new Exception("Can't evaluate");
            }
        }
    }
}
