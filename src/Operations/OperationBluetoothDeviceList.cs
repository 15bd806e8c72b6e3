using System;
using Franson.BlueTools;
using IxbeVio.Common;
using IxbeVio.Protocols.CalrifenProtocol.Messages;

namespace IxbeVio.Operations
{
    /// <summary>
    /// Answers with the Bluetooth devices in range, one "name;address" line each; an empty list
    /// when discovery fails.
    /// </summary>
    class OperationBluetoothDeviceList : NonSharedOperationBase
    {
        public OperationBluetoothDeviceList(Guid connectionID, WPMessageBase message)
        {
            this.httpOrigin = message.OriginatesFromHttp;
            this.connectionID = connectionID;
            this.operationType = OperationTypes.NonSharedOperation;
        }

        public override void Start()
        {
            // The reply is created before discovery, so a failed discovery still sends it, with no
            // devices.
            WPBluetoothDeviceListReply message = this.creator.CreateBluetoothDeviceListReply();
            message.OriginatesFromHttp = httpOrigin;
            try
            {
                // Start returns only after discovery has ended and the reply is sent.
                foreach (Device device in Manager.GetManager().DiscoverDevices())
                {
                    message.AddDevice(device.Name, device.Address);
                }
            }
            catch (Exception e)
            {
                Log.WriteErrorToMainLog(this.ToString(), "Start", "Device discovery failed: " + e.ToString());
            }

            // Sending and completion happen whether or not discovery succeeded.
            InvokeNewMessageToSend(message, connectionID);
            InvokeOperationComplete(this, ConnectionID);
        }

        public override void Stop()
        {
        }
    }
}
