using System;
using System.Windows.Forms;

namespace torneTec.SystemDesk.Components.SimulatorControl.Internal
{
    /// <summary>
    /// Runs delegates on the thread that called Init through a hidden control. When the app domain
    /// name does not start with "SystemDesk", delegates run directly on the calling thread.
    /// </summary>
    public static class MainThreadInvoker
    {
        private static Control mainThreadControl;
        private static Boolean isSystemDesk;

        /// <summary>
        /// Initialize main thread control
        /// </summary>
        public static void Init()
        {
            // A null domain name counts as SystemDesk.
            isSystemDesk = true;
            if (AppDomain.CurrentDomain.FriendlyName != null)
            {
                if (!AppDomain.CurrentDomain.FriendlyName.StartsWith("SystemDesk"))
                {
                    isSystemDesk = false;
                }
            }
            // Init must run on the main thread: the control belongs to the thread that creates it,
            // and Invoke is marshalled to that thread.
            if (mainThreadControl == null)
            {
                mainThreadControl = new Control();
                mainThreadControl.CreateControl();
                mainThreadControl.Visible = false;
            }
        }

        /// <summary>
        /// Invokes a delegate in the main thread 
        /// </summary>
        /// <param name="method">the method to invoke</param>
        public static void Invoke(Delegate method)
        {
            // Throws if Init was never called, since the control is still null in the SystemDesk
            // case.
            if (isSystemDesk)
            {
                if (mainThreadControl.InvokeRequired)
                {
                    // Blocks the caller until the main thread has run the delegate.
                    mainThreadControl.Invoke(method);
                }
                else
                {
                    method.DynamicInvoke();
                }
            } else
            {
                method.DynamicInvoke();
            }
        }

        /// <summary>
        /// Starts a delegate to invoke in the main thread
        /// </summary>
        /// <param name="method">the method to invoke</param>
        public static void BeginInvoke(Delegate method)
        {
            if (isSystemDesk)
            { 
                if (mainThreadControl.InvokeRequired)
                {
                    // Returns at once; only the already-on-main-thread and non-SystemDesk cases
                    // run the delegate synchronously.
                    mainThreadControl.BeginInvoke(method);
                }
                else
                {
                    method.DynamicInvoke();
                }
            } else
            {
                method.DynamicInvoke();
            }
        }

        /// <summary>
        /// Invokes a delegate in the main thread 
        /// </summary>
        /// <param name="method">the method to invoke</param>
        /// <param name="args">the arguments to the method</param>
        public static void Invoke(Delegate method, params Object[] args)
        {
            if (isSystemDesk) { 
                if (mainThreadControl.InvokeRequired)
                {                    
                     mainThreadControl.Invoke(method, args);
                }
                else
                {
                     method.DynamicInvoke(args);
                }
            } else
            {
                method.DynamicInvoke(args);
            }
        }
    }
}
