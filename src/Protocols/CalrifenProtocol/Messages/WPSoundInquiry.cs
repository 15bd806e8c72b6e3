namespace IxbeVio.Protocols.CalrifenProtocol.Messages
{
	using System;

	using IxbeVio.Common;

	/// <summary>
	/// An inquiry of sound tones
	/// </summary>
	internal class WPSoundInquiry : WPMessageBase
	{
		/// <summary>
		/// A file list
		/// </summary>
		private string[] file;
		
		/// <summary>
		/// The sound volume
		/// </summary>
		private int volume;

		/// <summary>
		/// The raw files (since the file variable is split)
		/// </summary>
		private string rawfiles;

		/// <summary>
		/// Returns a file list
		/// </summary>
		public string[] FileList
		{
			get { return this.file; }
		}

		/// <summary>
		/// Instantiate a new class
		/// </summary>
		/// <param name="files">A list of files, i.e. tones</param>
		/// <param name="volume">A value 0-3 specifying the level of volume</param>
		public WPSoundInquiry(string files, int volume)
		{
			this.rawfiles = files;
			// Files are separated by ';', so an empty string gives one empty entry, and a trailing
			// ';' adds one.
			this.file = files.Split(";".ToCharArray());
			this.volume = volume;
			this.messageType = WPMessageTypes.SoundInquiry;
		}

		/// <summary>
		/// Returns a byte representation
		/// </summary>
		/// <returns>Bytes</returns>
		public override byte[] ToByteMessage()
		{
			int command = 9;

			byte[] tempCommandBytes = Convertion.ToByteArray(command, 1);

			// The raw string is sent, not the split list, so the file list on the wire keeps its
			// ';' separators.
			byte[] tempFileBytes = Convertion.ToByteArray(this.rawfiles);

			byte[] tempLengthBytes = Convertion.ToByteArray(tempFileBytes.Length, 4);

			// The layout is command code 9, then the file string's length in four bytes, then the
			// file string. The volume is not sent.
			byte[] bytes = Common.Util.CombineArrays(
						tempCommandBytes,
						Common.Util.CombineArrays(tempLengthBytes, tempFileBytes));
			Log.WriteErrorToMainLog(this.ToString(), "ToByteMessage()", Util.ToFriendlyString(bytes, bytes.Length));
						
			return bytes;
		}
	}
}
