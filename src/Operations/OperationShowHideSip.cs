using System;
using System.Runtime.InteropServices;
using IxbeVio.Protocols.CalrifenProtocol.Messages;

namespace IxbeVio.Operations
{
    //Operation class is used for handling the reply-message "WPShowHideSip"
    class OperationShowHideSip : NonSharedOperationBase
    {
        public enum SIPStatus {SIP_HIDE, SIP_SHOW};
        [DllImport("coredll.dll")]
        static extern int SipShowIM(int status);
        
        private int action = -1;

        struct Rect 
        {       
            public int left;
            public int top;
            public int right;
            public int bottom;
        }

        /// <summary>
        /// Each SIPInfo field must match the native structure in order and size. C# structs are
        /// laid out sequentially by default, so reordering or adding fields breaks SipGetInfo.
        /// </summary>
        struct SIPInfo 
        {       
            public int cbSize;
            public int fdwFlags;
            public Rect rcVisibleDesktop;
            public Rect rcSipRect;
            public int dwImDataSize;
            public int pvImData;
        }


        [DllImport("coredll", SetLastError = true)]
        static extern bool SipGetInfo(ref SIPInfo si);

        /// <summary>
        /// action goes to SipShowIM unchanged, so it must already be the native show or hide value.
        /// </summary>
        public OperationShowHideSip(int action, Guid connectionID, WPMessageBase message)
        {
            httpOrigin = message.OriginatesFromHttp;
            this.action = action;
            this.connectionID = connectionID;
            this.operationType = OperationTypes.NonSharedOperation;
        }

        public override void Start()
        {
            // The keyboard is shown or hidden first, so the height read below reflects its new
            // state.
            OperationShowHideSip.SipShowIM(action);
            
            SIPInfo si = new SIPInfo();
            // SipGetInfo expects cbSize to hold the structure size before the call.
            si.cbSize = Marshal.SizeOf(typeof(SIPInfo));

            OperationShowHideSip.SipGetInfo(ref si);

            // The reply carries the keyboard rectangle's height. For example, top 240 and bottom
            // 320 give 80.
            WPMessageBase message = this.creator.CreateShowHideSipReply(si.rcSipRect.bottom - si.rcSipRect.top);
            message.OriginatesFromHttp = httpOrigin;

            InvokeNewMessageToSend(message, connectionID);
            InvokeOperationComplete(this, ConnectionID);	
        }

        public override void Stop()
        {
        }
    }
}
