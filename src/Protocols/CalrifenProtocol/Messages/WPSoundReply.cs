namespace IxbeVio.Protocols.CalrifenProtocol.Messages
{
	using IxbeVio.Common;

	/// <summary>
	/// A sound reply
	/// </summary>
	internal class WPSoundReply : WPMessageBase
	{
		/// <summary>
		/// Instiate a new class
		/// </summary>
		public WPSoundReply()
		{
			this.messageType = WPMessageTypes.SoundReply;			
		}

		/// <summary>
		/// Returns a byte representation
		/// </summary>
		/// <returns>Bytes</returns>
		public override byte[] ToByteMessage()
		{
			// The body is a single zero byte; the client builds its sound reply without reading
			// it.
			return Convertion.ToByteArray(0, 1);
		}
	}
}
