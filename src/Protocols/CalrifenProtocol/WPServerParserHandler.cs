namespace IxbeVio.Protocols.CalrifenProtocol
{
	using System;

	using IxbeVio.Common;
	using IxbeVio.Protocols.CalrifenProtocol.Messages;

	/// <summary>
	/// Parses incoming messages from a mobile app to a mesage object
	/// </summary>
	internal class WPServerParserHandler
	{
		#region Delegate and events
		/// <summary>
		/// Delegate for when data has been parsed
		/// </summary>
		/// <param name="wpMessageBase">The parse message</param>
		public delegate void DataParsedHandler(WPMessageBase wpMessageBase);
		
		/// <summary>
		/// Delegate for when data has could not be parsed
		/// </summary>
		/// <param name="arrData">Raw data</param>
		/// <param name="bytesRead">Number of bytes</param>
		public delegate void DataParseFailureHandler(byte[] arrData, int bytesRead);
		
		/// <summary>
		/// When data has been parsed
		/// </summary>
		public event DataParsedHandler DataParsed;
		
		/// <summary>
		/// Fires when a failure occurs
		/// </summary>
		public event DataParseFailureHandler DataParseFailure;
		#endregion
		
		/// <summary>
		/// The actual parser
		/// </summary>
		private WPServerParser parser;
		
		/// <summary>
		/// Initiates the class
		/// </summary>
		public WPServerParserHandler()
		{
			this.parser = new WPServerParser();
		}
		
		/// <summary>
		/// Parsed an array of raw data
		/// </summary>
		/// <param name="arrData">The raw data</param>
		/// <param name="bytesRead">The number of bytes</param>
		/// <param name="isHttpReq">If it is a message from a http source</param>
		public void Parse(byte[] arrData, int bytesRead, bool isHttpReq)
		{
			// The first byte is the command code; for a zero-length array this index throws.
			WPMessageBase tempMessageBase = null;
			// This is the data package that is received from mobile app
			switch(arrData[0])
			{
				case 1:
					tempMessageBase = this.parser.ParseAppVersionInquiry();
					break;
				case 5:
					tempMessageBase = this.parser.ParseInternalGPSAvailableInquiry();
					break;
				case 4:
					tempMessageBase = this.parser.ParseConnectInternalGPSInquiry();
					break;
				case 2:
					tempMessageBase = this.parser.ParseBluetoothDeviceListInquiry();
					break;
				case 3:
					tempMessageBase = this.parser.ParseConnectBluetoothGPSInquiry(arrData, bytesRead);
					break;
				case 6:
					tempMessageBase = this.parser.ParseSendSMSInquiry(arrData, bytesRead);
					break;
				case 7:
					tempMessageBase = this.parser.ParseActivateBacklightInquiry();
					break;
				case 8:
					tempMessageBase = this.parser.ParseHTTPWebGatewayInquiry(arrData, bytesRead);
					break;
				case 9:
					tempMessageBase = this.parser.ParseSoundInquiry(arrData, bytesRead);
					break;
				case 91:
					tempMessageBase = this.parser.ParseSIPInquiry();
					break;
				case 93:
					tempMessageBase = this.parser.ParseUtcOffsetInquiry();
					break;
				case 92:
					tempMessageBase = this.parser.ParsePlatformNameInquiry();
					break;
				case 95:
					tempMessageBase = this.parser.ParseSystemTimeInquiry();
					break;
				case 97:
					tempMessageBase = this.parser.ParseHideSipInquiry();
					break;
				case 96:
					tempMessageBase = this.parser.ParseShowSipInquiry();
                    break;
                case 100:
                    tempMessageBase = parser.ParseSipHeightInquiry();
                    break;
                case 94:
					// For code 94 the first 5 bytes are a header and are dropped. For example, 12
					// bytes read leaves 7 for the external API parser; fewer than 5 bytes gives a
					// parse failure.
					int dataLength = Math.Min(bytesRead, arrData.Length);
					if (dataLength >= 5)
					{
						byte[] tempData = new byte[dataLength - 5];
						// We want to rip off the 5 first bytes			
						System.Array.Copy(arrData, 5, tempData, 0, tempData.Length);
						tempMessageBase = this.parser.ParseExternalApiInquiry(tempData, tempData.Length);
					}
					break;
				case 98:
					tempMessageBase = this.parser.ParseIMEIInquiry();
					break;
				case 20:
					tempMessageBase = this.parser.ParseCellIDInquiry();
					break;
				case 71:
					// HTTP cell id request
					string httpInput = Convertion.ToUTF8String(arrData, bytesRead);
					if (httpInput.IndexOf("cellid=1") > -1)
					{
						tempMessageBase = parser.ParseCellIDInquiry();
					}
					else
					{
						//Parse all incoming HTTP messages as externalapi, since 
						//applications use HTTP get encoded commandlines for showing for instance an image

						int cmdIndex = httpInput.IndexOf("cmd=");
						if (cmdIndex > -1)
						{
							// The command runs from after "cmd=" up to the first space, which
							// removes the HTTP version from the request line.
							httpInput = httpInput.Substring(cmdIndex + "cmd=".Length);
							int endIndex = httpInput.IndexOf(" ");
							if (endIndex > -1)
							{
								httpInput = httpInput.Substring(0, endIndex);
							}

							// Unescape URL string
							httpInput = System.Uri.UnescapeDataString(httpInput);

							// Replace all + signs with whitespaces
							httpInput = httpInput.Replace('+', ' ');

							// Convert command to byte array
							arrData = Convertion.ToByteArray(httpInput);
							bytesRead = arrData.Length;

							tempMessageBase = this.parser.ParseExternalApiInquiry(arrData, bytesRead);
							if (tempMessageBase != null)
							{
								((WPExternalApiInquiry)tempMessageBase).WidgetCall = true;	//HTTP calls are always made by widgets
							}
						}
					}

					break;
				default:
					string info = "Unabled to parse message: " + Util.ToFriendlyString(arrData, bytesRead);
					Log.WriteWarningToMainLog(this.ToString(), "Parse(byte[])", info);
					break;
			}

			// A null result covers unknown codes, a short code-94 message, and a code-71 request
			// with neither cellid nor cmd; all of them raise DataParseFailure.
			if(tempMessageBase == null)
			{
				this.InvokeDataParseFailure(arrData, bytesRead);
			}
			else
			{
				// The HTTP flag is set only on messages that parsed; failed input does not carry
				// it.
				tempMessageBase.OriginatesFromHttp = isHttpReq;
				this.InvokeDataParsed(tempMessageBase);
			}
		}
		
		/// <summary>
		/// Invokes the event of parsing data
		/// </summary>
		/// <param name="wpMessageBase">The message that has been parsed</param>
		private void InvokeDataParsed(WPMessageBase wpMessageBase)
		{
			if (this.DataParsed != null)
			{
				this.DataParsed(wpMessageBase);
			}
		}
		
		/// <summary>
		/// Invokes the event of a data parse failure
		/// </summary>
		/// <param name="arrData">Raw data</param>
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
