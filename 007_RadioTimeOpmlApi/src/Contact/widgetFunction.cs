/*
 * Holds a contact's name, email and phone along with its base object and EVEInfo component;
 * Dispose and configure do nothing.
 */
using System;
using GarvoTix;
using Logic.Components;
using Logic.Components.EVE;

namespace Contact
{
    public class widgetFunction : IDisposable
    {
        public Contact_Plugin.Contact_Base baseObject;

        public EVEInfo mainComponent;
        public string name;
        public string email;
        public string phone;
        
        
        public void Dispose()
        {
        }

        public void configure()
        {
        }
    }
}
