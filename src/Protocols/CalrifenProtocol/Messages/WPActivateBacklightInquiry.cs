using IxbeVio.Common;

namespace IxbeVio.Protocols.CalrifenProtocol.Messages
{
    internal class WPActivateBacklightInquiry : WPMessageBase
    {
        public WPActivateBacklightInquiry()
        {
            messageType = WPMessageTypes.ActivateBacklightInquiry;
        }

        /// <summary>
        /// The message is the type number 7 alone, written in as many bytes as
        /// Util.GetNoOfBytes gives for it.
        /// </summary>
        public override byte[] ToByteMessage()
        {
            int messageId = 7;
            int noOfBytes = Util.GetNoOfBytes(messageId);

            return Convertion.ToByteArray(messageId, noOfBytes);
        }
    }
}
