/*
 * Builds a PID controller at init. The controller reads the measured value from ActualValue and
 * the setpoint from setPointValue, and sends each output value as text to the components connected
 * to OUT1. Messages on IN1 set the setpoint and messages on IN2 set the measured value. A property
 * change on any input copies IN1's value straight to OUT1.
 */
using GarvoTix;
using System;
using System.Linq;
using System.Xml;
using PIDLibrary;

namespace Logic.Components
{
    public class Heating : GarvoTix.Component
    {
        /// <summary>
        /// These initial values are used until messages on IN1 and IN2 replace them.
        /// </summary>
        private double setPointValue = 800;
        private double ActualValue = 100;
        public override string execute(string info = null)
        {

            value = inputs[0].getValue();
            outputs[0].setValue(value);
            Console.WriteLine("Switch changed" + value.ToString());

            return "";
        }
        public override int init(PlugIn p)
        {
            originalUID = "Heating";
            name = "Heating";
            company = "RENDAVO";
            version = "1.0";
            data = "07/03/2013";
            addInput("0", "0", "", "", "IN1");
            addInput("0", "0", "", "", "IN2");
            addOutput("0", "0", "", "", "OUT1");
            // pidIN, pidDest and outputPID are handed over as callbacks, so the controller reads
            // the current fields on each call; the pid object is held only by this local variable.
            PIDLibrary.PID pid = new PIDLibrary.PID(.1, .1, .1, 1000, 0, 1000, 0, pidIN, pidDest, outputPID);
            
            pid.Enable();
            Console.WriteLine(pid.ToString());
            return base.init(p);
        }
        public double pidIN()
        {
            return ActualValue;
        }
        public double pidDest()
        {
            return setPointValue;
        }
        public void outputPID(double val)
        {
                
                outputs[0].sendMessageToConnectedComponents(val.ToString());

        }

        public override void inChanged(object sender, PropertyChangeEventArgs ca)
        {
            Connector con = (Connector)sender;
            GarvoTix.Component comp = con.component;
            Console.WriteLine("COMPONENT Heating inChanged: " + comp.uid + " " + con.name);

            execute("");
        }
        public override int start()
        {
            return 0;

        }
        /// <summary>
        /// Direct value updates are ignored; only messages and input changes affect this component.
        /// </summary>
        public override void updateValue(object newValue, GarvoTix.Component comp, bool physical, long msDelay = 0, long msStayTime = 0, bool? valueAfterStayTime = null)
        {
        }
        public override string updateInfo(string info)
        {
            return "";
        }
        public override int stop()
        {
            return 0;

        }
        public override void newMessage(string s, Connector con, long msDelay = 0)
        {
            if (con.name == "IN1")
            {
                // TryParse writes 0 to the field when s does not parse, so a malformed message
                // sets the setpoint to 0.
                double.TryParse(s, out setPointValue);
            }
            if (con.name == "IN2")
            {
                double.TryParse(s, out ActualValue);
            }
        }
        public override void specific(System.Xml.XmlDocument xmlLogic, System.Xml.XmlNode comp1)
        {
            var attribute = xmlLogic.CreateAttribute("info");
            attribute.Value = value.ToString();
            comp1.Attributes.Append(attribute);
            base.specific(xmlLogic, comp1);
        }
    }
}
