/*
 * Wraps one accepted client socket in a NetworkStream and turns its asynchronous reads and writes
 * into events for the owner. Reads arrive in fixed-size chunks that are appended to an
 * accumulation buffer until allDataRead recognises a whole message: an HTTP GET up to its blank
 * line, an HTTP POST whose headers are stripped before framing, or a binary frame of an info byte
 * plus a size field. A finished message is raised through ReadComplete, and the owner must call
 * StartRead again to receive the next one. Writes carry a caller state object that comes back
 * through WriteComplete or WriteFailed. One lock object serialises stream access between callers,
 * completion callbacks and Close, and any read or write failure ends in Close, which raises
 * Disconnected.
 */
using System;
using System.Net.Sockets;
using System.Net;
using System.Runtime.CompilerServices;
using IxbeVio.Common;

namespace IxbeVio.Communication.TCPIP
{
    /// <summary>
    /// This class keeps connection data 
    /// </summary>
    internal class TCPIPConnection : IDisposable
    {
        #region Constants

        /// <summary>
        /// Size of one BeginRead chunk only; messages longer than this are assembled across several
        /// reads in the accumulation buffer.
        /// </summary>
        private const int BUFFER_SIZE = 512;

        #endregion

        #region Delegates

        public delegate void DisconnectedHandler();
        /// <summary>
        /// Receives the whole assembled message; bytesRead is that message's full length, not the
        /// size of the last chunk, and isHttpReq tells whether it began as GET or POST.
        /// </summary>
        public delegate void ReadCompleteHandler(byte[] arrData, int bytesRead, bool isHttpReq);
        public delegate void WriteCompleteHandler(object stateObj);
        public delegate void WriteFailedHandler(object stateObj);

        #endregion

        #region Events

        /// <summary>
        /// Raised by Close, so it fires after any read or write failure as well as after an
        /// explicit close; Dispose does not raise it.
        /// </summary>
        public event DisconnectedHandler Disconnected;
        public event ReadCompleteHandler ReadComplete;
        public event WriteCompleteHandler WriteComplete;
        public event WriteFailedHandler WriteFailed;

        #endregion

        #region Fields

        /// <summary>
        /// Reused for every BeginRead; its contents are copied out in OnReadComplete before the
        /// next read can overwrite them.
        /// </summary>
        private byte[] readBuffer;
        private System.Net.Sockets.Socket clientSocket;
        private System.Net.Sockets.NetworkStream networkStream;
        private AsyncCallback callbackRead;
        private AsyncCallback callbackWrite;
        
        #endregion

        #region Properties

        /// <summary>
        /// Set once per instance by Guid.NewGuid, so owners can key connections by it.
        /// </summary>
        private Guid connectionID;
        public Guid ID
        {
            get { return connectionID; }
        }


        private bool isConnected; //true if connected
        public bool IsConnected
        {
            get { return isConnected; }
        }

        private string clientIPAddress;
        public string ClientIPAddress
        {
            get { return clientIPAddress; }
        }

        private int clientPort;
        public int ClientPort
        {
            get { return clientPort; }
        }

        private string localIPAddress;
        public string LocalIPAddress
        {
            get { return localIPAddress; }
        }

        private int localPort;
        public int LocalPort
        {
            get { return localPort; }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Creates a connection wrapper for an accepted client socket
        /// </summary>
        /// <param name="clientSocket">Socket used for connecting to client</param>
        public TCPIPConnection(Socket clientSocket)
        {
            #region Check input parameters

            // Endpoint data is read from the socket here, so a socket without usable endpoints
            // throws inside the try and the half-built object is closed rather than left marked
            // connected.
            if (clientSocket != null)
            {
                #region Init. data

                try
                {
                    callbackRead = new AsyncCallback(OnReadComplete);
                    callbackWrite = new AsyncCallback(OnWriteComplete);
                    readBuffer = new byte[BUFFER_SIZE];
                    this.clientSocket = clientSocket;
                    this.networkStream = new System.Net.Sockets.NetworkStream(this.clientSocket);
                    connectionID = Guid.NewGuid(); //generate unique ID
                    //store conn. data
                    IPEndPoint endPoint = (IPEndPoint)this.clientSocket.RemoteEndPoint;
                    // The remote and local addresses are captured once, so they stay readable
                    // after Close clears the socket.
                    clientIPAddress = endPoint.Address.ToString();
                    clientPort = endPoint.Port;
                    IPEndPoint localEndPoint = (IPEndPoint)this.clientSocket.LocalEndPoint;
                    localIPAddress = localEndPoint.Address.ToString();
                    localPort = localEndPoint.Port;
                    isConnected = true;
                    isDisposed = false;
                    isWriting = false;
                }
                catch (Exception ex)
                {
                    // Close also raises Disconnected, but no handler can be attached while the
                    // constructor is still running.
                    Log.WriteErrorToMainLog(ToString(), "TCPIPConnection()", ex.ToString());
                    Close();
                }

                #endregion
            }
            else
            {
                // With a null socket every field keeps its default, so IsConnected stays false and
                // StartRead and StartWrite do nothing.
                Exception ex = new Exception("Illegal value of input parameter: Socket cannot be null!");
                Log.WriteErrorToMainLog(ToString(), "TCPIPConnection()", ex.ToString());
                InvokeDisconnected();
            }

            #endregion
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Issues a single read; OnReadComplete either chains another read until a message is
        /// complete or raises ReadComplete, after which this method must be called again.
        /// </summary>
        public void StartRead()
        {
            if (isConnected)
            {
                try
                {
                    lock (lockObject)
                    {
                        if (networkStream != null)
                        {
                            // No state object is passed because the callback reads into the shared
                            // readBuffer and buffer fields.
                            networkStream.BeginRead(readBuffer, 0, readBuffer.Length, callbackRead, null);
                        }
                    }
                }
                catch (Exception ex)
                {
                    IxbeVio.Common.Log.WriteErrorToMainLog(ToString(), "StartRead()", ex.ToString());
                    Close();
                }
            }            
        }

        /// <summary>
        /// A null writeBuffer throws on writeBuffer.Length inside the try, so it raises WriteFailed
        /// and closes the connection.
        /// </summary>
        public void StartWrite(Byte[] writeBuffer, object stateObj)
        {
            if (isConnected)
            {
                try
                {
                    isWriting = true;                    
                    lock (lockObject)
                    {
                        if (networkStream != null)
                        {
                            // stateObj travels through BeginWrite as AsyncState and is handed back
                            // unchanged to WriteComplete or WriteFailed.
                            networkStream.BeginWrite(writeBuffer, 0, writeBuffer.Length, callbackWrite, stateObj);
                        }
                    }
                }
                catch (Exception ex)
                {
                    IxbeVio.Common.Log.WriteErrorToMainLog(ToString(), "StartWrite()", ex.ToString());
                    InvokeWriteFailed(writeBuffer);
                    Close();
                }
            }
        }

        /// <summary>
        /// Can be called from any thread, including completion callbacks, and more than once; each
        /// call raises Disconnected again.
        /// </summary>
        public void Close()
        {
            lock (lockObject)
            {
                // Cleared first, so a read callback that completes after this point returns at its
                // isConnected check instead of touching the released stream.
                isConnected = false;

                #region Close connection

                if (clientSocket != null)
                {
                    try
                    {
                        // Shutdown and Close are wrapped separately, so a socket that is already
                        // shut down still gets closed.
                        clientSocket.Shutdown(SocketShutdown.Both);
                    }
                    catch { }
                    try
                    {
                        clientSocket.Close();
                    }
                    catch { }
                    clientSocket = null;
                }
                if (networkStream != null)
                {
                    try
                    {
                        networkStream.Close();
                    }
                    catch { }
                    networkStream = null;
                }

                #endregion
                //reset vars
                readBuffer = null;
                // Dropping the callbacks and the read buffer means a StartRead after Close cannot
                // post a new read into released state.
                callbackRead = null;
                callbackWrite = null;
            }
            //notify owner that connection has been closed
            InvokeDisconnected();
        }

        #region IDisposable Members

        /// <summary>
        /// Finalizer path: passes false so the socket and stream are only dereferenced, not shut
        /// down.
        /// </summary>
        ~TCPIPConnection()
        {
            Dispose(false);
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Read has been completed. All data in the readBuffer must be saved
        /// </summary>
        /// <param name="result">If connection is open it will contain read data in readBuffer, if not it can be empty</param>
        private void OnReadComplete(IAsyncResult result)
        {
            // Skips completions that arrive after Close, because the stream is gone and EndRead
            // cannot be called.
            if (!isConnected)
                return;

            try
            {
                int bytesRead = 0; //not empty = some data has been read
                lock (lockObject)
                {
                    if (networkStream != null)
                    {
                        // EndRead returns 0 when the peer has closed its side; if the stream is
                        // already null bytesRead also stays 0.
                        bytesRead = networkStream.EndRead(result);
                    }
                }

                // Zero bytes is treated as a disconnect and leads to Close.
                if (bytesRead > 0)
                {                                                
                    // Grows the accumulation buffer by concatenation, e.g. a stored 512 bytes plus
                    // a 200-byte read gives a new 712-byte array.
                    int bufferLen = buffer == null ? 0 : buffer.Length;
                    int totalSize = bufferLen + bytesRead;
                    byte[] fullBuffer = new byte[totalSize];

                    if (bufferLen > 0)
                    {
                        Array.Copy(buffer, fullBuffer, bufferLen);
                    }
                    Array.Copy(readBuffer, 0, fullBuffer, bufferLen, bytesRead);
                    buffer = fullBuffer;

                    // allDataRead may replace buffer with a header-stripped copy, so the message
                    // is taken from buffer only after this check.
                    if (allDataRead())
                    {
                        //the next message starts anew
                        byte[] message = buffer;
                        bool httpMessage = isHttpReq;
                        buffer = null;
                        isHttpReq = false;
                        // The whole accumulated buffer is handed on and both fields are reset
                        // first, so a handler that calls StartRead starts a fresh message.
                        InvokeReadComplete(message, message.Length, httpMessage);
                    }
                    else
                    {
                        // Incomplete message: keeps the accumulated bytes and posts another read
                        // into readBuffer.
                        StartRead();
                    }
                }
                else
                {
                    Close();
                }
            }
            catch (System.IO.IOException ioEx)
            {
                // IOException usually means the peer dropped the link, so it goes to the info log
                // rather than the error log before closing.
                IxbeVio.Common.Log.WriteInfoToMainLog(ToString(), "OnReadComplete()", ioEx.ToString());
                Close();
            }
            catch (Exception ex)
            {
                IxbeVio.Common.Log.WriteErrorToMainLog(ToString(), "OnReadComplete()", ex.ToString());
                Close();
            }
        }

        /// <summary>
        /// Decides whether buffer holds a whole message and sets isHttpReq as a side effect; for a
        /// completed POST it also strips the headers in place.
        /// </summary>
        private bool allDataRead()
        {
            bool read = false;                     
            int count = buffer.Length;
            // Fewer than 5 bytes can be neither a complete frame header nor a recognisable method,
            // so the answer is false.
            if (count >= 5)//at least command type + size or HTTP
            {
                // Only the leading method letters are compared; anything else is handled as a
                // binary frame below.
                bool post = buffer[0] == 'P' && buffer[1] == 'O' && buffer[2] == 'S' && buffer[3] == 'T';
                bool get = buffer[0] == 'G' && buffer[1] == 'E' && buffer[2] == 'T';

                if (get)
                {
                    isHttpReq = true;
                    // A GET is complete once the header block ends, and its headers are kept in
                    // the delivered message.
                    if (getRNRNIndex() != -1)
                    {                                                
                        return true;
                    }
                }
                else if (post)
                {
                    isHttpReq = true;                    
                    // Header end at index 100 gives start 104, so buffer becomes the body bytes
                    // from offset 104 onward. Later reads append to that stripped body, which no
                    // longer starts with POST, while isHttpReq stays true until delivery.
                    int index = getRNRNIndex();
                    if (index != -1)
                    {
                        //do not include empty line
                        int start = index + 4;
                        int length = count - start;
                        byte[] newBuffer = new byte[length];
                        Array.Copy(buffer, start, newBuffer, 0, length);
                        count = length;
                        //remove http headers from buffer
                        buffer = newBuffer;
                    }
                    else
                    {
                        return false;
                    }
                }
            }


            // Runs on the raw bytes for binary messages, or on the stripped body of a POST.
            if (count >= 5)//at least command type + size
            {                
                byte infoByte = buffer[0]; //after the HTTP headers are removed
                // Byte 0 is the info byte, and the size field begins at offset 1; 5 bytes cover
                // both.
                int dataSize = Convertion.GetSize(buffer, 1);

                //the HTTP web gateway inquiry carries a second length and payload
                if (infoByte == 0x08)
                {                    
                    // Example: dataSize 10 puts the second size field at offset 15, so at least 19
                    // bytes are needed. If it reads 6, the total becomes 10 + 4 + 6 = 20 and the
                    // message needs 25 bytes.
                    if (count >= 5 + dataSize + 4)
                    {
                        int dataSize2 = Convertion.GetSize(buffer, 5 + dataSize);
                        dataSize += 4 + dataSize2;
                    }
                    else
                    {
                        return false;
                    }
                }


                // Example: dataSize 10 needs count of at least 15; a longer buffer also passes,
                // and the extra bytes stay in the delivered message.
                if (count >= 5 + dataSize)
                    read = true;
            }
            return read;
        }

        /// <summary>
        /// Returns the index of the first CR LF CR LF in buffer, or -1; a buffer shorter than 4
        /// bytes skips the loop.
        /// </summary>
        private int getRNRNIndex()
        {           
            int r = '\r';
            int n = '\n';
            int bufLen = buffer.Length;

            // Stops at bufLen - 4, so the look-ahead to ii + 3 stays inside the array.
            for (int ii = 0; ii <= bufLen - 4; ii++)
            {
                if (buffer[ii] == r && buffer[ii + 1] == n &&
                    buffer[ii + 2] == r && buffer[ii + 3] == n)
                {
                    return ii;
                }
            }
            return -1;
        }

        /// <summary>
        /// Data has been written to the socket.
        /// </summary>
        /// <param name="result">Should contain a handle to object which has written data in past.</param>
        private void OnWriteComplete(IAsyncResult result)
        {
            try
            {
                isWriting = false;
                lock (lockObject)
                {
                    if (networkStream != null)
                    {
                        // The NetworkStream EndWrite call throws IOException for a failed send,
                        // which routes to the WriteFailed branch below.
                        networkStream.EndWrite(result);
                    }
                }
                // Returns the same object the caller passed to StartWrite.
                InvokeWriteComplete(result.AsyncState);                
            }
            catch (System.IO.IOException)
            {
                InvokeWriteFailed(result.AsyncState);
                Close();
            }
            catch(System.NullReferenceException ex)
            {
                // This case is only logged and leaves the connection open.
                Log.WriteErrorToMainLog(ToString(), "OnWriteComplete()", ex.ToString());
            }
            catch (Exception ex)
            {
                Log.WriteErrorToMainLog(ToString(), "OnWriteComplete()", ex.ToString());
                // The cast yields null when the state object is not a byte array, so handlers may
                // receive null here.
                InvokeWriteFailed(result.AsyncState as byte[]);
                Close();
            }
        }

        #endregion

        #endregion
        
        #region Private methods

        #region IDisposable Members

        /// <summary>
        /// close and clean connection resources
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            // The guard makes a second Dispose or the finalizer after Dispose a no-op.
            if (!isDisposed)
            {                                
                // Only an explicit Dispose shuts down and closes the socket and stream; the
                // finalizer must not touch other managed objects.
                if (disposing)
                {
                    #region Clean managed resource

                    if (clientSocket != null)
                    {
                        try
                        {
                            clientSocket.Shutdown(SocketShutdown.Both);
                        }
                        catch { }
                        try
                        {
                            clientSocket.Close();
                        }
                        catch { }
                    }
                    if (networkStream != null)
                    {
                        try
                        {
                            networkStream.Close();
                        }
                        catch { }
                    }

                    #endregion
                }
                //clean unmanaged resource and mark as disposed
                readBuffer = null;
                // References are cleared on both paths, so later StartRead or StartWrite calls
                // find a null stream or a false isConnected.
                clientSocket = null;
                networkStream = null;
                callbackRead = null;
                callbackWrite = null;                
                isConnected = false;                
                isWriting = false;
            }
            isDisposed = true;            
        }

        /// <summary>
        /// close and clean connection resources
        /// </summary>
        public void Dispose()
        {            
            // The finalizer is suppressed because everything has already been released here.
            Dispose(true);            
            GC.SuppressFinalize(this);
        }

        #endregion

        #region Helper methods

        /// <summary>
        /// The handler runs synchronously on the calling thread, which may be an I/O completion
        /// thread.
        /// </summary>
        private void InvokeDisconnected()
        {
            if (Disconnected != null)
            {
                Disconnected();
            }
        }

        private void InvokeReadComplete(byte[] arrData, int bytesRead, bool isHttpReq)
        {
            if (ReadComplete != null)
            {
                ReadComplete(arrData, bytesRead,isHttpReq);
            }
        }

        private void InvokeWriteComplete(object stateObj)
        {
            if (WriteComplete != null)
            {
                WriteComplete(stateObj);
            }
        }

        private void InvokeWriteFailed(object stateObj)
        {
            if (WriteFailed != null)
            {
                WriteFailed(stateObj);
            }
        }

        #endregion
        /// <summary>
        /// Serialises BeginRead, BeginWrite, EndRead, EndWrite and Close on the shared stream; as a
        /// field initializer it exists before the constructor body can call Close.
        /// </summary>
        private object lockObject = new object();
                
        private bool isDisposed; //ensures that Dispose logic is executed only once
        private bool isWriting; //true during write operation

        /// <summary>
        /// Bytes of the message being assembled; null between messages, and replaced by the body
        /// alone once a POST's headers are removed.
        /// </summary>
        private byte[] buffer;

        /// <summary>
        /// Set by allDataRead on seeing GET or POST, and reset in OnReadComplete after each message
        /// is delivered.
        /// </summary>
        private bool isHttpReq = false;
        #endregion
    }
}
