using System;
using IxbeVio.Protocols.CalrifenProtocol.Messages;

namespace IxbeVio.Operations
{
    /// <summary>
    /// Base for operations bound to one connection at a time; IsOccupied tells whether one is in
    /// use.
    /// </summary>
    internal abstract class SharedSyncOperationBase : OperationBase
    {
        protected Guid connectionID;
        protected bool isOccupied;

        public abstract void Start(WPMessageBase wpMessage, Guid connectionID);
        public abstract void Stop();

        public Guid ConnectionID
        {
            get
            {
                return connectionID;
            }
        }

        public bool IsOccupied
        {
            get
            {
                return isOccupied;
            }
        }

    }
}
