using IxbeVio.Common;

namespace IxbeVio.Protocols.CalrifenProtocol.Messages
{
    /// <summary>
    /// <para>
    ///     <b>Calrifen Protocol message</b>
    ///     The CellID Reply message. No Message type number.
    /// </para>
    /// </summary>
    class WPCellIDReply : WPMessageBase
    {
        /// <summary>
        /// <para>
        ///     Constructor
        /// </para>
        /// </summary>
        public WPCellIDReply(string cellId)
        {
            this.messageType = WPMessageTypes.CellIDReply;
            // The cell ID is kept as the string it was given and is never parsed as a number.
            this.cellId = cellId;
        }

        /// <summary>
        /// <para>
        ///     Converts it self to a byte array
        /// </para>
        /// </summary>
        public override byte[] ToByteMessage()
        {
            // No type number or length field is written; the message is only the cell ID string's
            // bytes.
            return Convertion.ToByteArray(cellId);
        }

        /// <summary>
        /// <para>
        ///     Cell ID value.
        /// </para>
        /// <para>
        ///     <b>Getter</b>
        /// </para>
        /// </summary>
        public string CellId
        {
            get { return this.cellId; }
        }

        private string cellId;
    }
}
