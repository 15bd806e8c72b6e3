using System;
using System.Diagnostics;

using Microsoft.Win32;

namespace IxbeVio.Common
{
    /// <summary>
    /// Installs and starts the MIDlet through the phone's Java VM launcher. The launcher, the
    /// MIDlet's name and its JAD are read from the program's registry key, with defaults that
    /// work from the program's folder.
    /// </summary>
    internal class MIDletHandler
    {
        #region Constants
        private const string DEFAULT_LAUNCHER = "JavaLauncher.exe";
        private const string DEFAULT_MIDLET_NAME = "IxbeVioMIDlet";
        private const string DEFAULT_JAD_NAME = "IxbeVioMIDlet.jad";
        #endregion

        #region Public methods
        public string GetMIDletName()
        {
            return GetSetting("MIDletName", DEFAULT_MIDLET_NAME);
        }

        /// <summary>
        /// The file name of the MIDlet's JAD in the program's folder.
        /// </summary>
        public string GetJadName()
        {
            return GetSetting("MIDletJad", DEFAULT_JAD_NAME);
        }

        /// <summary>
        /// Has the launcher install the JAD of that name from the program's folder.
        /// </summary>
        public void InstallMIDlet(string jadName)
        {
            RunLauncher("-install \"" + Util.GetWorkingDirectory() + jadName + "\"");
        }

        public void StartMIDlet(string midletName)
        {
            RunLauncher("-run \"" + midletName + "\"");
        }
        #endregion

        #region Private methods
        private static string GetSetting(string name, string defaultValue)
        {
            try
            {
                RegistryKey key = Registry.CurrentUser.OpenSubKey(Util.GetRegistrySubFolderPath(), false);
                if (key != null)
                {
                    object value = key.GetValue(name);
                    key.Close();
                    if (value != null && value.ToString() != string.Empty)
                        return value.ToString();
                }
            }
            catch (Exception e)
            {
                Log.WriteErrorToMainLog("MIDletHandler", "GetSetting", e.ToString());
            }
            return defaultValue;
        }

        private void RunLauncher(string arguments)
        {
            string launcher = GetSetting("MIDletLauncher", Util.GetWorkingDirectory() + DEFAULT_LAUNCHER);
            try
            {
                ProcessStartInfo startInfo = new ProcessStartInfo(launcher, arguments);
                startInfo.UseShellExecute = false;
                Process.Start(startInfo);
            }
            catch (Exception e)
            {
                Log.WriteErrorToMainLog(this.ToString(), "RunLauncher", launcher + " " + arguments + ": " + e.ToString());
            }
        }
        #endregion
    }
}
