namespace IxbeVio.Protocols.CalrifenProtocol
{
	using IxbeVio.Common;
	using IxbeVio.Protocols.CalrifenProtocol.Messages;

	/// <summary>
	/// Parses incoming messages from an application
	/// </summary>
	internal class WPClientParserHandler
	{
		#region Delegates and events
		/// <summary>
		/// Data parsed delegate
		/// </summary>
		/// <param name="wpMessageBase">The message that has been parsed</param>
		public delegate void DataParsedHandler(WPMessageBase wpMessageBase);

		/// <summary>
		/// Data parse failure
		/// </summary>
		/// <param name="arrData">Raw bytes</param>
		/// <param name="bytesRead">Number of bytes</param>
		public delegate void DataParseFailureHandler(byte[] arrData, int bytesRead);

		/// <summary>
		/// Occurs when data has been parsed
		/// </summary>
		public event DataParsedHandler DataParsed;
		
		/// <summary>
		/// Occurs when data could not be parsed
		/// </summary>
		public event DataParseFailureHandler DataParseFailure;
		#endregion
		
		/// <summary>
		/// The paser object
		/// </summary>
		private WPClientParser parser;

		/// <summary>
		/// A reference to a message, to what to send
		/// </summary>
		private WPMessageBase lastSentMessage;

		/// <summary>
		/// Returns the last sent message
		/// </summary>
		public WPMessageBase LastSentMessage
		{
			get { return this.lastSentMessage; }
			set { this.lastSentMessage = value; }
		}
		
		/// <summary>
		/// Instantiate the class
		/// </summary>
		public WPClientParserHandler()
		{
			this.parser = new WPClientParser();
			this.lastSentMessage = null;
		}

		/// <summary>
		/// Parses raw data
		/// </summary>
		/// <param name="arrData">Raw bytes</param>
		/// <param name="bytesRead">Number of bytes</param>
		public void Parse(byte[] arrData, int bytesRead)
		{
			// Replies carry no type, so the reply is decoded according to the type of the last
			// inquiry sent. Without one, every input is a failure.
			if (this.lastSentMessage != null)
			{
				WPMessageBase tempMessage = null;
				switch (this.lastSentMessage.MessageType)
				{
					case WPMessageTypes.AppVersionInquiry:
						tempMessage = this.parser.ParseAppVersionReply(arrData, bytesRead);
						break;
					case WPMessageTypes.InternalGPSAvailableInquiry:
						tempMessage = this.parser.ParseInternalGPSAvailableReply(arrData, bytesRead);
						break;
					case WPMessageTypes.ConnectInternalGPSInquiry:
						// Internal and Bluetooth GPS connections both reply with GPS data, so they
						// share one parser.
						tempMessage = this.parser.ParseGPSDataReply(arrData, bytesRead);
						break;
					case WPMessageTypes.BluetoothDeviceListInquiry:
						tempMessage = this.parser.ParseBluetoothDeviceListReply(arrData, bytesRead);
						break;
					case WPMessageTypes.ConnectBluetoothGPSInquiry:
						tempMessage = this.parser.ParseGPSDataReply(arrData, bytesRead);
						break;
					case WPMessageTypes.SendSMSInquiry:
						tempMessage = this.parser.ParseSendSMSReply(arrData, bytesRead);
						break;
					case WPMessageTypes.HTTPWebGatewayInquiry:
						tempMessage = this.parser.ParseHTTPWebGatewayReply(arrData, bytesRead);
						break;
					case WPMessageTypes.SIPInquiry:
						tempMessage = this.parser.ParseSIPReply(arrData, bytesRead);
                        break;
                    case WPMessageTypes.SipHeightInquiry:
                        tempMessage = this.parser.ParseSipHeightReply(arrData, bytesRead);
                        break;
					case WPMessageTypes.PlatformNameInquiry:
						tempMessage = this.parser.ParsePlatformNameReply(arrData, bytesRead);
						break;
					case WPMessageTypes.ExternalApiInquiry:
						tempMessage = this.parser.ParseExternalApiReply(arrData, bytesRead);
						break;
					case WPMessageTypes.UtcOffsetInquiry:
						tempMessage = this.parser.ParseUtcOffsetReply(arrData, bytesRead);
						break;
					case WPMessageTypes.SystemTimeInquiry:
						tempMessage = this.parser.ParseGetSystemTimeReply(arrData, bytesRead);
						break;
					case WPMessageTypes.IMEIInquiry:
						tempMessage = this.parser.ParseIMEIReply(arrData, bytesRead);
						break;
					case WPMessageTypes.SoundInquiry:
						// Sound and backlight replies are built without reading the bytes.
						tempMessage = this.parser.ParseSoundReply();
						break;
					case WPMessageTypes.ActivateBacklightInquiry:
						tempMessage = this.parser.ParseActivateBacklightReply();
						break;
					case WPMessageTypes.CellIDInquiry:
						tempMessage = this.parser.ParseCellIDReply(arrData, bytesRead);
						break;
					case WPMessageTypes.ShowSipInquiry:
					// Show and hide share one reply format, a 4-byte SIP height.
					case WPMessageTypes.HideSipInquiry:
						tempMessage = this.parser.ParseShowHideSipReply(arrData, bytesRead);
						break;
					default:
						string info = "Unabled to parse message: " + arrData.ToString();
						Log.WriteWarningToMainLog(this.ToString(), "Parse()", info);
						break;
				}

				if (tempMessage == null)
				{
					this.InvokeDataParseFailure(arrData, bytesRead);
				}
				else
				{
					this.InvokeDataParsed(tempMessage);
				}
			}
			else
			{
				string info = "Unabled to parse message because no inquiry is registered: " + arrData.ToString();
				Log.WriteWarningToMainLog(this.ToString(), "Parse(byte[], int)", info);
				this.InvokeDataParseFailure(arrData, bytesRead);
			}
		}

		/// <summary>
		/// Invokes the event that data has been parsed
		/// </summary>
		/// <param name="wpMessageBase">The parsed message</param>
		private void InvokeDataParsed(WPMessageBase wpMessageBase)
		{
			if (this.DataParsed != null)
			{
				this.DataParsed(wpMessageBase);
			}
		}

		/// <summary>
		/// Invokes the event that the parse failed
		/// </summary>
		/// <param name="arrData">Raw bytes</param>
		/// <param name="bytesRead">Number of bytes</param>
		private void InvokeDataParseFailure(byte[] arrData, int bytesRead)
		{
			if (this.DataParseFailure != null)
			{
				this.DataParseFailure(arrData, bytesRead);
			}
		}
	}
}
