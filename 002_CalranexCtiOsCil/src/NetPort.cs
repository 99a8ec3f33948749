using System;
using System.IO;
using System.Threading;
using System.Net.Sockets;

using Calranex.CtiOs.Util;

namespace Calranex.CtiOs.Cil
{
    /// <summary>
    /// Summary description for NetPort.
    /// </summary>
    public class NetPort
    {
        /// <summary>Trace Masks</summary>
        protected static readonly int METHOD_HI		= unchecked((int)0x80000100);
        /// <summary>
        /// Detail levels share the top bit and differ in a single lower bit, so a mask can enable
        /// any subset of them.
        /// </summary>
        protected static readonly int HI				= unchecked((int)0x80000200);
        protected static readonly int METHOD_AVG		= unchecked((int)0x80000400);
        protected static readonly int AVG			= unchecked((int)0x80000800);
        protected static readonly int METHOD_LOW		= unchecked((int)0x80001000);
        protected static readonly int LOW			= unchecked((int)0x80002000);
        /// <summary>
        /// WARN has the same low bit as INFOMSG, with the top bit added.
        /// </summary>
        protected static readonly int WARN			= unchecked((int)0x80000002);
        protected static readonly int INFOMSG		= unchecked((int)0x00000002);
        protected static readonly int CRIT	    	= unchecked((int)0x00000001);
        

        /// <summary>
        /// Initializes a new instance of the <see cref="NetPort"/> class.
        /// </summary>
        public NetPort()
        {
            m_log = LogManager.Instance();
            LOG(METHOD_LOW, "NetPort()");
            // A new String built from a char array is a separate object, so each instance gets its
            // own lock objects that cannot be shared with interned literals or with other NetPort
            // instances. The hash code only makes the text readable when debugging.
            m_critGate = new String(("m_critGate_" + this.GetHashCode()).ToCharArray());
            m_critSend = new String(("m_critSend_" + this.GetHashCode()).ToCharArray());
            m_critRecv = new String(("m_critRecv_" + this.GetHashCode()).ToCharArray());
            m_critOpen = new String(("m_critOpen_" + this.GetHashCode()).ToCharArray());
            m_host = "";
            m_port = 0;
            m_tcpClient = null;
            m_isConnected = false;
        }

        #region Protected Methods

        /// <summary>
        /// Creates an output entry if necessary.
        /// </summary>
        /// <param name="traceMask">The trace mask.</param>
        /// <param name="msg">The MSG.</param>
        protected virtual void LOG(int traceMask, String msg)
        {
            // The log manager is fetched again if it was unavailable at construction. Tracing is
            // skipped while it stays null.
            if (m_log == null)
            {
				m_log = LogManager.Instance();
            }
			if ((m_log != null) && (m_log.IsTraceMaskEnabled(traceMask)))
			{
				// The instance hash code is prefixed so that the output of several ports can be
				// told apart.
				m_log.Trace(traceMask, "NetPort(" + GetHashCode() + ")." + msg);
			}
        }


        ///<summary>
		/// Creates a new TCP/IP client connection to a specified host and port and connects.
		/// 
		/// Host [string]		- TCP/IP host to connect to in the form www.host.example or xx.xx.xx.xx
		/// Port [int]			- TCP/IP port for connection
		/// Timeout [int]		- timeout in milliseconds for opening port
		/// 
		///</summary>
        public virtual Boolean Open(String host, int port, int timeout)
        {
            LOG(METHOD_LOW, "Open(Host:" + host + "Port:" + port);
            lock (m_critGate)
            {
                // Reset first so that a success left over from an earlier Open is never read as
                // this attempt's result.
                m_openSucceeded = false;

                // Attempt to connect
                this.m_host = host;
                this.m_port = port;

                try
                {
                    LOG(HI, "Open(" + host + ", " + port + "), Waiting for Socket to connect...");

                    // Created a thread to open the tcp pipe.
                    // The culprit in some cases is Dns.GetHostEntry().
                    // The tcpClient class does a poor job of handling
                    // a false dns name, there's no way to set a timeout.
                    // So, in order to make our implementation a bit
                    // more robust, we do the connection on another thread, join on that,
                    // and block with a timeout. 
                    Thread t = new Thread(new ThreadStart(this.DoOpen));
                    // After a timeout this thread keeps running, but DoOpen keeps its client only
                    // while it is still the attempt that Open waits for.
                    m_openThread = t;
                    t.Start();
                    // Wait timeout milliseconds.
                    if(t.Join(timeout))
                    {
                        if(!m_openSucceeded)
                        {
                            // Didn't time out, but failed to open tcp pipe.
                            m_isConnected = false;
                            return false;
                        }
                    }
                    else
                    {
                        // Timed out, if Thread were a killable type object, we would
                        // kill it here. A connect that ends after this is closed by DoOpen; one
                        // that ended just now is kept.
                        lock (m_critOpen) m_openThread = null;
                        if (!m_openSucceeded)
                        {
                            this.LOG(INFOMSG, "Open, Socket connect timed out");
                            m_isConnected = false;
                            return false;
                        }
                    }
                }
                catch (Exception e)
                {
                    LOG(INFOMSG, "Open(" + host + ", " + port + "), Caught Exception: " + e.ToString());
                    m_isConnected = false;
                    return false;
                }

                // Set some I/O options
                try
                {
                    LOG(LOW, "Open, Setting socket options");
                    //This eliminates wait (shouldn't be excessively helpful until we start
                    //nesting send/receives)
                    m_tcpClient.NoDelay = true;
                    // With linger enabled for 5 seconds, closing the client can block for up to 5
                    // seconds while unsent data is flushed.
                    m_tcpClient.LingerState = new LingerOption(true, 5);

                    // Get network I/O streams
                    LOG(LOW, "Open, Obtaining network I/O streams");
                    // Only a non-null m_stream lets SendData and ReceiveData proceed. Those
                    // methods test the stream, not m_isConnected.
                    m_stream = m_tcpClient.GetStream();

                    m_isConnected = true;
                }
                catch (Exception e)
                {
                    LOG(INFOMSG, "Open, Caught Exception: " + e.ToString());
                    // Best-effort cleanup. A failure here must not mask the original exception,
                    // which has already been logged.
                    try
                    {
                        m_tcpClient.Close();
                    }
                    catch
                    {
                        // don't care.
                    }
                    m_tcpClient = null;
                    m_stream = null;

                    m_isConnected = false;
                }

                return m_isConnected;
            }
        } // end Open()

        /// <summary>
        /// Does the open.
        /// </summary>
        protected void DoOpen()
        {
            TcpClient client;
            try
            {
                // This constructor resolves the name and connects synchronously. That blocking is
                // why it runs on its own thread.
                client = new TcpClient(this.m_host, this.m_port);
            }
            catch (Exception e)
            {
                LOG(INFOMSG, "Open(" + m_host + ", " + m_port + "), Caught Exception: /n" + e.ToString());
                return;
            }
            lock (m_critOpen)
            {
                // An attempt that Open gave up on closes its client instead of handing it back.
                if (m_openThread != Thread.CurrentThread)
                {
                    client.Close();
                    return;
                }
                this.m_tcpClient = client;
                m_openSucceeded = true;
            }
        }

        ///<summary>
		/// Closes the TCP/IP connection to host.
		///</summary>
        public virtual Boolean Close()
        {
            LOG(METHOD_LOW, "Close()");
            lock (m_critGate)
            {
                // Cleared before anything else, so IsConnected reports false even if the close
                // below throws.
                m_isConnected = false; 

                // Did we open a TCP/IP connection?
                if (m_tcpClient == null)
                    return true;

                // Close TCP/IP connection
                try
                {
                    LOG(LOW, "Close, Closing socket...");
                    if (m_stream != null) m_stream.Close();
                    m_stream = null;

                    m_tcpClient.Close();
                    m_tcpClient = null;
                }
                catch (Exception e)
                {
                    LOG(INFOMSG, "Close, Caught Exception: " + e.ToString());
                    // The stream reference is left as it is here. Only the client is cleared.
                    m_tcpClient = null;
                    return false;
                }
                return true;
            }
        } // end Close()

        /// <summary>
        /// Gets the host.
        /// </summary>
        /// <returns></returns>
        public virtual String GetHost()
        {
            lock (m_critGate)
            {
                return m_host;
            }
        }

        ///<summary>
		/// Sends an array of bytes to host.
		///
		/// ByteBuf [byte[]]	- Array containing bytes to send.
		///
		/// Returns: [int] - Number of bytes send to host or -1 if error.
		///
		///</summary>
        public virtual int SendData(byte[] byteBuf)
        {
            lock (m_critSend)
            {
                // Monitor locks are re-entrant, so the inner overload taking m_critSend again on
                // the same thread does not block.
                return SendData(byteBuf, 0, byteBuf.Length);
            }
        }

        ///<summary>
		/// Sends an array of bytes to host.
		///
		/// byteBuf [byte[]]	- Array containing bytes to send.
		/// startByte [int]     - In array, first byte to send
		/// len [int]			- Number of bytes to send
		///
		/// Returns: [int] - Number of bytes send to host or -1 if error.
		///
		///</summary>
        public virtual int SendData(byte[] byteBuf, int startByte, int len)
        {
            LOG(METHOD_LOW, "SendData( byteBuf[], Start(" + startByte + "), Length(" + len + ")");
            // With startByte 4, len 10 and a 12-byte buffer, 14 > 12, so -1 is returned before any
            // lock is taken. Negative values are not checked here.
            if (byteBuf == null || startByte+len > byteBuf.Length)
            {
                LOG(INFOMSG, "SendData, Send buffer is smaller than requested number of bytes to send");
                return -1;
            }
            // Sends are serialised by their own lock, so a send and a receive can run at the same
            // time on one stream.
            lock (m_critSend)
            {
                // Did we create a connection?
                if (m_stream == null)
                {
                    LOG(INFOMSG, "SendData, Attempt to send data on unconnected port");
                    return -1;
                }
                // Send data
                try
                {
                    LOG(LOW, "SendData, Writing to socket...");
                    m_stream.Write(byteBuf, startByte, len);
                }
                catch (Exception e)
                {
                    LOG(INFOMSG, "SendData, Caught Exception: " + e.ToString());
                    return -1;
                }
                return len;
            }
        }

        ///<summary>
		/// Receives an array of bytes from host.
		///
		/// byteBuf [byte[]]	- Array to hold received bytes.
		/// len [int]			- Number of bytes to receive.
		///
		/// Returns: [int] - Number of bytes stored in array.
		///
		///</summary>
        public virtual int ReceiveData(byte[] byteBuf, int len)
        {
            lock (m_critRecv)
            {
                return ReceiveData(byteBuf, 0, len);
            }
        }

        ///<summary>
		/// Receives an array of bytes from host.
		///
		/// byteBuf [byte[]]    (out) - Byte array to hold received bytes.
		/// startByte [int]     (in)  - First byte in arry to store received data
		/// len [int]	   	    (in)  - Number of bytes to receive.
		///
		/// Returns: [int] - Number of bytes stored in array.  -1 if closed,
        ///                  a number less than len if fewer bytes are present
		///
		///</summary>
        public virtual int ReceiveData(byte[] byteBuf, int startByte, int len)
        {
            LOG(METHOD_LOW, "ReceiveData( byteBuf[], Start(" + startByte + "), Length(" + len + ")");
            // The same bound check as SendData. A null buffer or an out-of-range request returns
            // -1 without touching the stream.
            if (byteBuf == null || startByte+len > byteBuf.Length)
            {
                LOG(INFOMSG, "ReceiveData, Receive buffer is null or buffer not large enough to receive requested data");
                return -1;
            }
            // Counts only bytes actually stored, so a partial read returns a figure below the
            // requested len.
            int bytesRead = 0;
            //initialized to satisfy requirement to be set on all code paths
            int lastBlockRead = -1; 
            lock (m_critRecv)
            {
                try
                {
                    // Did we create a connection?
                    if (m_stream == null)
                    {
                        LOG(INFOMSG, "ReceiveData, Attempt to read data on unconnected port");
                        return -1;
                    }

                    // Receive data
                    while (len > 0)
                    {
                        LOG(LOW, "ReceiveData, Reading " + len + " bytes from socket...");
                        // Read returns 0 once the peer has closed the stream. The else branch ends
                        // the loop, so the caller gets the partial count, which is less than the
                        // requested len.
                        lastBlockRead = m_stream.Read(byteBuf, startByte, len);
                        if (lastBlockRead > 0)
                        {
                            startByte += lastBlockRead;
                            bytesRead += lastBlockRead;
                            // len is counted down by each block until the requested amount has
                            // arrived.
                            len -= lastBlockRead;
                        }
                        else
                            len = -1;
                        LOG(LOW, "ReceiveData, Read " + lastBlockRead + " bytes from socket.");
                    }
                }
                catch (IOException e)
                {
                    Exception innerException = e.InnerException;

                    // Check for specific inner exceptions we need to handle.
                    if (innerException != null)
                    {
                        Type innerExceptionType = innerException.GetType();
                        
                        // The socket error codes only choose the trace level.
                        if (innerExceptionType.IsInstanceOfType(new SocketException()))
                        {
                            SocketException socketException = (SocketException)e.InnerException;
                            if(socketException.ErrorCode == (int)SocketError.Interrupted)
                                LOG(AVG, "ReceiveData, Interrupted by closing connection");
                            else if(socketException.ErrorCode == (int)SocketError.ConnectionReset)
                                LOG(INFOMSG, "Connection was reset at far end");
                            else
                                LOG(INFOMSG, "ReceiveData, Caught Exception: " + e.ToString());
                        }
                    }
                    // A failed read leaves the port closed and reports -1, as below.
                    this.Close();
                    bytesRead = -1;
                }
                catch (Exception e)
                {
                    LOG(INFOMSG, "ReceiveData, Caught Exception: " + e.ToString());
                    // Close takes m_critGate while m_critRecv is held, so the lock order is recv
                    // then gate. Any path that takes the gate and then waits for receive must not
                    // be added.
                    this.Close();
                    bytesRead = -1;
                }
                return bytesRead;
            }
        }

        /// <summary>
        /// Determines whether this instance is connected.
        /// </summary>
        /// <returns>
        /// 	<c>true</c> if this instance is connected; otherwise, <c>false</c>.
        /// </returns>
        public virtual Boolean IsConnected()
        {
            // This locks the instance itself, not m_critGate, so it does not wait for a running
            // Open or Close.
            lock (this)
            {
                return m_isConnected;
            }
        }

        #endregion

        #region Protected Member Variables and Constants

        protected string m_host;
        protected int m_port;
        protected TcpClient m_tcpClient;
        protected NetworkStream m_stream;
        protected bool m_isConnected;

        protected LogManager m_log;

        protected string m_critGate;
        protected string m_critSend;
        protected string m_critRecv;
        protected string m_critOpen;

        /// <summary>
        /// Written only by DoOpen and reset by Open. It is the only result that the connect thread
        /// hands back.
        /// </summary>
        private bool m_openSucceeded;
        /// <summary>The connect thread that Open waits for; null once Open stops waiting.</summary>
        private Thread m_openThread;

        #endregion
    } // end NetPort
} // end Calranex.CtiOs.Cil
