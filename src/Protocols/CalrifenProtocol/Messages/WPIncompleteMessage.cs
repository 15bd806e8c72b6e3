namespace IxbeVio.Protocols.CalrifenProtocol.Messages
{
    /// <summary>
    /// Holds bytes that did not yet form a whole message; they are returned raw when sent.
    /// </summary>
    internal class WPIncompleteMessage : WPMessageBase
    {
        private byte[] data;

        public byte[] Data
        {
            get
            {
                return data;
            }
        }

        public WPIncompleteMessage(byte[] data)
        {
            this.messageType = WPMessageTypes.IncompleteMessage;
            this.data = data;
        }

        public override byte[] ToByteMessage()
        {
            return data;
        }
    }
}
