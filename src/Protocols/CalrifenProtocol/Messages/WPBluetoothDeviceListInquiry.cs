using IxbeVio.Common;

namespace IxbeVio.Protocols.CalrifenProtocol.Messages
{
    /// <summary>
    /// <para>
    ///     <b>Calrifen Protocol message</b>
    ///     The WPBluetoothDeviceListInquiry message. Messages type number
    ///     2.
    /// </para>
    /// </summary>
    class WPBluetoothDeviceListInquiry : WPMessageBase
    {
        /// <summary>
        /// <para>
        ///     Constructor.
        /// </para>
        /// </summary>
        public WPBluetoothDeviceListInquiry()
        {
            this.messageType = WPMessageTypes.BluetoothDeviceListInquiry;
        }

        /// <summary>
        /// <para>
        ///     Converts it self to a byte array
        /// </para>
        /// </summary>
        public override byte[] ToByteMessage()
        {
            // The message is the type number alone, with no length field or payload. Its width
            // comes from Util.GetNoOfBytes.
            int messageId = 2;
            int noOfBytes = Util.GetNoOfBytes(messageId);

            return Convertion.ToByteArray(messageId, noOfBytes);
        }
    }
}
