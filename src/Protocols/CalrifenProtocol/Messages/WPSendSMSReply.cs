using IxbeVio.Common;

namespace IxbeVio.Protocols.CalrifenProtocol.Messages
{
    /// <summary>
    /// <para>
    ///     <b>Calrifen Protocol message</b>
    ///     The SendSMS Reply message. No Message type number.
    /// </para>
    /// </summary>
    class WPSendSMSReply : WPMessageBase
    {
        public WPSendSMSReply(bool isSent)
        {
            this.messageType = WPMessageTypes.SendSMSReply;
            this.isSent = isSent;
        }

        /// <summary>
        /// The body is a single byte: 1 when the SMS was sent, 0 otherwise.
        /// </summary>
        public override byte[] ToByteMessage()
        {
            return Convertion.ToByteArray(this.isSent ? 1 : 0, 1);
        }

        public bool IsSent
        {
            get { return this.isSent; }
        }

        private bool isSent;
    }
}
