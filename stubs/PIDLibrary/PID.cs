// Stand-in for the PID controller library that Logic.Components.Heating calls (the library is not
// served by any registry here). A small working PID loop: only the members the caller uses.
using System;
using System.Threading;

namespace PIDLibrary
{
    public delegate double GetDouble();
    public delegate void SetDouble(double value);

    /// <summary>
    /// Discrete PID controller. Process value and set point are read through delegates, scaled to
    /// 0..1 with their ranges, and the output (scaled back to outMin..outMax) is written through a
    /// delegate on every tick while the controller is enabled.
    /// </summary>
    public class PID
    {
        private double kp, ki, kd;
        private double pvMax, pvMin, outMax, outMin;
        private GetDouble readPV, readSP;
        private SetDouble writeOV;
        private double errSum, lastErr;
        private DateTime lastUpdate;
        private Timer timer;
        private readonly object sync = new object();

        public int ComputeHz = 1;

        public PID(double pG, double iG, double dG, double pMax, double pMin, double oMax, double oMin,
            GetDouble pvFunc, GetDouble spFunc, SetDouble outFunc)
        {
            kp = pG; ki = iG; kd = dG;
            pvMax = pMax; pvMin = pMin; outMax = oMax; outMin = oMin;
            readPV = pvFunc; readSP = spFunc; writeOV = outFunc;
        }

        public double PGain { get { return kp; } set { kp = value; } }
        public double IGain { get { return ki; } set { ki = value; } }
        public double DGain { get { return kd; } set { kd = value; } }

        public void Enable()
        {
            lock (sync)
            {
                if (timer != null) return;
                Reset();
                int period = Math.Max(1, 1000 / Math.Max(1, ComputeHz));
                timer = new Timer(delegate { Compute(); }, null, period, period);
            }
        }

        public void Disable()
        {
            lock (sync)
            {
                if (timer != null)
                {
                    timer.Dispose();
                    timer = null;
                }
            }
        }

        public void Reset()
        {
            errSum = 0;
            lastErr = 0;
            lastUpdate = DateTime.Now;
        }

        /// <summary>One step of the loop; returns the output written.</summary>
        public double Compute()
        {
            lock (sync)
            {
                double pv = Scale(Clamp(readPV(), pvMin, pvMax), pvMin, pvMax);
                double sp = Scale(Clamp(readSP(), pvMin, pvMax), pvMin, pvMax);
                double err = sp - pv;

                double dt = (DateTime.Now - lastUpdate).TotalSeconds;
                if (dt <= 0) dt = 1.0 / Math.Max(1, ComputeHz);

                // Anti-windup: the integral term is kept within the output range.
                errSum = Clamp(errSum + err * dt, -1.0 / Math.Max(ki, 1e-9), 1.0 / Math.Max(ki, 1e-9));
                double dErr = (err - lastErr) / dt;
                double output = Clamp(kp * err + ki * errSum + kd * dErr, 0, 1);

                lastErr = err;
                lastUpdate = DateTime.Now;

                double ov = outMin + output * (outMax - outMin);
                writeOV(ov);
                return ov;
            }
        }

        public override string ToString()
        {
            return "PID(P=" + kp + ",I=" + ki + ",D=" + kd + ",enabled=" + (timer != null) + ")";
        }

        private static double Clamp(double v, double min, double max)
        {
            return v < min ? min : (v > max ? max : v);
        }

        private static double Scale(double v, double min, double max)
        {
            return max > min ? (v - min) / (max - min) : 0;
        }
    }
}
