using IxbeVio.Common;

namespace IxbeVio.Protocols.CalrifenProtocol.Messages
{
	//This class reassembles the inquiry-message "WPRequestSystemTime".
	//This message is used when client wants to get the system time from the server.
	class WPSystemTimeReply:WPMessageBase
	{
        private long ticks;

        public long Ticks
		{
			get{return ticks;}
		}

        public WPSystemTimeReply(long ticks)
		{
            this.messageType = WPMessageTypes.SystemTimeReply;
            this.ticks = ticks;
		}

        public override byte[] ToByteMessage()
		{
            // The body is only the tick count, written as exactly eight bytes, the full width of a
            // long.
            return Convertion.ToByteArray(this.ticks, 8);
		}
	}
}
