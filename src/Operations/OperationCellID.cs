using System;
using IxbeVio.Common;
using IxbeVio.Protocols.CalrifenProtocol.Messages;

namespace IxbeVio.Operations
{
    /// <summary>
    /// Answers a cell ID inquiry with tower data read from the radio layer when Start runs.
    /// </summary>
    class OperationCellID : NonSharedOperationBase
    {


        public OperationCellID(Guid connectionID, WPMessageBase message)
        {
            this.httpOrigin = message.OriginatesFromHttp;
            this.connectionID = connectionID;
            this.operationType = OperationTypes.NonSharedOperation;
        }


        public override void Start()
        {
            //Retrieve the current cell tower information from the radio interface layer
            string cellTowerInfo = Ril.GetCellTowerInfo();

            // The tower string goes into the reply unchanged, in whatever format
            // Ril.GetCellTowerInfo produces.
            WPMessageBase message = creator.CreateCellIDReply(cellTowerInfo);
            message.OriginatesFromHttp = httpOrigin;

            InvokeNewMessageToSend(message, connectionID);
            InvokeOperationComplete(this, ConnectionID);
        }

        public override void Stop()
        {

        }
    }
}
