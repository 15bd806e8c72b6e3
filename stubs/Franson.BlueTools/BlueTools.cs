// Stand-in for Franson BlueTools, a licensed Bluetooth library that no package registry serves.
// It holds only the members that IxbeVio calls. Its licence check stays in force: no key is valid
// here, so every licensed Bluetooth call throws the licence exception.
using System;

namespace Franson.BlueTools
{
    /// <summary>
    /// Thrown by every licensed call while no valid licence key is set.
    /// </summary>
    public class LicenseException : Exception
    {
        public LicenseException(string message) : base(message)
        {
        }
    }

    /// <summary>
    /// Holds the licence key of the process. No key is accepted by this stand-in.
    /// </summary>
    public class License
    {
        private static bool isValid = false;

        public string LicenseKey
        {
            set { isValid = false; }
        }

        internal static void Check()
        {
            if (!isValid)
            {
                throw new LicenseException("BlueTools: no valid licence key is set.");
            }
        }
    }

    /// <summary>
    /// The Bluetooth manager of the process.
    /// </summary>
    public class Manager : IDisposable
    {
        private static Manager manager;

        private bool autoPowerOn;

        public static Manager GetManager()
        {
            if (manager == null)
            {
                manager = new Manager();
            }
            return manager;
        }

        public bool AutoPowerOn
        {
            get { return this.autoPowerOn; }
            set { this.autoPowerOn = value; }
        }

        public void Dispose()
        {
        }
    }
}
