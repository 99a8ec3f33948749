/*
 * Models one skill group as a property bag. The constructor seeds defaults and overlays the
 * creation arguments. Two request methods send statistics enable and disable requests through the
 * owning session. OnEvent stores statistics and skill-info events in the properties, then re-fires
 * them on the session. SetSkillGroupProperties is the shared path for the constructor and both
 * event handlers. MakeRequest is the shared path for both requests and stamps this object's unique
 * ID into the outgoing arguments. Results travel as CilError codes through ReportError, where
 * CIL_OK is 1 and failures are 0 or negative.
 */
namespace Calranex.CtiOs.Cil
{
    using System;
    using Calranex.CtiOs.Util;
    using Keywords = Calranex.CtiOs.Util.Keywords;

    public class SkillGroup : CtiOsObject
    {
        /// <summary>
        /// Stays null for objects built with the parameterless constructor. For such objects,
        /// requests return E_CTIOS_INVALID_SESSION, and events are reported with that code instead
        /// of being re-fired.
        /// </summary>
        private CtiOsSession m_Session = null;

        public SkillGroup()
        {
            LOG(TraceLevel.METHOD_LOW, "SkillGroup()");
            // Both constructors tag the object type as 4 (eSkillGroupClassId).
            base.SetValue(Keywords.Enum_CtiOs.ePropertyObjectType, (int)ClassID.eSkillGroupClassId);
        }

        public SkillGroup(CtiOsSession rSession, Arguments rArgs)
        {
            LOG(TraceLevel.METHOD_AVG, "SkillGroup( Session, Args )");
            if (ISENABLED(TraceLevel.AVG))
            {
                LOG(TraceLevel.AVG, "SkillGroup, " + rArgs);
            }
            this.m_Session = rSession;
            base.SetValue(Keywords.Enum_CtiOs.ePropertyObjectType, (int)ClassID.eSkillGroupClassId);
            // Defaults are written first so that a skill group whose arguments omit these keys
            // still has them: -1 for the numeric IDs and empty strings for the text ones. Matching
            // keys in rArgs are applied afterwards.
            base.SetValue(Keywords.Enum_CtiOs.ePropertySkillGroupNumber, -1);
            base.SetValue(Keywords.Enum_CtiOs.ePropertySkillTargetID, "");
            base.SetValue(Keywords.Enum_CtiOs.ePropertyCallVariableVector, "");
            base.SetValue(Keywords.Enum_CtiOs.ePropertyDBID, -1);
            // A failure while applying rArgs is only reported. The object is still constructed,
            // holding whatever keys were applied before the failing one.
            base.ReportError(this.SetSkillGroupProperties(rArgs));
        }

        /// <summary>
        /// Drops references to the session and to the base class's fields when the object is
        /// finalized.
        /// </summary>
        ~SkillGroup()
        {
            LOGBYID(TraceLevel.FINALIZE, "Finalize()");
            base.m_arProperties = null;
            this.m_Session = null;
            base.m_csCtiOsObject = null;
            base.m_sClass = null;
            base.m_log = null;
        }

        /// <summary>
        /// Same signature as WaitObject.CreateCilObject; it simply builds a SkillGroup bound to the
        /// given session.
        /// </summary>
        public static CtiOsObject CreateCilObject(CtiOsSession rSession, Arguments rArgs)
        {
            return new SkillGroup(rSession, rArgs);
        }

        /// <summary>
        /// Checks run in this order: missing arguments, then missing session, then missing unique
        /// ID. Each returns its own CilError code before anything is sent. The caller's Arguments
        /// object is changed in place, because the unique ID is set on it.
        /// </summary>
        protected internal virtual int MakeRequest(int iRequest, Arguments rArgs)
        {
            if (rArgs == null)
            {
                LOGBYID(TraceLevel.WARN, "MakeRequest, Argument rArgs is null");
                return (int)CilError.E_CTIOS_MISSING_ARGUMENT;
            }
            base.TraceObjectEventArgs((EventID) iRequest, rArgs, "MakeRequest", TraceLevel.METHOD_HI, TraceLevel.HI);
            if (this.m_Session == null)
            {
                LOGBYID(TraceLevel.WARN, "MakeRequest, Session reference is null");
                return (int)CilError.E_CTIOS_INVALID_SESSION;
            }
            if (!base.GetValueString(Keywords.Enum_CtiOs.ePropertyUniqueObjectID, out string sDesktopUid))
            {
                LOGBYID(TraceLevel.WARN, "MakeRequest, Cannot get Unique ID");
                return (int)CilError.E_CTIOS_INVALID_PROPERTY;
            }
            rArgs.SetValue(Keywords.Enum_CtiOs.ePropertyUniqueObjectID, sDesktopUid);
            if (ISENABLED(TraceLevel.HI))
            {
                LOGBYID(TraceLevel.HI, "MakeRequest, " + rArgs);
            }
            // The session's result is cast to int so that callers can pass it on to ReportError.
            return (int) this.m_Session.MakeRequest(iRequest, rArgs);
        }

        /// <summary>
        /// The enable and disable methods differ only in the event ID they send. The code from
        /// MakeRequest goes through ReportError, and ReportError's return is handed back as a
        /// CilError.
        /// </summary>
        public virtual CilError EnableSkillGroupStatistics(Arguments rArgs)
        {
            if (rArgs == null)
            {
                LOGBYID(TraceLevel.WARN, "EnableSkillGroupStatistics, Argument rArgs is null");
                return CilError.E_CTIOS_MISSING_ARGUMENT;
            }
            base.TraceObjectEventArgs(EventID.eEnableSkillGroupStatisticsRequest, rArgs, "EnableSkillGroupStatistics", TraceLevel.EVT_AVG, TraceLevel.EVT_AVG_PARM);
            int err = this.MakeRequest((int)EventID.eEnableSkillGroupStatisticsRequest, rArgs);
            return (CilError) base.ReportError(err);
        }

        public virtual CilError DisableSkillGroupStatistics(Arguments rArgs)
        {
            if (rArgs == null)
            {
                LOGBYID(TraceLevel.WARN, "DisableSkillGroupStatistics, Argument rArgs is null");
                return CilError.E_CTIOS_MISSING_ARGUMENT;
            }
            base.TraceObjectEventArgs(EventID.eDisableSkillGroupStatisticsRequest, rArgs, "DisableSkillGroupStatistics", TraceLevel.EVT_AVG, TraceLevel.EVT_AVG_PARM);
            int err = this.MakeRequest((int)EventID.eDisableSkillGroupStatisticsRequest, rArgs);
            return (CilError) base.ReportError(err);
        }

        protected internal override void OnEvent(object sender, EventPublisher.EventPublisherEventArgs eventArgs)
        {
            // Unlike SessionManager, a null event is only logged here, with no error report.
            if (eventArgs == null)
            {
                LOGBYID(TraceLevel.WARN, "OnEvent, Argument rArgs is null");
                return;
            }
            base.TraceObjectEventArgs((EventID) eventArgs.iEventID, eventArgs.rArgs, "OnEvent", TraceLevel.METHOD_AVG, TraceLevel.AVG);
            int Result = (int)CilError.CIL_OK;
            // A missing payload is replaced by an empty Arguments so the handlers below still run.
            // With no keys, SetSkillGroupProperties applies nothing and returns CIL_OK, so the
            // event is still re-fired.
            if (eventArgs.rArgs == null)
            {
                eventArgs.rArgs = new Arguments();
                if (eventArgs.rArgs == null)
                {
                    LOGBYID(TraceLevel.HI, "OnEvent, Failed to create Arguments object");
                    base.ReportError((int)CilError.E_CTIOS_ARGUMENT_ALLOCATION_FAILED);
                    return;
                }
            }
            switch (((EventID) eventArgs.iEventID))
            {
                case EventID.eOnNewSkillGroupStatisticsEvent:
                    this.OnNewSkillGroupStatisticsEvent(eventArgs.rArgs);
                    break;

                case EventID.eSkillInfoEvent:
                    this.OnSkillInfoEvent(eventArgs.rArgs);
                    break;

                default:
                    // Any other event ID is reported as E_CTIOS_INVALID_EVENTID. A handled event
                    // leaves Result at CIL_OK, so it reaches ReportError twice: once inside the
                    // handler with the handler's own code, and once here with CIL_OK.
                    Result = (int)CilError.E_CTIOS_INVALID_EVENTID;
                    break;
            }
            base.ReportError(Result);
        }

        protected internal virtual void OnNewSkillGroupStatisticsEvent(Arguments rArgs)
        {
            if (rArgs == null)
            {
                LOGBYID(TraceLevel.WARN, "OnNewSkillGroupStatisticsEvent, Argument rArgs is null");
                return;
            }
            base.TraceObjectEventArgs(EventID.eOnNewSkillGroupStatisticsEvent, rArgs, "OnNewSkillGroupStatisticsEvent", TraceLevel.EVT_LOW, TraceLevel.EVT_LOW_PARM);
            // The event's keys are stored on this object before the event is re-fired, so
            // listeners reading the skill group see the new values. If storing fails, no event is
            // fired and the failure code is reported.
            int err = this.SetSkillGroupProperties(rArgs);
            if (err == (int)CilError.CIL_OK)
            {
                if (this.m_Session != null)
                {
                    this.m_Session.FireEvent(EventType.eSkillGroupEvent, EventID.eOnNewSkillGroupStatisticsEvent, rArgs);
                }
                else
                {
                    err = (int)CilError.E_CTIOS_INVALID_SESSION;
                }
            }
            base.ReportError(err);
        }

        protected internal virtual void OnSkillInfoEvent(Arguments rArgs)
        {
            if (rArgs == null)
            {
                LOGBYID(TraceLevel.WARN, "OnSkillInfoEvent, Argument rArgs is null");
                return;
            }
            base.TraceObjectEventArgs(EventID.eSkillInfoEvent, rArgs, "OnSkillInfoEvent", TraceLevel.EVT_LOW, TraceLevel.EVT_LOW_PARM);
            // Same path as OnNewSkillGroupStatisticsEvent, re-fired under eSkillInfoEvent instead.
            int err = this.SetSkillGroupProperties(rArgs);
            if (err == (int)CilError.CIL_OK)
            {
                if (this.m_Session != null)
                {
                    this.m_Session.FireEvent(EventType.eSkillGroupEvent, EventID.eSkillInfoEvent, rArgs);
                }
                else
                {
                    err = (int)CilError.E_CTIOS_INVALID_SESSION;
                }
            }
            base.ReportError(err);
        }

        protected internal virtual int SetSkillGroupProperties(Arguments rArgs)
        {
            LOG(TraceLevel.METHOD_AVG, "SetSkillGroupProperties");
            if (rArgs == null)
            {
                LOGBYID(TraceLevel.WARN, "SetSkillGroupProperties, Argument rArgs is null");
                return (int)CilError.E_CTIOS_MISSING_ARGUMENT;
            }
            // The unique ID is taken from rArgs only when the object has none yet. A missing ID in
            // both places is logged but does not fail the call.
            if (!base.GetUniqueObjectID(out string sUid))
            {
                if (rArgs.GetValueString(Keywords.Enum_CtiOs.ePropertyUniqueObjectID, out sUid))
                {
                    base.SetUniqueObjectID(sUid);
                }
                else
                {
                    LOGBYID(TraceLevel.WARN, "SetSkillGroupProperties, Unique Object ID is null");
                }
            }
            if (ISENABLED(TraceLevel.AVG))
            {
                LOG(TraceLevel.AVG, "SetSkillGroupProperties," + rArgs);
            }
            // Elements are indexed from 1 to NumElements inclusive. Each key is tried with
            // InitProperty, then with SetValue; only when both refuse does the loop stop with
            // E_CTIOS_INVALID_PROPERTY. Example: with three keys where the second is refused, the
            // first stays applied and the third is never tried.
            for (int i = 1; i <= rArgs.NumElements(); i++)
            {
                rArgs.GetElementKey(i, out string sKey);
                rArgs.GetValue(sKey, out Arg rArg);
                if (!base.InitProperty(sKey, rArg) && !base.SetValue(sKey, rArg))
                {
                    return (int)CilError.E_CTIOS_INVALID_PROPERTY;
                }
            }
            return (int)CilError.CIL_OK;
        }
    }
}
