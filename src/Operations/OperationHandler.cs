using System;
using System.Collections.Generic;

using IxbeVio.Common;
using IxbeVio.Protocols.CalrifenProtocol.Messages;

namespace IxbeVio.Operations
{
    /// <summary>
    /// Starts the operation that answers each inquiry and passes its messages and its completion
    /// on. Non-shared operations are made anew for each inquiry; the backlight and the internal
    /// GPS each have one shared instance, and a Bluetooth GPS one for each device; two Starts of
    /// one shared instance never run at once.
    /// </summary>
    internal class OperationHandler
    {
        #region Delegates and Events
        public delegate void NewMessageToSendHandler(WPMessageBase wpMessage, Guid connectionID);
        public delegate void OperationCompleteHandler(Guid connectionID);
        public delegate void SystemMessageHandler(string message);

        public event NewMessageToSendHandler NewMessageToSend;
        public event OperationCompleteHandler OperationComplete;
        public event SystemMessageHandler SystemMessage;
        #endregion

        #region Fields
        /// <summary>
        /// Only non-shared operations in progress. Each one leaves the list on its completion, on
        /// StopOperations, or when HandleWPMessage fails for its connection.
        /// </summary>
        private List<NonSharedOperationBase> runningOperations = new List<NonSharedOperationBase>();
        /// <summary>
        /// The shared instances are created on first need and are never cleared here, so once set,
        /// a reference read outside the lock stays valid.
        /// </summary>
        private OperationActivateBacklight backlightOperation;
        private OperationConnectInternalGPS internalGPSOperation;
        /// <summary>
        /// Keyed by the inquiry's DeviceAddress: one shared operation per device, built from the
        /// first inquiry for that address.
        /// </summary>
        private Dictionary<string, OperationConnectBluetoothGPS> bluetoothGPSOperations = new Dictionary<string, OperationConnectBluetoothGPS>();
        /// <summary>
        /// Guards the list, the dictionary and the creation of the shared instances. Each shared
        /// instance's Start is serialised on that instance's own lock, so a slow Start does not
        /// hold up other inquiries.
        /// </summary>
        private object lockObject = new object();
        #endregion

        #region Public methods
        /// <summary>
        /// Starts the operation for the message's type on the connection. A message that no
        /// operation answers, or an operation that fails, is logged and its connection completed.
        /// </summary>
        public void HandleWPMessage(WPMessageBase wpMessage, Guid connectionID)
        {
            try
            {
                switch (wpMessage.MessageType)
                {
                    case WPMessageTypes.ActivateBacklightInquiry:
                        // Creating the instance under lockObject keeps two first inquiries from
                        // each making and registering one. Register runs once per instance,
                        // because each registration would forward every event again.
                        lock (this.lockObject)
                        {
                            if (this.backlightOperation == null)
                                this.backlightOperation = (OperationActivateBacklight)this.Register(new OperationActivateBacklight(wpMessage));
                        }
                        // The instance itself is the lock, so Starts of one shared operation queue
                        // while other inquiries go on.
                        lock (this.backlightOperation)
                        {
                            this.backlightOperation.Start(wpMessage, connectionID);
                        }
                        return;

                    case WPMessageTypes.ConnectInternalGPSInquiry:
                        lock (this.lockObject)
                        {
                            if (this.internalGPSOperation == null)
                                this.internalGPSOperation = (OperationConnectInternalGPS)this.Register(new OperationConnectInternalGPS(wpMessage));
                        }
                        lock (this.internalGPSOperation)
                        {
                            this.internalGPSOperation.Start(wpMessage, connectionID);
                        }
                        return;

                    case WPMessageTypes.ConnectBluetoothGPSInquiry:
                        WPConnectBluetoothGPSInquiry bluetoothInquiry = (WPConnectBluetoothGPSInquiry)wpMessage;
                        OperationConnectBluetoothGPS bluetoothOperation;
                        lock (this.lockObject)
                        {
                            // A later inquiry for the same address joins the existing operation,
                            // and its own message is still passed to Start.
                            if (!this.bluetoothGPSOperations.TryGetValue(bluetoothInquiry.DeviceAddress, out bluetoothOperation))
                            {
                                bluetoothOperation = (OperationConnectBluetoothGPS)this.Register(new OperationConnectBluetoothGPS(bluetoothInquiry));
                                this.bluetoothGPSOperations[bluetoothInquiry.DeviceAddress] = bluetoothOperation;
                            }
                        }
                        lock (bluetoothOperation)
                        {
                            bluetoothOperation.Start(wpMessage, connectionID);
                        }
                        return;
                }

                // Reached only for types that have no shared operation.
                NonSharedOperationBase operation = this.CreateOperation(wpMessage, connectionID);
                // The connection is still completed, so listeners learn the inquiry is done even
                // though nothing is sent.
                if (operation == null)
                {
                    string info = "No operation answers " + wpMessage.MessageType.ToString() + ".";
                    Log.WriteWarningToMainLog(this.ToString(), "HandleWPMessage", info);
                    this.InvokeSystemMessage(info);
                    this.InvokeOperationComplete(connectionID);
                    return;
                }

                // Listed and registered before Start, because an operation may send and complete
                // inside Start, as OperationSystemTime does. Its completion must find it in the
                // list and a subscribed handler, or it would stay listed and its messages would be
                // lost.
                lock (this.lockObject)
                {
                    this.runningOperations.Add(operation);
                }
                this.Register(operation);
                operation.Start();
            }
            catch (Exception e)
            {
                // Every non-shared operation of the connection is dropped, not only the one that
                // threw, and the connection is completed.
                Log.WriteErrorToMainLog(this.ToString(), "HandleWPMessage", e.ToString());
                this.InvokeSystemMessage("Operation for " + wpMessage.MessageType.ToString() + " failed: " + e.Message);
                this.RemoveOperations(connectionID);
                this.InvokeOperationComplete(connectionID);
            }
        }

        /// <summary>
        /// Stops what runs for the connection.
        /// </summary>
        public void StopOperations(Guid connectionID)
        {
            // Stop runs outside lockObject on operations already removed, so a completion they
            // raise finds nothing left to remove.
            foreach (NonSharedOperationBase operation in this.RemoveOperations(connectionID))
            {
                operation.Stop();
            }

            List<SharedAsyncOperationBase> sharedOperations;
            lock (this.lockObject)
            {
                // A copy, so the enumeration cannot be broken by HandleWPMessage adding a device
                // meanwhile.
                sharedOperations = new List<SharedAsyncOperationBase>(this.bluetoothGPSOperations.Values);
            }
            if (this.internalGPSOperation != null)
                sharedOperations.Add(this.internalGPSOperation);
            foreach (SharedAsyncOperationBase operation in sharedOperations)
            {
                // Only shared operations that hold the connection are stopped, and only for that
                // connection.
                if (operation.connectionIDs.Contains(connectionID))
                    operation.Stop(connectionID);
            }
        }
        #endregion

        #region Private methods
        /// <summary>
        /// Returns null for any type with no non-shared operation, which includes the replies and
        /// the three shared inquiry types.
        /// </summary>
        private NonSharedOperationBase CreateOperation(WPMessageBase wpMessage, Guid connectionID)
        {
            switch (wpMessage.MessageType)
            {
                case WPMessageTypes.AppVersionInquiry:
                    return new OperationAppVersion(connectionID, wpMessage);
                case WPMessageTypes.InternalGPSAvailableInquiry:
                    return new OperationInternalGPSAvailable(connectionID, wpMessage);
                case WPMessageTypes.SendSMSInquiry:
                    return new OperationSendSMS(connectionID, (WPSendSMSInquiry)wpMessage);
                case WPMessageTypes.SoundInquiry:
                    return new OperationPlaySound(connectionID, (WPSoundInquiry)wpMessage);
                case WPMessageTypes.SIPInquiry:
                    return new OperationSip(connectionID, wpMessage);
                case WPMessageTypes.UtcOffsetInquiry:
                    return new OperationUtcOffset(connectionID, wpMessage);
                case WPMessageTypes.PlatformNameInquiry:
                    return new OperationPlatformName(connectionID, wpMessage);
                case WPMessageTypes.ShowSipInquiry:
                    return new OperationShowHideSip((int)OperationShowHideSip.SIPStatus.SIP_SHOW, connectionID, wpMessage);
                case WPMessageTypes.HideSipInquiry:
                    return new OperationShowHideSip((int)OperationShowHideSip.SIPStatus.SIP_HIDE, connectionID, wpMessage);
                case WPMessageTypes.SipHeightInquiry:
                    return new OperationSipHeight(connectionID, wpMessage);
                case WPMessageTypes.ExternalApiInquiry:
                    return new OperationExternalApi(connectionID, (WPExternalApiInquiry)wpMessage);
                case WPMessageTypes.CellIDInquiry:
                    return new OperationCellID(connectionID, wpMessage);
                case WPMessageTypes.IMEIInquiry:
                    return new OperationIMEI(connectionID, wpMessage);
                case WPMessageTypes.SystemTimeInquiry:
                    return new OperationSystemTime(connectionID, wpMessage);
                case WPMessageTypes.HTTPWebGatewayInquiry:
                    return new OperationHTTPWebGateway(connectionID, (WPHTTPWebGatewayInquiry)wpMessage);
                case WPMessageTypes.BluetoothDeviceListInquiry:
                    return new OperationBluetoothDeviceList(connectionID, wpMessage);
                default:
                    return null;
            }
        }

        /// <summary>
        /// Returns its argument so callers can register and store in one expression.
        /// </summary>
        private OperationBase Register(OperationBase operation)
        {
            operation.NewMessageToSend += new OperationBase.NewMessageToSendHandler(this.operation_NewMessageToSend);
            operation.OperationComplete += new OperationBase.OperationCompleteHandler(this.operation_OperationComplete);
            return operation;
        }

        private List<NonSharedOperationBase> RemoveOperations(Guid connectionID)
        {
            List<NonSharedOperationBase> removed = new List<NonSharedOperationBase>();
            lock (this.lockObject)
            {
                // Runs backwards so RemoveAt does not shift entries still to be visited. Returns
                // an empty list when the connection has none.
                for (int i = this.runningOperations.Count - 1; i >= 0; i--)
                {
                    if (this.runningOperations[i].ConnectionID == connectionID)
                    {
                        removed.Add(this.runningOperations[i]);
                        this.runningOperations.RemoveAt(i);
                    }
                }
            }
            return removed;
        }

        private void operation_NewMessageToSend(WPMessageBase wpMessage, Guid connectionID)
        {
            // Copied first, so a handler removed between the test and the call cannot leave null
            // to invoke.
            NewMessageToSendHandler handler = this.NewMessageToSend;
            if (handler != null)
                handler(wpMessage, connectionID);
        }

        private void operation_OperationComplete(OperationBase operation, Guid connectionID)
        {
            // Shared operations are never in runningOperations; for them the completion is only
            // forwarded.
            NonSharedOperationBase nonShared = operation as NonSharedOperationBase;
            if (nonShared != null)
            {
                lock (this.lockObject)
                {
                    this.runningOperations.Remove(nonShared);
                }
            }
            this.InvokeOperationComplete(connectionID);
        }

        private void InvokeOperationComplete(Guid connectionID)
        {
            OperationCompleteHandler handler = this.OperationComplete;
            if (handler != null)
                handler(connectionID);
        }

        private void InvokeSystemMessage(string message)
        {
            SystemMessageHandler handler = this.SystemMessage;
            if (handler != null)
                handler(message);
        }
        #endregion
    }
}
