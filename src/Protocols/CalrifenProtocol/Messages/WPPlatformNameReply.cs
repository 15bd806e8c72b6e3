using IxbeVio.Common;

namespace IxbeVio.Protocols.CalrifenProtocol.Messages
{
    /// <summary>
    /// <para>
    ///     <b>Calrifen Protocol message</b>
    ///     The WPPlatformNameReply message.
    /// </para>
    /// </summary>
    class WPPlatformNameReply : WPMessageBase
    {
        /// <summary>
        /// <para>
        ///     Constructor
        /// </para>
        /// </summary>
        /// <param name = "platformName">string with platformname</param>
        public WPPlatformNameReply(string platformName)
        {
            this.messageType = WPMessageTypes.PlatformNameReply;
            this.platformName = platformName;
        }

        /// <summary>
        /// <para>
        ///     Converts it self to a byte array
        /// </para>
        /// </summary>
        public override byte[] ToByteMessage()
        {
            // No type number or length field is written; the message is only the platform name's
            // bytes.
            return Convertion.ToByteArray(platformName);
        }

        /// <summary>
        /// <para>
        ///     <b>Getter/Setter</b>
        ///     platformName property.
        /// </para>
        /// </summary>
        public string PlatformName
        {
            get { return this.platformName; }
            // Because this can change after construction, ToByteMessage reflects whatever value is
            // current when it is called.
            set { this.platformName = value; }
        }

        /// <summary>
        /// <para>
        ///     <b>Getter</b>
        ///     The platform name.
        /// </para>
        /// </summary>
        public string Name
        {
            get { return this.platformName; }
        }

        private string platformName;
    }
}
