using System;
using System.Threading;
using Calranex.CtiOs.Util;

namespace Calranex.CtiOs.Cil
{
	#region CilConnection Class
	public class CilConnection : Connection
	{
		#region Protected Static max packet numbers
		/// <summary>
		/// Maximum allowed transmit sequence number
		/// </summary>
		protected const int MAX_SEQUENCE_NUMBER = 65535;

		/// <summary>
		/// Maximum allowed packet length
		/// </summary>
		protected const int MAX_FRAME_SIZE      = 65535;
		#endregion

		#region Connection error codes
		public const int eProtocolMismatch   = 0;
		public static readonly int eMissedHeartbeats = 1;
		public static readonly int eTransportError   = eMissedHeartbeats + 1;
		public static readonly int eConnectFail      = eTransportError + 1;
		public static readonly int eOtherError       = eConnectFail + 1;
		#endregion

		#region Protected Static max packet numbers
		protected const long NANOSECONDS_PER_100_MILLISECOND = 10000;
		protected const byte PROTOCOL_VERSION = 2;
		#endregion
		
		#region Private Member Variables
		/// <summary>
		/// Timeout for response waiting
		/// </summary>
		protected int m_interval;

		/// <summary>
		/// Retrys before failure
		/// </summary>
		protected int m_retrys;
		
		/// <summary>
		/// CIL protocol version to used
		/// </summary>
		protected byte m_protocolVersion;

		/// <summary>
		/// Current retry count
		/// </summary>
		protected int m_retryCount;
		
		/// <summary>
		/// CIL header Sequence number
		/// </summary>
		protected int m_sequenceNumber;

		/// <summary>
		/// Enable watchdog thread switch
		/// </summary>
		protected bool m_enableWatchdog;

		/// <summary>
		/// Event receiver
		/// </summary>
		public ICilConnectionEvent m_eventReceiver;

		/// <summary>
		/// Critical section for watchdog start/stop
		/// </summary>
		protected string m_critWatchdog;
		
		/// <summary>
		/// Critical section for heartbeat processing
		/// </summary>
		protected string m_critHeartbeat;

		/// <summary>
		/// Criticial section for sequence number generation
		/// </summary>
		protected string m_critSequence;
		
		/// <summary>
		/// Watchdog thread object
		/// </summary>
		protected Thread m_threadWatchdog;

		/// <summary>
		/// Event to stop the watchdog thread
		/// </summary>
		protected ManualResetEvent m_evtStopWatchdog;

		/// <summary>
		/// Event set when the watchdog thread closes the connection
		/// </summary>
		protected ManualResetEvent m_evtCloseFromWatchdog;
		#endregion

		protected bool m_cilConnectionIsOpen;
		protected CilConnection()
		{
		}

		/// <summary>
		/// ****************************************************************************
		/// DESC:	CilConnection Constructor
		/// INPUT:	host            : The host computer to connect to
		/// 		port            : The TCP port to connect on
		/// 		timeout         : Timeout after which a heartbeat is sent
		/// 		retrys          : The number of retrys before an error is returned
		/// 		enableWatchdog  : True if watchdog is to be started when link is opened
		/// 					    : otherwise false (user must start)
		/// 		eventReceiver   : The event receiver object, which is notified of 
		/// 			            : events by this object (e.g. OnNewMessage(), etc.)
		/// 
		/// OUTPUT:	N/A			
		/// RETURN:	N/A (constructor)
		/// ****************************************************************************
		/// </summary>
		public CilConnection( string host, 
							  int port, 
							  int timeout, 
							  int retrys, 
							  bool enableWatchdog, 
							  ICilConnectionEvent eventReceiver )
		{
			// m_className is set before the first LOG call so that every trace line carries the
			// class name.
			m_className = Utility_Methods.GetSimpleClassName(this);
			m_interval      = timeout;
			m_retrys        = retrys;
			m_enableWatchdog= enableWatchdog;
			m_threadWatchdog= null;
			m_protocolVersion = PROTOCOL_VERSION;
			// Starting at the maximum makes the first GetNewSequenceNumber call roll over, so the
			// open link request goes out with sequence number 1.
			m_sequenceNumber  = MAX_SEQUENCE_NUMBER;
			LOG(METHOD_LOW, "CilConnection( Host(" + host + "), Port(" + port + "), Timeout(" + timeout + 
							"), Retrys(" + retrys + "), WatchdogEnable(" + enableWatchdog + 
							"), EventRcvr(" + eventReceiver + ") )");
			m_host					= host;
			m_port					= port;
			m_lastReceivedTimeMs	= 0;
			m_eventReceiver         = eventReceiver;
			// The receiver is stored both here and in the base class, so base-class events and the
			// events fired here reach the same listener.
			base.m_connectionEvent	= eventReceiver;
			
			// Each lock object is a distinct string instance built from a new char array, so two
			// connections never share a lock, even though their text pattern is the same.
			m_critWatchdog	= new String(("m_critWatchdog_"+GetHashCode()).ToCharArray());
			m_critHeartbeat = new String(("m_critHeartbeat_"+GetHashCode()).ToCharArray());
			m_critSequence	= new String(("m_critSequence_"+GetHashCode()).ToCharArray());
			
			m_evtStopWatchdog = new ManualResetEvent(false);
			m_evtCloseFromWatchdog = new ManualResetEvent(false);
		}
        protected override void LOG(int traceMask, string msg)
        {
            if (m_log == null) m_log = LogManager.Instance();

            if (m_log != null)
            {
                if (m_log.IsTraceMaskEnabled(traceMask) == true)
                {
                    m_log.Trace(traceMask, m_className + "(" + GetHashCode() + ")." + msg);
                }
            }
        }
		/// <summary>
		/// ***********************************************************************
		/// DESC:	OpenConnection establishes the tcp socket with the user specified
		/// 		host/port and sends the initial link open request message. A thread
		///         is also created to handle heartbeat calculations.
		/// INPUT:	N/A
		/// OUTPUT:	N/A
		/// RETURN:	Int : -1 on error, 0 if already open, 1 otherwise
		/// THROW	N/A
		/// ***********************************************************************
		/// </summary>
		public override int OpenConnection(int timeout)
		{
			LOG(METHOD_AVG, "OpenConnection()");

			// Base result: -1 means the transport could not be opened, 0 means it is already open,
			// and anything else means a fresh socket that still needs the CIL handshake.
			int openResult = base.OpenConnection(timeout);
			if (openResult == -1)
			{
				LOG(CRIT, "OpenConnection, FAILED");
                FireOnLinkFailed(eConnectFail);

				return -1;
			}

			// don't want to establish underlying comm path twice!
			if (openResult == 0)
			{
				LOG(WARN, "OpenConnection, Connection is already opened!");
				return 0;
			}
			
			// Clearing the retry count means a reopened link does not inherit missed heartbeats
			// from the previous session.
			ResetRetrys();
			LOG(AVG, "OpenConnection, Sending OpenLink Request");

			if (SendOpenLinkRequest() < 0)
			{
				LOG(CRIT, "OpenConnection, SendOpenLinkRequest FAILED");
				// Only the transport is closed here, because the watchdog has not been started yet
				// on this path.
				base.CloseConnection(false);

				FireOnLinkFailed(eConnectFail);

				return -1;
			}

			// The watchdog starts only after the open request is sent. Its silence timer begins on
			// its first pass, so the server's response time counts against the first heartbeat
			// interval.
			if (m_enableWatchdog == true)
			{
				LOG(AVG, "OpenConnection, Starting Watchdog");
				if (StartWatchdog() < 0)
				{
					LOG(CRIT, "OpenConnection, Could not start watchdog");
					base.CloseConnection(false);
					
					FireOnLinkFailed(eOtherError);

					return -1;
				}
			}
			m_cilConnectionIsOpen = true;
			// A return of 1 means only that the request was written. OnLinkEstablished fires
			// later, when ReadPacket sees an ACK response.
			return 1;	//success, although we may not receive the server's response yet
		}
		
		/// <summary>
		/// **********************************************************************
		/// DESC:	Closes the underlying tcp socket, and terminates the threads
		/// 		Sends a closeEvent to the registered event receiver
		/// INPUT:	sendCloseEvent:   BooleanY: Closed event sent after close performed
		/// OUTPUT:	N/A
		/// RETURN:	N/A
		/// 
		/// **********************************************************************
		/// </summary>
		public override int CloseConnection()
		{
			return CloseConnection(true);
		}
        /// <summary>
        /// With sendCloseEvent false, the base close sends no close event. Callers use this when
        /// they report the failure through FireOnLinkFailed instead.
        /// </summary>
        public override int CloseConnection(bool sendCloseEvent)
        {
            LOG(METHOD_AVG, "CloseConnection( " + sendCloseEvent + " )");

            // When the watchdog thread itself closes the link, it sets this event first. Skipping
            // StopWatchdog then keeps that thread from waiting to join itself; the thread is
            // about to end, so its reference is dropped and a reopen starts a new one.
            if (m_evtCloseFromWatchdog.WaitOne(0, false) == false)
            {
                LOG(AVG, "CloseConnection, Stopping watchdog");
                StopWatchdog();
            }
            else lock (m_critWatchdog) m_threadWatchdog = null;

            m_cilConnectionIsOpen = false;
            return base.CloseConnection(sendCloseEvent);
        }
		/// <summary>
		/// ********************************************************************
		/// DESC:	Send the informational message pointed to by byteDataBuf,
		/// 		for len bytes. Note that byteDataBuf is *not* copied, so the
		/// 		user cannot delete this buffer unttil the request is complete.
		/// INPUT:	byteDataBuf: The user data
		/// 		len:         The number of bytes of user data to send
		/// OUTPUT:	N/A
		/// RETURN:	Int: The number of bytes sent, or -1 on error
		/// ********************************************************************
		/// </summary>
		public override int SendData(byte[] byteDataBuf, int len)
		{
			LOG(METHOD_LOW, "SendData( byteDataBuf, Len(" + len + ") )");

			// A negative length, or one longer than the buffer, is rejected before any sequence
			// number is used.
			if( byteDataBuf == null || len > byteDataBuf.Length || len < 0 )
			{
				LOG(WARN, "SendData, null send buffer or specified length larger than buffer size");
				return -1;
			}

			CilPacket packet = null;
			try
			{
				// A sequence number is taken even if packet construction then throws. In that case
				// the number is skipped and never sent.
				packet = new CilPacket(byteDataBuf, len, CilPacket.eInfoMessage, GetNewSequenceNumber(), true);
			}
			catch (System.SystemException)
			{
				return -1;
			}

			LOG(EVT_AVG, "SendData, <-- INFO MESSAGE");
			int rc = packet.WriteToPort(this.m_netPort);

			// The requested length is returned, or -1 when the write failed.
			return rc < 0 ? -1 : len;
		}
		#region Accessors for connection
		/// <summary>
		/// Returns the underlying host for this connection
		/// </summary>
		public virtual string GetHost()
		{
			lock (m_critDataLock)
			{
				return this.m_host;
			}
		}
		/// <summary>
		/// Returns the underlying port for this connection
		/// </summary>
		public virtual int GetPort()
		{
			return this.m_port;
		}
		/// <summary>
		/// Returns the heartbeat timeout for this connection
		/// </summary>
		public virtual int GetTimeout()
		{
			return this.m_interval;
		}
		/// <summary>
		/// Returns the configured number of heartbeat retrys
		/// for this connection
		/// </summary>
		public virtual int GetRetrys()
		{
			return this.m_retrys;
		}
		/// <summary>
		/// Returns true if watchdog is enabled for this connection
		/// </summary>
		public virtual bool IsWatchdogEnabled()
		{
			return this.m_enableWatchdog;
		}
		/// <summary>
		/// Sets the event receiver to the input 'eventReceiver' arg
		/// </summary>
		public virtual void SetEventReceiver(ICilConnectionEvent eventReceiver)
		{	
			LOG(METHOD_AVG, "SetEventReceiver()");
			
			// Holding the data lock keeps the watchdog and ReadPacket from seeing a half-assigned
			// receiver.
			lock (m_critDataLock)
			{
				LOG(LOW, "SetEventReceiver, Acquired lock");
				
				m_eventReceiver = eventReceiver;
				
				// A null receiver only detaches the listener. No receiver or watchdog is started.
				if (eventReceiver == null)
				{
					return;
				}

				LOG(HI, "SetEventReceiver, Starting Receiver");

				if (StartReceiver() < 0)
				{
					LOG(CRIT, "SetEventReceive, FAILED to start receiver, closing connection");

					m_netPort.Close();
					m_linkIsOpen   = false;
					return;
				}

				m_connectionIsOpen = true;

				if (m_enableWatchdog == true)
				{
					LOG(HI, "SetEventReceiver, Starting Watchdog");
					if (StartWatchdog() < 0)
					{
						LOG(CRIT, "SetEventReceiver, FAILED to start watchdog, closing connection");
						base.CloseConnection();
					}
				}

				m_cilConnectionIsOpen = true;
				
				// Need an event here in case the OnLinkEstablished was sent before this event receiver was assigned
				if (m_linkIsOpen == true)
				{
					LOG(AVG, "SetEventReceiver, Calling OnLinkEstablished");
					if (m_eventReceiver != null) m_eventReceiver.OnLinkEstablished((uint)(GetTimeOfDayMs()), m_host, m_port);
				}
			}
		}

		
		/// <summary>
		/// *********************************************************************
		/// DESC:	Thread entry point. Thread is continually run, checking
		/// 		for the case where a heartbeat request needs to be sent.
		/// INPUT:	N/A
		/// OUTPUT: N/A
		/// RETURN: Val: 
		/// *********************************************************************
		/// </summary>
		protected virtual void WatchdogThread()
		{
			// Zero means no heartbeat request has been sent yet. It is read only once m_retryCount
			// is above 0, and by then it has been set.
			long lastHbRequestSentMs	= 0;
			long currentTimeMs          = 0;
			int	 elapsedTimeMs			= 0;
			// The first check happens one full timeout after the thread starts.
			int	 sleepTimeMs			= GetTimeout();
			int  numMissedHeartbeats	= 0;
			m_lastReceivedTimeMs        = 0;
			LOG(METHOD_AVG, "WatchdogThread()");

			// Take whatever connection is in effect now,
			string host = m_host;

			try
			{
				while(true)
				{
					// WaitOne returns true only when StopWatchdog sets the event. Otherwise it
					// times out after sleepTimeMs and the checks run.
					if (m_evtStopWatchdog.WaitOne(sleepTimeMs, false) == true)
					{
						LOG(CONNECTIONWARN, "WatchdogThread, Caught Watchdog shutdown event, exiting thread.");
						return;
					}

					// Sample time now
					currentTimeMs = GetTimeOfDayMs();
					
					// Network session may be renegotiated by main app at any time. Therefore, we need to take
					// the appropriate lock before running the watchdog logic to ensure thread safety N.B.!
					lock (m_critDataLock)
					{
						lock (m_critRetry)
						{	
							// Normally, last Heartbeat request was sent before last response was received. (Send -> Receive).
							// However, if we did we did receive a response, then the opposite is true.
							if (m_retryCount == 0)
							{
								// We haven't sent a hb request yet
								if (m_lastReceivedTimeMs == 0) m_lastReceivedTimeMs = currentTimeMs;

								elapsedTimeMs = ElapsedTime(m_lastReceivedTimeMs, currentTimeMs);
								LOG(LOW, "WatchdogThread, Elapsed time since last msg received(ms): " + elapsedTimeMs);
							}
							else
							{
								elapsedTimeMs = ElapsedTime(lastHbRequestSentMs, currentTimeMs);
								LOG(LOW, "WatchdogThread, Elapsed time since last heartbeat request: " + elapsedTimeMs);
							}

							if (elapsedTimeMs >= m_interval)
							{
								LOG(AVG, "WatchdogThread, Retry Count (ms):  " + m_retryCount);

								// Example with m_retrys = 3: requests are sent while the count is
								// 0, 1 and 2. The fourth expiry, with the count at 3, closes the
								// link.
								if (m_retryCount < m_retrys)
								{	
									// Send another heartbeat request
									if (SendHeartbeat() < 0)
									{
										LOG(CRIT, "WatchdogThread, FAILED to send Heartbeat request");
										// The event is set before CloseConnection so that the
										// close path does not try to stop and join this same
										// thread.
										m_evtCloseFromWatchdog.Set();
										CloseConnection(false);

										LOG(CONNECTIONWARN, "WatchdogThread, Calling OnLinkFailed( Reason " +
														  eTransportError + " (eTransportError) )");
                                        FireOnLinkFailed(eTransportError);

										return;
									}

									lastHbRequestSentMs = currentTimeMs;
									// The pre-increment count is kept. The first request after
									// silence is not reported, and later ones report 1, 2 and so
									// on as missed.
									numMissedHeartbeats = m_retryCount++;
									if (m_retryCount > 0)
									{
										LOG(AVG, "WatchdogThread, Incremented retry count to " + m_retryCount);
									}

									if (numMissedHeartbeats > 0)
									{
										LOG(WARN, "WatchdogThread, Calling OnMissedHeartbeat( TOD(" +
											currentTimeMs + "), NumMissed(" + numMissedHeartbeats + "), Interval(" + m_interval + ") )");

										if (null != m_eventReceiver)
											m_eventReceiver.OnMissedHeartbeat( (uint)currentTimeMs, numMissedHeartbeats, m_interval);
									}
									// A full interval is waited before checking whether the
									// request was answered.
									sleepTimeMs = m_interval;
								}
								else // Hit retry limit..close connection and connect to next host.
								{
									LOG(CRIT, "WatchdogThread, FAILED all heartbeat retry attempts, closing connection");
									// The event is set before closing for the same reason as on
									// the send-failure path. The thread then returns without
									// waiting again.
									m_evtCloseFromWatchdog.Set();
									CloseConnection(false);
									LOG(CONNECTIONWARN, "WatchdogThread, Calling OnLinkFailed( Reason " +
													  eMissedHeartbeats + " (eMissedHeartbeats) )");
                                    FireOnLinkFailed(eMissedHeartbeats);

									return;	// No need to sleep as we are about to failover..
								}
							}
							else // Elapsed time since last message sent (or received) < heartbeat timeout
							{
								// Sleep for next sleep interval
								sleepTimeMs = m_interval - elapsedTimeMs;
								LOG(LOW, "WatchdogThread, Sleep for " + sleepTimeMs + " ms");
							}
						}	// end unlock retry count
					}	// end unlock message buffer
				}	// end while
			}	// end try
			catch (System.Exception ex)
			{
				// Any exception ends the thread after logging. It does not close the link.
				LOG(WARN, "WatchdogThread, Caught exception:\r\n\t" + ex.ToString());
			}
		}
		#endregion
		
		#region Receive Handling Methods
		/// <summary>
		/// Returns 1 after one packet is handled and -1 on a read failure.
		/// </summary>
		protected override int ReadPacket()
		{
			CilPacket packet		= new CilPacket();
			
			bool portIsOpen			= false;
			long receiveTimeMs  = 0;
			LOG(METHOD_LOW, "ReadPacket()");
			LOG(LOW, "ReadPacket, Reading from NetPort");

			portIsOpen			= packet.ReadFromPort(m_netPort);
			
			LOG(AVG, "ReadPacket, ReadFromPort returned " + portIsOpen + "\r\n\t");
			receiveTimeMs	= GetTimeOfDayMs();
			
			if (portIsOpen == true)
			{				
				switch( packet.GetControlCode() )
				{   
					case CilPacket.eOpenLinkResponse:
						// Any received packet counts as proof of life and clears the retry count.
						UpdateLastReceived(receiveTimeMs);
						
						byte[] userData = packet.GetUserData();
						if (packet.GetAckValue() > 0)
						{
							// userData[0] is the protocol version the server reports back.
							LOG(EVT_AVG, "ReadPacket, --> Rcv OPEN LINK RESPONSE - ACK, version " + userData[0]);

							LOG(LOW, "ReadPacket, Calling OnLinkEstablished");
							lock(m_critDataLock)
							{
								if (m_eventReceiver != null) 
									m_eventReceiver.OnLinkEstablished((uint)(receiveTimeMs), m_host, m_port);
								m_linkIsOpen = true;
							}
						}
						else
						{
							LOG(EVT_HI, "ReadPacket, --> Rcv OPEN LINK RESPONSE - NAK, version " + userData[0]);
							
							LOG(LOW, "ReadPacket, Calling OnLinkRejected( " + eProtocolMismatch + " (eProtocolMismatch) )");
							lock(this.m_critDataLock)
							{
								// The flag ensures only one close-type event (rejected or failed)
								// reaches the listener per connection.
								if (!m_closeEventWasFired)
								{
									m_closeEventWasFired = true;
									if (m_eventReceiver != null) m_eventReceiver.OnLinkRejected((uint)(receiveTimeMs), eProtocolMismatch);
								}
							}
						}
						
						break;
					
					case CilPacket.eInfoMessage:

						UpdateLastReceived(receiveTimeMs);

						int len = packet.GetUserDataLength();
						LOG(EVT_HI,   "ReadPacket, --> Rcv INFO MESSAGE, length: " + len);
                        LOG(LOW, "ReadPacket, Calling OnNewMessage(byteDataBuf, " + len + ")");
                        if (m_eventReceiver != null) m_eventReceiver.OnNewMessage(packet.GetUserData(), len);
						
						break;
					
					case CilPacket.eHeartbeatResponse:
						UpdateLastReceived(receiveTimeMs);
						LOG(EVT_LOW,  "ReadPacket, --> Rcv HEARTBEAT RESPONSE");
						LOG(LOW,  "ReadPacket, Calling OnHeartbeat( Time(" + receiveTimeMs + ") )");
						if (m_eventReceiver != null) m_eventReceiver.OnHeartbeat( (uint)receiveTimeMs );
						
						break;

					case CilPacket.eHeartbeatRequest:
						// Heartbeat request received..send a heartbeat response to sender
						UpdateLastReceived(receiveTimeMs);
						LOG(EVT_LOW,  "ReadPacket, --> Rcv HEARTBEAT REQUEST, sending response");

						// The peer's heartbeat request is answered on this receive thread. The
						// result of the send is not checked.
						SendHeartbeatResponse();

						break;

					default:
						LOG(WARN, "ReadPacket, --> Rcv UNKNOWN MESSAGE(" + packet.GetControlCode() + "), Ignoring");
						break;
				}
				packet = null;
				return 1;
			}
			else // Receive socket read error
			{
				// Signal watchdog not to run
				if (m_evtCloseFromWatchdog.WaitOne(0,false) == false && m_evtClosing.WaitOne(0,false) == false)
				{
					LOG(CONNECTIONWARN, "ReadPacket, Socket read error, closing connection");
					// The receiver marks itself as the one closing before CloseConnection runs, so
					// other paths can tell why the link went down.
					m_evtCloseFromReceiver.Set();
					CloseConnection(false);
					ResetRetrys();

					LOG(CONNECTIONWARN, "ReadPacket, Calling OnLinkFailed( " + eTransportError + " (eTransportError) )");
                    FireOnLinkFailed(eTransportError);
				}
				packet = null;
				return -1;
			}
		}
		#endregion
		
		#region CIL Utility Methods
		/// <summary>
		/// *******************************************************************
		/// DESC:	GetTimeOfDayMs returns the current time of day in milliseconds
		/// INPUT:	N/A
		/// OUTPUT:	N/A
		/// RETURN:	Long: The current time of day in milliseconds
		/// *******************************************************************
		/// </summary>
		protected virtual long GetTimeOfDayMs()
		{
			LOG(METHOD_LOW, "GetTimeOfDayMs()");
			DateTime tod	= DateTime.UtcNow;
			// One DateTime tick is 100 ns, so dividing by 10000 gives milliseconds. Example: 20000
			// ticks is 2 ms.
			long timeMs		= tod.Ticks / NANOSECONDS_PER_100_MILLISECOND;
			LOG(METHOD_LOW, "GetTimeOfDayMs, " + timeMs);
			return timeMs;
		}
		/// <summary>
		/// ********************************************************************
		/// DESC:	ElapsedTime is an integer for the difference between Time1 and 
		/// 		Time2
		/// 
		/// INPUT:	Time1 : Unsigned long time in milliseconds
		/// 		Time2 : Unsigned long time in milliseconds
		/// 
		/// OUTPUT:	N/A			
		/// RETURN:	ULONG : time difference
		/// ********************************************************************
		/// </summary>
		protected virtual int ElapsedTime(long time1, long time2)
		{
            LOG(METHOD_LOW, "ElapsedTime( Time1(" + time1 + "), Time2(" + time2 + ") )");
		    
            long dif = 0;

            // The absolute difference is used, so a clock that steps backward still gives a
            // positive elapsed time.
            if (time2 >= time1)
            {
                dif = time2 - time1;
            }
            else
            {
                dif = time1 - time2;
            }

            // Differences above Int32.MaxValue ms (about 24.8 days) are clamped rather than
            // wrapped to a negative value.
            if (dif > int.MaxValue)
            {
                LOG(WARN, "ElapsedTime will not fit into Int32. Returning MAX_INT32");
                return int.MaxValue;
            }
            else
            {
                return (int)dif;
            }
		}
		/// <summary>
		/// *********************************************************************
		/// DESC:	UpdateLastReceived updates the time of last received in an 
		/// 		atomic fashion
		/// INPUT:	updateTime: Timestamp for most recent received messages
		/// OUTPUT:	N/A
		/// RETURN:	N/A
		/// *********************************************************************
		/// </summary>
		protected virtual void UpdateLastReceived(long updateTimeMs)
		{
			LOG(METHOD_LOW, "UpdateLastReceived( Gmt_Ms(" + updateTimeMs + ") )");
			
			// The timestamp and the retry reset change together, so the watchdog never sees a new
			// receive time with an old retry count.
			lock(this.m_critLastRecv)
			{
				LOG(LOW, "UpdateLastReceived( updateTimeMs(" + updateTimeMs + ") )");
				this.m_lastReceivedTimeMs = updateTimeMs;
				ResetRetrys();
			}
		}
		/// <summary>
		/// ********************************************************************
		/// DESC:	ResetRetrys sets the retry count to 0 in an atomic fashion
		/// INPUT:	N/A
		/// OUTPUT:	N/A
		/// RETURN:	N/A
		/// ********************************************************************
		/// </summary>
		protected virtual void ResetRetrys()
		{
			LOG(METHOD_LOW, "ResetRetrys()");
			
			lock(this.m_critRetry)
			{
				// A reset from 1 is normal after an answered heartbeat, so only larger counts are
				// logged.
				if (m_retryCount > 1)
				{
					LOG(CONNECTIONWARN, "ResetRetrys, Resetting from " + m_retryCount + " to 0");
				}
				
				this.m_retryCount = 0;
			}
		}
		/// <summary>
		/// ***********************************************************************
		/// DESC:	GetNewSequenceNumber returns a new sequence number.
		/// INPUT:	N/A
		/// OUTPUT:	N/A
		/// RETURN:	Int: the new Sequence number
		/// ***********************************************************************
		/// </summary>
		protected virtual int GetNewSequenceNumber()
		{
			LOG(METHOD_LOW, "GetNewSequenceNumber()");
			
			lock(this.m_critSequence)
			{	
				// Check for sequence number rollover
				if (m_sequenceNumber == MAX_SEQUENCE_NUMBER)
				{
					m_sequenceNumber = 1;
					LOG(LOW, "GetNewSequenceNumber: Reached MAX NUMBER " + MAX_SEQUENCE_NUMBER + ", rolling over to " + m_sequenceNumber);
				}
				else
				{
					m_sequenceNumber++;
					LOG(LOW, "GetNewSequenceNumber: New number = " + m_sequenceNumber);
				}
				
				LOG(METHOD_LOW, "GetNewSequenceNumber, returning " + m_sequenceNumber);
				return this.m_sequenceNumber;
			}
		}
		#endregion

		#region CIL Message Sending Methods
		/// <summary>
		/// *********************************************************************
		/// DESC:	SendOpenLinkRequest sends a opén link request message to peer
		/// INPUT:	N/A
		/// OUTPUT:	N/A
		/// RETURN:	Int: number of bytes sent to port ('port.sendData()')
		/// *********************************************************************
		/// </summary>
		protected virtual int SendOpenLinkRequest()
		{
			LOG(METHOD_AVG, "SendOpenLinkRequest()");
			
			// The single user-data byte carries the requested protocol version.
			byte[] userData = new byte[1] { m_protocolVersion };
			CilPacket packet = new CilPacket(userData, 1, CilPacket.eOpenLinkRequest, GetNewSequenceNumber(), true);
			
			LOG(EVT_AVG, "SendOpenLinkRequest, <-- OPEN LINK REQUEST, version " + m_protocolVersion);
			int rc = packet.WriteToPort(this.m_netPort);
			packet = null;
            return rc;
		}
		/// <summary>
		/// *********************************************************************
		/// DESC:	SendHeartbeat sends a heartbeat request to peer
		/// INPUT:	N/A
		/// OUTPUT:	N/A
		/// RETURN:	Int: number of bytes sent to port ('port.sendData()')
		/// *********************************************************************
		/// </summary>
		protected virtual int SendHeartbeat()
		{
			LOG(METHOD_LOW, "SendHeartbeat()");
			
			CilPacket packet = new CilPacket(null, 0, CilPacket.eHeartbeatRequest, GetNewSequenceNumber(), true);
			
			LOG(EVT_LOW, "SendHeartbeat, <-- HEARTBEAT REQUEST");
			int rc = packet.WriteToPort(m_netPort);
			
			packet = null;
			return rc;
		}
		/// <summary>
		/// *********************************************************************
		/// DESC:	SendHeartbeat sends a heartbeat response to peer
		/// INPUT:	N/A
		/// OUTPUT:	N/A
		/// RETURN:	Int: number of bytes sent to port ('port.sendData()')
		/// *********************************************************************
		/// </summary>
		protected virtual int SendHeartbeatResponse()
		{
			LOG(METHOD_LOW, "SendHeartbeatResponse()");
			
			CilPacket packet = new CilPacket(null, 0, CilPacket.eHeartbeatResponse, GetNewSequenceNumber(), true);
			
			LOG(EVT_LOW, "SendHeartbeatResponse, <-- HEARTBEAT RESPONSE");
			int rc = packet.WriteToPort(this.m_netPort);
			packet = null;
			return rc;
		}
		#endregion

		#region Watchdog Thread Control
		/// <summary>
		///  StartWatchdog creates the Watchdog thread if there one is not 
		///   already running
		/// </summary>
		protected virtual int StartWatchdog()
		{
			LOG(METHOD_AVG, "StartWatchdog()");
			
			lock(this.m_critWatchdog)
			{
				// A second start while a thread is registered returns 0 and leaves that thread
				// running.
				if (this.m_threadWatchdog != null)
				{
					LOG(LOW, "StartWatchdog, Watchdog already running");
					return 0;
				}

				// Both events are cleared first, so a stop or close left over from an earlier run
				// does not end the new thread at once.
				m_evtStopWatchdog.Reset();
				m_evtCloseFromWatchdog.Reset();
				m_threadWatchdog = new Thread(new ThreadStart(WatchdogThread));
				
				m_threadWatchdog.Name = "dotNET_Conn(" + GetHashCode() + ")_Watchdog";

				// Check CreateThread errors
				if (m_threadWatchdog != null)
				{
					m_threadWatchdog.Start();
					LOG(LOW, "StartWatchdog, Watchdog started");
					return 1;
				}
				else
				{
					LOG(CONNECTIONWARN, "StartWatchdog, FAILED to start Watchdog");
					return -1;
				}
			}
		}
		/// <summary>
		/// StopWatchdog will terminate the watchdog thread normally
		/// </summary>
		protected virtual int StopWatchdog()
		{
			LOG(METHOD_AVG, "StopWatchdog()");
			
			lock(this.m_critWatchdog)
			{	
				// No Watchdog to shutdown
				if (this.m_threadWatchdog == null)
				{
					LOG(LOW, "StopWatchdog, Watchdog not running");
					return 0;
				}
				
				// This one has already stopped for some reason, reset object var
				if (!m_threadWatchdog.IsAlive)
				{
					m_threadWatchdog = null;
					LOG(LOW, "StopWatchdog, Watchdog not alive");
					return 0;
				}
				
				// Kill it
				m_evtStopWatchdog.Set();
				
				LOG(CONNECTIONWARN, "StopWatchdog, Waiting for watchdog to exit...");
				
				// Possible to throw a few exceptions here
				try
				{
					// The wait is capped at 5000 ms, so a stuck watchdog cannot block the close.
					// The reference is dropped either way.
					if (m_threadWatchdog.Join(5000) == true)
					{
						LOG(CONNECTIONWARN, "StopWatchdog, Watchdog thread joined.");
					}
					else
					{
						LOG(WARN, "StopWatchdog, Watchdog thread did not terminate.");
					}
				}
				catch (Exception ex)
				{
					LOG(WARN, "StopWatchdog, Exception caught joining Watchdog thread:\r\n\t" + ex.ToString());
				}
				
				// The stop event is cleared so that a later StartWatchdog gets a fresh thread that
				// keeps running.
				m_evtStopWatchdog.Reset();
				// all done
				m_threadWatchdog = null;
				return 1;
			}
		}
		#endregion

		public override void UnsubscribeEventReceiver()
		{
			lock(m_critDataLock)
			{
				// Both references are cleared under the data lock, so no event goes to the old
				// listener after this returns.
				m_eventReceiver = null;
				base.UnsubscribeEventReceiver();
			}
		}

        protected virtual void FireOnLinkFailed(int reason)
        {
            lock (m_critDataLock)
            {
				// Reports a failure at most once per connection, and only when a listener is
				// attached.
				if (null != m_eventReceiver && !m_closeEventWasFired)
				{
					m_closeEventWasFired = true;
					m_eventReceiver.OnLinkFailed((uint)(GetTimeOfDayMs()), m_host, reason);					
				}
            }
       }
	}
	#endregion

}
