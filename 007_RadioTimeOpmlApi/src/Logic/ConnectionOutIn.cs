/*
 * Data holder that pairs an output component and connector with an input component and connector,
 * all identified by strings.
 */
using System;
using Newtonsoft.Json;

namespace Logic
{
    public class ConnectionOutIn
    { 
    public String outComponent;
    public String outConnector;
    public String inComponent;
		public String inConnector;



        public ConnectionOutIn()
        {
        }
        /// <summary>
        /// The parameterless constructor leaves all four fields null.
        /// </summary>
        public ConnectionOutIn(String outComponentUID, String outConnectorUID, String inComponentUID, String inConnectorUID)
        {
            this.outComponent = outComponentUID;
            this.outConnector = outConnectorUID;
            this.inComponent = inComponentUID;
            this.inConnector = inConnectorUID;
        }
    }

}
