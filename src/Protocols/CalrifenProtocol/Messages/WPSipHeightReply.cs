using IxbeVio.Common;

namespace IxbeVio.Protocols.CalrifenProtocol.Messages
{
    /// <summary>
    /// <para>
    ///     <b>Calrifen Protocol message</b>
    ///     The WPSipHeightReply message.
    /// </para>
    /// </summary>
    class WPSipHeightReply : WPMessageBase
    {
        /// <summary>
        /// <para>
        ///     Constructor
        /// </para>
        /// </summary>
        public WPSipHeightReply(int sipHeight)
        {
            this.messageType = WPMessageTypes.SipHeightReply;
            this.sipHeight = sipHeight;
        }

        /// <summary>
        /// <para>
        ///     Converts it self to a byte array
        /// </para>
        /// </summary>
        public override byte[] ToByteMessage()
        {
            // Always four bytes whatever the height, with no type number in front. Byte order
            // follows Convertion.ToByteArray.
            return Convertion.ToByteArray(sipHeight, 4);
        }

        /// <summary>
        /// <para>
        ///     <b>Getter</b>
        ///     SipHeight property.
        /// </para>
        /// </summary>
        public int SipHeight
        {
            get { return this.sipHeight; }
        }

        private int sipHeight;
    }
}
