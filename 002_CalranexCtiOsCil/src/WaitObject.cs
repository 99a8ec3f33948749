/*
 * Lets one thread block until another reports one of a chosen set of event IDs. The mask is an
 * Arguments object keyed by each ID's decimal string. SetMask fills the mask and clears the
 * trigger. SignalEvent records a matching ID and wakes waiters with Monitor.PulseAll, and
 * WaitOnMultipleEvents waits on the same monitor for up to the given time. All of these share the
 * per-instance m_csWaitObject string as their lock and monitor. A recorded trigger stays set until
 * SetMask runs again, so later waits return EVENT_SIGNALED at once.
 */
namespace Calranex.CtiOs.Cil
{
    using System;
    using System.Text;
    using System.Threading;
    using Calranex.CtiOs.Util;
    using Keywords = Calranex.CtiOs.Util.Keywords;

    public class WaitObject : CtiOsObject
    {
        /// <summary>
        /// Result codes of SignalEvent and WaitOnMultipleEvents: only EVENT_SIGNALED is zero, and
        /// the other outcomes are negative.
        /// </summary>
        public const int EVENT_WAIT_FAILED = -3;
        public const int EVENT_WAIT_TIMEDOUT = -2;
        public const int EVENT_NOT_IN_MASK = -1;
        public const int EVENT_SIGNALED = 0;
        protected internal Arguments m_argsEventMask;
        protected internal string m_sWaitObject;
        /// <summary>
        /// Zero means nothing has been signaled since the mask was last set; any other value is the
        /// event ID that woke the waiters.
        /// </summary>
        protected internal int m_iTriggerEvent;
        /// <summary>
        /// Built from the hash code so each instance has its own string to lock and pulse on.
        /// </summary>
        private string m_csWaitObject;

        public WaitObject()
        {
            // Any exception while building the default instance is logged and swallowed, and the
            // object keeps whatever state was set before it. The constructor that takes a mask
            // lets exceptions propagate.
            try
            {
                this.m_csWaitObject = "csWaitObject_" + GetHashCode();
                this.m_argsEventMask = new Arguments();
                SetValue(Keywords.Enum_CtiOs.ePropertyEventMask, this.m_argsEventMask);
                this.InitializeState();
            }
            catch (Exception e)
            {
                LOG(TraceLevel.WARN, "WaitObject(), Caught exception: " + Utility_Methods.GetExceptionDetails(e));
                return;
            }
        }

        public WaitObject(Arguments rParam)
        {
            this.m_csWaitObject = "csWaitObject_" + GetHashCode();
            this.m_argsEventMask = new Arguments();
            SetValue(Keywords.Enum_CtiOs.ePropertyEventMask, this.m_argsEventMask);
            this.InitializeState();
            // The mask is applied after InitializeState, which clears the mask.
            this.SetMask(rParam);
        }

        public static CtiOsObject CreateCilObject(CtiOsSession rSession, Arguments rArgs)
        {
            return new WaitObject(rArgs);
        }

        protected internal virtual bool InitializeMask(Arguments rParam)
        {
            lock (this.m_csWaitObject)
            {
                if (this.m_argsEventMask == null)
                {
                    return false;
                }
                this.m_iTriggerEvent = 0;
                this.m_argsEventMask.Clear();
                // Each element is read as an int and stored under its decimal string; for example,
                // ID 42 becomes key "42" with value 42. Reading stops at the first element that is
                // not an int, keeping the IDs before it, and the method still returns true. False
                // comes only from a null mask.
                for (int i = 1; i <= rParam.NumElements(); i++)
                {
                    if (!rParam.GetElementInt(i, out int iEventID))
                    {
                        return true;
                    }
                    this.m_argsEventMask.SetValue(iEventID.ToString(), iEventID);
                }
            }
            return true;
        }

        private void InitializeState()
        {
            lock (this.m_csWaitObject)
            {
                if (this.m_argsEventMask == null)
                {
                    return;
                }
                if (this.m_argsEventMask.NumElements() > 0)
                {
                    this.m_argsEventMask.Clear();
                }
                this.m_sWaitObject = null;
                this.m_iTriggerEvent = 0;
                // The unique object ID is "waitobject." followed by the hash code, and it is read
                // back into m_sWaitObject.
                base.SetUniqueObjectID("waitobject." + base.GetHashCode());
                base.GetUniqueObjectID(out this.m_sWaitObject);
                base.InitProperty(Keywords.Enum_CtiOs.ePropertyEventMask, this.m_argsEventMask);
            }
        }

        public virtual bool InMask(int iEventID)
        {
            lock (this.m_csWaitObject)
            {
                if (this.m_argsEventMask != null)
                {
                    return this.m_argsEventMask.IsValid(iEventID.ToString());
                }
            }
            return false;
        }

        public virtual Arguments GetMask()
        {
            lock (this.m_csWaitObject)
            {
                if (this.m_argsEventMask == null)
                {
                    throw new CtiOsException("GetMask, Mask is null", 0, 0);
                }
                return this.m_argsEventMask;
            }
        }

        public virtual bool SetMask(Arguments rArgs)
        {
            return this.InitializeMask(rArgs);
        }

        public virtual int SignalEvent(int iEventID)
        {
            // IDs outside the mask leave the trigger untouched and return EVENT_NOT_IN_MASK, so a
            // waiter is woken only by an ID it asked for.
            if (this.InMask(iEventID))
            {
                lock (this.m_csWaitObject)
                {
                    this.m_iTriggerEvent = iEventID;
                    Monitor.PulseAll(this.m_csWaitObject);
                }
                LOG(TraceLevel.LOW, "SignalEvent, Signaled on Event: " + ((EventID) iEventID));
                return EVENT_SIGNALED;
            }
            return EVENT_NOT_IN_MASK;
        }

        public virtual EventID GetTriggerEvent()
        {
            lock (this.m_csWaitObject)
            {
                return (EventID) this.m_iTriggerEvent;
            }
        }

        public virtual int WaitOnMultipleEvents(long lMilliseconds)
        {
            // Negative and zero timeouts both mean waiting without limit: -5 becomes 0, and 0
            // selects Timeout.InfiniteTimeSpan.
            lMilliseconds = (lMilliseconds >= 0L) ? lMilliseconds : 0L;
            if (lMilliseconds == 0L)
            {
                LOGBYID(TraceLevel.LOW, "WaitOnMultipleEvents, Waiting INFINITELY on Events[" + this.DumpEventMask() + "]...");
            }
            else
            {
                base.LOGBYID(TraceLevel.TIMED_WAIT, "WaitOnMultipleEvents, Waiting " + lMilliseconds + "ms on Events[" + this.DumpEventMask() + "]...");
            }
            lock (this.m_csWaitObject)
            {
                try
                {
                    // A trigger already recorded skips the wait entirely. Otherwise a single
                    // Monitor.Wait is made; if the trigger is still zero when it returns, the
                    // timeout has elapsed and EVENT_WAIT_TIMEDOUT is returned. Because the check
                    // and the wait share the lock with SignalEvent, a signal cannot land between
                    // them unseen.
                    if (this.m_iTriggerEvent == 0)
                    {
                        Monitor.Wait(this.m_csWaitObject, (lMilliseconds == 0L) ? Timeout.InfiniteTimeSpan : TimeSpan.FromMilliseconds((double) lMilliseconds));
                        if (this.m_iTriggerEvent == 0)
                        {
                            LOGBYID(TraceLevel.LOW, "WaitOnMultipleEvents, Timed out.");
                            return EVENT_WAIT_TIMEDOUT;
                        }
                    }
                    LOGBYID(TraceLevel.LOW, "WaitOnMultipleEvents, Waking on Event[" + ((EventID) this.m_iTriggerEvent) + "]");
                }
                catch (Exception e)
                {
                    LOGBYID(TraceLevel.CRIT, "WaitOnMultipleEvents, Caught exception: " + Utility_Methods.GetExceptionDetails(e));
                    return EVENT_WAIT_FAILED;
                }
            }
            return EVENT_SIGNALED;
        }

        public virtual string DumpEventMask()
        {
            // Lists the mask's IDs as EventID names joined by " | ", for example "EventMask =
            // eOnConnection | eOnHeartbeat", for the wait log lines above.
            StringBuilder sb = new StringBuilder(0x100);
            sb.Append("EventMask = ");
            if (this.m_argsEventMask != null)
            {
                for (int i = 1; i <= this.m_argsEventMask.NumElements(); i++)
                {
                    if (i > 1)
                    {
                        sb.Append(" | ");
                    }
                    if (!this.m_argsEventMask.GetElementInt(i, out int iEventID))
                    {
                        continue;
                    }
                    sb.Append((EventID) iEventID);
                }
                return sb.ToString();
            }
            sb.Append("EventMask = No Events Set");
            return sb.ToString();
        }
    }
}
