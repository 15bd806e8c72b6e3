namespace IxbeVio.Protocols.CalrifenProtocol.Messages
{
	using IxbeVio.Common;

	/// <summary>
	/// An inquiry to connect to the internal GPS
	/// </summary>
	internal class WPConnectInternalGPSInquiry : WPMessageBase
	{
		/// <summary>
		/// Instantiate a new class
		/// </summary>
		public WPConnectInternalGPSInquiry()
		{
			this.messageType = WPMessageTypes.ConnectInternalGPSInquiry;
		}
		
		/// <summary>
		/// Returns a byte representation in place of the object
		/// </summary>
		/// <returns>Bytes</returns>
		public override byte[] ToByteMessage()
		{
			// Code 4 must match the ConnectInternalGPSInquiry case in WPServerParserHandler.
			int command = 4;

			int noOfCommandBytes = Util.GetNoOfBytes(command);

			return Convertion.ToByteArray(command, noOfCommandBytes);
		}
	}
}
