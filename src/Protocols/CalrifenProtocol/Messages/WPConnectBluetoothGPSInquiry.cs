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
            byte[] arrMessageId = Convertion.ToByteArray(messageId, 1);
            byte[] arrDeviceAddress =
                Convertion.ToByteArray(deviceAddress);
            byte[] arrLength =
                Convertion.ToByteArray(arrDeviceAddress.Length, 4);

            // The type number is followed by the address's length in four bytes, then the
            // address bytes.
            return Util.CombineArrays(Util.CombineArrays(arrMessageId, arrLength), arrDeviceAddress);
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
