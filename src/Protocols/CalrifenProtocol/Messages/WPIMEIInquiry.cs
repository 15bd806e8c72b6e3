using IxbeVio.Common;

namespace IxbeVio.Protocols.CalrifenProtocol.Messages
{
    /// <summary>
    /// <para>
    ///     <b>Calrifen Protocol message</b>
    ///     The WPIMEIInquiry message. Message type number 98.
    /// </para>
    /// </summary>
    class WPIMEIInquiry : WPMessageBase
    {
        /// <summary>
        /// <para>
        ///     Constructor
        /// </para>
        /// </summary>
        public WPIMEIInquiry()
        {
            this.messageType = WPMessageTypes.IMEIInquiry;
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
            int messageId = 98;
            int noOfBytes = Util.GetNoOfBytes(messageId);

            return Convertion.ToByteArray(messageId, noOfBytes);
        }
    }
}
