using IxbeVio.Common;

namespace IxbeVio.Protocols.CalrifenProtocol.Messages
{
    /// <summary>
    /// <para>
    ///     <b>Calrifen Protocol message</b>
    ///     The WPHTTPWebGatewayInquiry message. Message type number 8. After the type byte come
    ///     two fields, each a four byte length and its bytes: first the post data, then the url.
    /// </para>
    /// </summary>
    class WPHTTPWebGatewayInquiry : WPMessageBase
    {
        /// <summary>
        /// The HTTP method the gateway uses.
        /// </summary>
        public enum MethodType { GET, POST }

        public WPHTTPWebGatewayInquiry(string url, MethodType method, byte[] postData)
        {
            this.messageType = WPMessageTypes.HTTPWebGatewayInquiry;
            this.url = url;
            this.method = method;
            this.postData = postData;
        }

        public override byte[] ToByteMessage()
        {
            byte[] arrUrl = Convertion.ToByteArray(this.url);
            byte[] arrTemp = Convertion.ToByteArray(HTTPWebGatewayInquiryType, 1);

            arrTemp = Util.CombineArrays(arrTemp, Convertion.ToByteArray(this.postData.Length, 4));
            arrTemp = Util.CombineArrays(arrTemp, this.postData);
            arrTemp = Util.CombineArrays(arrTemp, Convertion.ToByteArray(arrUrl.Length, 4));

            return Util.CombineArrays(arrTemp, arrUrl);
        }

        public string Url
        {
            get { return this.url; }
        }

        public MethodType Method
        {
            get { return this.method; }
        }

        public byte[] PostData
        {
            get { return this.postData; }
        }

        private string url;
        private MethodType method;
        private byte[] postData;
        private const int HTTPWebGatewayInquiryType = 8;
    }
}
