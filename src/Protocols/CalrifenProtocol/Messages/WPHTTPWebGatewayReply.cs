namespace IxbeVio.Protocols.CalrifenProtocol.Messages
{
    /// <summary>
    /// A reply may be split over several messages; IsFirstPart marks the first piece.
    /// </summary>
    internal class WPHTTPWebGatewayReply : WPMessageBase
    {
        private byte[] responseData;
        private bool firstPart;

        public byte[] ResponseData
        {
            get
            {
                return responseData;
            }
        }

        public bool IsFirstPart
        {
            get
            {
                return firstPart;
            }
            set
            {
                firstPart = value;
            }
        }

        public WPHTTPWebGatewayReply(byte[] responseData)
        {
            this.messageType = WPMessageTypes.HTTPWebGatewayReply;
            this.responseData = responseData;
        }

        /// <summary>
        /// The body is sent raw, with no prefix added here, and the array is returned without a
        /// copy.
        /// </summary>
        public override byte[] ToByteMessage()
        {
            return responseData;
        }
    }
}
