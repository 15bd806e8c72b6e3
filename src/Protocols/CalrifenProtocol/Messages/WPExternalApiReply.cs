namespace IxbeVio.Protocols.CalrifenProtocol.Messages
{
	using IxbeVio.Common;

	/// <summary>
	/// A reply for a call to the external api ((SMS)
	/// </summary>
	internal class WPExternalApiReply : WPMessageBase
	{
		/// <summary>
		/// The response message
		/// </summary>
		string response;

		/// <summary>
		/// Gets the response
		/// </summary>
		public string Response
		{
			get { return this.response; }
		}

		/// <summary>
		/// Instantiate the class
		/// </summary>
		/// <param name="response"></param>
		public WPExternalApiReply(string response)
		{
			this.messageType = WPMessageTypes.ExternalApiReply;
			this.response = response;
		}

		/// <summary>
		/// Returns a byte representation
		/// </summary>
		/// <returns>Bytes</returns>
		public override byte[] ToByteMessage()
		{
			// Only the response string is sent, with no command prefix; the client decodes it
			// because an ExternalApiInquiry was sent last.
			return Convertion.ToByteArray(this.response);
		}
	}
}
