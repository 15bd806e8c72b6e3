using IxbeVio.Common;

namespace IxbeVio.Protocols.CalrifenProtocol.Messages
{
    /// <summary>
    /// <para>
    ///     <b>Calrifen Protocol message</b>
    ///     The WPSendSMSInquiry message. Message type number 6. The payload is
    ///     "number:port;text", with port 0 for a text SMS.
    /// </para>
    /// </summary>
    class WPSendSMSInquiry : WPMessageBase
    {
        /// <summary>
        /// A text SMS, or a binary (WDP) one sent to a port.
        /// </summary>
        public enum SMSMessageTypes { Text, Binary }

        /// <summary>
        /// A text SMS.
        /// </summary>
        public WPSendSMSInquiry(string phoneNumber, string textMessage)
        {
            this.messageType = WPMessageTypes.SendSMSInquiry;
            this.phoneNumber = phoneNumber;
            this.textMessage = textMessage;
            this.port = 0;
            this.smsMessageType = SMSMessageTypes.Text;
        }

        /// <summary>
        /// A binary SMS to the port.
        /// </summary>
        public WPSendSMSInquiry(string phoneNumber, string textMessage, int port)
        {
            this.messageType = WPMessageTypes.SendSMSInquiry;
            this.phoneNumber = phoneNumber;
            this.textMessage = textMessage;
            this.port = port;
            this.smsMessageType = SMSMessageTypes.Binary;
        }

        /// <summary>
        /// Type byte, four byte payload length, then the payload.
        /// </summary>
        public override byte[] ToByteMessage()
        {
            byte[] arrMessageType = Convertion.ToByteArray(SendSMSInquiryType, 1);
            byte[] arrPayload = Convertion.ToByteArray(this.phoneNumber + ":" + this.port + ";" + this.textMessage);
            byte[] arrLength = Convertion.ToByteArray(arrPayload.Length, 4);

            return Util.CombineArrays(Util.CombineArrays(arrMessageType, arrLength), arrPayload);
        }

        public string PhoneNumber
        {
            get { return this.phoneNumber; }
        }

        public string TextMessage
        {
            get { return this.textMessage; }
        }

        public int Port
        {
            get { return this.port; }
        }

        public SMSMessageTypes SMSMessageType
        {
            get { return this.smsMessageType; }
        }

        private string phoneNumber;
        private string textMessage;
        private int port;
        private SMSMessageTypes smsMessageType;
        private const int SendSMSInquiryType = 6;
    }
}
