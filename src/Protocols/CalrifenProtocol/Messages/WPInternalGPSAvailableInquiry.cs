namespace IxbeVio.Protocols.CalrifenProtocol.Messages
{
	using IxbeVio.Common;

	/// <summary>
	/// An inquiry message sent when trying to connect to the int. GPS source
	/// </summary>
	internal class WPInternalGPSAvailableInquiry : WPMessageBase
	{
		/// <summary>
		/// Instantiate a new class
		/// </summary>
		public WPInternalGPSAvailableInquiry()
		{
			this.messageType = WPMessageTypes.InternalGPSAvailableInquiry;
		}

		/// <summary>
		/// Returns a byte representation
		/// </summary>
		/// <returns>Bytes</returns>
		public override byte[] ToByteMessage()
		{
			// Command code 5 must match the case that WPServerParserHandler dispatches to
			// ParseInternalGPSAvailableInquiry; the message carries no payload beyond this code.
			int command = 5;

			int noOfCommandBytes = Util.GetNoOfBytes(command);

			return IxbeVio.Common.Convertion.ToByteArray(command, noOfCommandBytes);
		}
	}
}
