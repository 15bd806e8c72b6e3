using IxbeVio.Common;

namespace IxbeVio.Protocols.CalrifenProtocol.Messages
{
	//This class reassembles the inquiry-message "WPRequestUtcOffset".
	//This message is used when client wants to get the UTC time offset from the server.
	class WPUtcOffsetReply:WPMessageBase
	{
        private int offset;

        public int Offset
		{
			get{return offset;}
		}

        public WPUtcOffsetReply(int offset)
		{
            this.messageType = WPMessageTypes.UtcOffsetReply;
            this.offset = offset;
		}

        public override byte[] ToByteMessage()
		{
            // The body is only the offset, written as exactly four bytes.
            return Convertion.ToByteArray(this.offset, 4);
		}
	}
}
