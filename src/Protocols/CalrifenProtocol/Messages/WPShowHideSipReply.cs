using IxbeVio.Common;

namespace IxbeVio.Protocols.CalrifenProtocol.Messages
{
	internal class WPShowHideSipReply : WPMessageBase
	{
		public int SipHeight
		{ 
			get { return this.sipHeight;} 
		}
		
		private int sipHeight = 1;
		
		public WPShowHideSipReply(int sipHeight)
		{
			this.messageType = WPMessageTypes.ShowHideSipReply;
			this.sipHeight = sipHeight;
		}
		
		
		
		public override byte[] ToByteMessage()
		{
			// The height is always written as 4 bytes, whatever its size, so the reader can expect
			// a fixed width.
			return Convertion.ToByteArray(this.sipHeight, 4);
		}

	}
}
