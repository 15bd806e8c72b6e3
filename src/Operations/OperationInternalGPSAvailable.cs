using System;
using IxbeVio.Protocols.CalrifenProtocol.Messages;
using IxbeVio.Common;

namespace IxbeVio.Operations
{
    internal class OperationInternalGPSAvailable : NonSharedOperationBase
    {
        public OperationInternalGPSAvailable(Guid connectionID, WPMessageBase message)
        {
            httpOrigin = message.OriginatesFromHttp;

            this.connectionID = connectionID;

            this.operationType = OperationTypes.NonSharedOperation;
        }

        public override void Start()
        {
            bool isAvailable = false;

            // The internal GPS counts as present only when the virtual port name starts with "COM"
            // or "GPD"; any other name gives false.
            string virtualPortName = Util.GetGPSIntermediateDriverVirtualPortName();

            if (virtualPortName.StartsWith("COM") || virtualPortName.StartsWith("GPD"))
            {
                isAvailable = true;
            }

            WPInternalGPSAvailableReply message = creator.CreateInternalGPSAvailableReply(isAvailable);

            // The reply keeps the inquiry's HTTP origin so it goes back the same way.
            message.OriginatesFromHttp = httpOrigin;

            InvokeNewMessageToSend(message, connectionID);

            // Reports completion at once, after the single reply is queued; Stop has nothing to
            // undo.
            InvokeOperationComplete(this, ConnectionID);
        }

        public override void Stop()
        {
            //Intentionally left empty
        }
    }
}
