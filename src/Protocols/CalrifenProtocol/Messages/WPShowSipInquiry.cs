using IxbeVio.Common;

namespace IxbeVio.Protocols.CalrifenProtocol.Messages
{
    /// <summary>
    /// <para>
    ///     <b>Calrifen Protocol message</b>
    ///     The WPShowSipInquiry message. Message type number 96.
    /// </para>
    /// </summary>
    class WPShowSipInquiry : WPMessageBase
    {
        /// <summary>
        /// <para>
        ///     Constructor
        /// </para>
        /// </summary>
        public WPShowSipInquiry()
        {
            this.messageType = WPMessageTypes.ShowSipInquiry;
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
            int messageId = 96;
            int noOfBytes = Util.GetNoOfBytes(messageId);

            return Convertion.ToByteArray(messageId, noOfBytes);
        }
    }
}
