/*
 * Exposes the RoomBooking plugin to the host. Setup creates one RoomBooking_Base with a
 * RoomBookingOnOff switch sub-component and registers it. It returns the component list and loads
 * version, icon and script paths from the plugin's JSON properties.
 */
using System;

namespace RoomBooking_Plugin
{
    public class RoomBooking_Plugin:GarvoTix.PlugIn
    {

        public override GarvoTix.Component newComponent(string componentClass, string componentUID = "", string componentName = "", string par="")
        {
            GarvoTix.Component c = null;

            if (componentUID == null || componentUID == "")
                componentUID = Guid.NewGuid().ToString();

            // ToUpperInvariant makes the match independent of the current culture, so
            // "roombooking_base" maps to the same key in any locale.
            componentClass = componentClass.ToUpperInvariant();
            switch (componentClass)
            {
                case "ROOMBOOKING_BASE":
                    c = new RoomBooking_Base();
                    break;
           }
            // Unknown class names return null and skip initialisation, so the caller has to check
            // for null.
            if (c != null)
            {
                c.init(this);
                c.parameters = par;
                c.plugin = this;
                c.name = componentName;
                c.uid = componentUID;
                c.cclass = componentClass;
            }


            return c;
        }

        public override string Setup( out GarvoTix.ComponentList comp)
        {
            UID = "RoomBooking Plugin";
            this.name = "RoomBooking";

            //CREO IL COMPONENTE BASE

            GarvoTix.Component room_booking_base = newComponent("RoomBooking_Base", null, "RoomBooking_Base");
            
            //Aggiungo il component alla lista
            componentList.Add(room_booking_base);
            
            //CREO UN COMPONENTE SWITCH DA AGGIUNGERE A BASE COMPONENTE
            GarvoTix.Component subComponentSwitch = new GarvoTix.Components.Switch(this,"RoomBookingOnOff","RoomBookingOnOff");
            //AGGIUNGO IL COMPONENTE
            room_booking_base.subComponents.Add(subComponentSwitch);
           
            
            comp = componentList;
            // The base is started during Setup, right after it is added to the list.
            room_booking_base.start();
            externalEditing = true;

            // Failures reading metadata are swallowed; properties read before the failing one stay
            // set.
            try
            {
                this.version = GarvoTix.PlugIn.readPropertyFromJson("RoomBooking", "version");
                this.iconPath = GarvoTix.PlugIn.readPropertyFromJson("RoomBooking", "icon");
                this.initScript = GarvoTix.PlugIn.readPropertyFromJson("RoomBooking", "initscript");
                this.configScript = GarvoTix.PlugIn.readPropertyFromJson("RoomBooking", "configscript");
            }
            catch
            {

            }
            // The returned XML is a fixed string, independent of the component created above.
            return "\r\n            <Plugin>\r\n              <FirstName status=\"required\">Jim</FirstName>\r\n              <LastName status=\"required\">Smith</LastName>\r\n            </Plugin>\r\n            ";

        }

        /// <summary>
        /// Init sets name to "RoomBooking Plugin" while Setup uses "RoomBooking"; whichever call
        /// runs later decides.
        /// </summary>
        public override int Init()
        {
            base.Init();
            UID = "RoomBooking Plugin";
            this.name = "RoomBooking Plugin";

            return 0;
        }

        public override int Execute()
        {

            return 0;
        }

        public override int Term()
        {
            return 0;
        }

        /// <summary>
        /// Returns a fixed description string; its version is not the one read in Setup.
        /// </summary>
        public override string GetXmlDescription()
        {
            string s = "<plugin title=\'RoomBooking Plugin\' v=\'0.0.1\'>";
            s += "</plugin>";
            return s;
        }
    }
}
