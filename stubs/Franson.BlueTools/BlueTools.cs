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

        /// <summary>
        /// The devices in range. Licensed.
        /// </summary>
        public Device[] DiscoverDevices()
        {
            License.Check();
            return new Device[0];
        }

        /// <summary>
        /// A stream to the serial port service of the device at the address. Licensed.
        /// </summary>
        public System.IO.Stream ConnectSerialPort(string address)
        {
            License.Check();
            throw new System.IO.IOException("No Bluetooth device " + address + " is in range.");
        }

        public void Dispose()
        {
        }
    }

    /// <summary>
    /// A remote Bluetooth device.
    /// </summary>
    public class Device
    {
        public string Name { get; private set; }
        public string Address { get; private set; }
    }
}
