using IxbeVio.Common;

namespace IxbeVio.Protocols.CalrifenProtocol.Messages
{
    /// <summary>
    /// Raw GPS bytes, which may arrive in parts; IsFirstPart marks the first one.
    /// </summary>
    internal class WPGPSDataReply : WPMessageBase
    {
        private byte[] rawGPSData;
        private bool firstPart;

        public bool IsFirstPart
        {
            get
            {
                return firstPart;
            }
            set
            {
                firstPart = value;
            }
        }

        public byte[] RawGPSData
        {
            get
            {
                return rawGPSData;
            }
        }

        /// <summary>
        /// Returns an empty string for null data or a failed decode, never null and never an
        /// exception.
        /// </summary>
        public string GPSDataString
        {
            get
            {
                string s = string.Empty;

                try
                {
                    if (rawGPSData != null)
                    {
                        s = Convertion.ToASCIIString(rawGPSData);
                    }
                }
                catch
                {
                    //Intentionally left empty
                }

                return s;
            }
        }

        public WPGPSDataReply(byte[] rawGPSData)
        {
            messageType = WPMessageTypes.GPSDataReply;
            this.rawGPSData = rawGPSData;
        }

        /// <summary>
        /// The raw array is sent as it is, with no framing added here.
        /// </summary>
        public override byte[] ToByteMessage()
        {
            return rawGPSData;
        }
    }
}
