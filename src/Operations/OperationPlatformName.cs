using System;
using System.Runtime.InteropServices;

using IxbeVio.Common;
using IxbeVio.Protocols.CalrifenProtocol;
using IxbeVio.Protocols.CalrifenProtocol.Messages;

namespace IxbeVio.Operations
{
    /// <summary>
    /// <para>
    ///     Creates a OperationPlatformName object
    /// </para>
    /// </summary>
    internal class OperationPlatformName : NonSharedOperationBase
    {
        /// <summary>
        /// SystemParametersInfo action that fills the buffer with the device's OEM info string.
        /// </summary>
        private const int SPI_GETOEMINFO = 258;

        // http://www.pinvoke.net/default.aspx/coredll/SystemParametersInfo.html
        [DllImport("coredll.dll", EntryPoint = "SystemParametersInfo",
            SetLastError = true)]
        private static extern int SystemParametersInfoString(int uiAction,
            int uiParam, System.Text.StringBuilder pvParam, int fWinIni);

        /// <summary>
        /// <para>
        ///     OperationPlatformName message constructor
        /// </para>
        /// </summary>
        public OperationPlatformName(Guid connectionID,
            WPMessageBase message)
        {
            this.httpOrigin = message.OriginatesFromHttp;
            this.connectionID = connectionID;
            this.operationType =
                OperationBase.OperationTypes.NonSharedOperation;
        }

        /// <summary>
        /// <para>
        ///     Sends a WPMessageBase packet to the phone containing the
        ///     platform name
        /// </para>
        /// </summary>
        public override void Start()
        {
            // getPlatformName is static and can also be called without an operation instance.
            string PlatformName = getPlatformName();
            WPMessageBase wpMessage =
                creator.CreatePlatformNameReply(PlatformName);

            wpMessage.OriginatesFromHttp = this.httpOrigin;

            // Invoke the thing...
            InvokeNewMessageToSend(wpMessage, this.connectionID);
            // As in the other operations, the reply is sent first and completion is reported
            // afterwards.
            InvokeOperationComplete(this, this.ConnectionID);
        }

        /// <summary>
        /// <para>
        ///     Function for retreiving the Platform name o f the device
        /// </para>
        /// </summary>
        public static string getPlatformName()
        {
            // This value is returned when the native call reports failure or throws.
            string PlatformName = "UNKNOWN";

            try
            {
                System.Text.StringBuilder sb
                    = new System.Text.StringBuilder(256);

                // The buffer capacity is passed as uiParam. A non-zero return means the buffer was
                // filled.
                if (0 != SystemParametersInfoString(SPI_GETOEMINFO,
                            sb.Capacity, sb, 0))
                {
                    PlatformName = sb.ToString();
                }
            }
            catch (Exception e)
            {
                // The failure is logged and not rethrown, so callers always get a string back.
                Log.WriteErrorToMainLog("OperationPlatformName",
                    "getPlatformName", e.ToString());
            }

            return PlatformName;
        }
        

        /// <summary>
        /// <para>
        ///     Stops the operation. When called the operation should
        ///     stop it's execution if it's in a long/loop process and
        ///     stop all references to other parts so that the object
        ///     can be freed.
        /// </para>
        /// </summary>
        public override void Stop()
        {

        }
    }
}
