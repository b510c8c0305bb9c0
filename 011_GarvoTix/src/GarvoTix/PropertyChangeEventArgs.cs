/*
 * Event data holding one text message, fixed in the constructor and read via Message().
 */
using System;

namespace GarvoTix
{
    public class PropertyChangeEventArgs : EventArgs
    {
        private String message;

        public PropertyChangeEventArgs(String m) {
            message = m;
        }
        public String Message() {
            return message;
        }
    }
}
