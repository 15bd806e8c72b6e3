using System;

using IxbeVio.Common;
using IxbeVio.Protocols.CalrifenProtocol;
using IxbeVio.Protocols.CalrifenProtocol.Messages;

namespace IxbeVio.Operations
{
    /// <summary>
    /// <para>
    ///     Implements a base class for operations sent back from the
    ///     Java/.NET plugin.
    /// </para>
    /// </summary>
    abstract class OperationBase
    {
        /// <summary>
        /// <para>
        ///     A delegate for invoking the NewMessageToSendHandler
        /// </para>
        /// </summary>
        public delegate void NewMessageToSendHandler(WPMessageBase wpMessage,
            Guid connectionID);

        /// <summary>
        /// <para>
        ///     A delegate for invoking the OperationCompleteHandler
        /// </para>
        /// </summary>
        public delegate void OperationCompleteHandler(OperationBase operation,
            Guid connectionID);

        /// <summary>
        /// <para>
        ///     Operation types capable of being represented as instances of
        ///     OperationBase.
        /// </para>
        /// </summary>
        internal enum OperationTypes
        {
            /// <summary>
            /// For operations not being shared with other protocols
            /// </summary>
            NonSharedOperation,
            /// <summary>
            /// For operations shared with other protocols, done via
            /// synchronous means (traditional method calls f.ex).
            /// </summary>
            SharedSyncOperation,
            /// <summary>
            /// For operations shared with other protocols, done via
            /// asynchronous means (events and such).
            /// </summary>
            SharedAsyncOperation
        }

        /// <summary>
        /// <para>
        ///     <b>Friend property</b>
        ///     Used by the CalrifenPhone* classes.
        /// </para>
        /// </summary>
        protected WPCreator creator = new WPCreator();

        /// <summary>
        /// <para>
        ///     <b>Event</b>
        ///     New message to send has been "created".
        /// </para>
        /// </summary>
        public event NewMessageToSendHandler NewMessageToSend;

        /// <summary>
        /// <para>
        ///     <b>Event</b>
        ///     The operation has completed.
        /// </para>
        /// </summary>
        public event OperationCompleteHandler OperationComplete;

        /// <summary>
        /// <para>
        ///     Getter for the type of operation the instance represents.
        /// </para>
        /// </summary>
        public OperationTypes OperationType
        {
            // If a subclass never assigns operationType, this returns NonSharedOperation, the
            // enum's zero value.
            get { return this.operationType; }
        }

        /// <summary>
        /// <para>
        ///     Stores what type of operation the instance represents.
        /// </para>
        /// <para>
        ///     <b>Internal type</b> 
        /// </para>
        /// </summary>
        protected OperationTypes operationType;

        /// <summary>
        /// Indicator wheter the operation has sent a new message to a
        /// phone.
        /// </summary>
        protected bool messagesIsSent;

        /// <summary>
        /// Subclass constructors copy this from the inquiry and stamp it on every reply they send.
        /// </summary>
        public bool httpOrigin;

        /// <summary>
        /// Getter for the messagesIsSent property.
        /// </summary>
        public bool MessagesIsSent
        {
            // Becomes true after the first message that had a subscriber, and this class never
            // resets it.
            get { return this.messagesIsSent; }
        }

        /// <summary>
        /// <para>
        ///     <b>Event invoker</b>
        /// </para>
        /// </summary>
        protected void InvokeNewMessageToSend(WPMessageBase wpMessage,
            Guid connectionID)
        {
            // copy the reference since it might have changed by the time
            // we actually fire the event
            NewMessageToSendHandler handler = this.NewMessageToSend;
            // If there is no subscriber, the message is dropped and messagesIsSent stays false.
            if (handler != null)
            {
                // Invoke it	
                this.messagesIsSent = true;
                handler(wpMessage, connectionID);
            }
        }

        /// <summary>
        /// <para>
        ///     <b>Event invoker</b>
        /// </para>
        /// </summary>
        protected void InvokeOperationComplete(OperationBase operation,
            Guid connectionID)
        {
            // copy the reference since it might have changed by the time
            // we actually fire the event
            OperationCompleteHandler handler = this.OperationComplete;
            // If there is no subscriber, completion goes unreported.
            if (handler != null)
            {
                // Invoke it	
                handler(operation, connectionID);
            }
        }
    }

    /// <summary>
    /// <para>
    ///     Implements a base class for non-shared operations sent back from
    ///     the Java/.NET plugin.
    /// </para>
    /// </summary>
    abstract class NonSharedOperationBase : OperationBase
    {
        /// <summary>
        /// <para>
        ///     <b>Protected member class</b>
        ///     The connection ID belonging to this instance.
        /// </para>
        /// </summary>
        protected Guid connectionID;

        /// <summary>
        /// <para>
        ///     Getter for the connection ID of the operation.
        /// </para>
        /// </summary>
        public Guid ConnectionID
        {
            get { return this.connectionID; }
        }

        /// <summary>
        /// <para>
        ///     Starts the operation.
        /// </para>
        /// </summary>
        public abstract void Start();

        /// <summary>
        /// <para>
        ///     Stops the operation non-gracefully, might why might cause
        ///     dead locks.
        /// </para>
        /// </summary>
        public abstract void Stop();
    }
}
