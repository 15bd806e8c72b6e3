// Stand-in for Microsoft.WindowsMobile.PocketOutlook, the phone's messaging library. Sending an SMS
// is recorded as one "device:" line on standard error.
using System;

namespace Microsoft.WindowsMobile.PocketOutlook
{
    /// <summary>
    /// A text SMS to one recipient.
    /// </summary>
    public class SmsMessage
    {
        private string to;
        private string body;

        public SmsMessage(string to, string body)
        {
            this.to = to;
            this.body = body;
        }

        /// <summary>
        /// Sends the message.
        /// </summary>
        public void Send()
        {
            Console.Error.WriteLine("device: sms text to=" + this.to + " body=" + this.body);
        }
    }
}
