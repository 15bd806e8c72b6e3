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
        /// The message is only a fixed length value of 7, written in as many bytes as
        /// Util.GetNoOfBytes gives for it.
        /// </summary>
        public override byte[] ToByteMessage()
        {
            int lengthPrefix = 7;
            int lengthPrefixLength = Util.GetNoOfBytes(lengthPrefix);

            return Convertion.ToByteArray(lengthPrefix, lengthPrefixLength);
        }
    }
}
