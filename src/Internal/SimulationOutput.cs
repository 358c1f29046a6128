/*
 * Sends text to an output window that is supplied from outside through a write-only property,
 * handing each write, empty line and clear to MainThreadInvoker so it runs on the main thread.
 * Every method locks on the window object and swallows any exception. The bool-returning methods
 * give true only when the call was handed over without an exception.
 */
namespace torneTec.SystemDesk.Components.SimulatorControl.Internal
{
    internal static class SimulationOutput
    {
        /// <summary>
        /// The window shared by all methods; it is replaced only through the setter below.
        /// </summary>
        private static IOutputWindow rpOutputWindow;

        internal static IOutputWindow RpOutputWindow
        {
            set
            {
                rpOutputWindow = value;
            }
        }

        internal static bool Write(string text)
        {
            bool result;

            lock (rpOutputWindow)
            {
                // The result starts as false, so empty text or an unset window returns false
                // without calling the window.
                result = false;
                try
                {
                    if (!string.IsNullOrEmpty(text) && rpOutputWindow != null)
                    {
                        // The closure captures text, so the invoked delegate writes the same
                        // string that was checked above.
                        MainThreadInvoker.Invoke(new VoidVoidDelegate(delegate () { rpOutputWindow.Write(text); }));

                        result = true;
                    }
                }
                catch
                {
                }
                return result;
            }
        }

        internal static bool WriteLine(string text)
        {
            bool result;

            lock (rpOutputWindow)
            {
                result = false;
                try
                {
                    if (!string.IsNullOrEmpty(text) && rpOutputWindow != null)
                    {
                        MainThreadInvoker.Invoke(new VoidVoidDelegate(delegate () { rpOutputWindow.WriteLine(text); }));

                        result = true;
                    }
                }
                catch
                {
                }
                return result;
            }
        }

        internal static bool WriteLine()
        {
            bool result;
            lock (rpOutputWindow)
            {
                result = false;
                try
                {
                    if (rpOutputWindow != null)
                    {
                        // An empty line is produced by writing an empty string with WriteLine.
                        MainThreadInvoker.Invoke(new VoidVoidDelegate(delegate () { rpOutputWindow.WriteLine(""); }));

                        result = true;
                    }
                }
                catch
                {
                }
                return result;
            }
        }

        internal static bool Clear()
        {
            bool result;
            lock (rpOutputWindow)
            {
                result = false;
                try
                {
                    if (rpOutputWindow != null)
                    {
                        MainThreadInvoker.Invoke(new VoidVoidDelegate(delegate () { rpOutputWindow.Clear(); }));

                        result = true;
                    }
                }
                catch
                {
                }
                return result;
            }
        }

        /// <summary>
        /// Same as Write, except that it gives no result, so the caller cannot tell whether
        /// anything was written.
        /// </summary>
        internal static void OnOffSimOutputText(string text)
        {
            lock (rpOutputWindow)
            {
                try
                {
                    if (!string.IsNullOrEmpty(text) && rpOutputWindow != null)
                    {
                        MainThreadInvoker.Invoke(new VoidVoidDelegate(delegate () { rpOutputWindow.Write(text); }));
                    }
                }
                catch
                {
                }
            }
        }
    }
}
