using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace IxbeVio.Common
{
    /// <summary>
    /// The link to the MIDlet: listens on 127.0.0.1 for the MIDlet to connect, writes it
    /// external-API commands and reads its answers. The MIDlet that connected last is the one
    /// spoken to.
    /// </summary>
    internal class SmallServer
    {
        #region Constants and Fields
        private const int BUFFER_SIZE = 4096;
        private const int READ_TIMEOUT = 15000;

        private TcpListener listener;
        private Socket client;
        private object lockObject = new object();
        #endregion

        #region Constructor
        /// <summary>
        /// Starts listening on the port at once; a port that can't be bound is logged.
        /// </summary>
        public SmallServer(int port)
        {
            try
            {
                this.listener = new TcpListener(IPAddress.Loopback, port);
                this.listener.Start();
                Thread acceptThread = new Thread(new ThreadStart(this.AcceptClients));
                acceptThread.IsBackground = true;
                acceptThread.Start();
            }
            catch (Exception e)
            {
                Log.WriteErrorToMainLog("SmallServer", "SmallServer", e.ToString());
            }
        }
        #endregion

        #region Public methods
        public bool clientIsConnected()
        {
            lock (this.lockObject)
            {
                return this.client != null && this.client.Connected;
            }
        }

        /// <summary>
        /// Writes the command to the MIDlet and returns what it answers in one read.
        /// </summary>
        public string WriteAndRead(string command)
        {
            Socket socket;
            lock (this.lockObject)
            {
                socket = this.client;
            }
            if (socket == null)
                return string.Empty;

            try
            {
                socket.Send(Convertion.ToByteArray(command));
                byte[] data = new byte[BUFFER_SIZE];
                int bytesRead = socket.Receive(data);
                if (bytesRead == 0)
                    this.Drop(socket);
                return Convertion.ToUTF8String(data, bytesRead);
            }
            catch (SocketException)
            {
                if (!socket.Connected)
                    this.Drop(socket);
                throw;
            }
        }
        #endregion

        #region Private methods
        private void AcceptClients()
        {
            while (true)
            {
                try
                {
                    Socket socket = this.listener.AcceptSocket();
                    socket.ReceiveTimeout = READ_TIMEOUT;
                    lock (this.lockObject)
                    {
                        if (this.client != null)
                            this.client.Close();
                        this.client = socket;
                    }
                }
                catch (Exception e)
                {
                    Log.WriteErrorToMainLog(this.ToString(), "AcceptClients", e.ToString());
                    return;
                }
            }
        }

        private void Drop(Socket socket)
        {
            lock (this.lockObject)
            {
                if (this.client == socket)
                    this.client = null;
            }
            socket.Close();
        }
        #endregion
    }
}
