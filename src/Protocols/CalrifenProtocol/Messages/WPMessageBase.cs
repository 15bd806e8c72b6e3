using IxbeVio.Common;

namespace IxbeVio.Protocols.CalrifenProtocol.Messages
{
    /// <summary>
    /// <para>
    ///     The message base class for all of the Calrifen Protocol messages.
    /// </para>
    /// </summary>
    abstract class WPMessageBase
    {
        /// <summary>
        /// A property that holds information about from which connection
        /// a particular message originates from. It proves to be very...
        /// useful! Default value is false.
        /// </summary>
        protected bool originatesFromHttp;

        /// <summary>
        /// Each subclass produces its own wire bytes. Inquiries begin with their type number, while
        /// replies carry only their value.
        /// </summary>
        public abstract byte[] ToByteMessage();
        
        /// <summary>
        /// <para>
        ///     Gets the message type of the message.
        /// </para>
        /// </summary>
        public WPMessageTypes MessageType
        {
            get { return this.messageType; }
        }

        /// <summary>
        /// <para>
        ///     Gets or sets the indicator of wheter an incoming request
        ///     originates from a device's HTTP part of the server.
        /// </para>
        /// </summary>
        public bool OriginatesFromHttp
        {
            get { return this.originatesFromHttp; }
            // Operations copy this flag from the inquiry onto the reply they build.
            set { this.originatesFromHttp = value; }
        }

        /// <summary>
        /// Subclass constructors overwrite this; NotAsigned remains only if one of them does not.
        /// </summary>
        protected WPMessageTypes messageType = WPMessageTypes.NotAsigned;
    }
}
