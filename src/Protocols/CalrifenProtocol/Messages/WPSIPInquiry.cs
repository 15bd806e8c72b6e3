using IxbeVio.Common;

namespace IxbeVio.Protocols.CalrifenProtocol.Messages
{
    /// <summary>
    /// <para>
    ///     <b>Calrifen Protocol message</b>
    ///     The WPSIPInquiry message. Message type number 91.
    /// </para>
    /// </summary>
    class WPSIPInquiry : WPMessageBase
    {
        /// <summary>
        /// <para>
        ///     Constructor
        /// </para>
        /// </summary>
        public WPSIPInquiry()
        {
            this.messageType = WPMessageTypes.SIPInquiry;
        }

        /// <summary>
        /// <para>
        ///     Converts it self to a byte array
        /// </para>
        /// </summary>
        public override byte[] ToByteMessage()
        {
            // The message is the type number alone, with no payload. Its width comes from
            // Util.GetNoOfBytes.
            int messageId = 91;
            int noOfBytes = Util.GetNoOfBytes(messageId);

            return Convertion.ToByteArray(messageId, noOfBytes);
        }
    }
}
