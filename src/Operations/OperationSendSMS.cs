using System;
using System.Text;
using System.Runtime.InteropServices;
using IxbeVio.Protocols.CalrifenProtocol.Messages;
using Microsoft.WindowsMobile.PocketOutlook;
using IxbeVio.Common;

namespace IxbeVio.Operations
{
    /// <summary>
    /// This operation sends an SMS with the matching message. If the message have 
    /// the message type SMSMessageTypes.Binary an WDP message is sent via CBS. For 
    /// each sub-operation a fallback is defined if the sub-operation fails.
    /// 
    /// </summary>
    class OperationSendSMS : NonSharedOperationBase
    {
        /// <summary>
        /// A longer number leaves the operation uninitialized. Start then replies false without
        /// trying to send.
        /// </summary>
        private const int MAX_PHONENO_SIZE = 64;
        private WPSendSMSInquiry.SMSMessageTypes smsMessageType;
        private string senderPhoneNumber;
        private uint senderPort;
        
        private string receiverPhoneNumber;
        private uint receiverPort;
        
        private string textMessage;

        private bool isInitialized = false;
        //================================
        //==== Native method declaration
        //================================
        
        /// <summary>
        /// The native method exposes by wgnismslib.dll is used to send a binary UDP type
        /// SMS over CBS
        /// </summary>
        /// <param name="wcSenderAddress">P/Invoke of C# string of Unicode data type</param>
        /// <param name="dwSenderPort">Sender port as an DWORD</param>
        /// <param name="wcReceiverAddress">P/Invoke of C# string of Unicode data type</param>
        /// <param name="dwReceiverPort">Receiver port as an DWORD</param>
        /// <param name="wcTextMessage">P/Invoke of C# string of Unicode data type</param>
        /// <returns>Return an uint of zero if no error is detected, otherwise an error code is returned</returns>
        [DllImport("wgnismslib.dll")] //Dll-file name
        public extern static uint SendWDPSMS(IntPtr wcSenderAddress, uint dwSenderPort, 
            IntPtr wcReceiverAddress, uint dwReceiverPort, 
            IntPtr wcTextMessage);

        


        public OperationSendSMS(Guid connectionID, WPSendSMSInquiry message)
        {
            this.httpOrigin = message.OriginatesFromHttp;
            this.connectionID = connectionID;
            this.operationType = OperationTypes.NonSharedOperation;
            
            // Length counts UTF-16 characters, so 64 characters become up to 128 bytes once copied
            // for the native call.
            if (message.PhoneNumber.Length > MAX_PHONENO_SIZE)
            {
                isInitialized = false;
                string errorMessage = "The phone number \"" +
                    message.PhoneNumber + "\" exceeded the maximum length of \"" +
                    MAX_PHONENO_SIZE + "\" characters.";
                Log.WriteWarningToMainLog(this.ToString(), "OperationSendSMS", errorMessage);
                return;
            }
            
            try
            {
                smsMessageType = message.SMSMessageType;
                // Sender and receiver both come from the message's single PhoneNumber.
                senderPhoneNumber = message.PhoneNumber;
                // This fixed sender port is used only by the binary path.
                senderPort = 12081;

                receiverPhoneNumber = message.PhoneNumber;
                receiverPort = (uint)message.Port;

                textMessage = message.TextMessage;

                isInitialized = true;
            }
            catch (Exception exc)
            {
                isInitialized = false;
                string errorMessage = "Failed sending SMS: " + exc.ToString();
                Log.WriteWarningToMainLog(this.ToString(), "Start", errorMessage);
            }
        }

        public override void Start()
        {
            bool isAccepted = false;

            // Exactly one reply is always sent. It is false when the operation is uninitialized or
            // the type is neither Text nor Binary.
            if (isInitialized)
            {
                //Sending text SMS
                if (this.smsMessageType == WPSendSMSInquiry.SMSMessageTypes.Text)
                { 
                    isAccepted = SendTextMessage();
                }
                else if (this.smsMessageType == WPSendSMSInquiry.SMSMessageTypes.Binary)
                {
                    isAccepted = SendWDPMessage();
                }
            }

            WPMessageBase message = creator.CreateSendSMSReply(isAccepted);
            message.OriginatesFromHttp = httpOrigin;

            InvokeNewMessageToSend(message, connectionID);
            InvokeOperationComplete(this, ConnectionID);
        }

        /// <summary>
        /// Sends a text message (payload text) via Pocket Outlook API 
        /// </summary>
        /// <returns>Returns true if operation was successfull</returns>
        private bool SendTextMessage()
        {
            bool isAccepted = false;
            
            try
            {
                SmsMessage smsMessage = new SmsMessage(receiverPhoneNumber, textMessage);
                // A failed Send surfaces as an exception, which is logged and reported as false.
                smsMessage.Send();

                isAccepted = true;
            }
            catch (Exception exception)
            {
                string errorMessage = "Failed sending text message: " + exception.ToString();
                Log.WriteErrorToMainLog(this.ToString(), "SendTextMessage", errorMessage);
            }

            return isAccepted;
        }

        /// <summary>
        /// Sends a Wireless Datagram Protocol (WDP) SMS. The message must be in the
        /// format:
        /// 
        /// Phone-number: the sender of the message
        /// Port number: the port number the message will be sent to in the CBS-network
        /// Message: the actual SMS-body
        /// </summary>
        /// <returns>Returns true if operation was successfull</returns>
        private bool SendWDPMessage()
        {
            bool isAccepted = false;

            // The pointers start at zero so the finally block has a defined value for any copy
            // that never ran.
            IntPtr senderAddressPtr = IntPtr.Zero;
            IntPtr receiverAddressPtr = IntPtr.Zero;
            IntPtr textMessagePtr = IntPtr.Zero;

            try
            {
                // Each copy allocates unmanaged memory that only the finally block releases. Any
                // added buffer needs its own FreeHGlobal there.
                senderAddressPtr = this.CopyToPointer(senderPhoneNumber);
                receiverAddressPtr = this.CopyToPointer(receiverPhoneNumber);
                textMessagePtr = this.CopyToPointer(textMessage);

                uint returnCode = SendWDPSMS(senderAddressPtr, 
                    senderPort, 
                    receiverAddressPtr, 
                    receiverPort, 
                    textMessagePtr);
                                
                //No error detected
                if (returnCode == 0)
                {
                    isAccepted = true;
                }
                else
                {
                    string errorMessage = "Failed sending SMS: ";
                    // The native code is read as signed, so 0xFFFFFFFF becomes -1 and 0xFFFFFFFE
                    // becomes -2. Every other non-zero code is logged as unknown.
                    switch ((int)returnCode)
                    {
                        case -1:
                            errorMessage += "The port could not be opened.";
                            break;

                        case -2:
                            errorMessage += "Failed when trying to send.";
                            break;

                        default:
                            errorMessage += "Unknown error.";
                            break;
                    }

                    Log.WriteWarningToMainLog(this.ToString(), "Start", errorMessage);
                }
            }
            catch (Exception exception)
            {
                string errorMessage = "Failed sending SMS: " + exception.ToString();
                Log.WriteWarningToMainLog(this.ToString(), "Start", errorMessage);
            }
            finally
            {
                // This runs after success, failure and exception alike, so no buffer outlives the
                // call.
                Marshal.FreeHGlobal(senderAddressPtr);
                Marshal.FreeHGlobal(receiverAddressPtr);
                Marshal.FreeHGlobal(textMessagePtr);
            }

            return isAccepted;
        }

        public override void Stop()
        {
            	
        }


        /// <summary>
        /// Copies a string into a pointer used P/Invoke calls to unmanaged code
        /// </summary>
        /// <param name="value">The string to be copied</param>
        /// <returns>Returns an IntPtr with a pointer to the memory location containing
        /// the string value</returns>
        private IntPtr CopyToPointer(string value) 
        {
            // Returns a zero-terminated UTF-16 copy from AllocHGlobal, and the caller must free it
            // with Marshal.FreeHGlobal. For example, "123" gives 6 bytes of text plus 2 zero
            // bytes, 8 in all.
            UnicodeEncoding encoding = new UnicodeEncoding();
            // A null string throws here, before anything is allocated for it. SendWDPMessage
            // catches this and reports false.
            byte[] rawBytes = encoding.GetBytes(value);

            //Leave room for a two-byte unicode terminator
            byte[] bytes = new byte[rawBytes.Length + 2];
            
            // Copy the bytes into a new array
            Array.Copy(rawBytes, bytes, rawBytes.Length);

            // Compute the total length of the memory "location"
            int length = Marshal.SizeOf(bytes[0]) * bytes.Length;

            // Allocate the memory
            IntPtr pointer = Marshal.AllocHGlobal(length);
            
            // Copy the data to the memory "location"
            Marshal.Copy(bytes, 0, pointer, bytes.Length);

            return pointer;
        }
        
    }
}
