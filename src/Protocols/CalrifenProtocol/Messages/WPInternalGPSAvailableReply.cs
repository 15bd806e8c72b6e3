using IxbeVio.Common;

namespace IxbeVio.Protocols.CalrifenProtocol.Messages
{
    //This class reassembles the inquiry-message "WPRequestInternalGPSAvailable" and should be used as a reply-message.
    //This message is used when client would have information from the device has an internal GPS receiver.
    class WPInternalGPSAvailableReply : WPMessageBase
    {
        private bool isAvailable;

        public bool IsAvailable
        {
            get { return isAvailable; }
        }

        public WPInternalGPSAvailableReply(bool isAvailable)
        {
            this.messageType = WPMessageTypes.InternalGPSAvailableReply;
            this.isAvailable = isAvailable;
        }

        public override byte[] ToByteMessage()
        {
            // The body is a single byte: 1 when an internal receiver is reported, 0 otherwise.
            if (this.isAvailable)
            {
                return Convertion.ToByteArray(1, 1);
            }
            else
            {
                return Convertion.ToByteArray(0, 1);
            }
        }
    }
}
