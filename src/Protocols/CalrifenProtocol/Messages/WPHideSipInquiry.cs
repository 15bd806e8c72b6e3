using IxbeVio.Common;

namespace IxbeVio.Protocols.CalrifenProtocol.Messages
{
    /// <summary>
    /// <para>
    ///     <b>Calrifen Protocol message</b>
    ///     The WPHideSipInquiry message. Message type number 97.
    /// </para>
    /// </summary>
    class WPHideSipInquiry : WPMessageBase
    {
        /// <summary>
        /// <para>
        ///     Constructor
        /// </para>
        /// </summary>
        public WPHideSipInquiry()
        {
            this.messageType = WPMessageTypes.HideSipInquiry;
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
            int messageId = 97;
            int noOfBytes = Util.GetNoOfBytes(messageId);

            return Convertion.ToByteArray(messageId, noOfBytes);
        }
    }
}
