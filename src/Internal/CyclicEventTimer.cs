#region Imports

using System;
using System.Linq;
using System.Threading;

#endregion

namespace torneTec.SystemDesk.Components.SimulatorControl.Internal
{
    /// <summary>
    /// Calls CyclicNotificationMethod on a background thread every CyclicEventInterval, default 100
    /// ms, until stopped.
    /// </summary>
    class CyclicEventTimer: IDisposable
    {
        #region Properties
        private TimeSpan cyclicEventInterval  = new TimeSpan(0, 0, 0, 0, 100);

        /// <summary>
        /// Cyclic Time Interval
        /// </summary>
        public TimeSpan CyclicEventInterval
        {
            get { return cyclicEventInterval; }
            // Read before each sleep, so a change takes effect from the next cycle.
            set { cyclicEventInterval = value; }
        }

        internal CyclicNotificationDelegate CyclicNotificationMethod { get; set; }

        private Thread simulationTimerThread;
        private bool stopCyclicEventTimer;

        #endregion

        /// <summary>
        /// The cyclic timer starts outputting virtual messages with the specified frequency.
        /// </summary>
        public void Start()
        {
            // Replaces any thread that already exists, so Start can be called again after Stop.
            InitializeTimerThread();
            simulationTimerThread.Start();
        }

        /// <summary>
        /// Terminates the virtual message transmission. Simulation result is not extended any more by new messages.
        /// </summary>
        public void Stop()
        {
            // Only sets the flag; the thread may still finish a sleep and one last notification.
            stopCyclicEventTimer = true;
        }

        /// <summary>
        /// Stops the Timer thread and waits briefly for it to finish.
        /// </summary>
        public void StopSync()
        {
            stopCyclicEventTimer = true;
            if ((simulationTimerThread != null) && (simulationTimerThread.IsAlive))
            {
                // Waits at most 200 ms; the thread is not aborted and may keep running after this
                // returns.
                simulationTimerThread.Join(new TimeSpan(0, 0, 0, 0, 200));
            }
        }

        #region Private Methods

        /// <summary>
        /// Stops the running thread: if it ends within 200 ms it is released, otherwise the
        /// reference is dropped and the thread is left to finish by itself.
        /// </summary>
        private void StopInternal(bool invokeCyclicNotificationAtEnd)
        {
            // The flag, and the dropped reference, end the loop of a thread that keeps running.
            stopCyclicEventTimer = true;// Required for Aborted Cyclic time
            if (simulationTimerThread != null)
            {
                if (!simulationTimerThread.IsAlive || simulationTimerThread.Join(new TimeSpan(0, 0, 0, 0, 200)))
                {
                    Dispose();
                }
                else
                {
                    simulationTimerThread = null;
                }

                if (invokeCyclicNotificationAtEnd)
                {
                    // Runs on the calling thread, after the timer thread has stopped or been
                    // abandoned.
                    InvokeCyclicNotification();
                }
            }
        }

        /// <summary>
        /// Terminates the Thread.
        /// </summary>
        public void Dispose()
        {
            stopCyclicEventTimer = true;
            if (null != simulationTimerThread)
            {
               // Thread.Abort raises ThreadAbortException in the loop; the catch below handles it.
               simulationTimerThread.Abort();
            }
            simulationTimerThread = null;
        }

        /// <summary>
        /// Initialize the TimerThread.
        /// </summary>
        private void InitializeTimerThread()
        {
            if (simulationTimerThread == null)
            {
                stopCyclicEventTimer = false;
                simulationTimerThread = new Thread(new System.Threading.ThreadStart(CyclicEventTimerThreadingMethod))
                                            {Name = "OffSimCyclicEventTimer"};
            }
            else
            {
                StopInternal(false);
                // Recursion ends because StopInternal always leaves the field null.
                InitializeTimerThread();
            }
        }

        // method to use when starting the thread

        /// <summary>
        /// TThe cyclic timer starts outputting virtual messages with the specified frequency.
        /// </summary>
        private void CyclicEventTimerThreadingMethod()
        {
            try
            {
                // A thread that Start has replaced ends as well, though the flag was reset for
                // its successor.
                while (!stopCyclicEventTimer && simulationTimerThread == Thread.CurrentThread)
                {
                    // Sleeping first means the first notification comes one interval after Start.
                    Thread.Sleep(cyclicEventInterval);
                    InvokeCyclicNotification();
                }

            }
            catch (Exception)
            {
                // Any exception, including an abort, ends the loop for good.
                Stop();
            }
        }
        
        private void InvokeCyclicNotification()
        {
            if (CyclicNotificationMethod != null)
            {
                if (CyclicNotificationMethod != null)
                {
                    CyclicNotificationMethod();
                }
            }
        }
        
        #endregion

    }
}
