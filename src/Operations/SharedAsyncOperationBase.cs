using System;
using System.Collections.Generic;
using IxbeVio.Protocols.CalrifenProtocol.Messages;

namespace IxbeVio.Operations
{
    /// <summary>
    /// Base for operations that one running instance serves to every connection that joins it;
    /// connectionIDs lists those connections.
    /// </summary>
    internal abstract class SharedAsyncOperationBase : OperationBase
    {
        public List<Guid> connectionIDs = new List<Guid>();

        public abstract void Start(WPMessageBase wpMessage, Guid connectionID);
        public abstract void Stop(Guid connectionID);
    }
}
