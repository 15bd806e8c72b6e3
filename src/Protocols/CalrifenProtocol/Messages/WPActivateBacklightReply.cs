using IxbeVio.Common;

namespace IxbeVio.Protocols.CalrifenProtocol.Messages
{
    /// <summary>
    /// Tells that the backlight is on; the client builds it without reading the body.
    /// </summary>
    internal class WPActivateBacklightReply : WPMessageBase
    {
        public WPActivateBacklightReply()
        {
            this.messageType = WPMessageTypes.ActivateBacklightReply;
        }

        /// <summary>
        /// The body is a single zero byte.
        /// </summary>
        public override byte[] ToByteMessage()
        {
            return Convertion.ToByteArray(0, 1);
        }
    }
}
