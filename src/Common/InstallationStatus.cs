namespace IxbeVio.Common
{
    /// <summary>
    /// What Install keeps as InstallStatus under the program's registry key.
    /// </summary>
    internal enum InstallationStatus
    {
        /// <summary>
        /// Nothing or nothing readable is stored.
        /// </summary>
        Invalid = 0,
        /// <summary>
        /// The MIDlet has been installed.
        /// </summary>
        MIDletInstalled
    }
}
