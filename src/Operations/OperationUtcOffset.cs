using System;

using IxbeVio.Common;
using IxbeVio.Protocols.CalrifenProtocol.Messages;

namespace IxbeVio.Operations
{
	internal class OperationUtcOffset : NonSharedOperationBase
	{
		public OperationUtcOffset(Guid connectionID, WPMessageBase message)
		{
            this.httpOrigin = message.OriginatesFromHttp;
            this.connectionID = connectionID;
            this.operationType = OperationTypes.NonSharedOperation;
        }

        public override void Start()
        {
        	// Only offset.Hours is sent, so minutes are dropped: a zone at UTC+5:30 is reported as
        	// 5, and UTC-3:30 as -3.
        	DateTime dt = DateTime.Now;
            TimeZone timeZone = TimeZone.CurrentTimeZone;
            TimeSpan offset = timeZone.GetUtcOffset(dt);
            int offsetInHours = offset.Hours;

            WPMessageBase offsetReply = this.creator.CreateUtcOffsetReply(offsetInHours);
            offsetReply.OriginatesFromHttp = this.httpOrigin;

            // The reply is queued before completion is signalled, so the connection is still known
            // when the message is sent.
            this.InvokeNewMessageToSend(offsetReply, this.connectionID);
            this.InvokeOperationComplete(this, this.ConnectionID);
        }

        public override void Stop()
        {
        }
		
	}
}
