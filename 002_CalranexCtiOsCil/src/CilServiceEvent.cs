/*
 * Runs a background thread that takes events one at a time from a Service and passes each to a
 * CtiOsSession's OnEvent. SetService and SetSession supply both references before StartReceiver is
 * called: StartReceiver names the thread from the session, and the thread calls the service's
 * GetNextEvent in a loop. A per-instance string lock guards the two references and the running
 * flag, so only one receiver thread runs at a time. The thread clears the flag and ends when
 * GetNextEvent throws or returns null, or after it delivers a connection-closed or
 * connection-rejected event.
 */
using System;
using Calranex.CtiOs.Util;

using Calranex.CtiOs.Util.Keywords;

namespace Calranex.CtiOs.Cil
{
	public class CilServiceEvent
	{
        /****************** Constructor ********************/

		public CilServiceEvent()
		{
            // The class name and hash code set here prefix every trace line written by LOG.
            m_className = Utility_Methods.GetSimpleClassName(this);
            m_log = LogManager.Instance();

            m_session		    = null;
            m_service		    = null;
            m_receiverIsRunning = false;

            LOG(METHOD_LOW, "CilServiceEvent()");


            // new String built from a char array is a fresh instance, so each object locks on its
            // own monitor rather than on a shared interned string.
            m_critProtect   = new System.String(("CritProtect_"+GetHashCode()).ToCharArray());
		}

        /// <summary>
        /// Writes msg only when traceMask is enabled; a null manager is fetched again here, so
        /// tracing starts once a LogManager exists.
        /// </summary>
        protected internal virtual void LOG(int traceMask, System.String msg)
        {
            if (m_log == null)
                m_log = LogManager.Instance();
            if ((m_log != null) && (m_log.IsTraceMaskEnabled(traceMask)))
                m_log.Trace(traceMask, m_className+"("+GetHashCode()+")."+msg);
        }


		/****************** Public Methods ********************/

		// We need this in the session to have a callback
		// That may need to be instantiated in the derived Session Class
		public virtual void SetService(Service service)
		{
            LOG(METHOD_LOW, "SetService()");

			// A null service is not stored, so any earlier service stays in place and the call
			// only logs.
			if (service == null)
			{
				LOG(METHOD_AVG, "SetService, Received invalid service reference.");
				LOG(METHOD_AVG, "SetService, All events will be discarted, Try to restart application.");
			}
			else
			{
				lock(m_critProtect)
				{
					m_service = service;
				}
			}
		}

		protected internal virtual void SetSession(CtiOsSession session)
		{
			// As in SetService, null is logged and ignored; otherwise the session is replaced
			// under the lock.
			if (session == null) 
			{
				LOG(METHOD_AVG, "SetSession, Received invalid session reference.");
				LOG(METHOD_AVG, "SetSession, All events will be discarted, Try to restart application.");
			}
			else
			{
				lock(m_critProtect)
				{
					m_session = session;
				}
			}	
		}

        protected internal virtual void StartReceiver()
        {
            LOG(METHOD_LOW, "StartReceiver()");
            
			lock(m_critProtect)
                {
                LOG(METHOD_LOW, "StartReceiver, Acquired Lock");

                // The check and the flag set below happen in one lock hold, so two concurrent
                // callers cannot both start a thread. A thread that has exited has cleared the
                // flag, so a new one can start.
                if (m_receiverIsRunning) 
                    return;

                //Make a background task

                m_receiverThread = new System.Threading.Thread(new System.Threading.ThreadStart(this.ReceiverThread));
                // Reads m_session, so a non-null session must be set first.
                m_receiverThread.Name = "dotNET_Sess("+m_session.GetHashCode()+")_EvtThd("+m_receiverThread.GetHashCode()+")";
                // A background thread does not keep the process alive while it waits for the next
                // event.
                m_receiverThread.IsBackground = true;
                m_receiverThread.Start();
                m_receiverIsRunning = true;
            }
        }

        protected internal virtual void ReceiverThread()
        {
			LOG(METHOD_LOW, "ReceiverThread()");

            bool exitLoop = false;

            while (!exitLoop)
            {
                LOG(LOW, "ReceiverThread, Calling GetNextEvent");

                int eventId;

                Arguments eventArgs = null;

                try
                {
                    LOG(LOW, "ReceiverThread blocked on GetNextEvent()");
                    // Blocks until the service yields an event. m_service is read outside the
                    // lock, so a SetService made while this call waits takes effect on the next
                    // pass.
                    eventArgs = m_service.GetNextEvent();
                }
                catch (System.Exception)
                {
                    LOG(WARN, "ReceiverThread, Exception from GetNextEvent, event thread will exit.");
                    // Clearing the running flag lets a later StartReceiver start a fresh thread.
                    // The lock makes it wait for a StartReceiver that is still setting the flag.
                    lock(m_critProtect)
                    {
                        m_receiverIsRunning = false;
                        exitLoop = true;
                    }
                    // exitLoop is already true, so continue ends the loop without dispatching
                    // anything.
                    continue;
                }

                if(eventArgs != null)
                {
                    // An event without an event name gets id 0 and is still dispatched below.
                    eventId = eventArgs.GetValueInt(Enum_CtiOs.eEventName, out eventId) ? eventId : 0;
                    LOG(LOW, "ReceiverThread, GetNextEvent returned Event( " + CtiOs_EnumStrings.EventIDToString((EventID)eventId) + " )");

                    // Check for closed or rejected connection
                    switch((EventID)eventId)
                    {
                    // The break only leaves the switch, so a closed or rejected event still
                    // reaches the session before the loop ends.
                    case EventID.eOnConnectionClosed:
                        LOG(WARN, "ReceiverThread, eConnectionClosed received, event thread will exit");
						lock(m_critProtect)
                        {
                            m_receiverIsRunning = false;
                            exitLoop = true;
                        }
                        break;
                    
                    case EventID.eOnConnectionRejected:
                        LOG(WARN, "ReceiverThread, eConnectionRejected received, event thread will exit");
                        lock(m_critProtect)
                        {
                            m_receiverIsRunning = false;
                            exitLoop = true;
                        }
                        break;
                    }

                        if (m_session != null)
					    {
						    try
						    {
                                EventPublisher.EventPublisherEventArgs e = new EventPublisher.EventPublisherEventArgs(eventId, eventArgs);
                                // OnEvent runs on this thread, so the next GetNextEvent waits
                                // until the handler returns.
                                m_session.OnEvent(this, e);
						    }
						    catch(System.Exception e)
						    {
							    // A handler exception is only logged, and the loop continues with
							    // the next event.
							    LOG(CRIT, "ReceiverThread, Caught Exception: \r\n\t"+e);
						    }
					    }
					    else
						    LOG(CRIT, "ReceiverThread, Event received but no session object to send it to");
                }
                else
                {
                    // A null event ends the thread without anything being dispatched.
                    LOG(WARN, "ReceiverThread, NULL event received, event thread will exit");
                    // The running flag is cleared, so a later StartReceiver starts a new thread.
                    lock(m_critProtect)
                    {
                        m_receiverIsRunning = false;
                        exitLoop = true;
                    }
                }

			} //end while
            
            LOG(WARN, "ReceiverThread, CIL Event thread exiting");

            return;
        } // end of method ReceiverThread
        
		/****************** Member variables ********************/

        // trace masks
        protected static readonly int METHOD_LOW   = unchecked( (int)0x80001000);
        /// <summary>
        /// These masks set the top bit; unchecked lets hex literals above int.MaxValue convert to
        /// int.
        /// </summary>
        protected static readonly int METHOD_AVG   = unchecked( (int)0x80000400);
        protected static readonly int METHOD_HI    = unchecked( (int)0x80000100);
        protected static readonly int LOW          = unchecked( (int)0x80002000);
        protected static readonly int AVG          = unchecked( (int)0x80000800);
        protected static readonly int HI           = unchecked( (int)0x80000200);

        // trace masks for errors and warnings
        protected static readonly int CRIT         =   0x00000001;
        /// <summary>
        /// CRIT and WARN leave the top bit clear, unlike the masks above.
        /// </summary>
        protected static readonly int WARN         =   0x00000002;


        // lock object
        private    System.String    m_critProtect;

        // session and service receiving the events
        private CtiOsSession         m_session;
        /// <summary>
        /// Both references are read by ReceiverThread without the lock.
        /// </summary>
        private Service              m_service;

        // client session event listener thread
        private    System.Threading.Thread          m_receiverThread;
        /// <summary>
        /// Set true only in StartReceiver and set false by each exit path of ReceiverThread, always
        /// under m_critProtect.
        /// </summary>
        private    bool					           m_receiverIsRunning;

        //log message support
        protected internal LogManager       m_log;
        protected internal System.String    m_className;

    }
}
