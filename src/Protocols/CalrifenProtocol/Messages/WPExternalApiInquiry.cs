using IxbeVio.Common;

namespace IxbeVio.Protocols.CalrifenProtocol.Messages
{
    /// <summary>
    /// <para>
    ///     <b>Calrifen Protocol message</b>
    ///     The WPExternalApiInquiry message. Message type number 94.
    /// </para>
    /// </summary>
    class WPExternalApiInquiry : WPMessageBase
    {
        /// <summary>
        /// <para>
        ///     Constructor
        /// </para>
        /// </summary>
        public WPExternalApiInquiry(string command)
        {
            this.messageType = WPMessageTypes.ExternalApiInquiry;
            this.command = command;
        }

        /// <summary>
        /// <para>
        ///     Converts it self to a byte array
        /// </para>
        /// </summary>
        public override byte[] ToByteMessage()
        {
            // create a byte array containing the type number
            byte[] arrMessageType =
                Convertion.ToByteArray(ExternalApiInquiryType, 1);

            // create a byte array containing the string and 4 bytes that
            // describes how many bytes the string consists of
            byte[] arrCommand =
                Convertion.ToByteArray(command);
            // The length is taken from the converted byte array, not from the string, so it counts
            // exactly the bytes that follow. A 3-byte command gives 8 bytes in total: 1 type byte,
            // 4 length bytes and 3 command bytes.
            byte[] arrLength =
                Convertion.ToByteArray(arrCommand.Length, 4);

            // combine it into one single command
            byte[] arrTemp;
            // The order matters: type byte, then length, then command.
            arrTemp = Util.CombineArrays(arrMessageType, arrLength);
            arrTemp = Util.CombineArrays(arrTemp, arrCommand);
            
            return arrTemp;
        }

        /// <summary>
        /// <para>
        ///     <b>Getter/Setter</b>
        ///     Widget property.
        /// </para>
        /// </summary>
        public bool WidgetCall
        {
            get { return this.widgetCall; }
            set { this.widgetCall = value; }
        }

        /// <summary>
        /// <para>
        ///     <b>Getter</b>
        ///     Command Value.
        /// </para>
        /// </summary>
        public string Command
        {
            get { return this.command; }
        }

        /// <summary>
        /// This is false unless a caller sets it; nothing in this class reads it.
        /// </summary>
        private bool widgetCall;
        private string command;
        /// <summary>
        /// Written as the single leading byte of the message.
        /// </summary>
        private const int ExternalApiInquiryType = 94;
    }
}
