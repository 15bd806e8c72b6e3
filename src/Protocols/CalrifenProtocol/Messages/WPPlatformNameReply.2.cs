using IxbeVio.Common;

namespace IxbeVio.Protocols.CalrifenProtocol.Messages
{
	//This class reassembles the inquiry-message "WPRequestPlatformName" and should be used as a reply-message.
	//This message is used by the client to get the name of the platform 
    //running Calrifen (WM, Moto, etc...)
	class WPPlatformNameReply : WPMessageBase
	{
        private string name;

        public string Name
		{
            get { return name; }
		}

        public WPPlatformNameReply(string name)
		{
            this.messageType = WPMessageTypes.PlatformNameReply;
            this.name = name;
		}

        public override byte[] ToByteMessage()
		{
            // The body is only the name as converted by Convertion.ToByteArray(string). This class
            // adds nothing else.
            return Convertion.ToByteArray(name);
		}
	}
}
