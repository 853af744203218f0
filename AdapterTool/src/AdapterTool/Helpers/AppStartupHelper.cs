/*
 * Startup helpers that load an application icon from a resource URI and enforce a single running
 * instance through a named system mutex.
 */
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Threading;
using System.Windows;

namespace AdapterTool.Helpers
{
    public static class AppStartupHelper
    {
        /// <summary>
        /// Every instance opens the mutex under this fixed name, which lets a second launch see
        /// that the first one already holds it.
        /// </summary>
        private const string mutexName = "3F2504E0-4F89-11D3-9A0C-0305E82C3301";
        /// <summary>
        /// Kept in a static field so the mutex stays referenced for the life of the process.
        /// </summary>
        private static Mutex? mutex;

        public static Icon? GetIcon(string uriString)
        {
            //Get the Icon in a WindowsFormat (i.e. .ico)
            System.Windows.Resources.StreamResourceInfo sri = Application.GetResourceStream(new Uri(uriString, UriKind.RelativeOrAbsolute));
            // A resource that cannot be found yields a null icon instead of an Icon object.
            if (sri != null)
            {
                using (Stream stream = sri.Stream)
                {
                    return new Icon(stream);
                }
            }
            return null;
        }

        public static void Synchronize()
        {         
            try
            {
                // default mutex to ensure only one instance of application runs at a time
                bool createdNew;
                // createdNew comes back false when another process already created a mutex with
                // this name.
                mutex = new Mutex(true, mutexName, out createdNew);
                if (!createdNew)
                {
                    MessageBox.Show(Service.Properties.Resources.AdapterToolAlreadyRunning, Service.Properties.Resources.AdapterTool, MessageBoxButton.OK, MessageBoxImage.Information);
                    // Ends the process with exit code 0 after the message box, before any window
                    // opens.
                    Environment.Exit(0);
                }

                // release the mutex when the application closes
                AppDomain.CurrentDomain.ProcessExit += (s, e) => mutex.Dispose();
            }
            catch (Exception ex)
            {
                // Failures are only written to the trace output, and startup goes on without the
                // single-instance check.
                Trace.WriteLine(ex.ToString());
            }
        }
    }
}
