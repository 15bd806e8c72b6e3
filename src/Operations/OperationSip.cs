using System;
using System.Runtime.InteropServices;

using IxbeVio.Common;
using IxbeVio.Protocols.CalrifenProtocol;
using IxbeVio.Protocols.CalrifenProtocol.Messages;

namespace IxbeVio.Operations
{
    /// <summary>
    /// <para>
    ///     Implements the thing for the WPHideSipInquiry and friends...
    /// </para>
    /// </summary>
    internal class OperationSip : NonSharedOperationBase
    {
        // The P/Invoke declarations for reading info about
        // the current software input panel.
        private const int SPI_GETPLATFORMVERSION = 256; // 0x0100

        // http://msdn2.microsoft.com/en-us/library/ms881080.aspx
        private struct RECT
        {
            public int left;
            public int right;
            public int bottom;
            public int top;
        }

        // http://msdn2.microsoft.com/en-us/library/ms881164.aspx
        private struct SIPINFO
        {
            public int pClsid;
            public int fdwFlags;
            public RECT rcVisibleDesktop;
            public RECT rcSipRect;
            public int dwImDataSize;
            public int pvImData;
        }

        /// <summary>
        /// These are the answer codes sent in the SIP reply. -1 covers both an unrecognised input
        /// method and a failed query.
        /// </summary>
        private static int HTC_TOUCH_SERIES_20_DIGIT = 1;
        private static int HTC_TOUCH_SERIES_12_DIGIT = 2;
        private static int HTC_TOUCH_SERIES_VIRTUAL_KEYBOARD = 3;

        // http://msdn2.microsoft.com/en-us/library/ms881013.aspx

        [DllImport("coredll")]
        static extern bool SipGetCurrentIM(ref SIPINFO si);

        [DllImport("coredll")]
        static extern bool SipGetInfo(ref SIPINFO si);

        [DllImport("coredll.dll", EntryPoint = "SystemParametersInfo",
            SetLastError = true)]
        private static extern int SystemParametersInfoString(int uiAction,
             int uiParam, System.Text.StringBuilder pvParam, int fWinIni);

        /// <summary>
        ///     Constructor
        /// </summary>
        public OperationSip(Guid connectionID, WPMessageBase message)
        {
            this.httpOrigin = message.OriginatesFromHttp;
            this.connectionID = connectionID;
            this.operationType =
                OperationBase.OperationTypes.NonSharedOperation;
        }

        /// <summary>
        /// <para>
        ///     Start executing the command.
        /// </para>
        /// </summary>
        public override void Start()
        {
            SIPINFO sipInfo = new SIPINFO();
            bool success = false;

            try
            {
                // Any exception from the native call is swallowed, and success stays false.
                success = SipGetCurrentIM(ref sipInfo);
            }
            catch (Exception)
            {
            }

            if (!success)
            {
                // -1 matches none of the cases below, so a failed call always falls through to the
                // default answer.
                sipInfo.pClsid = -1;
            }

            int answer;

            // Only these three values map to a keyboard code; any other value yields -1.
            switch (sipInfo.pClsid)
            {
                // Htc Touch platform
                case 428691514:
                    answer = HTC_TOUCH_SERIES_12_DIGIT;
                    break;

                // Htc Touch Photo platform
                case 1655702937:
                    answer = HTC_TOUCH_SERIES_20_DIGIT;
                    break;

                // Htc Touch Pro platform
                case 535355203:
                    answer = HTC_TOUCH_SERIES_VIRTUAL_KEYBOARD;
                    break;

                // Dunno...
                default:
                    answer = -1;
                    break;
            }
            
            // Build the response message.
            WPMessageBase wpMessage;

            wpMessage = this.creator.CreateSIPReply(answer);
            wpMessage.OriginatesFromHttp = this.httpOrigin;

            // Send it...
            InvokeNewMessageToSend(wpMessage, connectionID);
            // The reply is sent before completion is reported, and both happen inside this single
            // call.
            InvokeOperationComplete(this, this.ConnectionID);
        }

        /// <summary>
        ///     Never called...
        /// </summary>
        public override void Stop()
        {
            
        }       
    }
}
