using System;
using IxbeVio.Protocols.CalrifenProtocol.Messages;
using IxbeVio.Common;


namespace IxbeVio.Operations
{
    /// <summary>
    /// Starts the MIDlet and passes the inquiry's command to it over Util.smallServer.
    /// </summary>
    class OperationExternalApi : NonSharedOperationBase
    {
        WPExternalApiInquiry wpMessage;

        public OperationExternalApi(Guid connectionID, WPExternalApiInquiry wpMessage)
        {
            this.httpOrigin = wpMessage.OriginatesFromHttp;
            this.connectionID = connectionID;
            this.wpMessage = wpMessage;
            this.operationType = OperationTypes.NonSharedOperation;

        }

        public override void Start()
        {
            // A reply must be sent when a widget calls
            if (this.wpMessage.WidgetCall)
            {
                // Widget callers get an empty reply at once, before the MIDlet is started. The
                // command's response is never sent to them.
                WPMessageBase message = this.creator.CreateExternalApiReply("");
                message.OriginatesFromHttp = httpOrigin;
                InvokeNewMessageToSend(message, connectionID);
            }

            MIDletHandler midletHandler = new MIDletHandler();
            string name = midletHandler.GetMIDletName();
            midletHandler.StartMIDlet(name);

            // the Calrifen client-free application (ie. Java MIDLet) needs some time to initialize

            string response = "";
            // Polls up to 15 times, one second apart, so Start can block for about 15 seconds. The
            // loop stops at the first non-empty response.
            for (int i = 0; i < 15; i++)
            {
                System.Threading.Thread.Sleep(1000);
                
        		if (Util.smallServer.clientIsConnected())
                {
                    try
                    {
                        // A failing write or read is logged and retried on the next pass.
                        response = Util.smallServer.WriteAndRead(this.wpMessage.Command);
                        
                        if (response != null && ! "".Equals(response))
                        {
                            break;
                        }
        		    }
        		    catch(Exception e)
        		    {	
        				Log.WriteErrorToMainLog(this.ToString(), "Start", e.ToString());
        			}
                }
            }
        

            // Non-widget callers get whatever value the loop ended with. This may be empty or null
            // if the MIDlet never answered.
            if (! this.wpMessage.WidgetCall)
            {
                WPMessageBase messageBase = this.creator.CreateExternalApiReply(response);
                messageBase.OriginatesFromHttp = httpOrigin;
                InvokeNewMessageToSend(messageBase, connectionID);
            }

            InvokeOperationComplete(this, ConnectionID);
        }

        public override void Stop()
        {
        }
    }
}
