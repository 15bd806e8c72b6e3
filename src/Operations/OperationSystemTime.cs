using System;
using IxbeVio.Common;
using IxbeVio.Protocols.CalrifenProtocol.Messages;

namespace IxbeVio.Operations
{
    /// <summary>
    /// Answers a system time inquiry with the local time's ticks since 1970-01-01.
    /// </summary>
    class OperationSystemTime : NonSharedOperationBase
    {
        public OperationSystemTime(Guid connectionID, WPMessageBase message)
        {
            this.httpOrigin = message.OriginatesFromHttp;
            this.connectionID = connectionID;
            this.operationType = OperationTypes.NonSharedOperation;
        }

        public override void Start()
        {
            // Ticks are 100 ns, and DateTime.Now is local, so this counts local clock time, not
            // UTC. Example: local 1970-01-02 00:00 gives 864,000,000,000.
            long ticks = DateTime.Now.Ticks - new DateTime(1970, 1, 1).Ticks;
            WPMessageBase message = this.creator.CreateSystemTimeReply(ticks);
            message.OriginatesFromHttp = httpOrigin;

            InvokeNewMessageToSend(message, connectionID);
            InvokeOperationComplete(this, ConnectionID);
        }

        public override void Stop()
        {
        }
    }
}
