using System;
using System.Runtime.InteropServices;
using IxbeVio.Protocols.CalrifenProtocol.Messages;

namespace IxbeVio.Operations
{
    //Operation class is used for handling the reply-message "WPSipHeight"
    class OperationSipHeight : NonSharedOperationBase
    {
        /// <summary>
        /// The bits of the SIP flags word; the panel is shown while SIPF_ON is set.
        /// </summary>
        public enum SIPStatus {
            SIPF_DOCKED = 2,
            SIPF_LOCKED = 4,
            SIPF_OFF = 0,
            SIPF_ON = 1
        }

        [DllImport("coredll.dll")]
        static extern int SipShowIM(int status);
        
        struct Rect 
        {       
            public int left;
            public int top;
            public int right;
            public int bottom;
        }

        /// <summary>
        /// Each SIPInfo field must match the native structure in order and size. C# structs are
        /// sequential by default, so reordering or adding fields breaks SipGetInfo.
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

        public OperationSipHeight(Guid connectionID, WPMessageBase message)
        {
            httpOrigin = message.OriginatesFromHttp;
            this.connectionID = connectionID;
            this.operationType = OperationTypes.NonSharedOperation;
        }

        public override void Start()
        {
            SIPInfo si = new SIPInfo();
            // SipGetInfo expects cbSize to hold the structure size before the call.
            si.cbSize = Marshal.SizeOf(typeof(SIPInfo));

            OperationSipHeight.SipGetInfo(ref si);

            int height = si.rcSipRect.bottom - si.rcSipRect.top;
            // A hidden panel (SIPF_ON not set, whatever the other bits) has height 0; a shown one
            // keeps the measured height, e.g. top 240 and bottom 320 give 80.
            if ((si.fdwFlags & (int)SIPStatus.SIPF_ON) == (int)SIPStatus.SIPF_OFF)
            {
                height = 0;
            }

            WPMessageBase message = this.creator.CreateSipHeightReply(height);
            message.OriginatesFromHttp = httpOrigin;

            InvokeNewMessageToSend(message, connectionID);
            InvokeOperationComplete(this, ConnectionID);	
        }

        public override void Stop()
        {
        }
    }
}
