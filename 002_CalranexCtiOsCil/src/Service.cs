using System;
using System.Threading;
using Calranex.CtiOs.Util;
using Calranex.CtiOs.Util.Keywords;

/// <summary>
/// Similar to ICilConnectionEvent (CilConnection Event handler), except the
///   important difference is that each function manages a TransmitQueue "Arguments"
///   object and posts CilConnection events into "Receive Queues" for asynchronous
///   delivery to User application code.
///
///
///   This class links a service provider object to an instance of a CilConnection.
/// </summary>
namespace Calranex.CtiOs.Cil
{
	/// <summary>
	/// Bridges CilConnection callbacks to the application: link events, heartbeats and incoming
	/// messages become Arguments posted to a PullQueue the application reads with GetNextEvent,
	/// while outgoing requests are posted to a TransmitQ thread that calls ProcessSendMessage. The
	/// connection callbacks and the transmit thread both post to the receive queue, so each queue
	/// and the connection has its own lock object.
	/// </summary>
	public class Service:ICilConnectionEvent, IConnectionEvent
	{
		#region protected Static Variables
		/// <summary>
		/// The masks below are handed to LogManager.IsTraceMaskEnabled; LOG writes nothing unless
		/// the mask is enabled there.
		/// </summary>
		protected static readonly int METHOD_LOW = -2147479552;
		protected static readonly int METHOD_AVG = -2147482624;
		protected static readonly int METHOD_HI = -2147483392;

		protected static readonly int LOW = -2147475456;
		protected static readonly int AVG = -2147481600;
		protected static readonly int HI = -2147483136;
		protected static readonly int CRIT = 1;
		protected static readonly int WARN = 2;

		protected static readonly int EVT_LOW = -2147483584;
		protected static readonly int EVT_LOW_PARM = -2147483520;
		protected static readonly int EVT_AVG = -2147483632;
		protected static readonly int EVT_AVG_PARM = -2147483616;
		protected static readonly int EVT_HI = -2147483644;
		protected static readonly int EVT_HI_PARM = -2147483640;
		#endregion

		#region public Const Variables
		/// <summary>
		/// Error code carried by the CtiOsException that GetNextEvent throws once the receive queue
		/// is being destroyed or its read fails.
		/// </summary>
		public const int SVCERR_DESTROYING =2;
		#endregion

		#region protected Variables
		protected string m_host;

		protected CilConnection m_connection;
		protected TransmitQ m_transmitQ;
		protected PullQueue m_receiveQ;

		/// <summary>
		/// Per-instance lock objects built from new char arrays, so each is a distinct string
		/// instance that no other Service or string literal locks on.
		/// </summary>
		protected String m_critTransmitQ;
		protected String m_critReceiveQPost;
		protected String m_critReceiveQRead;
		protected String m_critConnection;

		/// <summary>
		/// These events are the connection and queue state. Established and Closed are kept
		/// opposite to each other by the link callbacks and OpenConnection.
		/// </summary>
		protected ManualResetEvent m_eventConnectionEstablished;
		protected ManualResetEvent m_eventConnectionClosed;
		protected ManualResetEvent m_eventTransmitQDestroy;
		protected ManualResetEvent m_eventTransmitQEmpty;
		protected ManualResetEvent m_eventReceiveQDestroy;


		protected LogManager     m_log;
		protected String         m_className;

		#endregion

		#region protected Functions
		/// <summary>
		/// Helper function to LOG. Checks and handles case(s) where LogManager
		///  may not have yet been initialized. 
		/// Issue an call to the Logging facility for file Logging.
		/// </summary>
		/// <param name="traceMask">The trace mask (file logging category).</param>
		/// <param name="msg">Message data.</param>
		protected  virtual void LOG(int traceMask,String msg){

			// LogManager may not exist yet when the constructor logs, so it is looked up lazily on
			// every call until it is found; a null result just means nothing is logged.
			if (m_log == null) m_log = LogManager.Instance();

			if ((m_log != null) && (m_log.IsTraceMaskEnabled(traceMask)))
			{
				m_log.Trace(traceMask, m_className + "(" + GetHashCode() + ")." + msg);
			}
		}
		#endregion

		#region Service Constructor
		public Service()
		{
			m_className = Utility_Methods.GetSimpleClassName(this);
			LOG(METHOD_LOW, "Service constructor("+ GetHashCode() +").");
			// Initialize is virtual, so an override runs before any derived constructor body has
			// run.
			Initialize();
		}
		#endregion



		#region Initialize()
		/// <summary>
		/// Safe to call again: existing lock strings, events and the receive queue are reused, and
		/// every event is reset to unsignaled. The receive queue is only allocated on the first
		/// call, so events already queued survive a second call.
		/// </summary>
		public virtual void Initialize()
		{
			lock(this)
			{
				LOG(METHOD_LOW, "Initialize");
				
				if(m_critTransmitQ==null)
					m_critTransmitQ = new String(("CritTransmitQ"+GetHashCode()).ToCharArray());
				if(m_critReceiveQPost==null)
					m_critReceiveQPost = new String(("CritReceiveQPost"+GetHashCode()).ToCharArray());
				if(m_critReceiveQRead==null)
					m_critReceiveQRead = new String(("CritReceiveQRead"+GetHashCode()).ToCharArray());
				if(m_critConnection==null)
					m_critConnection = new String(("CritConnection"+GetHashCode()).ToCharArray());


				if(m_eventConnectionEstablished==null)
					m_eventConnectionEstablished = new ManualResetEvent(false);
				else
					m_eventConnectionEstablished.Reset();

				if(m_eventConnectionClosed==null)
					m_eventConnectionClosed = new ManualResetEvent(false);
				else
					m_eventConnectionClosed.Reset();

				if(m_eventTransmitQDestroy==null)
					m_eventTransmitQDestroy = new ManualResetEvent(false);
				else
					m_eventTransmitQDestroy.Reset();

				if(m_eventTransmitQEmpty==null)
					m_eventTransmitQEmpty = new ManualResetEvent(false);
				else
					m_eventTransmitQEmpty.Reset();

				if(m_eventReceiveQDestroy==null)
					m_eventReceiveQDestroy = new ManualResetEvent(false);
				else
					m_eventReceiveQDestroy.Reset();

				//If this is the first call then we need to allocate a ReceiveQ.
				if(m_receiveQ==null)
				{
					m_receiveQ = new PullQueue();
					m_receiveQ.Initialize();
				}
			}
		}
		#endregion


		//Implmented ICilConnectionEvent INTERFACE:
		#region public virtual void OnLinkEstablished(long timeOfDay,String server, int port)
		public virtual void OnLinkEstablished(long timeOfDay,String server, int port)
		{
			LOG(EVT_AVG, "OnLinkEstablished()");

			// Clearing the receive-queue destroy flag here lets the connection event below be
			// posted even after an earlier EmptyReceiveQueue.
			m_eventConnectionEstablished.Set();
			m_eventConnectionClosed.Reset();
			m_eventReceiveQDestroy.Reset();

			Arguments args = new Arguments();
			// Always true; the else branch only logs and is kept for symmetry with the other
			// callbacks.
			if (args != null)
			{
				args.SetValueUInt(Enum_CtiOs.CTIOS_EVENTTIMEOFDAY, timeOfDay);
				args.SetValue(Enum_CtiOs.CTIOS_EVENTSERVER, server);
				args.SetValue(Enum_CtiOs.CTIOS_EVENTPORT, port);

				args.SetValue(Enum_CtiOs.CTIOS_EVENTID, (int)EventID.eOnConnection);
           
				LOG(LOW, "OnLinkEstablished, Queueing Event( ID("+EventID.eOnConnection+") OnConnection )");
				ServiceMessage mesg = new ServiceMessage(args);
				
				//if message is not sent defer to GC
				if(!PostReceiveQMessage(mesg))
					mesg = null;
				
				args = null;
			}
			else
			{
				LOG(CRIT,"OnLinkEstablished, Failed to create an instance of Arguments for event parameters");
				LOG(WARN,"OnLinkEstablished, Event discarded. EventTime("+timeOfDay+
					"), Current Server("+server+"), Current Port("+port+")");
				
			}
		}

		#endregion

		#region public virtual void OnLinkRejected(long timeOfDay,int reasonCode)
		public virtual void OnLinkRejected(long timeOfDay,int reasonCode)
		{
			LOG(EVT_AVG, "OnLinkRejected( ReasonCode("+reasonCode+") )");

			m_eventConnectionClosed.Set();
			m_eventConnectionEstablished.Reset();
			//	Reset the current server to NULL, this could have been a failover attempt
			m_host = null;
			Arguments args = new Arguments();
			if (args != null)
			{
				args.SetValueUInt(Enum_CtiOs.CTIOS_EVENTTIMEOFDAY,timeOfDay);
				args.SetValue(Enum_CtiOs.CTIOS_EVENTREASONCODE,reasonCode);
				args.SetValue(Enum_CtiOs.CTIOS_EVENTID, (int)EventID.eOnConnectionRejected);
           
				LOG(LOW, "OnLinkRejected, Queueing Event( ID("+(int)EventID.eOnConnectionRejected+") OnConnectionRejected )");
				ServiceMessage mesg = new ServiceMessage(args);

				//if message is not sent defer to GC
				if(!PostReceiveQMessage(mesg))
					mesg = null;				 
			
				args = null;
			}
			else
			{
				LOG(CRIT,"OnLinkRejected, Failed to create an instance of Arguments for event parameters");
				LOG(WARN,"OnLinkRejected, Event discarded. EventTime("+timeOfDay+
					"), ReasonCode("+reasonCode+")");
			}
		}
		#endregion

		#region public virtual void OnLinkFailed(long timeOfDay, String server, int reasonCode)
		public virtual void OnLinkFailed(long timeOfDay, String server, int reasonCode)
		{	
			LOG(EVT_AVG, "OnLinkFailed( ReasonCode("+reasonCode+") )");

			m_eventConnectionClosed.Set();
			m_eventConnectionEstablished.Reset();

			LOG(EVT_HI, "Connection disconnected, host [" + m_host + "].");

			//	Reset the current server to NULL, this could have been a failover attempt
			m_host = null;
        
			Arguments args = new Arguments();
			if (args != null)
			{
				args.SetValueUInt(Enum_CtiOs.CTIOS_EVENTTIMEOFDAY,timeOfDay);
				args.SetValue(Enum_CtiOs.CTIOS_EVENTFAILEDSERVER,server);
				args.SetValue(Enum_CtiOs.CTIOS_EVENTREASONCODE,reasonCode);
				args.SetValue(Enum_CtiOs.CTIOS_EVENTID, (int)EventID.eOnConnectionFailure);
           
				LOG(LOW, "OnLinkFailed, Queueing Event( ID("+(int)EventID.eOnConnectionFailure+") OnConnectionFailure )");
				ServiceMessage mesg = new ServiceMessage(args);

				//if message is not sent defer to GC
				if(!PostReceiveQMessage(mesg))
					mesg = null;				        

				args = null;
			}
			else
			{
				LOG(CRIT,"OnLinkFailed, Failed to create an instance of Arguments for event parameters");
				LOG(WARN,"OnLinkFailed, Event discarded. EventTime("+timeOfDay+
					"), Current Server("+server+"), Reason("+reasonCode+")");
			}

		}
		#endregion

		#region public virtual void OnLinkClosed()
		public virtual void OnLinkClosed()
		{
			LOG(EVT_AVG, "OnLinkClosed()");

			m_eventConnectionClosed.Set();
			m_eventConnectionEstablished.Reset();
			m_host = null;
        
			Arguments args = new Arguments();
			if (args != null)
			{
				args.SetValue(Enum_CtiOs.CTIOS_EVENTID, (int)EventID.eOnConnectionClosed);

				LOG(LOW, "OnLinkClosed, Queueing Event( ID("+(int)EventID.eOnConnectionClosed+") OnConnectionClosed )");
				ServiceMessage mesg = new ServiceMessage(args);

				//if message is not sent defer to GC
				if(!PostReceiveQMessage(mesg))
					mesg = null;				        

				args = null;
			}
			else
			{
				LOG(CRIT,"OnLinkClosed, Failed to create an instance of Arguments for event parameters");
				LOG(WARN,"OnLinkClosed, Event discarded.");
			}
		}
		#endregion
		#region public virtual void OnHeartbeat(long timeOfDay)
		public virtual void OnHeartbeat(long timeOfDay)
		{
			LOG(EVT_AVG, "OnHeartbeat( Time("+timeOfDay+") )");
        
			Arguments args = new Arguments();
			if (args != null)
			{
				args.SetValueUInt(Enum_CtiOs.CTIOS_EVENTTIMEOFDAY,timeOfDay);
				args.SetValue(Enum_CtiOs.CTIOS_EVENTID, (int)EventID.eOnHeartbeat);

				LOG(LOW, "OnHeartbeat, Queueing Event( ID("+(int)EventID.eOnHeartbeat+") OnHeartbeat )");
				ServiceMessage mesg = new ServiceMessage(args);

				//if message is not sent defer to GC
				if(!PostReceiveQMessage(mesg))
					mesg = null;				        

				args = null;
			}
			else
			{
				LOG(CRIT,"OnHeartbeat, Failed to create an instance of "+
					"Arguments for event parameters");
				LOG(WARN,"OnHeartbeat, Event discarded. EventTime("+timeOfDay+")");
			}
		}
		#endregion

		#region public virtual void OnMissedHeartbeat(long timeOfDay, int numMissed, int timeout)
		public virtual void OnMissedHeartbeat(long timeOfDay, int numMissed, int timeout)
		{
			LOG(EVT_AVG, "OnMissedHeartbeat( Time("+timeOfDay+"), Missed("+numMissed+
				"), Interval("+timeout+") )");
        
			Arguments args = new Arguments();
			if (args != null)
			{
				args.SetValueUInt(Enum_CtiOs.CTIOS_EVENTTIMEOFDAY,timeOfDay);
				args.SetValue(Enum_CtiOs.CTIOS_EVENTMISSEDHEARTBEATS,numMissed);
				args.SetValue(Enum_CtiOs.CTIOS_EVENTHEARTBEATINTERVAL,timeout);
				args.SetValue(Enum_CtiOs.CTIOS_EVENTID, (int)EventID.eOnMissingHeartbeat);

				LOG(LOW, "OnMissedHeartbeat, Queueing Event( ID("+(int)EventID.eOnMissingHeartbeat+") OnMissedHeartbeat )");
				ServiceMessage mesg = new ServiceMessage(args);

				//if message is not sent defer to GC
				if(!PostReceiveQMessage(mesg))
					mesg = null;
				args = null;
			}
			else
			{
				LOG(CRIT,"OnMissedHeartbeat, Failed to create an instance of "+
					"Arguments for event parameters");
				LOG(WARN,"OnMissedHeartbeat, Event discarded. EventTime("+timeOfDay+
					"), # Missed("+numMissed+"), Interval("+timeout+")");
			}
		}
		#endregion
		#region public virtual void OnNewMessage(byte[] msgBuf int msgLen)
		public virtual void OnNewMessage(byte[] msgBuf,int msgLen)
		{
			LOG(METHOD_AVG, "OnNewMessage( MsgBuf(" + msgBuf + "), Length(" + msgLen + ") )");

			// A zero length or a null buffer is dropped before any unpacking is tried.
			if((msgLen == 0) || (msgBuf == null))
				LOG(WARN, "OnNewMessage, Received empty message, ignoring");
			else
			{
				//Make Deserializer for the byte stream
				Serialize s = new Serialize(msgBuf, msgLen, 4000);

				// Unpack errors are logged and swallowed here so that a bad message cannot throw
				// back into the CilConnection callback.
				try
				{
					Arguments args;

					LOG(LOW, "OnNewMessage, Unpacking argument data");
					args = (Arguments)ArgPackager.Unpack2(s);						
					// A buffer that unpacks to nothing is dropped without posting an event.
					if (args == null)
					{
						LOG(CRIT, "OnNewMessage, Failed to unpack event Arguments");
						return;
					}

					LOG(LOW, "OnNewMessage, Queueing Event");


					ServiceMessage mesg = new ServiceMessage(args);
					args = null;

					//if message is not sent defer to GC
					if(!PostReceiveQMessage(mesg))      
					  mesg=null;
				}
				catch(Exception e)
				{
					LOG(CRIT, "OnNewMessage, Exception:" + e.ToString());
				}
			}
		}
		#endregion

		
		#region public virtual int OpenConnection(String host, int port, int heartbeatInterval, int retrys,boolean enableWatchdog,int timeout)
		public virtual int OpenConnection(String host, int port, int heartbeatInterval, int retrys,
			bool enableWatchdog,int timeout)
		{
			LOG(EVT_AVG, "OpenConnection( Host("+host+"), Port("+port+
				"), Interval("+heartbeatInterval+"), Retrys("+retrys+
				"), Watchdog("+enableWatchdog+ "), Timeout("+timeout+") )");

			// Serialized with ProcessSendMessage and GetHost/GetPort, which also read or clear
			// m_connection under this lock.
			lock(m_critConnection)
			{
				//  Delete the existing connection object if the connection is not in a connected state
				if (m_connection != null)
				{
					if (!m_connection.IsConnected())
					{
						LOG(LOW, "OpenConnection, Deleting existing connection object");
						m_connection=null;
					}
				}

				// State is forced to closed until the CilConnection reports OnLinkEstablished.
				m_eventConnectionClosed.Set();
				m_eventConnectionEstablished.Reset();

				//Start the Transmit Queue Thread if we need to
				if((m_transmitQ==null) || (!m_transmitQ.IsAlive))
				{
					m_transmitQ = new TransmitQ(this);
					m_transmitQ.Name = "dotNET_Svc(" + GetHashCode()  + ")_TxQThd(" +
						m_transmitQ.GetHashCode()  + ")";
					m_transmitQ.Start();
				}


				//If we are already in progress or Connected we don't really want to do anything...
				if(m_transmitQ.IsAlive)
				{
					// Clears any destroy or empty state left from the last close so that posts to
					// the transmit queue are accepted again.
					m_eventTransmitQDestroy.Reset();
					m_eventTransmitQEmpty.Reset();

					//Allocate a Connection object if we need it
					if(m_connection == null)
					{
						// Settings are fixed when the object is created: if a still-connected
						// object is reused, the new host, port and heartbeat arguments are ignored
						// except for m_host.
						m_connection = new CilConnection(host, port, heartbeatInterval,
							retrys, enableWatchdog, this);
					}

					//Save the host
					m_host = host;

					//Let the connection open already...		
					return m_connection.OpenConnection(timeout);
				}
			}

			// Only reached when the freshly started transmit thread is not alive; OnLinkClosed
			// queues a closed event so the application still learns of it.
			LOG(CRIT, "OpenConnection, Failed to start transmit queue thread");
			OnLinkClosed();

			return (int)CilError.E_CTIOS_UNEXPECTED;
		}
		#endregion

		#region public virtual int CloseConnection()
		public virtual int CloseConnection()
		{
			LOG(EVT_AVG, "CloseConnection()");

			// -301 is also what PostTransmitQMessage returns when the queue is being destroyed.
			if (m_connection == null)
			{
				LOG(WARN, "CloseConnection, CilConnection pointer is NULL, returning");
				return (int)CilError.E_CTIOS_SESSION_NOT_CONNECTED;
			}
			else
				return SendMessage((int)EventID.eCloseConnection, new Arguments());
		}
		#endregion


		#region public virtual int SendMessage(int requestID,Arguments requestArgs)
		public virtual int SendMessage(int requestID,Arguments requestArgs)
		{
			// Test for null before logging
			if (requestArgs == null)
			{
				LOG(WARN, "SendMessage, ERROR: requestArgs is null.");
				return (int)CilError.E_CTIOS_INVALID_ARGUMENT;
			}
			
			LOG(EVT_AVG, "SendMessage( RequestID(" + requestID + "), NumArgs(" +
				requestArgs.NumElements()+ ") )");

			//	Test to see if the connection object exists and if it is established
			//			test to see if the m_connection exists with respect to the CloseConnection params
			if (((!IsEstablished()) && (requestID != (int) EventID.eCloseConnection)) ||
				(m_connection == null))
			{
				LOG(CRIT, "SendMessage, Link not established, cannot send message.");
				return (int)CilError.E_CTIOS_SERVICE_SEND_MESSAGE_FAILED;
			}

			// The request id travels inside the arguments; ProcessSendMessage reads it back from
			// there to decide whether to close.
			requestArgs.SetValue(Enum_CtiOs.CTIOS_EVENTID,requestID);

			//Create serviceMessage container for arguments, set data type
			ServiceMessage msg = null;
			// A close request is posted as null, which PostTransmitQMessage treats as the destroy
			// signal: it flushes the queue, waits until the close has run and joins the transmit
			// thread, so CloseConnection blocks until the thread exits.
			if (requestID != ((int) EventID.eCloseConnection))
				msg = new ServiceMessage(requestArgs);

			return PostTransmitQMessage(msg);
		}
		#endregion

		#region public virtual void ProcessSendMessage(ServiceMessage serviceMessage)
		/// <summary>
		/// Runs on the transmit thread. Arguments messages are either a close request, a message
		/// with no arguments or without an id (both treated as a close), or a request that is
		/// packed and sent. Raw-buffer messages are sent as they are. A failed send becomes a
		/// eCTIOSFailureEvent with error code -902 on the receive queue.
		/// </summary>
		public virtual void ProcessSendMessage(ServiceMessage serviceMessage)
		{
			LOG(EVT_AVG, "ProcessSendMessage( ServiceMessage(" + serviceMessage.GetHashCode() + ") )");

			if (serviceMessage.GetInfoType() == ServiceMessage.eItArguments)
			{
				Arguments args = serviceMessage.GetArgPtr();
				// The default is close, so a message with no arguments or no event id closes the
				// link.
				int reqID = (int) EventID.eCloseConnection;

				if (args == null)
					LOG(LOW, "ProcessSendMessage, Empty Queue message, closing connection");
				else if (!args.GetValueInt(Enum_CtiOs.CTIOS_EVENTID, out reqID))
					reqID = (int) EventID.eCloseConnection;

				//  Lock the connection object while we perform operations upon it
				//
				lock(m_critConnection)
				{
					// If we received a close message...
					//
					if (reqID == (int) EventID.eCloseConnection)
					{
						// If we have an active connection, close it
						//
						if (m_connection != null)
						{
							LOG(LOW, "ProcessSendMessage, Closing Connection.");
							//The connection will initiate a callback to OnClosedLink
							m_connection.CloseConnection();
							m_connection.SetEventReceiver(null);
							m_connection = null;
						}
						else
						{
							LOG(LOW, "ProcessSendMessage, No Connection object, firing OnLinkClosed.");
							//No connection active, must fire the OnLinkClosed message ourselves
							OnLinkClosed();
						}
						//
						// Signal that the transmit queue is now empty
						//
						LOG(LOW, "ProcessSendMessage, Setting TransmitQEmptyEvent");
						// Releases PostTransmitQMessage, which waits for this event before joining
						// the transmit thread.
						m_eventTransmitQEmpty.Set();

						return;
					}
				}

				//
				// Send the message down the wire
				//

				//Serialize the message data for the wire
				Serialize s = new Serialize(4000);
				ArgPackager.Pack2(s,args);
				byte[] outGoingMessage = s.GetBytes();
				int outGoingMessageLength = s.GetLength();

				//Send it
				lock(m_critConnection)
				{
					// The connection may have been closed by an earlier close message, in which
					// case the packed message is dropped without an error event.
					if (m_connection!=null)
					{
						LOG(LOW, "ProcessSendMessage, Sending message to CilConnection");
						if (m_connection.SendData(outGoingMessage,outGoingMessageLength)<0)
						{
							String errString;
							errString = "ProcessSendMessage, ERROR: Failed to send: " + 
								CtiOs_EnumStrings.EventIDToString( (EventID) reqID) +
								". Total message size may exceed 65535 bytes.";
							LOG(CRIT,errString);

							// Convey the event that data could not be sent to the CTIOS Peer. IT init message
							// reqquires that a response come back; however the core scanner init message is a
							// 1-way operation.
							Arguments errorArgs = new Arguments();
							if (errorArgs != null)
							{
								errorArgs.SetValue(Enum_CtiOs.CTIOS_EVENTID,(int)EventID.eCTIOSFailureEvent);
								errorArgs.SetValue(Enum_CtiOs.CTIOS_EVENTERRORDESCRIPTION,errString);
								errorArgs.SetValue(Enum_CtiOs.CTIOS_ERRORCODE,(int)CilError.E_CTIOS_SERVICE_SEND_MESSAGE_FAILED);
								LOG(CRIT, "ProcessSendMessage, Queueing CTIOSFailureEvent");

								//Post the event to the receive queue
								ServiceMessage mesg = new ServiceMessage(errorArgs);
								PostReceiveQMessage(mesg);
							}
						}
					}
				}
			}
			else if (serviceMessage.GetInfoType() == ServiceMessage.eItRawBuffer)
			{
				byte[] buf = serviceMessage.GetRawBufPtr();
				int msgLength = serviceMessage.GetRawBufLen();

				//  Lock the connection object while we perform operations upon it
				//
				lock (m_critConnection)
				{
					if (m_connection != null)
					{
						LOG(LOW, "ProcessSendMessage, Sending message to CilConnection");
						if (m_connection.SendData(buf,msgLength)<0)
						{
							String errString;
							errString = "ProcessSendMessage, ERROR: Failed to send raw buffer message. Total message size may exceeed 65535 bytes.";
							LOG(CRIT,errString);

							// Convey the event that data could not be sent to the CTIOS Peer. IT init message
							// reqquires that a response come back; however the core scanner init message is a
							// 1-way operation.
							Arguments errorArgs = new Arguments();
							if (errorArgs != null)
							{
								errorArgs.SetValue(Enum_CtiOs.CTIOS_EVENTID,(int)EventID.eCTIOSFailureEvent);
								errorArgs.SetValue(Enum_CtiOs.CTIOS_EVENTERRORDESCRIPTION,errString);
								errorArgs.SetValue(Enum_CtiOs.CTIOS_ERRORCODE,(int)CilError.E_CTIOS_SERVICE_SEND_MESSAGE_FAILED);
								LOG(CRIT, "ProcessSendMessage, Queueing CTIOSFailureEvent");

								//Post the event to the receive queue
								ServiceMessage mesg = new ServiceMessage(errorArgs);
								PostReceiveQMessage(mesg);
							}
						}
					} /* end of if connection != 0 */
				} /* end of lock scope */
			}
			else
				LOG(WARN, "ProcessSendMessage, Unknown message data type " + serviceMessage.GetInfoType());
		}
		#endregion

		#region protected virtual int PostTransmitQMessage(ServiceMessage serviceMessage)
		protected virtual int PostTransmitQMessage(ServiceMessage serviceMessage)
		{
			LOG(METHOD_LOW, "PostTransmitQMessage( ServiceMessage )");

			lock(m_critTransmitQ)
			{
				LOG(METHOD_LOW, "PostTransmitQMessage, Acquired lock");
				//
				// If we are currently destroying the Queue then return an error and wait to resume
				//
				if (m_eventTransmitQDestroy.WaitOne(0,false))
				{
					LOG(WARN, "PostTransmitQMessage, Queue is being destroyed, returning");
					m_eventTransmitQDestroy.Reset();
					return (int)CilError.E_CTIOS_SESSION_NOT_CONNECTED;
				}

				//
				// Post the message to the queue
				//
				if (serviceMessage == null)
				{
					// A null message is an escape command to destroy the queue (and close the connection if one exists)
					LOG(METHOD_HI, "PostTransmitQMessage, Received \"Destroy Queue\" signal of NULL message ptr");
					LOG(METHOD_HI, "PostTransmitQMessage, Setting Destroy event and flushing Queue to signal close");
					// Close the connection (via Flush) and wait until the transmitQ has been cleared
					m_eventTransmitQDestroy.Set();
					m_transmitQ.FlushQ();
					// An infinite wait: it returns only when ProcessSendMessage handles a close
					// and sets the empty event; if no close is handled, this never returns.
					m_eventTransmitQEmpty.WaitOne(Timeout.Infinite,false);

					//
					// Now wait for the transmit Queue thread to exit
					//
					LOG(WARN, "PostTransmitQMessage, Waiting for Transmit Queue thread {"+m_transmitQ.Name+"} to exit...");
					m_transmitQ.Join();
					LOG(WARN, "PostTransmitQMessage, Transmit Queue thread {"+m_transmitQ.Name+"} joined.");

					//
					//  Reset the two condition events
					//
					m_eventTransmitQDestroy.Reset();
					m_eventTransmitQEmpty.Reset();
				}
				else
				{
					// Otherwise, post the message to the queue
					LOG(LOW, "PostTransmitQMessage, Posting message to queue");
					m_transmitQ.Post(serviceMessage);
				}
			}
			// Returns 1 for both a normal post and a completed destroy.
			return 1;
		}
		#endregion
		#region protected virtual boolean PostReceiveQMessage(ServiceMessage serviceMessage)
		/// <summary>
		/// Returns true only if the queue accepted the message. Posting null starts destruction:
		/// the destroy flag is set and an empty message is queued to unblock a reader waiting in
		/// GetNextItem.
		/// </summary>
		protected virtual bool PostReceiveQMessage(ServiceMessage serviceMessage)
		{
			LOG(METHOD_LOW, "PostReceiveQMessage( ServiceMessage )");

			lock(m_critReceiveQPost)
			{
				LOG(METHOD_LOW, "PostReceiveQMessage, Acquired lock");

				//
				// If we are currently destroying the Queue then return an error and wait to resume
				//
				if (m_eventReceiveQDestroy.WaitOne(0,false))
				{
					LOG(WARN, "PostReceiveQMessage, Queue is being destroyed, returning");
					m_eventReceiveQDestroy.Reset();
					return false;
				}

				//
				// Post the message to the queue
				//
				ServiceMessage s;
			
				if (serviceMessage == null)
				{
					// A null message is an escape command to destroy the queue and the externally blocking GetNext query
					LOG(METHOD_HI, "PostReceiveQMessage, Received \"Destroy Queue\" signal of NULL message ptr");
					LOG(METHOD_HI, "PostReceiveQMessage, Setting Destroy event and creating empty message to signal empty queue");
					m_eventReceiveQDestroy.Set();
                    
					//In the event of an empty message, semaphore will signal that there is a message on the queue and return an
					//empty object to unblock the receive queue, must create an empty message for GetNextItem to pull
					s = new ServiceMessage();
				}
				else
					// Otherwise, use the message provided by the caller
					s = serviceMessage;

				LOG(LOW, "PostReceiveQMessage, Posting message to queue");
				int status=m_receiveQ.Post(s);
				if (status!=PullQueue.PULLQERR_OK)
					return false;
				return true;
			}
		}
		#endregion

		#region public virtual Arguments GetNextEvent()
		/// <summary>
		/// Blocks until an event with arguments is available. Throws CtiOsException with
		/// SVCERR_DESTROYING when the queue is being destroyed, when the read fails, or when
		/// GetNextItem returns null.
		/// </summary>
		public virtual Arguments GetNextEvent()
		{
			LOG(METHOD_LOW, "GetNextEvent()");

			lock(m_critReceiveQRead)
			{
				Arguments args = null;

				if (m_eventReceiveQDestroy.WaitOne(0,false))
					throw new CtiOsException("Object is about to be destroyed.",SVCERR_DESTROYING,-1);

				bool gotMsg = false;
				// Messages without arguments are skipped, and the loop waits again; the empty
				// message posted for destruction throws instead.
				while (gotMsg == false)
				{
					ServiceMessage msg = null;
					LOG(LOW, "GetNextEvent, Retrieving next queue item");
					try
					{
						msg = m_receiveQ.GetNextItem();
					}
					catch
					{
						LOG(WARN, "GetNextEvent, Receive Queue error, returning SVCERR_DESTROYING");
						if (msg!=null)
							msg=null;
						
						throw new CtiOsException("Object is about to be destroyed.",SVCERR_DESTROYING,-1);
					}

					if (msg == null)
					{
						// If the QueueIterator returns NULL, the queue is being destroyed, return the error
						//
						gotMsg = false; 
						throw new CtiOsException("Object is about to be destroyed.",SVCERR_DESTROYING,-1);
					}
					else
					{
						args = msg.GetArgPtr();

						if (args == null)
						{
							LOG(WARN, "GetNextEvent, Pulled null arguments off of queue");
							if (m_eventReceiveQDestroy.WaitOne(0,false))
								throw new CtiOsException("Object is about to be destroyed.",SVCERR_DESTROYING,-1);
						}
						else
						{
							gotMsg = true;
							msg = null;
						}
					}
				}

				{
					LOG(METHOD_LOW, "GetNextEvent, returning Arguments object");
					return args;
				}
			}
		}
		#endregion

		#region public virtual void WakeBlockedGetNext()
		/// <summary>
		/// Unblocks a reader waiting in GetNextEvent without marking the queue as destroyed.
		/// </summary>
		public virtual void WakeBlockedGetNext()
		{
			m_receiveQ.WakeReader();
		}
		#endregion

		#region public virtual void EmptyReceiveQueue()
		/// <summary>
		/// Marks the receive queue as being destroyed, unblocks the reader, restricts further
		/// posting, then drains and discards queued events. Holding the post lock keeps callbacks
		/// from posting during the drain.
		/// </summary>
		public virtual void EmptyReceiveQueue()
		{
			LOG(EVT_AVG, "EmptyReceiveQueue()"); 
		
			lock(m_critReceiveQPost)
			{
				// Set the destroy event
				m_eventReceiveQDestroy.Set();
				LOG(LOW, "EmptyReceiveQueue, Set Receive Queue destroy event");

				// Wake the reader so the GetNext query is unblocked
				m_receiveQ.WakeReader();
				LOG(LOW, "EmptyReceiveQueue, Restricted queue posting");
				m_receiveQ.Restrict();
				
				// Now dispose of all unhandled messages on the Queue
				LOG(LOW, "EmptyReceiveQueue, Deleting any existing messages on the queue");

				// If we have messages in our Receive Queue that have not been handled by the user provided handler,
				//  then delete those Arguments, we have no handler to handler delete them.
				bool doing=true;
				// Ends at the first null item or when GetNextItem throws, which is taken to mean
				// the queue is empty.
				while(doing)
				{
					ServiceMessage msg = null;
					LOG(LOW, "EmptyReceiveQueue, Retrieving next queue item");
					try
					{
						msg = m_receiveQ.GetNextItem();
					}
					catch{
						//done processing
						doing=false;
					}
					if (msg!=null)
						msg=null;
					//This class no longer owns the arguments issued from the CilConnection
					else
						doing=false;
				}
			}
		}
		#endregion

		#region public virtual boolean IsEstablished()
		public virtual bool IsEstablished()
		{
			// A zero timeout only tests the event; it stays set from OnLinkEstablished until a
			// reject, fail, close or OpenConnection resets it.
			return m_eventConnectionEstablished.WaitOne(0,false);
		}
		#endregion

		#region public virtual String GetHost()
		public virtual String GetHost()
		{
			// Reports the connection object's host, not m_host, and null when there is no
			// connection object.
			lock(m_critConnection)
			{
				if (m_connection != null)
					return m_connection.GetHost();
			}

			return null;
		}
		#endregion

		#region public virtual int GetPort()
		public virtual int GetPort()
		{
			lock(m_critConnection)
			{
				if (m_connection != null)
					return m_connection.GetPort();
			}

			// 0 is returned when there is no connection object.
			return 0;
		}
		#endregion


		//-------------------------------------------------------------------------------
		//	BEGIN The following are provided to maintain backward compatibility with API 3.0
		//
		#region public virtual void OnLinkEstablished int not used.
		public virtual void OnLinkEstablished()
		{
			LOG(CRIT, "EmptyReceiveQueue, Deleting any existing messages on the queue");
		}
		#endregion


		#region public virtual void OnLinkRejected(int reasonCode) not used
		public virtual void OnLinkRejected(int reasonCode)	
		{}
		#endregion

		#region public virtual void OnLinkFailed(int reasonCode) not used
		public virtual void OnLinkFailed(int reasonCode)		
		{}
		#endregion

		//
		//	END The following are provided to maintain backward compatibility with API 3.0
		//-------------------------------------------------------------------------------


		#region Helper Class: TransmitQ : QueueThread
		protected class TransmitQ:QueueThread
		{
			protected Service m_service;

			/// <summary>
			/// TransmitQ Constructor function
			/// </summary>
			/// <param name="service">The Service object creating the queue.</param>
			public TransmitQ(Service service)
			{
				m_service = service;
			}

			/// <summary>
			/// ServiceQueue pulls message off of TransmitQ and sends the message
			///   to the CIL, via Service.ProcessSendMessage
			/// </summary>
			/// <param name="objectEntry">The message from TransmitQ.</param>
			public override void ServiceQueue(Object objectEntry)
			{
				try
				{
					ServiceMessage svcMsg = (ServiceMessage)objectEntry;
					// A null item is passed on as an empty Arguments message, which
					// ProcessSendMessage treats as a close.
					if (svcMsg == null)
						svcMsg = new ServiceMessage();		// If a NULL message was posted, pass a default message on

					if (m_service != null)
						m_service.ProcessSendMessage(svcMsg);

					svcMsg = null;
				}
				catch(Exception e)
				{
					LOG(CRIT, "ServiceQueue, Caught exception: \r\n\t" + e.ToString());
				}
			}
		}
		#endregion
	}
}
