using System;
using System.IO;
using System.Net;
using IxbeVio.Common;
using IxbeVio.Protocols.CalrifenProtocol.Messages;

namespace IxbeVio.Operations
{
    /// <summary>
    /// Fetches the inquiry's url for the client (GET, or POST with the post data as body) and
    /// replies with the response body, in parts as it is read.
    /// </summary>
    class OperationHTTPWebGateway : NonSharedOperationBase
    {
        private const int PART_SIZE = 4096;
        /// <summary>
        /// Thirty seconds, in milliseconds.
        /// </summary>
        private const int REQUEST_TIMEOUT = 30000;

        private WPHTTPWebGatewayInquiry inquiry;

        public OperationHTTPWebGateway(Guid connectionID, WPHTTPWebGatewayInquiry message)
        {
            this.httpOrigin = message.OriginatesFromHttp;
            this.inquiry = message;
            this.connectionID = connectionID;
            this.operationType = OperationTypes.NonSharedOperation;
        }

        public override void Start()
        {
            try
            {
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(this.inquiry.Url);
                request.Timeout = REQUEST_TIMEOUT;
                // The enum name is used as the HTTP verb.
                request.Method = this.inquiry.Method.ToString();
                if (this.inquiry.Method == WPHTTPWebGatewayInquiry.MethodType.POST)
                {
                    // ContentLength must be set before the request stream is opened.
                    request.ContentLength = this.inquiry.PostData.Length;
                    using (Stream body = request.GetRequestStream())
                    {
                        body.Write(this.inquiry.PostData, 0, this.inquiry.PostData.Length);
                    }
                }

                using (WebResponse response = request.GetResponse())
                using (Stream body = response.GetResponseStream())
                {
                    bool firstPart = true;
                    byte[] buffer = new byte[PART_SIZE];
                    int read;
                    while ((read = body.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        // Each part is copied because the buffer is reused by the next read.
                        byte[] part = new byte[read];
                        Array.Copy(buffer, part, read);
                        WPHTTPWebGatewayReply message = this.creator.CreateHTTPWebGatewayReply(part);
                        // Only the first part carries IsFirstPart, so an HTTP head precedes the
                        // body once. An empty body sends no reply at all.
                        message.IsFirstPart = firstPart;
                        message.OriginatesFromHttp = httpOrigin;
                        firstPart = false;
                        InvokeNewMessageToSend(message, connectionID);
                    }
                }
            }
            catch (Exception e)
            {
                // No error reply is sent; parts already sent stay sent.
                Log.WriteErrorToMainLog(this.ToString(), "Start", "Could not fetch \"" + this.inquiry.Url + "\": " + e.ToString());
            }

            // Completion is always reported, whether the fetch succeeded or not.
            InvokeOperationComplete(this, ConnectionID);
        }

        public override void Stop()
        {
        }
    }
}
