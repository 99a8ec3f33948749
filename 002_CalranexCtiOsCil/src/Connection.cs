using System;
using System.Net.Sockets;
using System.Threading;
using Calranex.CtiOs.Util;

namespace Calranex.CtiOs.Cil
{
	public abstract class Connection
	{
		/********************************************************
		 *					Public Methods						*
		 ********************************************************/
		public Connection()
		{
			m_log = LogManager.Instance();
			LOG( METHOD_AVG, "Connection()" );

			// Each lock name is built by concatenation at run time, so every instance gets its own
			// string object to lock on. The hash code in the text only serves to tell instances
			// apart in diagnostics.
			m_critDataLock			= "m_critDataLock_"	+ this.GetHashCode();
			m_critLinkState			= "m_critLinkState_" + this.GetHashCode();
			m_critLastRecv			= "m_critLastRecv_" + this.GetHashCode();
			m_critRetry				= "m_critRetry_" + this.GetHashCode();
			m_critLinkOpen			= "m_critLinkOpen_" + this.GetHashCode();
			m_critReceiver			= "m_critReceiver_" + this.GetHashCode();

			m_className		= Utility_Methods.GetSimpleClassName( this );
			m_host				= null;
			m_port				= 0;
			m_connectionEvent	= null;
			m_linkIsOpen		= false;
			m_connectionIsOpen	= false;
			m_threadReceiver	= null;
			m_evtStopReceiver	= new ManualResetEvent(false);
			m_evtCloseFromReceiver	= new ManualResetEvent(false);
			m_evtClosing		= new ManualResetEvent(false);
			m_netPort			= new NetPort();
		}

		/// <summary>
		/// Returns 0 if the connection is already open, -1 if the port or the receiver fails to
		/// start, and +1 when newly opened.
		/// </summary>
		public virtual int OpenConnection( int timeout )
		{
			LOG( METHOD_HI, "OpenConnection()" );
			
			lock( m_critLinkState )
			{
				LOG( METHOD_AVG, "OpenConnection, Acquired lock, opening connection" );

				// Check if link is already open, if so, return (idempotent)
				if( m_connectionIsOpen )
					return 0;

				// The port must be open before the receiver starts, because the receiver thread
				// reads packets from it straight away.
				if( !m_netPort.Open( m_host, m_port, timeout ) )
				{
					LOG( CRIT, "OpenConnection, FAILED to open link" );
					return -1;
				}

				LOG( AVG, "OpenConnection, Acquired lock, starting receiver" );
				if( StartReceiver() < 0 )
				{
					LOG( CRIT, "OpenConnection, FAILED to start receiver, closing connection" );
					// Closes the port when the receiver fails, so a failed open leaves no open
					// port and m_connectionIsOpen stays false.
					m_netPort.Close();
					return -1;
				}

				m_connectionIsOpen = true;
				// Clearing this flag lets the next close report OnLinkClosed again.
				m_closeEventWasFired = false;
				return +1;
			}
		}

		public virtual int CloseConnection( )
		{
			return CloseConnection(true);
		}
		public virtual int CloseConnection( bool sendCloseEvent)
		{
			LOG( METHOD_HI, "CloseConnection()" );
			
			lock( m_critLinkState )
			{
				LOG( METHOD_HI, "CloseConnection, Acquired lock" );

				// Closing a connection that is not open still returns +1 and, when requested,
				// still fires OnLinkClosed.
				if( !m_connectionIsOpen )
				{
					LOG( AVG, "CloseConnection, Link not open, returning" );

					// It's not really open, but to maintain back compat, return 1.

					// Fire OnLinkClosed() anyhow.
					lock( m_critDataLock )
					{
						if( m_connectionEvent != null )
						{
							if (sendCloseEvent)
							{
								m_closeEventWasFired = true;
								m_connectionEvent.OnLinkClosed();
							}
						}
					}
					return +1;
				}

				// Assert mr_evt_closing so the receiver knows something is wonky.

				if (!this.m_evtCloseFromReceiver.WaitOne(0, false))
					this.m_evtClosing.Set();    


				// At this point, all attempts to send or receive cease, even if 
				// Receiver is unexpectedly terminating.  This ensures proper shutdown
				// regardless of cause.
				m_netPort.Close();

				// Stopping and joining the receiver is skipped once m_evtCloseFromReceiver is set.
				if (!this.m_evtCloseFromReceiver.WaitOne(0, false))
				{
					StopReceiver();

					// Waits at most 5000 ms. If the thread has not stopped by then, a warning is
					// logged and the close goes on anyway.
					if( !m_threadReceiver.Join( 5000 ) )
						LOG( WARN, "Receiver thread failed to stop prior to timeout" );
				}

				m_linkIsOpen = false;
				m_connectionIsOpen = false;
			}	// using lock( m_critLinkState )

			// OnLinkClosed is called after the link-state lock is released, holding only the data
			// lock.
			LOG( LOW, "CloseConnection, Calling OnLinkClosed" );
			lock( m_critDataLock )
			{
				if( m_connectionEvent != null )
				{
					if (sendCloseEvent)
					{
						m_closeEventWasFired = true;
						m_connectionEvent.OnLinkClosed();
					}
				}
			}

			return +1;
		}

		public virtual bool IsConnected()
		{
			return m_linkIsOpen;
		}


		public virtual void SetEventReceiver( IConnectionEvent eventReceiver )
		{
			// eventReceiver must not be null, because GetHashCode is called on it before anything
			// else.
			LOG( METHOD_AVG, "SetEventReceiver( eventReceiver(" + eventReceiver.GetHashCode().ToString() + ") )" );

			lock( m_critDataLock )
			{
				LOG( METHOD_AVG, "SetEventReceiver, Acquired lock, setting event receiver" );
				m_connectionEvent = eventReceiver;

				LOG( HI, "SetEventReceiver, Starting Receiver" );

				// Start the receiver regardless of open/close state
				if( StartReceiver() < 0 )
				{
					LOG( CRIT, "SetEventReceiver, FAILED to start receiver, closing connection" );
					m_netPort.Close();

					m_linkIsOpen = false;
				}

				m_connectionIsOpen = true;


				// Fire OnLinkEstablished.  This is a hack to sync up DynamnicState events
				if( m_linkIsOpen )
				{
					// m_connectionEvent could be unset if the client doesn't 
					// have the event receiver connected
					LOG( int.MinValue | CRIT, "SetEventReceiver, Calling OnLinkEstablished event callback" );
					// The receiver can be null here when UnsubscribeEventReceiver has already
					// cleared it.
					if (m_connectionEvent != null)
						m_connectionEvent.OnLinkEstablished();
				} 
			}
		}

		public virtual void UnsubscribeEventReceiver()
		{
			lock( m_critDataLock )
			{
				m_connectionEvent = null;
			}
		}


		public abstract int SendData( byte[] data, int len );

		/********************************************************
		 *					Protected Methods					*
		 ********************************************************/

		/** ReceiverThread
		 * Protocol specific instances inherit from Connection class and override ReadPacket
		 * to provide the Protocol specific reading.
		 */
		protected virtual void ReceiverThread()
		{
			int retVal = 0;
			LOG( METHOD_AVG, "ReceiverThread()" );

			// The stop event is checked only between reads. A stop request therefore takes effect
			// only after the current ReadPacket returns.
			for (;;)
			{
				if( this.m_evtStopReceiver.WaitOne( 0, false ) )
				{
					LOG( WARN, "ReceiverThread, Caught Receiver shutdown event, exiting thread." );
					break;
				}

				retVal = ReadPacket();

				// Any result below 1 ends the thread. m_evtClosing only decides which message is
				// logged; m_linkIsOpen becomes false either way.
				if( retVal < 1 )
				{
					if( this.m_evtClosing.WaitOne( 0, false ) )
					{
						LOG( CONNECTIONWARN, "ReceiverThread, Link is being closed, Exiting thread." );
						m_linkIsOpen = false;
						break;
					}

					// At Entry, the receiver assumes it's been called because it received bytes
					// from the socket. Whenever ReadPacket encounters any kind of error,
					// it's assumed that the connection is dead and needs to be shutdown.
					//
					LOG( CONNECTIONWARN, "ReceiverThread, ReadPacket returned error. Link is presumed closed, Exiting thread." );
					m_linkIsOpen = false;
					break;
				}
			}



		}



		/** ReadPacket
		 * 
		 * This is an inherited interface from Connection class.
		 * Must override this method to provide Protocol Specific Reading / Parsing
		 */
		protected abstract int		ReadPacket();

		/** StartReceiver
		 * Protocol specific instances inherit from Connection class and may override ReceiverThread
		 * method to provide the Protocol specific receiving thread behaviors.
		 * */
		protected virtual int		StartReceiver()
		{
			LOG( METHOD_AVG, "StartReceiver()" );

			lock( m_critReceiver )
			{
				LOG( METHOD_AVG, "StartReceiver, Acquired lock, starting receiver" );

				// Returns 0 if a receiver is still alive. A dead one is signalled, joined and
				// discarded before a new one is created.
				if( m_threadReceiver != null )
				{
					if( m_threadReceiver.IsAlive )
					{
						LOG( WARN, "StartReceiver, Receiver already running, returning" );
						return 0;
					}
					else
					{
						StopReceiver();
						if( !m_threadReceiver.Join( 5000 ) )
							LOG( WARN, "StartReceiver, Previous receiver threadfailed to stop prior to timeout" );
						m_threadReceiver = null;
					}
				}


				// The events are reset before the new thread starts, so a stop or closing signal
				// left over from an earlier close cannot end it at once.
				m_evtClosing.Reset();

				m_evtStopReceiver.Reset();

				m_evtCloseFromReceiver.Reset();

				m_threadReceiver = new System.Threading.Thread( new ThreadStart( this.ReceiverThread ) );
				// The hash code in the thread name matches the one in this instance's trace lines.
				m_threadReceiver.Name = "dotNET_Conn(" + (this.GetHashCode()).ToString() + ")_Rcvr";
				m_threadReceiver.Start();
				LOG( AVG, "StartReceiver, Receiver started" );
			}
			return +1;
		}

		/** StopReceiver
		 * Protocol specific instances inherit from Connection class and may override ReceiverThread
		 * method to provide the Protocol specific receiving thread behaviors.
		 * In other words, the Stop request may effect differently for different Protocol reader implementation.
		 * */
		protected virtual int		StopReceiver()
		{
			LOG( METHOD_AVG, "StopReceiver()" );

			lock( m_critReceiver )
			{
				LOG( METHOD_AVG, "StopReceiver, Acquired lock, setting stop receiver event" );

				if( m_threadReceiver == null )
				{
					LOG( WARN, "StopReceiver, Receiver not running, returning" );
					return 0;
				}

				// This only signals the event and never waits. Callers that need the thread gone
				// must Join it themselves.
				m_evtStopReceiver.Set();
			}
			return +1;
		}

		// ***************************************************
		// *					Protected Members			 *
		// ***************************************************
		protected string				m_host;
		protected int					m_port;
		protected IConnectionEvent		m_connectionEvent;
		protected NetPort				m_netPort;
		protected bool					m_linkIsOpen;
		protected bool					m_closeEventWasFired=false;
		protected long					m_lastReceivedTimeMs;
		// Thread Handle for ReceiverThread Thread 
		protected System.Threading.Thread    m_threadReceiver;
		protected string				m_className		= null;
		// Events
		protected ManualResetEvent		m_evtStopReceiver;
		protected ManualResetEvent		m_evtCloseFromReceiver;
		protected ManualResetEvent		m_evtClosing;	// Signals Network.Send() not to send

		// Critical Sections
		protected string				m_critDataLock;
		protected string				m_critLinkState;
		protected string				m_critLastRecv;
		protected string				m_critRetry;
		protected string				m_critLinkOpen;
		protected string				m_critReceiver;
		protected LogManager				m_log			= null;

		protected bool					m_connectionIsOpen;

		/********************************************************
		 *					Trace Flags							*
		 ********************************************************/
		
		// Trace Mask Values for Tracing Method entry/exit
		protected static readonly int			METHOD_LOW		= ( unchecked( (int)0x80001000 ) );
		/// <summary>
		/// The unchecked cast keeps the bit pattern of a value above int.MaxValue. For example,
		/// 0x80000400 becomes -2147482624.
		/// </summary>
		protected static readonly int			METHOD_AVG		= ( unchecked( (int)0x80000400 ) );
		protected static readonly int			METHOD_HI		= ( unchecked( (int)0x80000100 ) );

		// Trace Mask Values for Tracing Data Flow detail
		protected static readonly int			LOW				= ( unchecked( (int)0x80002000 ) );
		protected static readonly int			AVG				= ( unchecked( (int)0x80000800 ) );
		protected static readonly int			HI				= ( unchecked( (int)0x80000200 ) );

		// Trace Mask Values for Reporting error conditions
		protected static readonly int			CRIT			= 1;
		protected static readonly int			CONNECTIONWARN	= ( unchecked( (int)0x80000002 ) );
		protected static readonly int			WARN			= 2;


		// Trace Mask Values for Tracing Event Processing
		protected static readonly int			EVT_LOW			= ( unchecked( (int)0x80000040 ) );
		protected static readonly int			EVT_LOW_PARM	= ( unchecked( (int)0x80000080 ) );
		protected static readonly int			EVT_AVG			= ( unchecked( (int)0x80000010 ) );
		protected static readonly int			EVT_AVG_PARM	= ( unchecked( (int)0x80000020 ) );
		protected static readonly int			EVT_HI			= ( unchecked( (int)0x80000004 ) );
		protected static readonly int			EVT_HI_PARM		= ( unchecked( (int)0x80000008 ) );

		// provides name qualification to this.LOG(...)
		protected virtual void LOG( int traceMask, string msg ) 
		{
			// The log manager is fetched again if it is missing, so tracing can still work when
			// LOG is called before it was set.
			if( m_log == null )
				m_log = LogManager.Instance();

			// Every message is prefixed with the class name and hash code, for example
			// "Conn(1234).OpenConnection()".
			if( m_log != null &&  m_log.IsTraceMaskEnabled( traceMask ) )
				m_log.Trace( traceMask, m_className + "(" + this.GetHashCode().ToString() + ")." + msg );
		}
	} // END Connection Class Definition
} // END namespace Calranex.CtiOs.Cil
