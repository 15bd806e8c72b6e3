using IxbeVio.Common;

namespace IxbeVio.Protocols.CalrifenProtocol.Messages
{
	//This class reassembles the inquiry-message "WPRequestCellID".
	//This message is used when the client wants to get the cell information; 
	//cell ID, MCC, MNC, LAC and network name.
	class WPCellIDInquiry:WPMessageBase
	{
		public WPCellIDInquiry() : base()
		{
            this.messageType = WPMessageTypes.CellIDInquiry;
		}

        public override byte[] ToByteMessage()
		{
            // The code is taken from this literal, not from this.messageType, so the two must be
            // kept in step. No payload follows the code.
            int messageId = 20;
            int noOfBytes = Util.GetNoOfBytes(messageId);
            return Convertion.ToByteArray(messageId, noOfBytes);
		}

	}
}
