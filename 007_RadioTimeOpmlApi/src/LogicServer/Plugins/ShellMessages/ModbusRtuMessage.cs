/*
 * Keeps a static registry of every ModbusRtuMessage ever constructed and finds the registered
 * instances whose gateway and unit id match given values. Construction alone registers an
 * instance, and matching uses the overloaded == operator, which compares the two strings instead
 * of references.
 */
using System.Collections.Generic;

namespace LogicServer.Plugins.ShellMessages
{
    class ModbusRtuMessage
    {
        private string _gateway;
        private string _unitId;
        /// <summary>
        /// Grows with each constructor call; within this class only findListeners ever removes an
        /// entry.
        /// </summary>
        private static List<ModbusRtuMessage> listeners = new List<ModbusRtuMessage>();

        private static void addListener(ModbusRtuMessage listener)
        {
            listeners.Add(listener);
        }

        public ModbusRtuMessage(string gateway, string unitId)
        {
            _gateway = gateway;
            _unitId = unitId;
            addListener(this);
        }

        public static List<ModbusRtuMessage> findListeners(string gateway, string unitId)
        {
            List<ModbusRtuMessage> list = new List<ModbusRtuMessage>();
            // Building the probe registers it too, so Remove drops it again; List.Remove uses the
            // default Equals, which this class leaves as reference equality, so only the probe
            // goes and matching listeners stay.
            ModbusRtuMessage objModbusRtuMessage = new ModbusRtuMessage(gateway, unitId);
            listeners.Remove(objModbusRtuMessage);

            foreach (ModbusRtuMessage l in listeners)
            {
                if (l == objModbusRtuMessage)
                    list.Add(l);
            }

            return list;
        }

        /// <summary>
        /// Two messages are equal when both the gateway and the unit id strings match by value.
        /// </summary>
        public static bool operator ==(ModbusRtuMessage a, ModbusRtuMessage b)
        {
            if(a._gateway == b._gateway)
            {
                if (a._unitId == b._unitId)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                return false;
            }
        }
        public static bool operator !=(ModbusRtuMessage a, ModbusRtuMessage b)
        {
            if (a._gateway != b._gateway)
            {
                return true;
            }
            else
            {
                if (a._unitId != b._unitId)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }

    }
}
