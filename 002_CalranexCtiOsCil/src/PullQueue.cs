using System.Collections;
using System.Threading;
using Calranex.CtiOs.Util;

namespace Calranex.CtiOs.Cil
{
	/// <summary>
	/// Thread-safe FIFO of ServiceMessage with one consumer blocking in GetNextItem. A null item is
	/// the final empty marker queued by Restrict, so callers cannot tell it from a null returned on
	/// abort or before Initialize.
	/// </summary>
	public class PullQueue
	{

		public const int PULLQHANDLE_NOTEMPTY        = 1;
		public const int PULLQHANDLE_ABORT           = 0;
		public const int PULLQERR_OK                 = 0;
		public const int PULLQERR_ALREADYINITIALIZED = 1;
		public const int PULLQERR_NOTINITIALIZED     = 2;
		public const int PULLQERR_RESTRICTED         = 3;
		public const int PULLQERR_RESOURCE           = 5;

		private ArrayList m_q;                        // internal Queue
		private string m_pullQueueCS;                 // critical section
		private string m_abortReadCS;                 // critical section
		private ManualResetEvent m_notEmptyEvent;     // new item available
		private bool m_isInitialized;                 // Initialize/Terminate
		private bool m_isRestricted;                  // no Posts when TRUE
		private bool m_isAborting;                    // no GetNexts when TRUE
		private bool m_getNextIsPending;              // GetNext is pending
		private ManualResetEvent m_eventAbortRead;    // wakeup GetNext
		private ManualResetEvent m_eventGetNextIsCompleted; // GetNext completed


		protected LogManager m_log; 
		private string m_className;
	
		public PullQueue()
		{
			m_className = Utility_Methods.GetSimpleClassName(this);

			m_log = LogManager.Instance();

			m_isInitialized = false;
			m_isRestricted = false;
			m_isAborting = false;
			m_getNextIsPending = false;


			// construct critical sections
			m_pullQueueCS = new string(("PullQueueCS"+this.GetHashCode()).ToCharArray());
			m_abortReadCS = new string(("AbortReadCS"+this.GetHashCode()).ToCharArray());

			// construct our queue
			m_q = new ArrayList();
		}

	    protected internal virtual void LOG(int traceLevel, string message) 
		{
			if(m_log == null) m_log = LogManager.Instance();

			if(m_log != null && m_log.IsTraceMaskEnabled(traceLevel))
				m_log.Trace(traceLevel, m_className + "(" + this.GetHashCode() + ")." + message);
		}

		public virtual int Initialize(){

			// Calling Initialize twice returns PULLQERR_ALREADYINITIALIZED and keeps the existing
			// events.
			lock (m_pullQueueCS) {
				if (m_isInitialized)
					return PULLQERR_ALREADYINITIALIZED;
				m_notEmptyEvent = new ManualResetEvent(false);
				m_eventAbortRead = new ManualResetEvent(false);
				m_eventGetNextIsCompleted = new ManualResetEvent(false);
				m_isInitialized = true;
				return PULLQERR_OK;
			}
		}
		public virtual int Post(ServiceMessage ptr){

			lock (m_pullQueueCS) {
				if (!m_isInitialized)
					return PULLQERR_NOTINITIALIZED;
				if (m_isRestricted)
					return PULLQERR_RESTRICTED;
				m_q.Add(ptr);
				// The event is manual-reset, so it stays set while items remain and is cleared
				// only by GetNextItem once the list is empty.
				m_notEmptyEvent.Set();
				return PULLQERR_OK;
			}
		}
		public virtual ServiceMessage GetNextItem(){
			bool abort = false;
			// obtain serialize to examine initialized/aborting flag and mark GetNext pending
			lock (m_pullQueueCS) {
				if (!m_isInitialized)
				{
					 m_getNextIsPending = false;
					 return null;
				}
				if (m_isAborting)
				{
					 m_getNextIsPending = false;
					 return null;
				}
				// A zero timeout polls the abort event without blocking.
				abort = m_eventAbortRead.WaitOne(0, false);
				if (abort)
				{
					 m_isAborting = true;
					 m_getNextIsPending = false;
					 return null;
				}
				// A completion left from an earlier read must not end the next WakeReader wait.
				m_eventGetNextIsCompleted.Reset();
				m_getNextIsPending = true;
			}

			// no serialization while waiting

			m_notEmptyEvent.WaitOne(Timeout.Infinite, false);

			// signal that wait completed

			m_eventGetNextIsCompleted.Set();

			// serialize to verify abort & read q
			lock (m_pullQueueCS) {
				m_getNextIsPending = false;
				// wakened by abort? The event is read again, as WakeReader sets it during the wait.
				if (m_eventAbortRead.WaitOne(0, false))
				{
					// signal we're done
					m_eventAbortRead.Reset();
					return null;
				}
				// serialized now
				ServiceMessage got = null;
				if (m_q.Count > 0)
				{
					got = (ServiceMessage)m_q[0] ;
					m_q.RemoveAt(0);
				}
				// Reset only when empty, so the next GetNextItem waits only if there is nothing
				// left to read.
				if (m_q.Count == 0)
				   m_notEmptyEvent.Reset();
			    return got;
			}
		}
		public virtual int Restrict(){

			lock (m_pullQueueCS) {
				if (!m_isInitialized)
					return PULLQERR_NOTINITIALIZED;
				// Monitor locks are reentrant, so Post runs under this same lock. The marker is
				// queued before the restriction is set, otherwise Post would refuse it.
				int qErr = Post(null);
				m_isRestricted = true;
				return qErr;
			}
		}
		public virtual int Unrestrict(){

			lock (m_pullQueueCS) {
				if (!m_isInitialized)
					return PULLQERR_NOTINITIALIZED;
				m_isRestricted = false;
				return PULLQERR_OK;
			}
		}
		public virtual int WakeReader(){

			// serialize to mark aborting and wake a pending GetNext
			lock (m_pullQueueCS) {
				m_isAborting = true;
				// The wait below holds the lock. The reader sets the completion event before it
				// takes the lock again, so the two threads do not block each other.
				if (m_getNextIsPending)
				{
					// signal we're waking up
					m_eventAbortRead.Set();
					// wake up reader
					m_notEmptyEvent.Set();
				    // wait until reader done
					m_eventGetNextIsCompleted.WaitOne(Timeout.Infinite, false);
					// signal we're done
					m_eventGetNextIsCompleted.Reset();
				}
				return PULLQERR_OK;
			}
		}
	}
}
