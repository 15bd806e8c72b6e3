using IxbeVio.Common;

namespace IxbeVio.Protocols.CalrifenProtocol.Messages
{
    /// <summary>
    /// <para>
    ///     <b>Calrifen Protocol message</b>
    ///     The IMEI Reply message. No Message type number.
    /// </para>
    /// </summary>
    class WPIMEIReply : WPMessageBase
    {
        /// <summary>
        /// <para>
        ///     Constructor
        /// </para>
        /// </summary>
        public WPIMEIReply(string imei)
        {
            this.messageType = WPMessageTypes.IMEIReply;
            this.imei = imei;
        }

        /// <summary>
        /// <para>
        ///     Converts it self to a byte array
        /// </para>
        /// </summary>
        public override byte[] ToByteMessage()
        {
            // No type number or length field is written; the message is only the IMEI string's
            // bytes.
            return Convertion.ToByteArray(imei);
        }

        /// <summary>
        /// <para>
        ///     <b>Getter</b>
        ///     IMEI Value.
        /// </para>
        /// </summary>
        public string IMEI
        {
            get { return this.imei; }
        }

        private string imei;
    }
}
