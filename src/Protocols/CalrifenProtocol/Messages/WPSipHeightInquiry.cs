using IxbeVio.Common;

namespace IxbeVio.Protocols.CalrifenProtocol.Messages
{
	internal class WPSipHeightInquiry : WPMessageBase
	{
		public WPSipHeightInquiry()
		{
			this.messageType = WPMessageTypes.SipHeightInquiry;
		}

		public override byte[] ToByteMessage()
		{
			// Code 100 must match the SipHeightInquiry case in WPServerParserHandler.
			int command = 100;

			int noOfCommandBytes = Util.GetNoOfBytes(command);

			return Convertion.ToByteArray(command, noOfCommandBytes);
		}

	}
}
