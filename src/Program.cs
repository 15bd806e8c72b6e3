using System;
using System.Windows.Forms;
using System.Threading;
using System.Diagnostics;

using IxbeVio.Common;

namespace IxbeVio
{
    static class Program
    {
        #region Main
        /// <summary>
        /// Only the non-/T path runs headless.
        /// </summary>
        [MTAThread]
        static void Main(String[] args)
        {
            // "/T" opens the TestMain window instead of the headless service.
            if (args.Length > 0 && args[0] == "/T")
            {
                Application.Run(new TestMain());
                return;
            }

            Log.LoggingEnabled = false;
            Log.WriteInfoToMainLog("Program", "Main", "=== Starting IxbeVio ===.");

            MIDletHandler midletHandler = new MIDletHandler();
            Boolean continueStart = true;
            Boolean midletInstalled = true;
            Boolean startMIDlet = false;
            String nameOfMIDletToStartFirst = String.Empty;

            // Determine if parameters stats that the GNIStarter has started the app
            foreach (String arg in args)
            {
                // Determine if  the GNIStarter has started the app, the detection is based on the command "/M" being used.
                if (arg == "/M")
                    startMIDlet = true;
                // Take the MIDlet name passed by the GNIStarter after "-jar".
                else if (arg != null && arg.StartsWith("-jar"))
                    Util.nameFromGNIStarter = arg.Substring("-jar".Length);
            }

            if (startMIDlet)
            {
                // A name from the GNIStarter leaves nameOfMIDletToStartFirst empty, so no MIDlet
                // is started below unless installation is pending.
                if (Util.nameFromGNIStarter == null || Util.nameFromGNIStarter.Equals(""))
                    nameOfMIDletToStartFirst = midletHandler.GetMIDletName();
            }

            // Start using GNI API
            Install install = new Install();

            InstallationStatus installationStatus = install.GetInstallationStatus();
            // When the MIDlet is not installed, a name is forced so the install block below runs.
            if (installationStatus != InstallationStatus.MIDletInstalled)
            {
                midletInstalled = false;
                if (nameOfMIDletToStartFirst == null || nameOfMIDletToStartFirst == String.Empty)
                    nameOfMIDletToStartFirst = midletHandler.GetMIDletName();
            }

            // Deternmine if an instance of this process allreday exists.
            try
            {
                String assemblyName = Util.GetAssemblyName();
                Process[] runningProcesses = Process.GetProcessesByName(assemblyName);

                // GetProcessesByName includes this process, so more than one means another
                // instance is running.
                if (runningProcesses.Length > 1)
                {
                    String status = "Aborting start of IxbeVio. A running process allready exists.";
                    Log.WriteInfoToMainLog("Program", "Main", status);
                    continueStart = false;
                }
            }
            catch (Exception ex)
            {
                // If the check fails, start-up goes on.
                String status = "Failed to determine if the IxbeVio process allready exists. Continuing by starting. Error: " + ex.ToString();
                Log.WriteErrorToMainLog("Program", "Main", status);
            }


            if (midletInstalled)
                new FileSystem().CleanUp();

            if (continueStart)
                new Main();

            // Install and start midlet
            if (nameOfMIDletToStartFirst != null && nameOfMIDletToStartFirst != String.Empty)
            {
                // On the first run the MIDlet is installed, not started.
                if (installationStatus != InstallationStatus.MIDletInstalled)
                {
                    midletHandler.InstallMIDlet(midletHandler.GetJadName());
                    install.SetInstallationStatus(InstallationStatus.MIDletInstalled);
                }
                else
                {
                    // This runs even when the start was aborted for a duplicate process.
                    midletHandler.StartMIDlet(nameOfMIDletToStartFirst);
                }

            }

            // Set cursor as default arrow
            if (continueStart)
            {
                // Only a continued start blocks here, and the process stays up; otherwise Main
                // returns and the process exits.
                Cursor.Current = Cursors.Default;

                // Run forever.
                Thread.Sleep(System.Threading.Timeout.Infinite);
            }         
        }
        #endregion
    }
}
