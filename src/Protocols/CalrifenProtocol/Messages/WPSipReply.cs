using IxbeVio.Common;

namespace IxbeVio.Protocols.CalrifenProtocol.Messages
{
    /// <summary>
    /// <para>
    ///     <b>Calrifen Protocol message</b>
    ///     The SipReply message.
    /// </para>
    /// </summary>
    class WPSIPReply : WPMessageBase
    {
        /// <summary>
        /// <para>
        ///     Constructor
        /// </para>
        /// </summary>
        public WPSIPReply(int sip)
        {
            this.messageType = WPMessageTypes.SIPReply;
            this.sip = sip;
        }

        /// <summary>
        /// <para>
        ///     Converts it self to a byte array
        /// </para>
        /// </summary>
        public override byte[] ToByteMessage()
        {
            // The reply is one byte holding the answer code, with no type number in front of it.
            return Convertion.ToByteArray(sip, 1);
        }

        /// <summary>
        /// <para>
        ///     <b>Getter</b>
        ///     Sip property.
        /// </para>
        /// </summary>
        public int Sip
        {
            get { return this.sip; }
        }

        private int sip;
    }
}
