using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;

using IxbeVio.Common;
using IxbeVio.Protocols.CalrifenProtocol;
using IxbeVio.Protocols.CalrifenProtocol.Messages;

namespace IxbeVio.Communication.TCPIP
{
    /// <summary>
    /// Runs the server on 127.0.0.1, one TCPIPConnection for each accepted client, and the
    /// outgoing connections of a test client. Inquiries that clients send are parsed by a
    /// WPServerParserHandler; replies on outgoing connections by a WPClientParserHandler of
    /// their own, against the inquiry that was sent last on them.
    /// </summary>
    internal class TCPIPConnectionHandler
    {
        #region Constants
        /// <summary>
        /// Each receive on an outgoing connection reads at most this many bytes, and each chunk is
        /// parsed on its own.
        /// </summary>
        private const int BUFFER_SIZE = 4096;
        /// <summary>
        /// The head carries no Content-Length and says the connection will close, so an HTTP client
        /// reads the body until the server closes the connection.
        /// </summary>
        private const string HTTP_RESPONSE_HEAD = "HTTP/1.1 200 OK\r\nConnection: close\r\n\r\n";
        #endregion

        #region Delegates and Events
        public delegate void MessageReceivedHandler(WPMessageBase wpMessage, Guid connectionID, bool startOperation);
        public delegate void ConnectionClosedHandler(Guid connectionID);
        public delegate void ServerStopedHandler();
        public delegate void NewConnectionEstablishedHandler();
        public delegate void SystemMessageHandler(string message);

        /// <summary>
        /// A message has been parsed; startOperation is true for inquiries that clients sent to
        /// the server.
        /// </summary>
        public event MessageReceivedHandler MessageReceived;
        /// <summary>
        /// A connection has ended, whichever side ended it.
        /// </summary>
        public event ConnectionClosedHandler ConnectionClosed;
        /// <summary>
        /// The listener failed after it was listening.
        /// </summary>
        public event ServerStopedHandler ServerStoped;
        /// <summary>
        /// An outgoing connection stands.
        /// </summary>
        public event NewConnectionEstablishedHandler NewConnectionEstablished;
        public event SystemMessageHandler SystemMessage;
        #endregion

        #region Fields
        private TcpListener listener;
        private bool isStopping;
        private Dictionary<Guid, ServerConnection> serverConnections = new Dictionary<Guid, ServerConnection>();
        private Dictionary<Guid, ClientConnection> clientConnections = new Dictionary<Guid, ClientConnection>();
        private object lockObject = new object();
        #endregion

        #region Server
        /// <summary>
        /// Listens on 127.0.0.1 at the port. A port that can't be bound is logged and reported.
        /// </summary>
        public void StartServer(int port)
        {
            lock (this.lockObject)
            {
                // A second start is refused instead of replacing the running listener.
                if (this.listener != null)
                {
                    this.InvokeSystemMessage("The server is already running.");
                    return;
                }
                try
                {
                    // Reset so that an accept failure on this new listener is reported as a server
                    // failure.
                    this.isStopping = false;
                    this.listener = new TcpListener(IPAddress.Loopback, port);
                    this.listener.Start();
                    // One accept is outstanding at a time; OnAccept arms the next one.
                    this.listener.BeginAcceptSocket(new AsyncCallback(this.OnAccept), this.listener);
                }
                catch (Exception e)
                {
                    // Left null so a later StartServer can try again.
                    this.listener = null;
                    Log.WriteErrorToMainLog(this.ToString(), "StartServer", e.ToString());
                    this.InvokeSystemMessage("Could not start the server on port " + port + ": " + e.Message);
                    return;
                }
            }
            this.InvokeSystemMessage("Server started on 127.0.0.1:" + port + ".");
        }

        public void StopServer()
        {
            lock (this.lockObject)
            {
                if (this.listener == null)
                    return;
                // Set before Stop so the outstanding accept, which ends with an exception once the
                // listener stops, is not reported as a failure.
                this.isStopping = true;
                this.listener.Stop();
                this.listener = null;
            }
            this.InvokeSystemMessage("Server stopped.");
        }

        private void OnAccept(IAsyncResult result)
        {
            TcpListener acceptingListener = (TcpListener)result.AsyncState;
            Socket socket;
            try
            {
                socket = acceptingListener.EndAcceptSocket(result);
                // Armed again before the accepted socket is handled, so further clients are
                // accepted meanwhile.
                acceptingListener.BeginAcceptSocket(new AsyncCallback(this.OnAccept), acceptingListener);
            }
            catch (Exception e)
            {
                bool failed;
                lock (this.lockObject)
                {
                    // A failure counts only while this listener is still the current one and no
                    // stop was asked; an old or stopped listener ends quietly.
                    failed = !this.isStopping && this.listener == acceptingListener;
                    if (failed)
                        this.listener = null;
                }
                if (failed)
                {
                    Log.WriteErrorToMainLog(this.ToString(), "OnAccept", e.ToString());
                    try
                    {
                        acceptingListener.Stop();
                    }
                    catch
                    {
                    }
                    this.InvokeServerStoped();
                }
                return;
            }

            ServerConnection serverConnection = new ServerConnection(this, new TCPIPConnection(socket));
            // Registered before reading starts, so replies and Remove find the connection from the
            // first byte on.
            lock (this.lockObject)
            {
                this.serverConnections[serverConnection.ID] = serverConnection;
            }
            serverConnection.Connection.StartRead();
        }
        #endregion

        #region Outgoing connections
        /// <summary>
        /// Opens an outgoing connection; NewConnectionEstablished is raised once it stands.
        /// </summary>
        public void ConnectToServer(string ip, int port)
        {
            // IPv4 only. IPAddress.Parse throws on a malformed address; that is reported and the
            // socket closed like a failed connect.
            Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            try
            {
                socket.BeginConnect(new IPEndPoint(IPAddress.Parse(ip), port), new AsyncCallback(this.OnConnect), socket);
            }
            catch (Exception e)
            {
                this.OnConnectFailed(socket, ip + ":" + port, e);
            }
        }

        private void OnConnect(IAsyncResult result)
        {
            Socket socket = (Socket)result.AsyncState;
            try
            {
                socket.EndConnect(result);
            }
            catch (Exception e)
            {
                this.OnConnectFailed(socket, "the server", e);
                return;
            }

            ClientConnection clientConnection = new ClientConnection(this, socket);
            lock (this.lockObject)
            {
                this.clientConnections[clientConnection.ID] = clientConnection;
            }
            // Raised before the first receive is started.
            this.InvokeNewConnectionEstablished();
            clientConnection.StartReceive();
        }

        private void OnConnectFailed(Socket socket, string where, Exception e)
        {
            Log.WriteErrorToMainLog(this.ToString(), "ConnectToServer", e.ToString());
            this.InvokeSystemMessage("Could not connect to " + where + ": " + e.Message);
            socket.Close();
        }
        #endregion

        #region Sending and closing
        /// <summary>
        /// Sends the inquiry on every open outgoing connection; their replies are read against it.
        /// </summary>
        public void SendMessage(WPMessageBase wpMessage)
        {
            // Works on a copy, so a connection that closes and removes itself during the loop
            // doesn't break it.
            foreach (ClientConnection clientConnection in this.GetClientConnections())
            {
                clientConnection.Send(wpMessage);
            }
        }

        /// <summary>
        /// Sends the message on the connection, after what was sent on it before. A reply to an
        /// inquiry that came over HTTP starts with an HTTP response head.
        /// </summary>
        public void SendMessage(WPMessageBase wpMessage, Guid connectionID)
        {
            // Ids are fresh Guids, so an id lives in at most one of the two dictionaries; an
            // unknown id sends nothing.
            ServerConnection serverConnection = this.GetServerConnection(connectionID);
            if (serverConnection != null)
            {
                byte[] data = wpMessage.ToByteMessage();
                // A message in parts gets the head once: a GPS stream of three parts gets it on
                // the first only. Single-part messages always get it.
                if (wpMessage.OriginatesFromHttp && IsFirstPart(wpMessage))
                    data = Util.CombineArrays(Encoding.ASCII.GetBytes(HTTP_RESPONSE_HEAD), data);
                serverConnection.Send(data);
                return;
            }

            ClientConnection clientConnection;
            lock (this.lockObject)
            {
                this.clientConnections.TryGetValue(connectionID, out clientConnection);
            }
            if (clientConnection != null)
                clientConnection.Send(wpMessage);
        }

        /// <summary>
        /// Closes the connection once what was sent on it has gone out.
        /// </summary>
        public void CloseConnection(Guid connectionID)
        {
            ServerConnection serverConnection = this.GetServerConnection(connectionID);
            if (serverConnection != null)
            {
                // The close waits behind the writes already queued.
                serverConnection.CloseWhenSent();
                return;
            }

            ClientConnection clientConnection;
            lock (this.lockObject)
            {
                this.clientConnections.TryGetValue(connectionID, out clientConnection);
            }
            if (clientConnection != null)
                clientConnection.Close();
        }

        public void CloseAllConnections()
        {
            List<ServerConnection> serverConnectionList;
            lock (this.lockObject)
            {
                serverConnectionList = new List<ServerConnection>(this.serverConnections.Values);
            }
            foreach (ServerConnection serverConnection in serverConnectionList)
            {
                // Closes at once, without waiting for queued writes.
                serverConnection.Connection.Close();
            }
            foreach (ClientConnection clientConnection in this.GetClientConnections())
            {
                clientConnection.Close();
            }
        }

        /// <summary>
        /// Replies that come in parts carry the HTTP head on their first part only.
        /// </summary>
        private static bool IsFirstPart(WPMessageBase wpMessage)
        {
            WPGPSDataReply gpsDataReply = wpMessage as WPGPSDataReply;
            if (gpsDataReply != null)
                return gpsDataReply.IsFirstPart;
            WPHTTPWebGatewayReply webGatewayReply = wpMessage as WPHTTPWebGatewayReply;
            if (webGatewayReply != null)
                return webGatewayReply.IsFirstPart;
            // Every other reply is a single part, so it is its own first part.
            return true;
        }

        private ServerConnection GetServerConnection(Guid connectionID)
        {
            ServerConnection serverConnection;
            lock (this.lockObject)
            {
                this.serverConnections.TryGetValue(connectionID, out serverConnection);
            }
            return serverConnection;
        }

        private List<ClientConnection> GetClientConnections()
        {
            lock (this.lockObject)
            {
                return new List<ClientConnection>(this.clientConnections.Values);
            }
        }

        /// <summary>
        /// Forgets the connection and raises ConnectionClosed, once for each connection.
        /// </summary>
        private void Remove(Guid connectionID)
        {
            bool removed;
            lock (this.lockObject)
            {
                // The non-short-circuit | tries both dictionaries. A second call for the same id
                // finds nothing, so ConnectionClosed fires only once.
                removed = this.serverConnections.Remove(connectionID) | this.clientConnections.Remove(connectionID);
            }
            if (removed)
                this.InvokeConnectionClosed(connectionID);
        }
        #endregion

        #region Event invokers
        private void InvokeMessageReceived(WPMessageBase wpMessage, Guid connectionID, bool startOperation)
        {
            // The delegate is copied, so an unsubscribe between the check and the call cannot
            // leave a null to invoke.
            MessageReceivedHandler handler = this.MessageReceived;
            if (handler != null)
                handler(wpMessage, connectionID, startOperation);
        }

        private void InvokeConnectionClosed(Guid connectionID)
        {
            ConnectionClosedHandler handler = this.ConnectionClosed;
            if (handler != null)
                handler(connectionID);
        }

        private void InvokeServerStoped()
        {
            ServerStopedHandler handler = this.ServerStoped;
            if (handler != null)
                handler();
        }

        private void InvokeNewConnectionEstablished()
        {
            NewConnectionEstablishedHandler handler = this.NewConnectionEstablished;
            if (handler != null)
                handler();
        }

        private void InvokeSystemMessage(string message)
        {
            SystemMessageHandler handler = this.SystemMessage;
            if (handler != null)
                handler(message);
        }
        #endregion

        #region Connections
        /// <summary>
        /// An accepted connection: its inquiry is parsed, and what is sent on it is written whole
        /// and in order.
        /// </summary>
        private class ServerConnection
        {
            private TCPIPConnectionHandler owner;
            private TCPIPConnection connection;
            private Guid id;
            private WPServerParserHandler parser = new WPServerParserHandler();
            private Queue<byte[]> pending = new Queue<byte[]>();
            private bool isWriting;
            private bool closeWhenSent;
            private object lockObject = new object();

            public ServerConnection(TCPIPConnectionHandler owner, TCPIPConnection connection)
            {
                this.owner = owner;
                this.connection = connection;
                // The id is the connection's own, so it matches the connectionID passed with every
                // message from it.
                this.id = connection.ID;

                this.parser.DataParsed += new WPServerParserHandler.DataParsedHandler(this.parser_DataParsed);
                this.parser.DataParseFailure += new WPServerParserHandler.DataParseFailureHandler(this.parser_DataParseFailure);
                this.connection.ReadComplete += new TCPIPConnection.ReadCompleteHandler(this.connection_ReadComplete);
                this.connection.WriteComplete += new TCPIPConnection.WriteCompleteHandler(this.connection_WriteComplete);
                this.connection.Disconnected += new TCPIPConnection.DisconnectedHandler(this.connection_Disconnected);
            }

            public Guid ID
            {
                get { return this.id; }
            }

            public TCPIPConnection Connection
            {
                get { return this.connection; }
            }

            public void Send(byte[] data)
            {
                lock (this.lockObject)
                {
                    this.pending.Enqueue(data);
                }
                this.WriteNext(false);
            }

            public void CloseWhenSent()
            {
                lock (this.lockObject)
                {
                    this.closeWhenSent = true;
                }
                this.WriteNext(false);
            }

            private void parser_DataParsed(WPMessageBase wpMessage)
            {
                this.owner.InvokeMessageReceived(wpMessage, this.id, true);
            }

            /// <summary>
            /// A malformed inquiry ends the connection.
            /// </summary>
            private void parser_DataParseFailure(byte[] arrData, int bytesRead)
            {
                this.connection.Close();
            }

            private void connection_ReadComplete(byte[] arrData, int bytesRead, bool isHttpReq)
            {
                try
                {
                    // Parse errors also end the connection, after they are logged.
                    this.parser.Parse(arrData, bytesRead, isHttpReq);
                }
                catch (Exception e)
                {
                    Log.WriteErrorToMainLog(this.ToString(), "ReadComplete", e.ToString());
                    this.connection.Close();
                }
            }

            private void connection_WriteComplete(object stateObj)
            {
                // A finished write lets the next queued one start.
                this.WriteNext(true);
            }

            private void connection_Disconnected()
            {
                this.owner.Remove(this.id);
            }

            /// <summary>
            /// Starts the next write unless one is under way; closes the connection when all is
            /// written and a close was asked for.
            /// </summary>
            private void WriteNext(bool previousWriteDone)
            {
                byte[] data = null;
                bool close = false;
                lock (this.lockObject)
                {
                    // The flag is cleared only by a write completion, so at most one write runs at
                    // a time and queue order is kept.
                    if (previousWriteDone)
                        this.isWriting = false;
                    if (this.isWriting)
                        return;
                    if (this.pending.Count > 0)
                    {
                        data = this.pending.Dequeue();
                        this.isWriting = true;
                    }
                    else
                    {
                        // The close happens only with an empty queue and no write under way.
                        close = this.closeWhenSent;
                    }
                }
                // The write or close starts outside the lock, so the lock is never held during
                // I/O.
                if (data != null)
                    this.connection.StartWrite(data, null);
                else if (close)
                    this.connection.Close();
            }
        }

        /// <summary>
        /// An outgoing connection: each chunk it receives is parsed as the reply to the inquiry
        /// that was sent on it last.
        /// </summary>
        private class ClientConnection
        {
            private TCPIPConnectionHandler owner;
            private Socket socket;
            /// <summary>
            /// Its own Guid, separate from any accepted connection's id.
            /// </summary>
            private Guid id = Guid.NewGuid();
            private WPClientParserHandler parser = new WPClientParserHandler();
            private byte[] buffer = new byte[BUFFER_SIZE];

            public ClientConnection(TCPIPConnectionHandler owner, Socket socket)
            {
                this.owner = owner;
                this.socket = socket;
                this.parser.DataParsed += new WPClientParserHandler.DataParsedHandler(this.parser_DataParsed);
            }

            public Guid ID
            {
                get { return this.id; }
            }

            public void StartReceive()
            {
                try
                {
                    this.socket.BeginReceive(this.buffer, 0, this.buffer.Length, SocketFlags.None, new AsyncCallback(this.OnReceive), null);
                }
                catch (Exception)
                {
                    this.Close();
                }
            }

            public void Send(WPMessageBase wpMessage)
            {
                // Set before sending, so a reply arriving at once is parsed against this inquiry.
                this.parser.LastSentMessage = wpMessage;
                try
                {
                    // Sends synchronously on the caller's thread.
                    this.socket.Send(wpMessage.ToByteMessage());
                }
                catch (Exception e)
                {
                    Log.WriteErrorToMainLog(this.ToString(), "Send", e.ToString());
                    this.Close();
                }
            }

            /// <summary>
            /// Can run more than once, from Send, a failed receive or CloseConnection; Shutdown
            /// errors on an already closed socket are swallowed, and Remove reports the close only
            /// once.
            /// </summary>
            public void Close()
            {
                try
                {
                    this.socket.Shutdown(SocketShutdown.Both);
                }
                catch
                {
                }
                this.socket.Close();
                this.owner.Remove(this.id);
            }

            private void parser_DataParsed(WPMessageBase wpMessage)
            {
                this.owner.InvokeMessageReceived(wpMessage, this.id, false);
            }

            private void OnReceive(IAsyncResult result)
            {
                int bytesRead;
                try
                {
                    bytesRead = this.socket.EndReceive(result);
                }
                catch (Exception)
                {
                    // A failed receive is treated like the peer closing.
                    bytesRead = 0;
                }
                if (bytesRead == 0)
                {
                    this.Close();
                    return;
                }

                // Copied so the buffer can be reused by the next receive.
                byte[] data = new byte[bytesRead];
                Array.Copy(this.buffer, data, bytesRead);
                try
                {
                    this.parser.Parse(data, bytesRead);
                }
                catch (Exception e)
                {
                    // A chunk that fails to parse is logged only; the connection stays open and
                    // receiving goes on.
                    Log.WriteErrorToMainLog(this.ToString(), "OnReceive", e.ToString());
                }
                this.StartReceive();
            }
        }
        #endregion
    }
}
