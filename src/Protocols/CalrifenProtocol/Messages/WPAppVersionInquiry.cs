namespace IxbeVio.Protocols.CalrifenProtocol.Messages
{
	using IxbeVio.Common;

	/// <summary>
	/// An inquiry for an application version
	/// </summary>
	internal class WPAppVersionInquiry : WPMessageBase
	{
		/// <summary>
		/// Instantiate a new class
		/// </summary>
		public WPAppVersionInquiry()
		{
			this.messageType = WPMessageTypes.AppVersionInquiry;
		}

		/// <summary>
		/// Returns a byte representation
		/// </summary>
		/// <returns>Bytes</returns>
		public override byte[] ToByteMessage()
		{
			// Command code 1 must match the AppVersionInquiry case in WPServerParserHandler; the
			// message is this code alone, with no payload.
			int command = 1;

			int noOfCommandBytes = Util.GetNoOfBytes(command);

			return Convertion.ToByteArray(command, noOfCommandBytes);
		}
	}
}
