/*
 * Plugin component that, once all project components are ready, creates and configures one
 * xKnxLogicWidget per gateway whose protocol is "knx2". It refuses to start when any gateway uses
 * the "knx" protocol, and logs errors instead of throwing them.
 */
using Logic.Components.EVE;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;

namespace xKnxLogic_Plugin
{
    public class xKnxLogic_Base : EVESuperBase
    {
        /// <summary>
        /// Holds every configured widget.
        /// </summary>
        private List<xKnxLogicWidget> widgets = new List<xKnxLogicWidget>();
        public override void setComponentInitVar()
        {
            base.setComponentInitVar();
            name = "xKnxLogic_Base";
            company = "JALROVEX";
            originalUID = "xKnxLogic_Base";
            
        }

        /// <summary>
        /// Does nothing; gateway setup waits for startAfterComponentsReady because configure looks
        /// parameters up in the global component list.
        /// </summary>
        public override int start()
        {
            return 0;
        }

        public override void startAfterComponentsReady()
        {

            try
            {
                EVEdebug("xKnxLogic plugin Started", this);

                var list = EVE.Project.JSON_Project.Gateways.Select(p =>
(JObject)p).Where(m => m["protocol"].ToString() == "knx").ToList();

                if (list.Count > 0)
                {
                    EVEdebug("xKnxLogic plugin cant't start, knx gateway is present", this);
                    return;
                }

                var list2 = EVE.Project.JSON_Project.Gateways.Select(p =>
    (JObject)p).Where(m => m["protocol"].ToString() == "knx2").ToList();

                if (list2.Count > 0)
                {
                    // Reset so the shared parameter map holds only parameters of the gateways
                    // configured below.
                    xKnxLogicWidget._client_drivers = new Dictionary<EVEParameter, xknxDriverAdapter>();

            



                    foreach (var gw in list2)
                    {
                        xKnxLogicWidget w = new xKnxLogicWidget(this);
                        w.baseObject = this;
                        w.configure(gw);
                        widgets.Add(w);
                    }

                    
                }
                else
                {
                    EVEdebug("xKnxLogic plugin doesn't find gateways", this);
                }





            }
            catch (Exception ex)
            {
                // A gateway without "protocol" or a failing configure ends here, and the remaining
                // gateways are not configured.
                EVEdebug(ex.Message, this);
                EVEdebug(ex.StackTrace, this);
            }
        }
    }
}
