/*
 * Implements a configurable logic gate over up to four EVE parameters plus any number of extra
 * parameters listed in a JSON string. After the public fields are set, configure subscribes
 * input_Change to each input's Change, toON or toOFF event according to its edge text, and to the
 * Change event of each extra input. On each qualifying event, input_Change rereads all inputs and
 * applies per-input inversion. It then writes the count of active inputs to inputcounter and
 * applies the named operation: AND, OR and XOR drive the outputs through setOutput, while SUM and
 * AVERAGE write numbers taken from the extra inputs alone.
 */
using Logic_Plugin;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using Newtonsoft.Json;
using System.Dynamic;
using System.Web.UI.WebControls;
using Microsoft.CSharp.RuntimeBinder;

namespace Logic
{
    public class widgetFunction
    {
        /// <summary>
        /// Used only by configure, to look up extra inputs by numeric parameter id.
        /// </summary>
        public Logic_Base baseObject;
        /// <summary>
        /// Sets which transition of an input triggers evaluation: UpDown subscribes to Change, Up
        /// to toON, Down to toOFF.
        /// </summary>
        public enum edgeType
        {
            UpDown, Up, Down
        }


        public Components.EVE.EVEInfo mainComponent;

        public Components.EVE.EVEParameter input1 = null;
        public Components.EVE.EVEParameter input2 = null;
        public Components.EVE.EVEParameter input3 = null;
        public Components.EVE.EVEParameter input4 = null;
        public Components.EVE.EVEParameter output1 = null;
        public Components.EVE.EVEParameter output2 = null;
        public Components.EVE.EVEParameter output3 = null;
        public Components.EVE.EVEParameter output4 = null;





        public widgetFunction.edgeType edgeInput1 = widgetFunction.edgeType.UpDown;
        public widgetFunction.edgeType edgeInput2 = widgetFunction.edgeType.UpDown;
        public widgetFunction.edgeType edgeInput3 = widgetFunction.edgeType.UpDown;
        public widgetFunction.edgeType edgeInput4 = widgetFunction.edgeType.UpDown;



        /// <summary>
        /// When set, this receives the number of active inputs after each evaluation, whatever the
        /// operation.
        /// </summary>
        public  Components.EVE.EVEInfo inputcounter = null;

        

        /// <summary>
        /// Edge texts read by configure; any text other than the six recognised ones, including the
        /// empty default, leaves the matching edgeInput at UpDown.
        /// </summary>
        public string edge1 = "";
        public string edge2 = "";
        public string edge3 = "";
        public string edge4 = "";
        
        /// <summary>
        /// Inversion flips an input before it is counted and combined; extra inputs are never
        /// inverted.
        /// </summary>
        public bool invertInput1 = false;
        public bool invertInput2 = false;
        public bool invertInput3 = false;
        public bool invertInput4 = false;

        /// <summary>
        /// Output inversion is applied only in setOutput, so it affects AND, OR and XOR but not the
        /// numbers written by SUM and AVERAGE.
        /// </summary>
        public bool invertOutput1 = false;
        public bool invertOutput2 = false;
        public bool invertOutput3 = false;
        public bool invertOutput4 = false;

        /// <summary>
        /// Compared exactly and case-sensitively against AND, OR, XOR, SUM and AVERAGE; any other
        /// text only updates inputcounter.
        /// </summary>
        public string operation ="";

        /// <summary>
        /// A JSON array of objects whose UId field holds a parameter id as text, for example
        /// [{"UId":"12"}]; configure reads it once.
        /// </summary>
        public string moreinputs ="";

        /// <summary>
        /// Call this after all fields are filled; each call adds another subscription to every
        /// input, so calling it twice makes each event run input_Change twice.
        /// </summary>
        public void configure()
        {

            // This flag is set on each present output before any handler is attached.
            if (output1 != null) output1.sendIfEqual = true;
            if (output2 != null) output2.sendIfEqual = true;
            if (output3 != null) output3.sendIfEqual = true;
            if (output4 != null) output4.sendIfEqual = true;


            // The three checks exclude one another, so at most one changes edgeInput1; for example
            // "Rising" gives Up and "Sideways" keeps UpDown.
            if (edge1 == "Up/Down" || edge1 =="Rising/Falling") edgeInput1 = widgetFunction.edgeType.UpDown;
            if (edge1 == "Up" || edge1 == "Rising") edgeInput1 = widgetFunction.edgeType.Up;
            if (edge1 == "Down" || edge1 == "Falling") edgeInput1 = widgetFunction.edgeType.Down;
            

            if (edge2 == "Up/Down" || edge2 == "Rising/Falling") edgeInput2 =widgetFunction.edgeType.UpDown;
            if (edge2 == "Up" || edge2 == "Rising") edgeInput2 = widgetFunction.edgeType.Up;
            if (edge2 == "Down" || edge2 == "Falling") edgeInput2 = widgetFunction.edgeType.Down;

     
            if (edge3 == "Up/Down" || edge3 == "Rising/Falling") edgeInput3 = widgetFunction.edgeType.UpDown;
            if (edge3 == "Up" || edge3 == "Rising") edgeInput3 = widgetFunction.edgeType.Up;
            if (edge3 == "Down" || edge3 == "Falling") edgeInput3 = widgetFunction.edgeType.Down;

            if (edge4 == "Up/Down" || edge4 == "Rising/Falling") edgeInput4 = widgetFunction.edgeType.UpDown;
            if (edge4 == "Up" || edge4 == "Rising") edgeInput4 = widgetFunction.edgeType.Up;
            if (edge4 == "Down" || edge4 == "Falling") edgeInput4 = widgetFunction.edgeType.Down;
          


            // Each input subscribes to exactly one of its three events, chosen by its edge type,
            // so an Up input runs evaluation only on its toON event.
            if (input1 != null || input2 != null || input3 != null || input4 != null)
            {
                if (input1 != null) {
                    if (edgeInput1 == widgetFunction.edgeType.UpDown) input1.Change += new GarvoTix.Component.ChangingHandler(input_Change);
                    if (edgeInput1 == widgetFunction.edgeType.Up) input1.toON += new GarvoTix.Component.ChangingHandler(input_Change);
                    if (edgeInput1 == widgetFunction.edgeType.Down) input1.toOFF += new GarvoTix.Component.ChangingHandler(input_Change);
                }
                if (input2 != null) {
                    if (edgeInput2 == widgetFunction.edgeType.UpDown) input2.Change += new GarvoTix.Component.ChangingHandler(input_Change);
                    if (edgeInput2 == widgetFunction.edgeType.Up) input2.toON += new GarvoTix.Component.ChangingHandler(input_Change);
                    if (edgeInput2 == widgetFunction.edgeType.Down) input2.toOFF += new GarvoTix.Component.ChangingHandler(input_Change);
                }
                if (input3 != null) {
                    if (edgeInput3 == widgetFunction.edgeType.UpDown) input3.Change += new GarvoTix.Component.ChangingHandler(input_Change);
                    if (edgeInput3 == widgetFunction.edgeType.Up) input3.toON += new GarvoTix.Component.ChangingHandler(input_Change);
                    if (edgeInput3 == widgetFunction.edgeType.Down) input3.toOFF += new GarvoTix.Component.ChangingHandler(input_Change);
                }
                if (input4 != null) {
                    if (edgeInput4 == widgetFunction.edgeType.UpDown) input4.Change += new GarvoTix.Component.ChangingHandler(input_Change);
                    if (edgeInput4 == widgetFunction.edgeType.Up) input4.toON += new GarvoTix.Component.ChangingHandler(input_Change);
                    if (edgeInput4 == widgetFunction.edgeType.Down) input4.toOFF += new GarvoTix.Component.ChangingHandler(input_Change);
                }
            }


            // Extra inputs always subscribe to Change, whatever the edge settings say.
            if ( moreinputs != "" && moreinputs != null)
            {
                // Malformed JSON throws from here, and a non-numeric id throws from
                // Convert.ToInt32, both out of configure; ids with no matching parameter are
                // skipped.
                dynamic Filters = JsonConvert.DeserializeObject(moreinputs);
                if (Filters != null)
                {
                    
                    foreach (dynamic data in Filters)
                    {
                
                        String id = (String)data["UId"];
                        Components.EVE.EVEParameter data1 = baseObject.searchByParameterId(Convert.ToInt32(id));

                        if (data1 != null)
                        {
                            // Kept in EVEMoreInputs so every evaluation can read the extra inputs
                            // again.
                            EVEMoreInputs.Add(data1);
                            data1.Change += new GarvoTix.Component.ChangingHandler(input_Change);
                        }
                    }
                }

            }
        }

        /// <summary>
        /// Recomputes from the current values of all inputs, so the result does not depend on which
        /// input raised the event.
        /// </summary>
        void input_Change(object sender, GarvoTix.ComponentChangeEventArgs ca)
        {
            Components.EVE.EVEParameter s = (Components.EVE.EVEParameter)sender;
            // Events whose message change type is ON or OFF return at once; only other change
            // types reach the evaluation below.
            if (ca._msg.changeType == GarvoTix.Component.eChangeType.ON) return;
            if (ca._msg.changeType == GarvoTix.Component.eChangeType.OFF) return;


            try
            {
                int inputs_activated = 0;
                Boolean input_1activated = false;
                Boolean input_2activated = false;
                Boolean input_3activated = false;
                Boolean input_4activated = false;

                // Each input is read in its own try, so an input that throws counts as inactive
                // without stopping the others; for example input1 true with invertInput1 set gives
                // false and is not counted.
                try
                {

                    if (input1 != null)
                    {

                        input_1activated = invertInput1 ? !input1.getValueAsBoolean() : input1.getValueAsBoolean();
                        if (input_1activated) inputs_activated++;
                    }

                }
                catch
                {
                }
                try
                {

                    if (input2 != null)
                    {
                        input_2activated = invertInput2 ? !input2.getValueAsBoolean() : input2.getValueAsBoolean();
                        if (input_2activated) inputs_activated++;
                    }
                }
                catch
                {
                }

                try
                {

                    if (input3 != null)
                    {
                        input_3activated = invertInput3 ? !input3.getValueAsBoolean() : input3.getValueAsBoolean();
                        if (input_3activated)
                        {
                            inputs_activated++;
                        }
                    }
                }
                catch
                {
                }
                try
                {

                    if (input4 != null)
                    {
                        input_4activated = invertInput4 ? !input4.getValueAsBoolean() : input4.getValueAsBoolean();
                        if (input_4activated)
                        {
                            inputs_activated++;
                        }
                    }
                }
                catch
                {

                }
                // Extra inputs count when true, with no inversion; one that is not ready is
                // skipped, while any other exception goes to the outer catch and stops evaluation.
                foreach (Components.EVE.EVEParameter input in EVEMoreInputs)
                {
                    try
                    {
                        if (input.getValueAsBoolean())
                        {
                            inputs_activated++;
                        }
                    }
                    catch (GarvoTix.ValueNotReady)
                    {

                    }

                }

                // The count is written before the operation runs, so it updates even if the
                // operation later fails.
                if (inputcounter != null)
                {
                    inputcounter.updateValue(inputs_activated);
                }


      

            // Starts true and ANDs only the present inputs, so with no inputs and no extra inputs
            // the outputs switch on; an extra input that is not ready does not pull the result to
            // false.
            if (operation == "AND")
            {
                try { 

                    Boolean output = true;

                    if (input1 != null) output = output && input_1activated;
                    if (input2 != null) output = output && input_2activated;
                    if (input3 != null) output = output && input_3activated;
                    if (input4 != null) output = output && input_4activated;
               
                    foreach (Components.EVE.EVEParameter input in EVEMoreInputs)
                    {
                            try
                            {
                                if (input.getValueAsBoolean() == false) output = false;
                            }
                            catch (GarvoTix.ValueNotReady)
                            {
                                
                            }
                            
                    }
                        setOutput(output);
                }
                catch (Exception ex)
                {
                        Console.WriteLine("Logic error "+ex);
                        
                }

            }
            // Starts false and ORs the present inputs and extra inputs; with nothing present the
            // outputs switch off.
            if (operation == "OR")
            {
                try { 

                    Boolean output = false;

                    if (input1 != null)
                        output = output || input_1activated;
                    if (input2 != null)
                        output = output || input_2activated;
                    if (input3 != null)
                        output = output || input_3activated;
                    if (input4 != null)
                        output = output || input_4activated;
                  
                    foreach (Components.EVE.EVEParameter input in EVEMoreInputs)
                    {
                        try
                        {
                            if (input.getValueAsBoolean() == true) output = true;
                        }
                        catch (GarvoTix.ValueNotReady)
                        {

                        }
                    }
                    setOutput(output);
                }
                catch (Exception ex)
                {
                        Console.WriteLine("Logic error " + ex);
                    }
            }

            if (operation == "XOR")
            {





                    // Only input1 to input4 decide the count checked below; extra inputs join the
                    // XOR only when at least two of these are present.
                    List<Boolean> Values = new List<bool>();
           

                    if (input1 != null)
                    {
                        Values.Add(input_1activated);
                    }
                    if (input2 != null)
                    {
                        Values.Add(input_2activated);
                    }
                    if (input3 != null)
                    {
                        Values.Add(input_3activated);
                    }
                    if (input4 != null)
                    {
                        Values.Add(input_4activated);
                    }
 

                


                // Folds left with exclusive or, so the result is true when an odd number of values
                // are true; for example true, true, false gives false, and one extra input that is
                // true then makes it true.
                if (Values.Count > 1)
                {
                   
                        Boolean output = Values[0];
                    Values.RemoveAt(0);

                    foreach (Boolean value in Values)
                    {
                        output = output ^ value;
                    }

                        foreach (Components.EVE.EVEParameter input in EVEMoreInputs)
                        {
                            try
                            {
                                output = output ^ input.getValueAsBoolean();
                            }
                            catch (GarvoTix.ValueNotReady)
                            {

                            }
                        }
                        setOutput(output);
                }
                else
                {
                    // Fewer than two present inputs force the outputs off, whatever the extra
                    // inputs hold.
                    setOutput(false);
                }
                       
                }
          

            // Adds only the extra inputs and writes the same total to every present output without
            // inversion; if none is ready, the total written is 0.
            if (operation == "SUM")
            {
                double suma = 0; ;
                    foreach (Components.EVE.EVEParameter input in EVEMoreInputs)
                    {
                        try
                        {
                            suma = suma + input.getValueAsDouble();
                        }
                        catch (GarvoTix.ValueNotReady)
                        {

                        }
                    }
                    if (output1 != null)
                {
                    output1.updateValue(suma);
                }
                if (output2 != null)
                {
                    output2.updateValue(suma);
                }
                if (output3 != null)
                {
                    output3.updateValue(suma);
                }
                if (output4 != null)
                {
                    output4.updateValue(suma);
                }
                  
                }
            if (operation == "AVERAGE")
            {
                    double suma = 0; ;
                    double counter = 0; ;
                    // Values are parsed from text with the invariant culture, so a dot is the
                    // decimal separator; any value that fails for any reason is left out of both
                    // the sum and the count.
                    foreach (Components.EVE.EVEParameter input in EVEMoreInputs)
                    {
                        try
                        {

                            String smt = input.getValueAsString();
                            suma = suma + double.Parse(smt, CultureInfo.InvariantCulture);

                            counter++;
                        }
                        catch (Exception)
                        {

                        }
                    }
                    // For example the texts "2", "4" and "x" give a sum of 6 and a count of 2, so
                    // output1 and output4 get 3, output2 gets 6 and output3 gets 2; with a count
                    // of 0 no output is written.
                    if (counter != 0)
                    {
                        double average = suma / counter;

                        if (output1 != null)
                        {
                            output1.updateValue(average);
                        }
                        if (output2 != null)
                        {
                            output2.updateValue(suma);
                        }
                        if (output3 != null)
                        {
                            output3.updateValue(counter);
                        }
                        if (output4 != null)
                        {
                            output4.updateValue(average);
                        }

                    }
                }

            }
            catch (GarvoTix.ValueNotReady e)
            {
                // A ValueNotReady that escapes the blocks above propagates to whatever raised the
                // event; every other exception is only logged.
                throw(e);
            }
            catch (Exception e)
            {
                Console.WriteLine("Logic error "+e);
                Console.WriteLine(e.StackTrace);
            }
        }
        /// <summary>
        /// Maps the logical result to ON or OFF on each present output, swapping the two calls
        /// where that output's invert flag is set; for example true with invertOutput2 sends OFF to
        /// output2.
        /// </summary>
        private void setOutput(Boolean state)
        {
            if (state == true)
            {
                if (output1 != null)
                {

                    if (invertOutput1) output1.OFF();
                    else output1.ON();
                }
                if (output2 != null)
                {

                    if (invertOutput2) output2.OFF();
                    else output2.ON();
                }
                if (output3 != null)
                {
                    if (invertOutput3) output3.OFF();
                    else output3.ON();
                }
                if (output4 != null)
                {
                    if (invertOutput4) output4.OFF();
                    else output4.ON();
                }
            }
            else
            {
                if (output1 != null)
                {
                    if (invertOutput1) output1.ON();
                    else output1.OFF();
                }
                if (output2 != null)
                {
                    if (invertOutput2) output2.ON();
                    else output2.OFF();
                }
                if (output3 != null)
                {
                    if (invertOutput3) output3.ON();
                    else output3.OFF();
                }
                if (output4 != null)
                {
                    if (invertOutput4) output4.ON();
                    else output4.OFF();
                }
            }
        }
        /// <summary>
        /// Filled by configure and read by every evaluation; it only grows, so entries stay for the
        /// life of the object.
        /// </summary>
        private List<Components.EVE.EVEParameter> EVEMoreInputs = new List<Components.EVE.EVEParameter>();

    }
}
