namespace IxbeVio.Protocols.CalrifenProtocol.Messages
{
	using IxbeVio.Common;

	/// <summary>
	/// A reply for a application version inquiry
	/// </summary>
	internal class WPAppVersionReply : WPMessageBase
	{
		/// <summary>
		/// The version
		/// </summary>
		private string appVersion;

		/// <summary>
		/// Gets the version that is to be sent
		/// </summary>
		public string AppVersion
		{
			get { return this.appVersion; }
		}

		/// <summary>
		/// Instantiate the class a message with a version
		/// </summary>
		/// <param name="appVersion">The version to be sent</param>
		public WPAppVersionReply(string appVersion)
		{
			this.messageType = WPMessageTypes.AppVersionReply;
			this.appVersion = appVersion;
		}

		/// <summary>
		/// Returns a byte representation
		/// </summary>
		/// <returns>Bytes</returns>
		public override byte[] ToByteMessage()
		{
			// The reply body is only the version string, with no command prefix;
			// WPClientParserHandler knows what it is only because an AppVersionInquiry was the
			// last message sent.
			return Convertion.ToByteArray(this.appVersion);
		}
	}
}
