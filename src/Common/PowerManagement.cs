using System;
using System.Runtime.InteropServices;

namespace IxbeVio.Common
{
    /// <summary>
    /// The phone's power state and backlight, through coredll's power manager.
    /// </summary>
    static class PowerManagement
    {
        #region Constants and Fields
        /// <summary>
        /// The flags select the full on state by name-less request and force the change.
        /// </summary>
        private const int POWER_STATE_ON = 0x00010000;
        private const int POWER_FORCE = 0x00001000;
        private const int POWER_NAME = 0x00000001;
        private const int D0 = 0;
        private const string BACKLIGHT_DEVICE = "BKL1:";

        private static IntPtr backlightHandle = IntPtr.Zero;
        private static object lockObject = new object();
        #endregion

        #region Native
        [DllImport("coredll.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern int SetSystemPowerState(string psState, int StateFlags, int Options);

        [DllImport("coredll.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern IntPtr SetPowerRequirement(string pvDevice, int DeviceState, int DeviceFlags, IntPtr pvSystemState, int StateFlags);

        [DllImport("coredll.dll", SetLastError = true)]
        private static extern int ReleasePowerRequirement(IntPtr handle);
        #endregion

        #region Public methods
        /// <summary>
        /// Brings the phone to the full on power state.
        /// </summary>
        public static void SetPowerStateON()
        {
            // SetSystemPowerState returns zero on success; any other value is logged with the last
            // Win32 error and otherwise ignored.
            if (SetSystemPowerState(null, POWER_STATE_ON, POWER_FORCE) != 0)
                Log.WriteWarningToMainLog("PowerManagement", "SetPowerStateON", "SetSystemPowerState failed: " + Marshal.GetLastWin32Error());
        }

        /// <summary>
        /// Holds the backlight at full power until DeactivateBacklight.
        /// </summary>
        public static void ActivateBacklight()
        {
            lock (lockObject)
            {
                // Only one requirement is held at a time, so repeated calls don't stack and a
                // single DeactivateBacklight releases it. D0 is the full power device state;
                // POWER_NAME marks the first argument as a device name.
                if (backlightHandle == IntPtr.Zero)
                    backlightHandle = SetPowerRequirement(BACKLIGHT_DEVICE, D0, POWER_NAME, IntPtr.Zero, 0);
            }
        }

        /// <summary>
        /// Lets the backlight follow the phone's own settings again.
        /// </summary>
        public static void DeactivateBacklight()
        {
            lock (lockObject)
            {
                // Calling this without an active requirement does nothing.
                if (backlightHandle != IntPtr.Zero)
                {
                    ReleasePowerRequirement(backlightHandle);
                    // Cleared so that a later ActivateBacklight asks for a new requirement.
                    backlightHandle = IntPtr.Zero;
                }
            }
        }
        #endregion
    }
}
