using IxbeVio.Common;

namespace IxbeVio.Protocols.CalrifenProtocol.Messages
{
	internal class WPPlatformNameInquiry : WPMessageBase
	{
		public WPPlatformNameInquiry()
		{
			this.messageType = WPMessageTypes.PlatformNameInquiry;
		}

		public override byte[] ToByteMessage()
		{
			// Code 92 must match the PlatformNameInquiry case in WPServerParserHandler.
			int command = 92;

			int noOfCommandBytes = Util.GetNoOfBytes(command);

			return Convertion.ToByteArray(command, noOfCommandBytes);
		}
	}
}
