/*
 * Tracks the bus connection flag and driver liveness: UpdateHeartBeat stamps the current Unix time
 * in milliseconds, and isDriverActive checks that stamp against a 60-second timeout.
 */
using System;

namespace xLogicKnx
{
    public class DriverStatus
    {
        public bool bus_connected { get; private set; }
        public bool driver_active { get; private set; }
        public long last_time_heartbeat { get; private set; }
        private long heartbeat_timeout = 60 * 1000;
        
        public DriverStatus()
        {
            
        }

        public void setBusConnected()
        {
            bus_connected = true;
        }

        public void setBusDisconnected()
        {
            bus_connected = false;
        }

        public void UpdateHeartBeat()
        {
            last_time_heartbeat = DateTimeOffset.Now.ToUnixTimeMilliseconds();
        }

        public bool isDriverActive()
        {
            // Before any heartbeat the stamp is 0, so the difference is the whole epoch time in
            // milliseconds and the driver reads as inactive.
            if (DateTimeOffset.Now.ToUnixTimeMilliseconds() - this.last_time_heartbeat > this.heartbeat_timeout)
                return false;
            return true;
        }
        
    }
}
