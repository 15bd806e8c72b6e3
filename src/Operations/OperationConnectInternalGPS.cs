namespace IxbeVio.Operations
{
	using System;
	using System.Collections.Generic;
	using System.Text;
	using System.IO.Ports;
	using System.Threading;
	using System.Runtime.InteropServices;

	using IxbeVio.Common;
	using IxbeVio.Protocols.CalrifenProtocol.Messages;

	/// <summary>
	/// Operation for connecting IxbeVio with the internal gps
	/// </summary>
	internal class OperationConnectInternalGPS : SharedAsyncOperationBase
	{
		#region GPSAPI_DLL_IMPORT

		/// <summary>
		/// The value returned by WaitForMultipleObjects when the wait itself fails.
		/// </summary>
		private const int WAIT_FAILED = unchecked((int)0xFFFFFFFF);
		private const int WAIT_TIMEOUT = 0x00000102; //258

		/// <summary>
		/// The dwFunc value passed to EventModify to set an event.
		/// </summary>
		private const int EVENT_SET = 3;

		private const uint GENERIC_READ = 0x80000000;
		private const int OPEN_EXISTING = 3;

		[DllImport("gpsapi.dll", EntryPoint = "GPSOpenDevice")]
		private static extern IntPtr GPSOpenDevice(IntPtr hNewLocationData, IntPtr hDeviceStateChange, string szDeviceName, int dwFlags);
		[DllImport("gpsapi.dll", EntryPoint = "GPSCloseDevice")]
		private static extern int GPSCloseDevice(IntPtr hGPSDevice);


		[DllImport("coredll.dll", EntryPoint = "CreateEvent")]
		private static extern IntPtr CreateEvent(IntPtr lpEventAttributes, int bManualReset, int bInitialState, System.Text.StringBuilder lpName);

		[DllImport("coredll.dll", EntryPoint = "CloseHandle")]
		private static extern int CloseHandle(IntPtr hObject);

		[DllImport("coredll.dll", EntryPoint = "WaitForMultipleObjects")]
		private static extern int WaitForMultipleObjects(int nCount, IntPtr lpHandles, int fWaitAll, int dwMilliseconds);

		[DllImport("coredll.dll", EntryPoint = "EventModify")]
		private static extern int EventModify(IntPtr hHandle, int dwFunc);

		#endregion

		#region WIN_CREATEFILE_READFILE_CLOSEHANDLE_EXPORTS

		[DllImport("coredll.dll", EntryPoint = "CreateFile", SetLastError = true)]
		private static extern IntPtr CreateFile(
			string lpFileName,
			uint dwDesiredAccess,
			uint dwShareMode,
			IntPtr lpSecurityAttributes,
			uint dwCreationDisposition,
			uint dwFlagsAndAttributes,
			IntPtr hTemplateFile);

		[DllImport("coredll.dll", EntryPoint = "ReadFile")]
		private static extern bool ReadFile(int hFile, byte[] lpBuffer, int nNumberOfBytesToRead, ref int lpNumberOfBytesRead, int lpOverlapped);

		[DllImport("coredll.dll", EntryPoint = "CloseHandle")]
		private static extern bool CloseHandle(int handle);

		#endregion

		#region Instance variables

		private Thread gpsEventsThread;

		private IntPtr gpsHandle = IntPtr.Zero;
		private IntPtr newLocationHandle = IntPtr.Zero;
		private IntPtr deviceStateChangedHandle = IntPtr.Zero;
		private IntPtr stopHandle = IntPtr.Zero;

		/// <summary>
		/// A handle to the GPS intermediate driver virtual port, read with ReadFile; it is separate
		/// from gpsHandle, which only supplies events.
		/// </summary>
		private IntPtr hPort = IntPtr.Zero;

		private bool isRunning;
		private int failedReads;

		private object waitDummy;

		/// <summary>
		/// Set by the events thread when it leaves its loop on the stop event; Stop waits on this
		/// flag before it closes the handles that thread is using.
		/// </summary>
		private bool nativeStopEventRaised = false;

		/// <summary>
		/// Only the first GPS message sent by this operation is marked as the first part; later
		/// readings and placeholder messages are not.
		/// </summary>
		private bool firstPart = true;

		#endregion

		/// <summary>
		/// Instantiates the class
		/// </summary>
		public OperationConnectInternalGPS(WPMessageBase message)
		{
			this.httpOrigin = message.OriginatesFromHttp;
			this.operationType = OperationTypes.SharedAsyncOperation;
			this.isRunning = false;
			this.gpsEventsThread = null;
			this.waitDummy = new object();
			this.nativeStopEventRaised = false;
		}

		/// <summary>
		/// The port to be used is defined
		/// </summary>
		/// <param name="wpMessage"></param>
		/// <param name="connectionID"></param>
		public override void Start(WPMessageBase wpMessage, Guid connectionID)
		{
			this.httpOrigin = wpMessage.OriginatesFromHttp;

			// Every caller is added, so one running GPS session sends data to all connections in
			// connectionIDs.
			this.connectionIDs.Add(connectionID);

			// A second Start while the operation is running only adds its connection; the port and
			// events are not opened again.
			if (!this.isRunning)
			{
				this.isRunning = true;

				string port = Util.GetGPSIntermediateDriverVirtualPortName();

				if ((port.StartsWith("COM") || port.StartsWith("GPD")))
				{
					try
					{
						// Open port using native win coredll.dll, since this is IOControl port
						// that does not support .NET CreateFile
						this.hPort = CreateFile(port,
						   OperationConnectInternalGPS.GENERIC_READ,
						   0,
						   IntPtr.Zero,
						   OperationConnectInternalGPS.OPEN_EXISTING,
						   0,
						   IntPtr.Zero);

						// CreateFile returns INVALID_HANDLE_VALUE (-1) on failure, not zero.
						if (this.hPort.ToInt32() == -1)
						{
							// File could not open
							int nError = Marshal.GetLastWin32Error();
							string error = "Could not start operation. CreateFile returnd an error: " + nError.ToString();
							Log.WriteErrorToMainLog(this.ToString(), "Start", error);
							this.Stop();
						}
						else
						{
							// On these two platforms the port baud rate is forced to 4800 before
							// reading.
							if ("Texas Instruments Inc".Equals(OperationPlatformName.getPlatformName()) || "ZTE CO.,LTD".Equals(OperationPlatformName.getPlatformName()))
							{
								Util.SetComPortBaudRate(this.hPort, 4800);
							}

							// Create GPS Events
							this.newLocationHandle = OperationConnectInternalGPS.CreateEvent(IntPtr.Zero, 0, 0, null);
							// Auto-reset events that start unset: each set wakes one wait and then
							// clears itself.
							this.deviceStateChangedHandle = OperationConnectInternalGPS.CreateEvent(IntPtr.Zero, 0, 0, null);
							this.stopHandle = OperationConnectInternalGPS.CreateEvent(IntPtr.Zero, 0, 0, null);

							// Open GPS for event registration
							this.gpsHandle = OperationConnectInternalGPS.GPSOpenDevice(this.newLocationHandle, this.deviceStateChangedHandle, null, 0);

							if (this.gpsHandle == IntPtr.Zero)
							{
								//Error or then timeout maybe not connected (unsure at this stage)
								string error = "Could not start operation. GPSOpenDevice() returned null.";
								Log.WriteWarningToMainLog(this.ToString(), "Start", error);
								this.Stop();
							}
							else
							{
								// Check on events
								this.gpsEventsThread = new Thread(this.WaitForGpsEvents);
								this.gpsEventsThread.Start();


							}
						}
					}
					catch (Exception e)
					{
						Log.WriteErrorToMainLog(this.ToString(), "Start", e.ToString());
						this.Stop();
					}
				}
				else
				{
					string error = "Could not start operation. Port \"" + port + "\" is not valid.";
					Log.WriteWarningToMainLog(this.ToString(), "Start", error);
					this.Stop();
				}
			}
		}

		/// <summary>
		/// Loop for waiting for GPS events
		/// </summary>
		private void WaitForGpsEvents()
		{
			if (this.isRunning)
			{
				bool forever = true;
				// Move this to a unmanaged mem block
				IntPtr arrHandles = NativeUtil.LocalAlloc(12);
				// The order of the handles decides the wait result: index 0 is stop, 1 is device
				// state and 2 is new location, matching the switch cases below.
				System.Runtime.InteropServices.Marshal.WriteInt32(arrHandles, 0, stopHandle.ToInt32());
				System.Runtime.InteropServices.Marshal.WriteInt32(arrHandles, 4, deviceStateChangedHandle.ToInt32());
				System.Runtime.InteropServices.Marshal.WriteInt32(arrHandles, 8, newLocationHandle.ToInt32());

				// A placeholder sentence is sent right away, so clients get a reply before the
				// first real fix.
				this.sendFakeData();

				while (forever)
				{
					// WAIT_TIMEOUT = 258
					int iRet = OperationConnectInternalGPS.WaitForMultipleObjects(3, arrHandles, 0, 500);
					if (iRet == OperationConnectInternalGPS.WAIT_FAILED)
					{
						// Waiting for gps events failed. Send some dummy message
						this.sendFakeData();
						continue;
					}
					switch (iRet)
					{
						case 0: // STOP EVENT HAS BEEN SET
							forever = false;
							this.nativeStopEventRaised = true;
							this.Stop();
							break;

						case 1: // Device state changed event, we don't care really
							break;

						case 2: // FIX EVENT				
						// A timeout is handled like a fix, so data that arrives without an event
						// is still read.
						case OperationConnectInternalGPS.WAIT_TIMEOUT: //TIMEOUT
							this.ReadGPSData();
							break;
					}
				}
				NativeUtil.LocalFree(arrHandles);
			}
		}

		private void ReadGPSData()
		{
			if (this.isRunning)
			{
				byte[] bytes = new byte[1024];

				int numBytesToRead = bytes.Length;
				int numBytesRead = 0;

				OperationConnectInternalGPS.ReadFile(hPort.ToInt32(), bytes, numBytesToRead, ref numBytesRead, 0);

				if (numBytesRead > 0)
				{
					// A successful read resets the counter of empty reads.
					this.failedReads = 0;

					try
					{
						byte[] tempBytes = new byte[numBytesRead];
						// Only the bytes actually read are copied, so no stale buffer contents
						// reach the clients.
						System.Array.Copy(bytes, tempBytes, tempBytes.Length);

						WPGPSDataReply tempMessage = this.creator.CreateGPSDataReply(tempBytes);
						tempMessage.IsFirstPart = firstPart;
						tempMessage.OriginatesFromHttp = this.httpOrigin;

						if (firstPart) firstPart = false;

						for (int cur = 0; cur < this.connectionIDs.Count; cur++)
						{
							this.InvokeNewMessageToSend(tempMessage, this.connectionIDs[cur]);
						}
					}
					catch (Exception e)
					{
						Log.WriteErrorToMainLog(this.ToString(), "ReadGPSData", e.ToString());
					}
				}
				else
				{
					// Three empty reads in a row are allowed; on the fourth, a placeholder
					// sentence is sent and the count starts again.
					if (this.failedReads < 3)
					{
						this.failedReads++;
						return;
					}
					this.sendFakeData();
					failedReads = 0;
				}
			}
		}

		/// <summary>
		/// Sends a placeholder GPS sentence to all connections
		/// </summary>
		private void sendFakeData()
		{
			try
			{
				// The status field V marks this RMC sentence as having no valid fix.
				String str = "$GPRMC,172905,V,4852.246399,N,00221.834912,E,000.0,250.0,280508,020.3,E*64\n";
				byte[] bytes = System.Text.Encoding.ASCII.GetBytes(str);

				WPGPSDataReply tempMessage = this.creator.CreateGPSDataReply(bytes);
				tempMessage.IsFirstPart = firstPart;
				tempMessage.OriginatesFromHttp = this.httpOrigin;

				if (firstPart) firstPart = false;

				for (int cur = 0; cur < this.connectionIDs.Count; cur++)
				{
					this.InvokeNewMessageToSend(tempMessage, this.connectionIDs[cur]);
				}
			}
			catch (Exception e)
			{
				Log.WriteErrorToMainLog(this.ToString(), "sendFakeData", e.ToString());
			}
		}

		/// <summary>
		/// Stops the operation
		/// </summary>
		private void Stop()
		{
			if (this.isRunning)
			{
				// The flag is cleared first, so a repeat call does nothing and ReadGPSData stops
				// reading.
				this.isRunning = false;

				if (this.gpsHandle != IntPtr.Zero)
				{
					OperationConnectInternalGPS.GPSCloseDevice(this.gpsHandle);
					this.gpsHandle = IntPtr.Zero;
				}

				if (this.stopHandle != IntPtr.Zero)
				{
					// Setting the stop event makes the events thread wake at index 0 and leave its
					// loop.
					OperationConnectInternalGPS.EventModify(this.stopHandle, OperationConnectInternalGPS.EVENT_SET);
				}

				// Wait returning from GPS API - otherwise crash
				int retryCount = 0;
				// Polls once a second while an events thread runs. The event is set again from the
				// third try onward, and after seven tries the thread is aborted. Up to about seven
				// seconds can pass before the handles are closed.
				while (!this.nativeStopEventRaised && this.gpsEventsThread != null)
				{
					if ((++retryCount) > 7)
					{ // If retry count exceeds 7 then exit loop
						try
						{
							// Now try to abort the thread
							if (this.gpsEventsThread != null)
							{
								this.gpsEventsThread.Abort();
							}
						}
						catch (Exception e)
						{
							Log.WriteInfoToMainLog(this.ToString(), "Stop", "Got error trying to abort a thread: " + e.ToString());
						}
						break;
					}

					if ((retryCount > 2) && (this.stopHandle != IntPtr.Zero))
					{//retry the EventModify
						OperationConnectInternalGPS.EventModify(this.stopHandle, OperationConnectInternalGPS.EVENT_SET);
					}

					System.Threading.Thread.Sleep(1000);

				}
				// The flag is reset so that a later Start and Stop cycle waits again.
				this.nativeStopEventRaised = false;

				if (this.newLocationHandle != IntPtr.Zero)
				{
					OperationConnectInternalGPS.CloseHandle(this.newLocationHandle);
					this.newLocationHandle = IntPtr.Zero;
				}

				if (this.deviceStateChangedHandle != IntPtr.Zero)
				{
					OperationConnectInternalGPS.CloseHandle(this.deviceStateChangedHandle);
					this.deviceStateChangedHandle = IntPtr.Zero;
				}

				if (this.stopHandle != IntPtr.Zero)
				{
					OperationConnectInternalGPS.CloseHandle(this.stopHandle);
					this.stopHandle = IntPtr.Zero;
				}

				this.gpsEventsThread = null;
				if(hPort != IntPtr.Zero)
				{
					try
					{
						CloseHandle(this.hPort.ToInt32());
					}
					catch
					{
					}
					this.hPort = IntPtr.Zero;
				}
				
				// Every attached connection is told that the operation is complete before the list
				// is cleared.
				for(int cur = 0; cur < this.connectionIDs.Count; cur++)
				{
					this.InvokeOperationComplete(this, this.connectionIDs[cur]);
				}
				this.connectionIDs.Clear();
			}
		}

		/// <summary>
		/// Asks the operation to stop
		/// </summary>
		public override void Stop(Guid connectionID)
		{
			// While other connections remain, only this caller is detached and the shared GPS
			// session keeps running.
			if(this.connectionIDs.Count > 1)
			{
				this.connectionIDs.Remove(connectionID);
				this.InvokeOperationComplete(this, connectionID);
			}
			else
			{
				this.Stop();
			}
		}
	}
}
