/*
 * Runs a procedure on a dedicated thread and gives it a stop signal. The procedure loops on
 * WaitForExit, which serves as its sleep and returns true once Stop has set the event.
 */
using System;
using System.Threading;

namespace jalrovex.SDK.EVE.MQTT
{
    class syvelinThread
    {
        private Thread m_thread;
        private ManualResetEvent m_exitThread;

        /// <summary>
        /// True only in the Running state, so a thread blocked inside WaitForExit reports false.
        /// </summary>
        public bool isRunning { get { return (m_thread != null && m_thread.ThreadState == ThreadState.Running) ? true : false; } }

        public delegate void PrtProcedure(syvelinThread thread);
        private PrtProcedure m_threadProcedure;
        public syvelinThread(PrtProcedure procedure)
        {
            m_threadProcedure = procedure;
            m_thread = new Thread(thread_procedure);
            m_exitThread = new ManualResetEvent(false);
        }

        /// <summary>
        /// Returns false on timeout and true once Stop has been called, including when Stop was
        /// called before this wait.
        /// </summary>
        public bool WaitForExit(int milliseconds)
        {
            return m_exitThread.WaitOne(milliseconds);
        }
        /// <summary>
        /// A second Start throws ThreadStateException, which is swallowed here.
        /// </summary>
        public void Start()
        { 
            try
            {
                m_thread.Start();
            }
            catch (Exception)
            {
            }           
        }

        /// <summary>
        /// Only sets the event and does not join the thread, so the procedure may still be mid-pass
        /// when Stop returns; the event is never reset.
        /// </summary>
        public void Stop()        {
            try
            {
                m_exitThread.Set();
            }
            catch (Exception)
            {
            }
        }

        private void thread_procedure()
        { 
            if (m_threadProcedure != null)
                m_threadProcedure(this);
        }
    }
}
