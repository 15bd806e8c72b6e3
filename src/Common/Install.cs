using System;

using Microsoft.Win32;

namespace IxbeVio.Common
{
	/// <summary>
	/// Class to determine whether the application is being installed or executed normally
	/// </summary>
	internal class Install
	{
		/// <summary>
		/// Instance the subfolder, name of config file
		/// </summary>
		private string subFolderName = Util.GetRegistrySubFolderPath();
		
		/// <summary>
		/// Checks if the application is being installed or executed normally
		/// </summary>
		/// <returns>If the application is being installed or executed normally</returns>
		public InstallationStatus GetInstallationStatus()
		{
			// Invalid is returned when the key or value is missing, when reading fails, or when
			// the stored value is not an int.
			InstallationStatus status = InstallationStatus.Invalid;
			
			try
			{
				RegistryKey tempKey = Registry.CurrentUser.OpenSubKey(this.subFolderName, false);
				
				if (tempKey != null)
				{
					object val = tempKey.GetValue("InstallStatus");
					
					if (val != null)
					{
						try
						{
							// A stored value of another registry type makes the cast throw, and
							// status stays Invalid.
							status = (InstallationStatus)((int)val);
						}
						catch
						{
						}
					}
					tempKey.Close();
				}
			}
			catch(Exception e)
			{
				Log.WriteErrorToMainLog(this.ToString(), "GetInstallationStatus", e.ToString());
			}
			return status;
		}
		
		/// <summary>
		/// Sets the application to status being installed or executed normally
		/// </summary>
		/// <param name="installStatus">The installation status to store</param>
		public void SetInstallationStatus(InstallationStatus installStatus)
		{
			try
			{
				RegistryKey tempKey = Registry.CurrentUser.OpenSubKey(this.subFolderName, true);
				
				if (tempKey == null)
				{
					// The key is created on first use, so the first call to Set works on a fresh
					// install.
					tempKey = Registry.CurrentUser.CreateSubKey(this.subFolderName);
				}
				
			
				// The value is stored as an int so that GetInstallationStatus can cast it back to
				// the enum.
				tempKey.SetValue("InstallStatus", (int)installStatus);
				tempKey.Close();
			}
			catch(Exception e)
			{
				Log.WriteErrorToMainLog(this.ToString(), "SetInstallationStatus", e.ToString());
			}
		}
	}
}
