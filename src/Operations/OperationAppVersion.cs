using System;
using IxbeVio.Common;
using IxbeVio.Protocols.CalrifenProtocol.Messages;

namespace IxbeVio.Operations
{
    /// <summary>
    /// Replies with the assembly version string. Nothing is cached, so each inquiry reads it again.
    /// </summary>
    class OperationAppVersion : NonSharedOperationBase
    {


        public OperationAppVersion(Guid connectionID, WPMessageBase message)
        {
            this.httpOrigin = message.OriginatesFromHttp;
            this.connectionID = connectionID;
            this.operationType = OperationTypes.NonSharedOperation;
        }


        public override void Start()
        {
            // The string is passed into the reply unchanged.
            string version = Common.Util.GetAssemblyVersion();
            WPMessageBase wpMessageBase = this.creator.CreateAppVersionReply(version);
            wpMessageBase.OriginatesFromHttp = httpOrigin;

            InvokeNewMessageToSend(wpMessageBase, connectionID);
            InvokeOperationComplete(this, ConnectionID);
        }

        public override void Stop()
        {

        }
    }
}
