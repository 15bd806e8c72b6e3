using System;
using System.Runtime.InteropServices;
using System.Threading;

namespace IxbeVio.Common
{
    /// <summary>
    /// Reads the serving cell tower and the IMEI through the radio interface layer (ril.dll).
    /// Each query opens the RIL, waits for the result callback and closes it again.
    /// </summary>
    static class Ril
    {
        #region Constants
        private const int RIL_RESULT_OK = 0x00000001;
        private const int RESULT_TIMEOUT = 5000;

        // Offsets in RILCELLTOWERINFO, after cbSize and dwParams.
        private const int MCC_OFFSET = 8;
        private const int MNC_OFFSET = 12;
        private const int LAC_OFFSET = 16;
        private const int CELLID_OFFSET = 20;

        // Offset of szSerialNumber in RILEQUIPMENTINFO, after three WCHAR[128] fields.
        private const int SERIAL_NUMBER_OFFSET = 8 + 3 * 128 * 2;
        #endregion

        #region Native
        private delegate void RILRESULTCALLBACK(int dwCode, int hrCmdID, IntPtr lpData, int cbData, int dwParam);
        private delegate void RILNOTIFYCALLBACK(int dwCode, IntPtr lpData, int cbData, int dwParam);

        [DllImport("ril.dll")]
        private static extern int RIL_Initialize(int dwIndex, RILRESULTCALLBACK pfnResult, RILNOTIFYCALLBACK pfnNotify, int dwNotificationClasses, int dwParam, out IntPtr lphRil);

        [DllImport("ril.dll")]
        private static extern int RIL_GetCellTowerInfo(IntPtr hRil);

        [DllImport("ril.dll")]
        private static extern int RIL_GetEquipmentInfo(IntPtr hRil);

        [DllImport("ril.dll")]
        private static extern int RIL_Deinitialize(IntPtr hRil);
        #endregion

        #region Public methods
        /// <summary>
        /// The serving cell as text: cell ID, LAC, MCC and MNC. Empty when the radio gives none.
        /// </summary>
        public static string GetCellTowerInfo()
        {
            return Query(true);
        }

        /// <summary>
        /// The phone's IMEI. Empty when the radio gives none.
        /// </summary>
        public static string GetIMEI()
        {
            return Query(false);
        }
        #endregion

        #region Private methods
        private static string Query(bool cellTower)
        {
            string result = string.Empty;
            AutoResetEvent resultReceived = new AutoResetEvent(false);

            RILRESULTCALLBACK resultCallback = delegate(int dwCode, int hrCmdID, IntPtr lpData, int cbData, int dwParam)
            {
                if (dwCode == RIL_RESULT_OK && lpData != IntPtr.Zero)
                {
                    if (cellTower)
                    {
                        result = "CellID:" + Marshal.ReadInt32(lpData, CELLID_OFFSET) +
                            " LAC:" + Marshal.ReadInt32(lpData, LAC_OFFSET) +
                            " MCC:" + Marshal.ReadInt32(lpData, MCC_OFFSET) +
                            " MNC:" + Marshal.ReadInt32(lpData, MNC_OFFSET);
                    }
                    else
                    {
                        result = Marshal.PtrToStringUni(new IntPtr(lpData.ToInt64() + SERIAL_NUMBER_OFFSET));
                    }
                }
                resultReceived.Set();
            };

            try
            {
                IntPtr hRil;
                if (RIL_Initialize(1, resultCallback, null, 0, 0, out hRil) < 0)
                {
                    Log.WriteErrorToMainLog("Ril", "Query", "RIL_Initialize failed.");
                    return result;
                }

                int request = cellTower ? RIL_GetCellTowerInfo(hRil) : RIL_GetEquipmentInfo(hRil);
                if (request >= 0 && !resultReceived.WaitOne(RESULT_TIMEOUT, false))
                    Log.WriteWarningToMainLog("Ril", "Query", "No result from the radio.");

                RIL_Deinitialize(hRil);
            }
            catch (Exception e)
            {
                Log.WriteErrorToMainLog("Ril", "Query", e.ToString());
            }
            GC.KeepAlive(resultCallback);
            return result;
        }
        #endregion
    }
}
