using System;
using IxbeVio.Common;
using IxbeVio.Protocols.CalrifenProtocol.Messages;

namespace IxbeVio.Operations
{
    /// <summary>
    /// Answers an IMEI inquiry with the IMEI read from the radio layer when Start runs.
    /// </summary>
    class OperationIMEI : NonSharedOperationBase
    {
        public OperationIMEI(Guid connectionID, WPMessageBase message)
        {
            this.httpOrigin = message.OriginatesFromHttp;
            this.connectionID = connectionID;
            this.operationType = OperationTypes.NonSharedOperation;
        }

        public override void Start()
        {
            WPMessageBase message = creator.CreateIMEIReply(Ril.GetIMEI());
            message.OriginatesFromHttp = httpOrigin;

            InvokeNewMessageToSend(message, connectionID);
            InvokeOperationComplete(this, ConnectionID);
        }

        public override void Stop()
        {
        }
    }
}
