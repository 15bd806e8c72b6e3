using IxbeVio.Common;

namespace IxbeVio.Protocols.CalrifenProtocol.Messages
{
    /// <summary>
    /// <para>
    ///     <b>Calrifen Protocol message</b>
    ///     The WPConnectBluetoothGPSInquiry message. Message type number 
    ///     3.
    /// </para>
    /// </summary>
    class WPConnectBluetoothGPSInquiry : WPMessageBase
    {
        /// <summary>
        /// <para>
        ///     Constructor
        /// </para>
        /// </summary>
        public WPConnectBluetoothGPSInquiry(string deviceAddress)
        {
            this.messageType = WPMessageTypes.ConnectBluetoothGPSInquiry;
            this.deviceAddress = deviceAddress;
        }

        /// <summary>
        /// <para>
        ///     Converts it self to a byte array
        /// </para>
        /// </summary>
        public override byte[] ToByteMessage()
        {
            int messageId = 3;
            int noOfBytes = Util.GetNoOfBytes(messageId);
            byte[] arrMessageId = Convertion.ToByteArray(messageId, noOfBytes);
            byte[] arrDeviceAddress =
                Convertion.ToByteArray(deviceAddress);

            // The type number is followed directly by the address bytes, and no length field is
            // written between them.
            return Util.CombineArrays(arrMessageId, arrDeviceAddress);
        }

        /// <summary>
        /// <para>
        ///     <b>Getter</b>
        ///     DeviceAddress property.
        /// </para>
        /// </summary>
        public string DeviceAddress
        {
            get { return this.deviceAddress; }
        }

        private string deviceAddress;
    }
}
