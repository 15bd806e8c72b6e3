using System;
using System.IO;
using System.Threading;
using Franson.BlueTools;
using IxbeVio.Common;
using IxbeVio.Protocols.CalrifenProtocol.Messages;

namespace IxbeVio.Operations
{
    /// <summary>
    /// Connects to the serial port service of one Bluetooth GPS and forwards its NMEA data to
    /// every connection that asked for that device, until the last of them goes.
    /// </summary>
    internal class OperationConnectBluetoothGPS : SharedAsyncOperationBase
    {
        private const int BUFFER_SIZE = 1024;

        private string deviceAddress;
        private Stream serialPort;
        private bool firstPart = true;
        private object lockObject = new object();

        public OperationConnectBluetoothGPS(WPConnectBluetoothGPSInquiry message)
        {
            this.httpOrigin = message.OriginatesFromHttp;
            this.deviceAddress = message.DeviceAddress;
            this.operationType = OperationTypes.SharedAsyncOperation;
        }

        public override void Start(WPMessageBase wpMessage, Guid connectionID)
        {
            lock (this.lockObject)
            {
                // Added before the check, so a caller arriving while the port is open joins it and
                // receives the data from then on.
                this.connectionIDs.Add(connectionID);
                if (this.serialPort != null)
                    return;
                try
                {
                    this.serialPort = Manager.GetManager().ConnectSerialPort(this.deviceAddress);
                }
                catch (Exception e)
                {
                    Log.WriteErrorToMainLog(this.ToString(), "Start", "Could not connect to " + this.deviceAddress + ": " + e.ToString());
                }
            }

            // A failed connect completes every waiting connection, this one included.
            if (this.serialPort == null)
            {
                this.StopAll();
                return;
            }
            Thread readThread = new Thread(new ParameterizedThreadStart(this.ReadGPSData));
            // A background thread doesn't keep the process alive.
            readThread.IsBackground = true;
            // The stream is handed over so the reader can later tell whether its port is still the
            // current one.
            readThread.Start(this.serialPort);
        }

        public override void Stop(Guid connectionID)
        {
            // While other connections remain, only this caller is detached.
            bool others;
            lock (this.lockObject)
            {
                // The last connection to leave closes the port.
                others = this.connectionIDs.Count > 1;
                if (others)
                    this.connectionIDs.Remove(connectionID);
            }
            if (others)
                InvokeOperationComplete(this, connectionID);
            else
                this.StopAll();
        }

        /// <summary>
        /// Forwards what the device sends until it ends or the port is closed.
        /// </summary>
        private void ReadGPSData(object port)
        {
            Stream stream = (Stream)port;
            byte[] buffer = new byte[BUFFER_SIZE];
            try
            {
                int read;
                while ((read = stream.Read(buffer, 0, buffer.Length)) > 0)
                {
                    byte[] data = new byte[read];
                    Array.Copy(buffer, data, read);
                    WPGPSDataReply message = this.creator.CreateGPSDataReply(data);
                    // Only the first block read by this operation is marked as the first part.
                    message.IsFirstPart = this.firstPart;
                    message.OriginatesFromHttp = this.httpOrigin;
                    this.firstPart = false;
                    // A copy, so connections joining or leaving during the send don't break the
                    // loop.
                    foreach (Guid connectionID in this.connectionIDs.ToArray())
                    {
                        InvokeNewMessageToSend(message, connectionID);
                    }
                }
            }
            catch (Exception e)
            {
                // Closing the port from StopAll ends a blocked Read with an exception, so this is
                // logged as info, not an error.
                Log.WriteInfoToMainLog(this.ToString(), "ReadGPSData", e.ToString());
            }
            // Only the reader of the current port stops everything; once StopAll has run the field
            // is null and it is not run twice.
            if (stream == this.serialPort)
                this.StopAll();
        }

        /// <summary>
        /// Closes the port and completes every connection.
        /// </summary>
        private void StopAll()
        {
            Guid[] connections;
            lock (this.lockObject)
            {
                // Closing the port also ends the read thread.
                if (this.serialPort != null)
                {
                    this.serialPort.Close();
                    this.serialPort = null;
                }
                connections = this.connectionIDs.ToArray();
                this.connectionIDs.Clear();
            }
            foreach (Guid connectionID in connections)
            {
                InvokeOperationComplete(this, connectionID);
            }
        }
    }
}
