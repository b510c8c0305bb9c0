using System;

namespace GarvoTix
{
    /// <summary>
    /// Arguments of the Change/Added/Removed events of components and component lists
    /// </summary>
    public class ComponentChangeEventArgs : EventArgs
    {
        public bool changed;
        public string type;
        public Component comp;
        public Message _msg;

        public ComponentChangeEventArgs(bool changed, string type, Component comp, Message msg)
        {
            this.changed = changed;
            this.type = type;
            this.comp = comp;
            this._msg = msg;
        }
    }
}
