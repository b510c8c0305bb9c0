using System;
using System.Collections.Generic;
using System.Xml;

namespace GarvoTix
{
    /// <summary>
    /// An input or output of a component in the logic network. An output copies the value it
    /// gets to the inputs connected to it and raises Change, to which the components of those
    /// inputs are subscribed (Component.setOutToInUID).
    /// </summary>
    public class Connector
    {
        public delegate void ChangeHandler(object sender, PropertyChangeEventArgs ca);

        public string uid = "";
        public string name = "";
        public string title = "";
        public string type = "";
        public string xPos = "0";
        public string yPos = "0";
        /// <summary>
        /// True for an input, false for an output
        /// </summary>
        public bool input;
        /// <summary>
        /// The component that owns the connector
        /// </summary>
        public Component component;
        /// <summary>
        /// For an input: the output it is connected to
        /// </summary>
        public Connector connectionToOut;
        /// <summary>
        /// For an output: the inputs connected to it
        /// </summary>
        public List<Connector> connectionToIn = new List<Connector>();

        public event ChangeHandler Change;

        object value = null;

        public Connector(string type)
        {
            this.type = type;
            uid = Guid.NewGuid().ToString();
        }

        /// <summary>
        /// Store the value, copy it to the connected inputs and raise Change
        /// </summary>
        public void setValue(object v)
        {
            value = v;
            foreach (Connector c in connectionToIn.ToArray())
            {
                c.value = v;
            }
            ChangeHandler h = Change;
            if (h != null) h(this, new PropertyChangeEventArgs(v == null ? null : v.ToString()));
        }

        public object getValue()
        {
            return value;
        }

        /// <summary>
        /// Send a message to the components of the connected inputs
        /// </summary>
        public void sendMessage(string msg)
        {
            sendMessageToConnectedComponents(msg);
        }

        /// <summary>
        /// Send a message to the components of the connected inputs (newMessage)
        /// </summary>
        public void sendMessageToConnectedComponents(string msg)
        {
            foreach (Connector c in connectionToIn.ToArray())
            {
                if (c.component != null) c.component.newMessage(msg, c);
            }
        }

        /// <summary>
        /// Remove all the handlers of Change
        /// </summary>
        public void removeEventsHandlers()
        {
            Change = null;
        }

        /// <summary>
        /// Write the connector as the attributes the logic loader reads (X, Y, NAME, UID)
        /// </summary>
        public void AddToXML(XmlDocument xmlLogic, XmlNode node)
        {
            addAttribute(xmlLogic, node, "X", xPos);
            addAttribute(xmlLogic, node, "Y", yPos);
            addAttribute(xmlLogic, node, "NAME", name);
            addAttribute(xmlLogic, node, "UID", uid);
            addAttribute(xmlLogic, node, "TYPE", type);
        }

        void addAttribute(XmlDocument xmlLogic, XmlNode node, string name, string value)
        {
            XmlAttribute a = xmlLogic.CreateAttribute(name);
            a.Value = value ?? "";
            node.Attributes.Append(a);
        }
    }
}
