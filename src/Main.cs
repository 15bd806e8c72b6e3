/*
 * Bridges a TCP/IP server and an operation handler, keyed by connection ID. A received message may
 * start an operation. Messages the operation produces go back to the same connection, and
 * finishing an operation closes that connection. A closed connection stops its operations, and a
 * stopped server is restarted on the same port. The constructor subscribes to every event before
 * starting the server, and the finalizer shuts down connections, server and the Bluetooth manager.
 */
using System;
using Franson.BlueTools;

namespace IxbeVio
{
    class Main
    {
        #region Constants, Fields and Properties
        /// <summary>
        /// Port used both for the first start and for each restart after the server stops.
        /// </summary>
        private const int SERVER_PORT                  = 4533;

        private IxbeVio.Communication.TCPIP.TCPIPConnectionHandler connHandler;
        private IxbeVio.Operations.OperationHandler                operationHandler;
        #endregion


        #region Constructor, Destructor and CleanUp
        public Main()
        {
            // Create NW components and set up event listeners for received messages.
            this.connHandler = new IxbeVio.Communication.TCPIP.TCPIPConnectionHandler();
            this.connHandler.MessageReceived += new Communication.TCPIP.TCPIPConnectionHandler.MessageReceivedHandler(connHandler_MessageReceived);
            this.connHandler.ConnectionClosed += new Communication.TCPIP.TCPIPConnectionHandler.ConnectionClosedHandler(connHandler_ConnectionClosed);
            this.connHandler.ServerStoped += new Communication.TCPIP.TCPIPConnectionHandler.ServerStopedHandler(connHandler_ServerStoped);

            this.operationHandler = new IxbeVio.Operations.OperationHandler();
            this.operationHandler.NewMessageToSend += new Operations.OperationHandler.NewMessageToSendHandler(operationHandler_NewMessageToSend);
            this.operationHandler.OperationComplete += new Operations.OperationHandler.OperationCompleteHandler(operationHandler_OperationComplete);

            // System management components.
            License license = new License();
            license.LicenseKey = "YOUR-BLUETOOLS-LICENSE-KEY";

            // The manager is fetched again in CleanUp for disposal.
            Manager manager = Manager.GetManager();
            manager.AutoPowerOn = true;

            // Start listning for incomming requests (message).
            this.connHandler.StartServer(SERVER_PORT);
        }

        ~Main()
        {
            // Runs on the finalizer thread at a time the garbage collector chooses.
            CleanUp();
        }

        private void CleanUp()
        {
            this.connHandler.CloseAllConnections();
            this.connHandler.StopServer();

            Manager.GetManager().Dispose();
        }
        #endregion


        #region Private Methods
        private void connHandler_MessageReceived(Protocols.CalrifenProtocol.Messages.WPMessageBase wpMessage, System.Guid connectionID, bool startOperation)
        {
            // Messages not flagged to start an operation are dropped here.
            if (startOperation)
                this.operationHandler.HandleWPMessage(wpMessage, connectionID);
        }

        private void connHandler_ConnectionClosed(System.Guid connectionID)
        {
            // Ends any work still tied to the connection that went away.
            this.operationHandler.StopOperations(connectionID);
        }

        private void connHandler_ServerStoped()
        {
            this.connHandler.StartServer(SERVER_PORT);
        }

        private void operationHandler_NewMessageToSend(Protocols.CalrifenProtocol.Messages.WPMessageBase wpMessage, System.Guid connectionID)
        {
            // The log text is built only when logging is on.
            if (Common.Log.LoggingEnabled)
            {
                String msg = "Message to send: " + wpMessage.MessageType.ToString();
                Common.Log.WriteInfoToMainLog(this.ToString(), "operationHandler_NewMessageToSend()", msg);
            }

            // The reply goes to whichever connection ID the operation handler supplied.
            this.connHandler.SendMessage(wpMessage, connectionID);
        }

        private void operationHandler_OperationComplete(Guid connectionID)
        {
            this.connHandler.CloseConnection(connectionID);
        }
        #endregion
    }
}
