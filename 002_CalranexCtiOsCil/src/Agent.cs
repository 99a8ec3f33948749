namespace Calranex.CtiOs.Cil
{
    using System;
    using System.Reflection;
    using Calranex.CtiOs.Util;
    using Keywords = Calranex.CtiOs.Util.Keywords;

    /// <summary>
    /// Derives from CtiOsObject, whose property store (SetValue, the GetValue family, IsValid and
    /// m_arProperties) holds every agent attribute that this class reads and writes.
    /// </summary>
    public class Agent : CtiOsObject
    {
        /// <summary>Login status that the server reports under CTIOS_ISSTATUS.</summary>
        public enum IsStatus { eLogin = 0 }

        /// <summary>
        /// Number of 100-nanosecond ticks between DateTime.MinValue and the Unix epoch, so
        /// subtracting it from a DateTime.Ticks value gives the time elapsed since 1970. Because
        /// the static constructor starts from DateTime.Now, that count is measured in local time.
        /// </summary>
        private const long JANUARY_1_1970_TICKS = 621355968000000000L;
        /// <summary>
        /// A DateTime tick is 100 nanoseconds, so 10,000 ticks make one millisecond.
        /// </summary>
        private const long TICKS_PER_MILLIS = 10000L;

        // enablement mask sent when only the login button may be enabled
        private const int LOGIN_BUTTON_ENABLEMENT_MASK = 20971520;
        /// <summary>
        /// Reason code that OnPostLogoutEvent treats as a forced logout. Only this code, combined
        /// with auto-login being enabled, triggers the automatic re-login there.
        /// </summary>
        private const int FORCED_LOGOUT_REASON_CODE = 50002;
        /// <summary>
        /// Reason code that, together with the eNotReady state, makes OnAgentStateEvent fire the
        /// extra forced-not-ready failure event.
        /// </summary>
        private const int FORCED_NOT_READY_REASON_CODE = 50010;
        /// <summary>
        /// Reason code that SetAgentProperties pairs with a logged-out or unknown skill group state
        /// to mark a skill group for removal from the numbered list.
        /// </summary>
        private const int OFFHOOK_REASON_CODE = 50020;

        /// <summary>
        /// Per-instance lock object. InitProp assigns it a string built from the object's hash
        /// code, and most reads and writes of the monitoring, logout-pending, auto-login and
        /// recovery flags lock on it. It is null until InitProp has run.
        /// </summary>
        private string m_csAgent = null;
        /// <summary>
        /// Session through which requests are sent and events are fired. It is null until the
        /// constructor or SetSession binds one, and InitProp clears it.
        /// </summary>
        private CtiOsSession m_session = null;
        /// <summary>
        /// Call recorded by StartMonitoringCall. SuperviseCall reads its unique ID for the trace
        /// line when the request carries no call reference.
        /// </summary>
        protected internal Call m_currentMonitoredCall = null;
        /// <summary>
        /// Agent recorded by StartMonitoringAgent. StopMonitoringAgent and Logout clear it.
        /// </summary>
        protected internal Agent m_currentMonitoredAgent = null;
        /// <summary>
        /// Set by every Logout call, including one rejected because the agent is already logged
        /// out. A logout state event clears it, and so does OnControlFailureConf when it reports a
        /// failed set-state request as eLogoutFailedEvent.
        /// </summary>
        protected internal bool m_logoutPending = false;
        /// <summary>
        /// True from the moment Login sends its set-state request until a logged-in state event or
        /// a control failure arrives. It is read and written only through GetLoginPending and
        /// SetLoginPending, which lock on this object.
        /// </summary>
        protected internal bool m_bLoginPending = false;
        /// <summary>
        /// Accessed under m_csAgent through SetWaitingToAutoLogin and IsWaitingToAutoLogin. When it
        /// is true, OnSetAgentModeEvent starts a login as soon as the failover bitmask reports
        /// every component online.
        /// </summary>
        protected internal bool m_waitingToAutoLogin = false;
        /// <summary>
        /// While false, OnQueryAgentStateConf may reject a login for an agent that is already
        /// logged in elsewhere. The first confirmation that gets past the rejection check sets it
        /// true, and only InitProp or ResetLoginRejectionObsolete sets it back to false.
        /// </summary>
        protected internal bool m_loginRejectionObsolete = false;

        /// <summary>
        /// Set true by RequestAgentTeamList and exposed through GetRequestTeamsOnFailover, so that
        /// team requests can be repeated when recovering from a failover.
        /// </summary>
        protected internal bool m_requestTeamsOnFailover = false;
        /// <summary>
        /// Set true by StartMonitoringAllAgentTeams and false by StopMonitoringAllAgentTeams. It is
        /// read through GetMonitorTeamsOnFailover.
        /// </summary>
        protected internal bool m_monitorTeamsOnFailover = false;
        /// <summary>
        /// Remembers whether agent statistics were switched on, so that RecoverStatistics can
        /// enable them again after a failover. EnableAgentStatistics sets it only when the user
        /// profile does not disable statistics, and DisableAgentStatistics clears it.
        /// </summary>
        protected internal bool m_enableAgentStatsAfterFail = false;
        /// <summary>
        /// Skill-group counterpart of the agent statistics flag. It is set and cleared the same way
        /// by EnableSkillGroupStatistics and DisableSkillGroupStatistics, and read by
        /// RecoverStatistics.
        /// </summary>
        protected internal bool m_enableSkillStatsAfterFail = false;
        private Arguments m_enabledSkillStatsList = null; // skill groups to gain stats (for agent only)

        /// <summary>
        /// Counter shared by every Agent instance. Each InitProp call takes the current value for
        /// CTIOS_CILREFID and then increments it, so successive agents get consecutive numbers.
        /// </summary>
        protected internal static long m_localKey;
        /// <summary>
        /// Seeds the shared counter with the current time in whole seconds. For example,
        /// 638,000,000,000,000,000 ticks minus the epoch ticks leaves 16,644,032,000,000,000 ticks,
        /// which is 1,664,403,200,000 ms and becomes a seed of 1,664,403,200 seconds.
        /// </summary>
        static Agent()
        {
            // Integer division drops any remainder smaller than a millisecond.
            long unixTimeMillisNow = (System.DateTime.Now.Ticks - JANUARY_1_1970_TICKS) / TICKS_PER_MILLIS;
            // Dividing by 1000d and rounding gives the nearest whole second. The checked context
            // makes an out-of-range double-to-long conversion throw OverflowException instead of
            // producing a wrapped value.
            m_localKey = checked((long)Math.Round(unixTimeMillisNow / 1000d));
        }

        // Factory method used to create agent objects
        public static CtiOsObject CreateCilObject(CtiOsSession session, Arguments args)
        {
            // Returns the new agent typed as CtiOsObject so that the signature matches the one
            // GetFactory looks up by reflection.
            return new Agent(session, args);
        }

        /// <summary>
        /// Finds CreateCilObject by name and by its exact parameter types (CtiOsSession,
        /// Arguments). GetMethod returns null when no public method matches, and any exception
        /// during the lookup is also turned into null, so callers must check for null.
        /// </summary>
        protected internal static MethodInfo GetFactory()
        {
            try
            {
                Type[] types = new Type[] { typeof(CtiOsSession), typeof(Arguments) };
                return typeof(Agent).GetMethod("CreateCilObject", types);
            }
            catch (System.Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Allocates the skill-statistics list. Both constructors call it.
        /// </summary>
        private void InitBlock()
        {
            m_enabledSkillStatsList = new Arguments();
        }

        /// <summary>
        /// Default constructor
        /// Works exactly the same as  Agent(CtiOsSession,Arguments)
        /// except that it sets a default CtiOsSession
        /// To be used when the session does not exist yet. The session layer is 
        /// responsible for calling SetSession after the CtiOsSession has been 
        /// created. 
        /// </summary>
        public Agent()
        {
            // InitProp sets m_session to null, so an agent built this way has MakeRequest return
            // E_CTIOS_INVALID_SESSION for every request until SetSession binds a session.
            InitBlock();
            LOG(TraceLevel.METHOD_LOW, "Agent()");
            InitProp();
        }

        /// <summary>
        /// Constructor
        /// Binds the agent to the given session and applies the given properties.
        /// </summary>
        /// <param name="session"></param>
        /// <param name="argParams"></param>
        public Agent(CtiOsSession session, Arguments argParams)
        {
            LOG(TraceLevel.METHOD_LOW, "Agent()");
            InitBlock();
            if (ISENABLED(TraceLevel.AVG)) LOG(TraceLevel.AVG, "Agent, " + argParams);

            // When the session is null, the exception jumps straight to the catch below before
            // InitProp runs. The constructor still returns an object, but without the defaults
            // InitProp sets and with no session bound.
            try
            {
                // do not accept null sessions
                if (session == null)
                    throw new CtiOsException("Agent, session object is null", -1, 0);

                // reset default attributes
                InitProp();

                // save the session
                m_session = session;

                // update to new values passed by the caller
                ReportError(SetAgentProperties(argParams));
            }
            catch (Exception e)
            {
                // If SetAgentProperties throws instead, InitProp and the session binding have
                // already happened, so the agent keeps its defaults and its session. Either way
                // the exception is logged and not rethrown.
                LOG(TraceLevel.WARN, "Agent, Caught exception: \"" + e.Message + "\"");
            }
        }

        /// <summary>
        /// Arbitrary initialization
        /// Do not assume the session reference is valid
        /// </summary>
        private void InitProp()
        {
            // Resets every field and default property, and is called by both constructors.
            // m_session is nulled first, so nothing below may rely on it.
            LOG(TraceLevel.METHOD_AVG, "InitProp()");
            // disassociate with the old session
            m_session = null;

            m_currentMonitoredCall = null;
            m_currentMonitoredAgent = null;
            m_logoutPending = false;
            // Goes through SetLoginPending so the write takes the same lock as the readers.
            SetLoginPending(false);
            m_loginRejectionObsolete = false;

            // resource name for agent synchronization
            m_csAgent = "csAgent_" + GetHashCode();
            // SetWaitingToAutoLogin locks on m_csAgent, so it must run after m_csAgent has been
            // assigned just before it; called any earlier, the lock would be taken on a null
            // reference.
            SetWaitingToAutoLogin(false);

            // below are the attributes that need to appear in CtiOsAgent
            try
            {
                // Builds the client reference ID from the shared counter with a post-increment.
                // With a seed of 1664403200, the first agent gets "agent.1664403200" and the next
                // one gets "agent.1664403201".
                string uniqueId = "agent." + m_localKey++;
                this.SetValue(Keywords.Enum_CtiOs.CTIOS_CILREFID, uniqueId);
                // MakeRequest reads this back and copies it into every outgoing request.
                this.SetValue(Keywords.Enum_CtiOs.CTIOS_CLASSIDENTIFIER, (int)ClassID.eAgentClassId);
                // Starts at 0. IsSupervisor and the failover branches that trigger a team download
                // read this key.
                this.SetValue(Keywords.Enum_CtiOs.CTIOS_ISSUPERVISOR, 0);
                // While the agent ID is still empty, Login fails with E_CTIOS_INVALID_SESSION; a
                // properties update has to supply a real ID first.
                this.SetValue(Keywords.Enum_CtiOs.CTIOS_AGENTID, "");
                this.SetValue(Keywords.Enum_CtiOs.CTIOS_AGENT, "");
                // Peripheral ID 0 is likewise rejected by Login. OnSetAgentModeEvent also looks up
                // this value in the peripheral status table.
                this.SetValue(Keywords.Enum_CtiOs.CTIOS_PERIPHERALID, 0);
                this.SetValue(Keywords.Enum_CtiOs.CTIOS_AGENTPASSWORD, "");
                this.SetValue(Keywords.Enum_CtiOs.CTIOS_AGENTINSTRUMENT, "");
                this.SetValue(Keywords.Enum_CtiOs.CTIOS_RASDEVICEID, "");
                this.SetValue(Keywords.Enum_CtiOs.CTIOS_CALLROUTINGMODE, 0);      // Normal mode
                // Starting at eUnknown lets SetAgentProperties treat the first state that is
                // neither eLogout nor eUnknown as a fresh login, which clears the skill group
                // list.
                this.SetValue(Keywords.Enum_CtiOs.CTIOS_AGENTSTATE, (int)AgentState.eUnknown);
                this.SetValue(Keywords.Enum_CtiOs.CTIOS_CLIENTCORRELATIONID, new Arguments());
                // Clears the last-error value inherited from the base object.
                this.SetLastError(0);
                // IsAutoLoginEnabled reads this key. OnPostLogoutEvent logs in again automatically
                // only when it reads as true.
                this.SetValue(Keywords.Enum_CtiOs.CTIOS_AUTOLOGIN, 0);            // false
                // Holds the last logged-in state recorded by SaveAgentState. AdjustAgentState
                // compares it with the state found after a failover.
                this.SetValue(Keywords.Enum_CtiOs.CTIOS_LASTAGENTSTATE, (int)AgentState.eUnknown);
                // Empty container that Login fills with its merged arguments. A later Login made
                // during failure recovery reads them back from this key.
                this.SetValue(Keywords.Enum_CtiOs.CTIOS_SAVEDLOGININFO, new Arguments());
                // Failure-recovery flag read by IsWaitingFailureRecovery. The two auto-login paths
                // set it, and AdjustAgentState clears it.
                this.SetValue(Keywords.Enum_CtiOs.CTIOS_LOGGINGIN, 0);            // false
                this.SetValue(Keywords.Enum_CtiOs.CTIOS_EMERGENCYMODE, 0);        // false
            }
            catch (System.Exception e)
            {
                // A failure while setting the defaults is logged and does not escape InitProp, so
                // the constructor goes on.
                LOG(TraceLevel.CRIT, "InitProp, Caught exception: " + e.Message);
            }
        }

        /// <summary>
        ///  Returns string version of an event
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        private string EvtID(int id)
        {
            // Casts the raw request number to EventID only to get its name for trace messages.
            return CtiOs_EnumStrings.EventIDToString((EventID)id);
        }

        /// <summary>
        /// GetLoginPending
        /// </summary>
        /// <returns></returns>
        private bool GetLoginPending()
        {
            // Uses the object itself as the lock rather than m_csAgent. InitProp calls
            // SetLoginPending before m_csAgent is assigned, so this pair of accessors must not
            // depend on that field.
            lock (this)
            {
                return m_bLoginPending;
            }
        }

        /// <summary>
        /// SetLoginPending
        /// </summary>
        /// <param name="bLoginPending"></param>
        private void SetLoginPending(bool bLoginPending)
        {
            lock (this)
            {
                m_bLoginPending = bLoginPending;
            }
        }

        /// <summary>
        /// MakeRequest
        /// Helper method when making request to session
        /// </summary>
        /// <param name="requestID">string id</param>
        /// <param name="args">Arguments</param>
        /// <returns>CilError</returns>
        private CilError MakeRequest(int requestID, Arguments args)
        {
            // Every outbound request passes through here: it checks the session, copies the
            // agent's unique object ID and class identifier into the arguments, and passes the
            // request number and arguments to the session.
            string evtConst;

            evtConst = "MakeRequest(" + EvtID(requestID) + ")";
            LOGBYID(TraceLevel.METHOD_HI, evtConst);

            // check session and args
            if (m_session == null)
            {
                // Without a session nothing is sent, and the caller gets E_CTIOS_INVALID_SESSION.
                LOGBYID(TraceLevel.CRIT, evtConst + ", session object is null");
                return CilError.E_CTIOS_INVALID_SESSION;
            }
            if (args == null)
            {
                // A null argument set is replaced so that the two identity fields can still be
                // added; the request then carries only those fields.
                LOGBYID(TraceLevel.CRIT, evtConst + ", session Argument \"args\" is null, creating empty one");
                args = new Arguments();
            }

            string uidString;
            bool bOK;
            int nClassID;

            // InitProp does not store CTIOS_UNIQUEOBJECTID; the value arrives through
            // SetAgentProperties. Until it does, this lookup decides whether any request can be
            // sent.
            bOK = GetValueString(Keywords.Enum_CtiOs.CTIOS_UNIQUEOBJECTID, out uidString);
            if (!bOK)
            {
                LOGBYID(TraceLevel.WARN, evtConst + ", Failed to get UniqueID");
                return CilError.E_CTIOS_PROP_ATTRIBUTES_ACCESS_FAILED;
            }
            // InitProp stores eAgentClassId here unless a later properties update has replaced it.
            bOK = GetValueInt(Keywords.Enum_CtiOs.CTIOS_CLASSIDENTIFIER, out nClassID);
            if (!bOK)
            {
                LOGBYID(TraceLevel.WARN, evtConst + ", Failed to get Class Identifier");
                return CilError.E_CTIOS_PROP_ATTRIBUTES_ACCESS_FAILED;
            }

            // Specifically for agent, this is used for the agent control message
            args.SetValue(Keywords.Enum_CtiOs.CTIOS_UNIQUEOBJECTID, uidString);
            // These two writes overwrite any values the caller supplied under the same keys, so
            // the request identifies this agent whatever the caller passed.
            args.SetValue(Keywords.Enum_CtiOs.CTIOS_CLASSIDENTIFIER, nClassID);

            if (ISENABLED(TraceLevel.HI)) LOGBYID(TraceLevel.HI, "MakeRequest, " + args);
            // The session's result code is returned unchanged; the public callers wrap it in
            // ReportError.
            return m_session.MakeRequest(requestID, args);
        }

        /// <summary>
        /// Helper functions to prevent multiple traces of the same FireEvent
        /// </summary>
        /// <param name="eventType"></param>
        /// <param name="eventID"></param>
        /// <param name="args"></param>
        private void FireEvent(EventType eventType, EventID eventID, Arguments args)
        {
            // The event is traced once here, so callers do not trace it again. With no session
            // bound, the event is logged as critical and dropped.
            TraceObjectEventArgs(eventID, args, "FireEvent", TraceLevel.METHOD_AVG, TraceLevel.AVG);

            if (m_session == null)
                LOGBYID(TraceLevel.CRIT, "FireEvent(" + eventID + "), session object is null");
            else
                m_session.FireEvent(eventType, eventID, args);
        }

        /// <summary>
        /// Login 
        /// Integrates the arguments with the cached agent attributes, saves them
        /// for recovery logins and sends the login request when the system is online.
        /// While a failure recovery is pending, the saved login arguments are used.
        /// </summary>
        /// <param name="args"></param>
        /// <returns></returns>
        public virtual CilError Login(Arguments args)
        {
            // Login works in three stages. First it chooses the arguments: the saved ones replayed
            // during failure recovery, or otherwise the caller's arguments checked against and
            // merged with the cached attributes. Then it registers the agent and stores the
            // arguments as properties with state eLogin. Finally it sends a set-state request only
            // if the failover bitmask says every component is online.
            LOGBYID(TraceLevel.EVT_HI, "Login()");
            try
            {
                bool ret;
                // CTIOS_LOGGINGIN is set by the two auto-login paths, in OnPostLogoutEvent and
                // OnSetAgentModeEvent, and cleared by AdjustAgentState.
                if (this.IsWaitingFailureRecovery())
                {
                    // If in middle of failover and app calls login
                    // use the original Arguments passed to the client library
                    // to login with instead of the one from the app

                    Arguments arrayArgs;
                    // The saved arguments are copied over the caller's ones key by key. A key
                    // present in both takes the saved value, and keys found only in args are kept.
                    // Both auto-login paths pass a non-null Arguments.
                    ret = GetValueArray(Keywords.Enum_CtiOs.CTIOS_SAVEDLOGININFO, out arrayArgs);
                    if (ret == true)
                    {
                        // copy argument in arrayArgs into parameter "args" for processing in login method
                        for (int i = 1; i <= arrayArgs.NumElements(); i++)
                        {
                            // Element indices run from 1 to NumElements inclusive, which is the
                            // convention every Arguments loop in this class follows.
                            string elemKey;
                            arrayArgs.GetElementKey(i, out elemKey);

                            Arg value;
                            arrayArgs.GetValue(elemKey, out value);

                            args.SetValue(elemKey, value);
                        }
                    }
                    else
                        LOGBYID(TraceLevel.CRIT, "Login()-Unexpected error-No value for CTIOS_SAVEDLOGININFO when waiting for recovery");
                }
                else
                {
                    // The checks that follow apply only outside failure recovery. Each unmet
                    // prerequisite returns through ReportError before anything is registered,
                    // saved or sent.
                    if (m_session == null) return ReportError(CilError.E_CTIOS_INVALID_SESSION);

                    string objAgentID;
                    GetValueString(Keywords.Enum_CtiOs.CTIOS_AGENTID, out objAgentID);
                    // An agent ID that is still the empty default from InitProp is reported as
                    // E_CTIOS_INVALID_SESSION, not as a missing argument.
                    if (objAgentID.Length == 0) return ReportError(CilError.E_CTIOS_INVALID_SESSION);

                    int objPeripheralID;
                    GetValueInt(Keywords.Enum_CtiOs.CTIOS_PERIPHERALID, out objPeripheralID);
                    // Peripheral ID 0, the InitProp default, is rejected the same way.
                    if (objPeripheralID == 0) return ReportError(CilError.E_CTIOS_INVALID_SESSION);

                    // args is checked only after the cached ID and peripheral, so a null args
                    // combined with a missing agent ID reports the session error first.
                    if (args == null) return ReportError(CilError.E_CTIOS_INVALID_ARGUMENT);

                    // ... check for possible value inconsistencies

                    string argAgentID, objAgent;
                    // Consistency check: the caller's CTIOS_AGENTID is compared, ignoring case,
                    // with the cached CTIOS_AGENT value. For example, "abc" against "ABC" passes,
                    // "abc" against "xyz" returns E_CTIOS_LOGIN_INCONSISTENT_ARGUMENTS, and an
                    // empty value on either side skips the check.
                    if (args.IsValid(Keywords.Enum_CtiOs.CTIOS_AGENTID) &&
                        this.IsValid(Keywords.Enum_CtiOs.CTIOS_AGENT))
                    {
                        args.GetValueString(Keywords.Enum_CtiOs.CTIOS_AGENTID, out argAgentID);
                        GetValueString(Keywords.Enum_CtiOs.CTIOS_AGENT, out objAgent);
                        if (objAgent.Length != 0 && argAgentID.Length != 0
                            && string.Compare(argAgentID, objAgent, true) != 0)
                            return ReportError(CilError.E_CTIOS_LOGIN_INCONSISTENT_ARGUMENTS);
                    }

                    // Check the peripheral ID in login : Compare with already
                    // existing values
                    int argPeripheralID;
                    // When both sides carry a peripheral ID, the two must match exactly. For
                    // example, a cached 5000 and a requested 5001 return
                    // E_CTIOS_LOGIN_INCONSISTENT_ARGUMENTS.
                    if (args.IsValid(Keywords.Enum_CtiOs.CTIOS_PERIPHERALID) &&
                        this.IsValid(Keywords.Enum_CtiOs.CTIOS_PERIPHERALID))
                    {
                        args.GetValueInt(Keywords.Enum_CtiOs.CTIOS_PERIPHERALID, out argPeripheralID);
                        if (objPeripheralID != argPeripheralID)
                            return ReportError(CilError.E_CTIOS_LOGIN_INCONSISTENT_ARGUMENTS);
                    }

                    // now INTEGRATE arguments in the object before Login()

                    if (!args.IsValid(Keywords.Enum_CtiOs.CTIOS_AGENTID) &&
                        this.IsValid(Keywords.Enum_CtiOs.CTIOS_AGENTID))
                        args.SetValue(Keywords.Enum_CtiOs.CTIOS_AGENTID, objAgentID);

                    // From here on, each cached attribute is copied into args only when the caller
                    // left it out, so a value the caller supplied explicitly is never overwritten.
                    string argInstrument;
                    if (!args.IsValid(Keywords.Enum_CtiOs.CTIOS_AGENTINSTRUMENT) &&
                        this.IsValid(Keywords.Enum_CtiOs.CTIOS_AGENTINSTRUMENT)
                        )
                    {
                        GetValueString(Keywords.Enum_CtiOs.CTIOS_AGENTINSTRUMENT, out argInstrument);
                        args.SetValue(Keywords.Enum_CtiOs.CTIOS_AGENTINSTRUMENT, argInstrument);
                    }


                    // RAS might not be on a phone, it can be in any remote device
                    if (args.IsValid(Keywords.Enum_CtiOs.CTIOS_RASDEVICEID))
                    {
                        // The RAS block runs when the caller supplied a RAS device id. When that
                        // id is non-blank, the instrument becomes "instrument;device", e.g. "5001"
                        // and "R7" give "5001;R7".
                        string argAgentInstrument;
                        string argRASDevice;
                        string argRASDeviceID;
                        int argCallMode;

                        // A blank or all-space device ID skips the instrument rewrite, but the key
                        // is still removed after this block.
                        args.GetValueString(Keywords.Enum_CtiOs.CTIOS_RASDEVICEID, out argRASDeviceID);

                        if (argRASDeviceID.Trim().Length > 0)
                        {
                            // RAS login needs CTIOS_CALLMODE. Its value is copied to
                            // CTIOS_CALLMODECONTROL, which is the key the request carries, because
                            // CTIOS_CALLMODE itself is removed after this block.
                            if (args.IsValid(Keywords.Enum_CtiOs.CTIOS_CALLMODE))
                            {
                                // The instrument is read after the cached instrument has been
                                // merged in above, so the cached value is combined with the device
                                // ID when the caller gave no instrument.
                                args.GetValueString(Keywords.Enum_CtiOs.CTIOS_AGENTINSTRUMENT, out argAgentInstrument);
                                argRASDevice = string.Format("{0};{1}", argAgentInstrument, argRASDeviceID);
                                args.SetValue(Keywords.Enum_CtiOs.CTIOS_AGENTINSTRUMENT, argRASDevice);

                                args.GetValueInt(Keywords.Enum_CtiOs.CTIOS_CALLMODE, out argCallMode);
                                args.SetValue(Keywords.Enum_CtiOs.CTIOS_CALLMODECONTROL, argCallMode);
                            }
                            else
                            {
                                // A missing CallMode aborts the login before the agent is
                                // registered or the arguments are saved.
                                LOGBYID(TraceLevel.CRIT, "Login()-RAS mode requires CallMode. CallMode was not provided.");
                                return ReportError(CilError.E_CTIOS_MISSING_ARGUMENT);
                            }
                        }

                        // Remove this argument because even though it was used to 
                        // populate the instrument, it is not processed individually on the 
                        // MakeRequest
                        args.RemoveItem(Keywords.Enum_CtiOs.CTIOS_RASDEVICEID);
                    }

                    // CallMode is removed whether or not RAS was used, so it never reaches the
                    // request under its own key.
                    if (args.IsValid(Keywords.Enum_CtiOs.CTIOS_CALLMODE))
                        args.RemoveItem(Keywords.Enum_CtiOs.CTIOS_CALLMODE);

                    string argPassword;
                    if (!args.IsValid(Keywords.Enum_CtiOs.CTIOS_AGENTPASSWORD) &&
                        this.IsValid(Keywords.Enum_CtiOs.CTIOS_AGENTPASSWORD))
                    {
                        GetValueString(Keywords.Enum_CtiOs.CTIOS_AGENTPASSWORD, out argPassword);
                        args.SetValue(Keywords.Enum_CtiOs.CTIOS_AGENTPASSWORD, argPassword);
                    }

                    string argDeskSettings;
                    if (!args.IsValid(Keywords.Enum_CtiOs.CTIOS_AGENTDESKSETTINGS) &&
                        this.IsValid(Keywords.Enum_CtiOs.CTIOS_AGENTDESKSETTINGS)
                        )
                    {
                        GetValueString(Keywords.Enum_CtiOs.CTIOS_AGENTDESKSETTINGS, out argDeskSettings);
                        args.SetValue(Keywords.Enum_CtiOs.CTIOS_AGENTDESKSETTINGS, argDeskSettings);
                    }

                    // force not to override any existing value
                    if (!args.IsValid(Keywords.Enum_CtiOs.CTIOS_PERIPHERALID) &&
                        this.IsValid(Keywords.Enum_CtiOs.CTIOS_PERIPHERALID))
                        args.SetValue(Keywords.Enum_CtiOs.CTIOS_PERIPHERALID, objPeripheralID);

                    // Copied as a raw Arg so that its stored type is kept. This is the "agent.N"
                    // reference ID from InitProp unless a properties update has replaced it.
                    Arg argCilRefID;
                    if (!args.IsValid(Keywords.Enum_CtiOs.CTIOS_CILREFID) &&
                        this.IsValid(Keywords.Enum_CtiOs.CTIOS_CILREFID))
                    {
                        GetValue(Keywords.Enum_CtiOs.CTIOS_CILREFID, out argCilRefID);
                        args.SetValue(Keywords.Enum_CtiOs.CTIOS_CILREFID, argCilRefID);
                    }

                    // save the login arguments to local attributes for recovery logins
                    Arguments savedLogins;
                    // Each merged key except S_SAVEDLOGININFO itself is written into the container
                    // read from CTIOS_SAVEDLOGININFO. Skipping that key keeps the container from
                    // being placed inside itself. The failure-recovery branch above reads the same
                    // key.
                    ret = GetValueArray(Keywords.Enum_CtiOs.CTIOS_SAVEDLOGININFO, out savedLogins);
                    if (ret == true)
                    {
                        for (int index = 1; index <= args.NumElements(); index++)
                        {
                            string key;
                            Arg value;
                            args.GetElementKey(index, out key);
                            // The key comparison ignores case.
                            if (string.Compare(key, Keywords.String_CtiOs.S_SAVEDLOGININFO, true) != 0)
                            {
                                args.GetValue(key, out value);
                                savedLogins.SetValue(key, value);
                            }
                        }
                    }
                    else LOGBYID(TraceLevel.CRIT, "Login()-Unexpected error-No value for CTIOS_SAVEDLOGININFO");
                }
            }
            catch (System.Exception e)
            {
                // An exception in the block above is only logged. Execution continues below with
                // whatever args holds at that point.
                LOGBYID(TraceLevel.CRIT, "Login, exception caught \r\n\t" + e.ToString());
            }

            // register this agent with the session's object manager
            if (m_session != null)
            {
                // Registration, the eLogin state and the property update all happen before the
                // online check, so the cached state reads eLogin even when no request is sent
                // because the system is offline.
                m_session.GetObjectManager().AddObject(this, args);
            }

            // request the login state
            args.SetValue(Keywords.Enum_CtiOs.CTIOS_AGENTSTATE, (int)AgentState.eLogin);

            // update object attributes
            SetAgentProperties(args);

            // Because SetAgentProperties has just received state eLogin, a cached eLogout or
            // eUnknown state moving to eLogin clears the stored skill group list.
            if (ISENABLED(TraceLevel.EVT_HI_PARM)) LOGBYID(TraceLevel.EVT_HI_PARM, "Login, " + args);

            // make sure session/server is not failed over
            if (m_session != null)
            {
                // When the failover bitmask does not show everything online, no request is sent.
                // The application gets a failure event saying the login is queued, and the method
                // still returns CIL_OK.
                if (m_session.IsFailoverSysAllOnline())
                {
                    // The pending flag is raised before the request goes out, so a state or
                    // control-failure event that arrives quickly clears a flag that is already
                    // set.
                    SetLoginPending(true);
                    // send CTIOS request
                    return ReportError(SetAgentState(args));
                }
                else
                    NotifyLoginFailedSystemIsOffline();
            }
            // Reached both after the offline notice and when no session is bound at this point.
            return CilError.CIL_OK;
        }

        /// <summary>
        /// NotifyForcedNotReady
        /// </summary>
        private void NotifyForcedNotReady()
        {
            // Builds a session-level failure event whose support text and
            // eForcedNotReadyForConfigError code tell the application why the agent was moved to
            // not ready.
            Arguments args = new Arguments();

            if (args == null)
                LOGBYID(TraceLevel.CRIT, "NotifyForcedNotReady, Failed to create Arguments object.");
            else
            {
                string message = "Agent state has been set to Not Ready because calls routed to you were not received. Please ask your Administator for help";

                args.SetValue(Keywords.Enum_CtiOs.CTIOS_SUPPORTFIELD, message);
                args.SetValue(Keywords.Enum_CtiOs.CTIOS_FAILURECODE, (int)FailureCode.eForcedNotReadyForConfigError);

                FireEvent(EventType.eSessionEvent, EventID.eCTIOSFailureEvent, args);
            }
        }

        /// <summary>
        /// NotifyLoginFailed
        /// </summary>
        private void NotifyLoginFailedSystemIsOffline()
        {
            // Tells the application that the login request was held back because the system is
            // offline. The system event ID tags the notice as eSysTextFYI under the
            // eServerConnectionStatus failure code.
            Arguments args = new Arguments();

            if (args == null)
                LOGBYID(TraceLevel.CRIT, "NotifyLoginFailedSystemIsOffline, Failed to create Arguments object.");
            else
            {
                string message = "System is offline. Login will be queued until system is back online.";

                args.SetValue(Keywords.Enum_CtiOs.CTIOS_SUPPORTFIELD, message);
                args.SetValue(Keywords.Enum_CtiOs.CTIOS_FAILURECODE, (int)FailureCode.eServerConnectionStatus);
                args.SetValue(Keywords.Enum_CtiOs.CTIOS_SYSTEMEVENTID, (int)SystemEvent.eSysTextFYI);
                FireEvent(EventType.eSessionEvent, EventID.eCTIOSFailureEvent, args);
            }
        }

        /// <summary>
        /// NotifyOfSystemStatus
        /// </summary>
        /// <param name="systemEventID"></param>
        private void NotifyOfSystemStatus(SystemEvent systemEventID)
        {
            // Reports one component's status change. The "Online" or "Offline" text in
            // CTIOS_SYSTEMTIME reflects the whole failover bitmask at the time of the call, not
            // only the component named by systemEventID. For example, a CTI driver coming online
            // while the peripheral is still offline produces eSysCtiServerDriverOnline with
            // "Offline".
            Arguments args = new Arguments();

            if (args == null)
                LOGBYID(TraceLevel.CRIT, "NotifyOfSystemStatus, Failed to create Arguments object.");
            else
            {
                args.SetValue(Keywords.Enum_CtiOs.CTIOS_FAILURECODE, (int)FailureCode.eServerConnectionStatus);
                args.SetValue(Keywords.Enum_CtiOs.CTIOS_SYSTEMEVENTID, (int)systemEventID);

                // Callers store the updated bitmask before calling here, so the component being
                // reported is already counted in this check.
                if (m_session.IsFailoverSysAllOnline())
                {
                    // A warm-start count of 1 is added only in the all-online case.
                    args.SetValue(Keywords.Enum_CtiOs.CTIOS_WARMSTARTCOUNT, 1);
                    args.SetValue(Keywords.Enum_CtiOs.CTIOS_SYSTEMTIME, "Online");
                }
                else
                    args.SetValue(Keywords.Enum_CtiOs.CTIOS_SYSTEMTIME, "Offline");

                FireEvent(EventType.eSessionEvent, EventID.eCTIOSFailureEvent, args);
            }
        }

        /// <summary>
        /// Logout
        /// </summary>
        /// <param name="args"></param>
        /// <returns></returns>
        public virtual CilError Logout(Arguments args)
        {
            // The logout request is sent only when the cached state is not already eLogout. The
            // pre-logout event is fired first, so application handlers run before the request
            // leaves.
            LOGBYID(TraceLevel.EVT_HI, "Logout()");

            // A null argument set is replaced so that the state key can be added.
            if (args == null) args = new Arguments();
            CilError opResult = CilError.CIL_OK;
            // GetAgentState returns eUnknown when no state is cached. That still counts as not
            // logged out, so a logout request is sent.
            if (GetAgentState() != AgentState.eLogout)
            {
                // Prepare for logout
                args.SetValue(Keywords.Enum_CtiOs.CTIOS_AGENTSTATE, (int)AgentState.eLogout);
                if (ISENABLED(TraceLevel.EVT_HI_PARM)) LOGBYID(TraceLevel.EVT_HI_PARM, "Logout, " + args);

                // Fire pre-logout event to give app a chance to cleanup stuff
                FireEvent(EventType.eAgentEvent, EventID.ePreLogoutEvent, args);

                // The request result is kept and returned through ReportError; the monitored agent
                // is cleared whatever the result.
                opResult = SetAgentState(args);

                // Monitored agent is reset here because a supervisor might have logged out
                // without first calling stop agent monitor
                // This way if an app wants to call stop agent monitor still, it won't get an error
                // from us                 
                lock (m_csAgent)
                {
                    m_currentMonitoredAgent = null;
                }
            }
            else
            {
                LOGBYID(TraceLevel.WARN, "Logout, Agent is already logged out");
                // Being already logged out is reported as E_CTIOS_AGENT_NOT_LOGIN, but
                // m_logoutPending is still set below.
                opResult = CilError.E_CTIOS_AGENT_NOT_LOGIN;
            }

            lock (m_csAgent)
            {
                // Set after the request has been sent. OnControlFailureConf uses it to turn a
                // failed set-state request into eLogoutFailedEvent, and a logout state event
                // clears it.
                m_logoutPending = true;
            }

            return ReportError(opResult);
        }

        /// <summary>
        /// GetAgentState property
        /// </summary>
        /// <returns>AgentState</returns>
        public virtual AgentState GetAgentState()
        {
            // Reads the cached CTIOS_AGENTSTATE property, which Login and the property merge in
            // OnEvent keep current, without contacting the server.
            LOGBYID(TraceLevel.EVT_HI, "GetAgentState()");
            int nState;
            // Return eUnknown when no agent state is available
            if (GetValueInt(Keywords.Enum_CtiOs.CTIOS_AGENTSTATE, out nState))
                return ((AgentState)nState);
            else
                return AgentState.eUnknown;
        }

        /// <summary>
        /// SetAgentState
        /// Sends a set agent state request with the given arguments.
        /// </summary>
        /// <param name="args">Arguments holding the requested agent state</param>
        /// <returns>CilError</returns>
        public virtual CilError SetAgentState(Arguments args)
        {
            // check for session reference
            if (args == null)
            {
                LOGBYID(TraceLevel.CRIT, "SetAgentState, Argument \"args\" is null.");
                return CilError.E_CTIOS_INVALID_ARGUMENT;
            }

            if (m_session == null)
            {
                LOGBYID(TraceLevel.CRIT, "SetAgentState, session reference is null");
                return CilError.E_CTIOS_INVALID_SESSION;
            }

            // Without a unique object ID, MakeRequest could not identify the agent, so the request
            // is refused before it is built.
            if (!UidIsInitialized())
            {
                LOGBYID(TraceLevel.CRIT, "SetAgentState, agent UID not initialized");
                return ReportError(CilError.E_CTIOS_INVALID_OBJECT_STATE);
            }

            if (ISENABLED(TraceLevel.EVT_HI))
            {
                int state;
                // Used only for tracing. The state is not validated here, and a request without
                // CTIOS_AGENTSTATE is still sent.
                bool bret = args.GetValueInt(Keywords.Enum_CtiOs.CTIOS_AGENTSTATE, out state);
                // When the state key is missing, eUnknown is traced, the same value InitProp uses
                // as the default.
                LOGBYID(TraceLevel.EVT_HI, "SetAgentState( " + CtiOs_EnumStrings.AgentStateToString((AgentState)(bret ? state : (int)AgentState.eUnknown)) + " )");
            }

            if (ISENABLED(TraceLevel.EVT_HI_PARM)) LOGBYID(TraceLevel.EVT_HI_PARM, "SetAgentState: " + args);
            // The request goes out as eSetAgentStateRequest. OnControlFailureConf compares a
            // failed request ID with this number to detect a failed logout.
            return ReportError(MakeRequest((int)EventID.eSetAgentStateRequest, args));
        }

        /// <summary>
        ///  returns the last skill groups returned in a SSTAT_ALL
        /// </summary>
        /// <returns></returns>
        public virtual Arguments GetSkillGroups()
        {
            Arguments result;
            // Returns the value stored under CTIOS_SKILLGROUPS by the generic property copy. The
            // separately maintained "SkillGroup[n]" entries of SetAgentProperties are not read
            // here.
            GetValueArray(Keywords.Enum_CtiOs.CTIOS_SKILLGROUPS, out result);
            return result;
        }

        /// <summary>
        /// GetCurrentProfile
        /// </summary>
        /// <returns></returns>
        private Arguments GetCurrentProfile()
        {
            string profileName;

            // Looks up the session profile named by CTIOS_USERPROFILEID. When the agent has no
            // profile ID, null is returned; otherwise the method returns whatever the session
            // returns for that name.
            bool res = GetValueString(Keywords.Enum_CtiOs.CTIOS_USERPROFILEID, out profileName);
            LOG(TraceLevel.CRIT, "GetCurrentProfile, PROFILE NAME: " + profileName);

            if (res)
            {
                Arguments tempArg = m_session.GetProfile(profileName);

                // IsValid only decides whether the profile contents are written to the trace.
                if (m_session.IsValid(profileName))
                    LOG(TraceLevel.CRIT, "GetCurrentProfile, " + profileName + " = " + tempArg);

                return tempArg;
            }
            return null;
        }

        /// <summary>
        /// EnableAgentStatistics
        /// </summary>
        /// <param name="args"></param>
        /// <returns></returns>
        public virtual CilError EnableAgentStatistics(Arguments args)
        {
            // The profile flag CTIOS_DISABLEAGENTSTATISTICS can veto the request. In that case
            // nothing is sent, the recovery flag is left alone, and the caller gets
            // E_CTIOS_UNEXPECTED without ReportError being called.
            TraceObjectEventArgs(EventID.eEnableAgentStatisticsRequest, args,
                "EnableAgentStatistics", TraceLevel.EVT_HI, TraceLevel.EVT_HI_PARM);

            // check for session reference
            if (m_session == null)
            {
                LOGBYID(TraceLevel.CRIT, "EnableAgentStatistics, session reference is null");
                return CilError.E_CTIOS_INVALID_SESSION;
            }

            if (!UidIsInitialized())
            {
                LOGBYID(TraceLevel.CRIT, "EnableAgentStatistics, Agent UID not initialized");
                return ReportError(CilError.E_CTIOS_INVALID_OBJECT_STATE);
            }

            bool disableAgentStatistics = false;
            CilError result = CilError.E_CTIOS_UNEXPECTED;

            Arguments userProfile = this.GetCurrentProfile();
            if (userProfile != null)
            {
                // A missing profile or a missing key leaves the flag false, so statistics are
                // enabled unless the profile says otherwise.
                if (userProfile.IsValid(Keywords.Enum_CtiOs.CTIOS_DISABLEAGENTSTATISTICS))
                    userProfile.GetValueBool(Keywords.Enum_CtiOs.CTIOS_DISABLEAGENTSTATISTICS, out disableAgentStatistics);
            }

            if (disableAgentStatistics)
                LOGBYID(TraceLevel.WARN, "EnableAgentStatistics, ERROR, Agent Statistics disabled in user profile");
            else
            {
                lock (m_csAgent) // Moved to here to avoid deadlock in server mode
                {
                    // The recovery flag is set before the request goes out and stays set even if
                    // the request fails, so RecoverStatistics will ask again after a failover.
                    this.m_enableAgentStatsAfterFail = true;
                }

                result = MakeRequest((int)EventID.eEnableAgentStatisticsRequest, args);
            }

            // The veto returns E_CTIOS_UNEXPECTED directly; every other outcome goes through
            // ReportError with the request result.
            return disableAgentStatistics ? CilError.E_CTIOS_UNEXPECTED : ReportError(result);
        }

        /// <summary>
        /// UidIsInitialized
        /// </summary>
        /// <returns></returns>
        protected bool UidIsInitialized()
        {
            string uniqueId;
            // Returns true once a non-empty CTIOS_UNIQUEOBJECTID is stored. Most public request
            // methods check this before calling MakeRequest.
            GetValueString(Keywords.Enum_CtiOs.CTIOS_UNIQUEOBJECTID, out uniqueId);
            if (uniqueId.CompareTo("") == 0) return false;
            return true;
        }

        /// <summary>
        /// DisableAgentStatistics
        /// </summary>
        /// <param name="args"></param>
        /// <returns></returns>
        public virtual CilError DisableAgentStatistics(Arguments args)
        {
            // The profile is not consulted for disabling, and the recovery flag is cleared before
            // sending, so a later failover does not enable agent statistics again.
            TraceObjectEventArgs(EventID.eDisableAgentStatisticsRequest, args,
                "DisableAgentStatistics", TraceLevel.EVT_HI, TraceLevel.EVT_HI_PARM);

            // check for session reference
            if (m_session == null)
            {
                LOGBYID(TraceLevel.CRIT, "DisableAgentStatistics, session reference is null");
                return CilError.E_CTIOS_INVALID_SESSION;
            }

            if (!UidIsInitialized())
            {
                LOGBYID(TraceLevel.CRIT, "DisableAgentStatistics, Agent UID not initialized");
                return ReportError(CilError.E_CTIOS_INVALID_OBJECT_STATE);
            }

            lock (m_csAgent) // Moved to here to avoid deadlock in server mode
            {
                this.m_enableAgentStatsAfterFail = false;
            }

            return ReportError(MakeRequest((int)EventID.eDisableAgentStatisticsRequest, args));
        }

        /// <summary>
        /// EnableSkillGroupStatistics
        /// </summary>
        /// <param name="args"></param>
        /// <returns></returns>
        public virtual CilError EnableSkillGroupStatistics(Arguments args)
        {
            // Same flow as EnableAgentStatistics, but the profile key is
            // CTIOS_DISABLESKILLGROUPSTATISTICS and the recovery flag is
            // m_enableSkillStatsAfterFail.
            TraceObjectEventArgs(EventID.eEnableSkillGroupStatisticsRequest, args,
                "EnableSkillGroupStatistics", TraceLevel.EVT_HI, TraceLevel.EVT_HI_PARM);

            // check for session reference
            if (m_session == null)
            {
                LOGBYID(TraceLevel.CRIT, "EnableSkillGroupStatistics, session reference is null");
                return CilError.E_CTIOS_INVALID_SESSION;
            }

            if (!UidIsInitialized())
            {
                LOGBYID(TraceLevel.CRIT, "EnableSkillGroupStatistics, Agent UID not initialized");
                return ReportError(CilError.E_CTIOS_INVALID_OBJECT_STATE);
            }

            bool disableSkillGroupStatistics = false;
            CilError result = CilError.E_CTIOS_UNEXPECTED;

            Arguments userProfile = GetCurrentProfile();

            if (userProfile != null)
            {
                if (userProfile.IsValid(Keywords.Enum_CtiOs.CTIOS_DISABLESKILLGROUPSTATISTICS))
                    userProfile.GetValueBool(Keywords.Enum_CtiOs.CTIOS_DISABLESKILLGROUPSTATISTICS, out disableSkillGroupStatistics);
            }

            if (disableSkillGroupStatistics)
                LOGBYID(TraceLevel.WARN, "EnableSkillGroupStatistics, ERROR, SkillGroup Statistics disabled user profile");
            else
            {
                // don't issue request without setting flag
                lock (m_csAgent)
                {
                    this.m_enableSkillStatsAfterFail = true;
                }

                result = MakeRequest((int)EventID.eEnableSkillGroupStatisticsRequest, args);
            }

            // A veto returns E_CTIOS_UNEXPECTED without ReportError, matching the agent statistics
            // method.
            return disableSkillGroupStatistics ? CilError.E_CTIOS_UNEXPECTED : ReportError(result);
        }

        /// <summary>
        /// DisableSkillGroupStatistics
        /// </summary>
        /// <param name="args"></param>
        /// <returns></returns>
        public virtual CilError DisableSkillGroupStatistics(Arguments args)
        {
            // Clears the skill-statistics recovery flag before sending, so RecoverStatistics will
            // no longer enable skill statistics after a failover.
            TraceObjectEventArgs(EventID.eDisableSkillGroupStatisticsRequest, args,
                "DisableSkillGroupStatistics", TraceLevel.EVT_HI, TraceLevel.EVT_HI_PARM);

            // check for session reference
            if (m_session == null)
            {
                LOGBYID(TraceLevel.CRIT, "DisableSkillGroupStatistics, session reference is null");
                return CilError.E_CTIOS_INVALID_SESSION;
            }

            if (!UidIsInitialized())
            {
                LOGBYID(TraceLevel.CRIT, "DisableSkillGroupStatistics, Agent UID not initialized");
                return ReportError(CilError.E_CTIOS_INVALID_OBJECT_STATE);
            }

            lock (m_csAgent)
            {
                this.m_enableSkillStatsAfterFail = false;
            }

            return ReportError(MakeRequest((int)EventID.eDisableSkillGroupStatisticsRequest, args));
        }

        /// <summary>
        /// QueryAgentState
        /// </summary>
        /// <param name="args"></param>
        /// <returns></returns>
        public virtual CilError QueryAgentState(Arguments args)
        {
            // Fills in the cached agent ID and instrument when the caller left them out, then
            // sends the query. The answer arrives as eQueryAgentStateConf and is handled by
            // OnQueryAgentStateConf.
            LOGBYID(TraceLevel.EVT_HI, "QueryAgentState()");

            // check for session reference
            if (m_session == null)
            {
                LOGBYID(TraceLevel.CRIT, "QueryAgentState, session reference is null");
                return CilError.E_CTIOS_INVALID_SESSION;
            }

            if (!UidIsInitialized())
            {
                LOGBYID(TraceLevel.CRIT, "QueryAgentState, Agent UID not initialized");
                return ReportError(CilError.E_CTIOS_INVALID_OBJECT_STATE);
            }

            if (args == null)
            {
                LOGBYID(TraceLevel.CRIT, "QueryAgentState, Argument \"args\" is null, creating empty one");
                args = new Arguments();
            }

            // Add agent ID and instrument to request
            bool bOK;
            if (!args.IsValid(Keywords.Enum_CtiOs.CTIOS_AGENTID))
            {
                string agentID;
                // A value the caller supplied always wins; the cached one is used only if the
                // property can be read.
                bOK = GetValueString(Keywords.Enum_CtiOs.CTIOS_AGENTID, out agentID);
                if (bOK) args.SetValue(Keywords.Enum_CtiOs.CTIOS_AGENTID, agentID);
            }
            if (!args.IsValid(Keywords.Enum_CtiOs.CTIOS_AGENTINSTRUMENT))
            {
                string agentInstrument;
                bOK = GetValueString(Keywords.Enum_CtiOs.CTIOS_AGENTINSTRUMENT, out agentInstrument);
                if (bOK) args.SetValue(Keywords.Enum_CtiOs.CTIOS_AGENTINSTRUMENT, agentInstrument);
            }



            if (ISENABLED(TraceLevel.EVT_HI_PARM)) LOGBYID(TraceLevel.EVT_HI_PARM, "QueryAgentState: " + args);
            return ReportError(MakeRequest((int)EventID.eQueryAgentStateRequest, args));
        }

        /// <summary>
        /// MakeCall
        /// </summary>
        /// <param name="args"></param>
        /// <returns></returns>
        public virtual CilError MakeCall(Arguments args)
        {
            // The caller's arguments are passed through as they are. Only the session and the
            // unique ID are checked, and MakeRequest adds the agent's identity.
            TraceObjectEventArgs(EventID.eMakeCallRequest, args, "MakeCall",
                TraceLevel.EVT_HI, TraceLevel.EVT_HI_PARM);

            // check for session reference
            if (m_session == null)
            {
                LOGBYID(TraceLevel.CRIT, "MakeCall, session reference is null");
                return CilError.E_CTIOS_INVALID_SESSION;
            }

            if (!UidIsInitialized())
            {
                LOGBYID(TraceLevel.CRIT, "MakeCall, Agent UID not initialized");
                return ReportError(CilError.E_CTIOS_INVALID_OBJECT_STATE);
            }

            return ReportError(MakeRequest((int)EventID.eMakeCallRequest, args));
        }

        /// <summary>
        /// SendChatMessage
        /// </summary>
        /// <param name="args"></param>
        /// <returns></returns>
        public virtual CilError SendChatMessage(Arguments args)
        {
            // Same checks as MakeCall. Incoming chat messages come back through
            // OnChatMessageEvent, which OnEvent exempts from the property merge.
            TraceObjectEventArgs(EventID.eSendChatMessageReq, args,
                "SendChatMessage", TraceLevel.EVT_HI, TraceLevel.EVT_HI_PARM);

            // check for session reference
            if (m_session == null)
            {
                LOGBYID(TraceLevel.CRIT, "SendChatMessage, session reference is null");
                return CilError.E_CTIOS_INVALID_SESSION;
            }

            if (!UidIsInitialized())
            {
                LOGBYID(TraceLevel.CRIT, "SendChatMessage, Agent UID not initialized");
                return ReportError(CilError.E_CTIOS_INVALID_OBJECT_STATE);
            }

            return ReportError(MakeRequest((int)EventID.eSendChatMessageReq, args));
        }

        /// <summary>
        /// OnEvent
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="eventArgs"></param>
        protected internal override void OnEvent(object sender,
            EventPublisher.EventPublisherEventArgs eventArgs)
        {
            // Entry point for every server event addressed to this agent. The event's fields are
            // merged into the cached properties first, then the matching handler runs, so handlers
            // and application listeners already see the updated state.
            if (eventArgs==null)
            {
                // An event with no payload is dropped, and CIL_FAIL is reported.
                LOGBYID(TraceLevel.HI, "OnEvent<Agent object>: Event came with NO Data, will NOT be processed.");
                ReportError(CilError.CIL_FAIL);
                return;
            }

            EventID eventID = (EventID)eventArgs.iEventID;
            Arguments cilArgs = eventArgs.rArgs;

            TraceObjectEventArgs(eventID, cilArgs, "OnEvent", TraceLevel.METHOD_AVG, TraceLevel.AVG);

            // set the agent props from every event except chat messages
            CilError cilError = CilError.CIL_OK;
            // Chat messages skip the merge, so their fields never overwrite the agent's cached
            // attributes.
            if (eventID != EventID.eChatMessageEvent)
                cilError = SetAgentProperties(cilArgs);

            switch (eventID)
            {
                case EventID.eAgentStateEvent:
                    // The handler runs before SaveAgentState, so the recovery branch in
                    // OnAgentStateEvent compares the new state with the last state saved by an
                    // earlier event, not this one.
                    OnAgentStateEvent(cilArgs);
                    SaveAgentState(cilArgs);
                    break;
                case EventID.eAgentInfoEvent:
                    OnAgentInfoEvent(cilArgs);
                    break;
                case EventID.eMonitoredAgentInfoEvent:
                    OnMonitoredAgentInfoEvent(cilArgs);
                    break;
                case EventID.eSetAgentModeEvent:
                    OnSetAgentModeEvent(cilArgs);
                    break;
                case EventID.ePostLogoutEvent:
                    OnPostLogoutEvent(cilArgs);
                    break;
                case EventID.eChatMessageEvent:
                    OnChatMessageEvent(cilArgs);
                    break;
                case EventID.eUserMessageEvent:
                    OnUserMessageEvent(cilArgs);
                    break;
                case EventID.eOnNewAgentStatisticsEvent:
                    OnNewAgentStatisticsEvent(cilArgs);
                    break;
                case EventID.eQueryAgentStateConf:
                    OnQueryAgentStateConf(cilArgs);
                    break;
                case EventID.eControlFailureConf:
                    OnControlFailureConf(cilArgs);
                    break;
                case EventID.eFailureConf:
                    OnFailureConf(eventArgs.rArgs);
                    break;
                case EventID.eSetAgentStateConf:
                    OnSetAgentStateConf(cilArgs);
                    break;
                case EventID.eUserMessageConf:
                    OnUserMessageConf(cilArgs);
                    break;
                case EventID.eMakeCallConf:
                    OnMakeCallConf(cilArgs);
                    break;
                case EventID.eMakePredictiveCallConf:
                    OnMakePredictiveCallConf(cilArgs);
                    break;
                case EventID.eButtonEnablementMaskChange:
                    OnButtonEnablementMaskChange(cilArgs);
                    break;
                case EventID.eEmergencyCallEvent:
                    OnEmergencyCallEvent(cilArgs);
                    break;
                case EventID.eAgentTeamConfigEvent:
                    OnAgentTeamConfigEvent(cilArgs);
                    break;
                case EventID.eNewAgentTeamMember:
                    OnNewAgentTeamMember(cilArgs);
                    break;
                case EventID.eSupervisorButtonChange:
                    OnSupervisorButtonChange(cilArgs);
                    break;
                case EventID.eStartMonitoringAgentEvent:
                    OnStartMonitoringAgentEvent(cilArgs);
                    break;
                case EventID.eStopMonitoringAgentEvent:
                    OnStopMonitoringAgentEvent(cilArgs);
                    break;
                case EventID.eMonitoredAgentStateChange:
                    OnMonitoredAgentStateChange(cilArgs);
                    break;
                case EventID.eMonitoredCallEvent:
                    OnMonitoredCallEvent(cilArgs);
                    break;
                case EventID.eAgentDeskSettingsConf:
                    OnAgentDeskSettingsConf(cilArgs);
                    break;
                // These two confirmations have no handler of their own and are forwarded
                // unchanged.
                case EventID.eSupervisorAssistConf:
                case EventID.eBadCallConf:
                    FireEvent(EventType.eAgentEvent, eventID, cilArgs);
                    break;
                default:
                    // An unknown event has still been merged into the properties above; only the
                    // returned code marks it as invalid.
                    LOGBYID(TraceLevel.WARN, "OnEvent, Unrecognized event: " + cilArgs);
                    cilError = CilError.E_CTIOS_INVALID_EVENTID;
                    break;
            }
            // Reports the merge result, or E_CTIOS_INVALID_EVENTID for an unknown event. The
            // handlers' own return values are not used.
            ReportError(cilError);
        }

        /// <summary>
        /// Handles the answer to QueryAgentState. A logged-in answer on the first confirmation can
        /// mean another client already holds this agent; if the profile asks for it, the login is
        /// then rejected and the session disconnected. Otherwise, during failure recovery the state
        /// and statistics are restored, and the confirmation is forwarded.
        /// </summary>
        protected internal virtual CilError OnQueryAgentStateConf(Arguments args)
        {
            int state;
            bool bOK = args.GetValueInt(Keywords.Enum_CtiOs.CTIOS_AGENTSTATE, out state);
            // A missing state is treated as eUnknown, which skips both the rejection and the
            // recovery branches.
            if (!bOK) state = (int)AgentState.eUnknown;

            TraceObjectEventArgs(EventID.eQueryAgentStateConf, args,
                "OnQueryAgentStateConf(" + CtiOs_EnumStrings.AgentStateToString((AgentState)state) + ")",
                TraceLevel.EVT_HI, TraceLevel.EVT_HI_PARM);

            // Rejection needs all of the following: a logged-in state, no failure recovery in
            // progress, m_loginRejectionObsolete still false, and the profile flag read by
            // RejectIfAlreadyLoggedIn.
            if ((state != (int)AgentState.eLogout) && (state != (int)AgentState.eUnknown))
            {
                // If confirmation comes as NOT logged out and there is no AUTOLOGIN then
                // It contains information about an existing CTIOSAgent, possibly a result
                // of FailOverOn(Client)/FailOverOff(Client)  
                if (!IsWaitingFailureRecovery() && !m_loginRejectionObsolete
                    && RejectIfAlreadyLoggedIn())
                {
                    // service type
                    int serviceType;
                    // The session's service type must be readable and not equal to 2. If either
                    // condition fails, the rejection is skipped and the flow continues as though
                    // no rejection applied.
                    if ((m_session.GetValueInt(Keywords.Enum_CtiOs.CTIOS_SERVICETYPE, out serviceType)) &&
                        (serviceType != 2)) // not monitor mode
                    {
                        // AgentID, name: can't log in
                        if (args.IsValid(Keywords.Enum_CtiOs.CTIOS_CTIOSAPIRESPONSE))
                            args.SetValue(Keywords.Enum_CtiOs.CTIOS_CTIOSAPIRESPONSE, LOGIN_BUTTON_ENABLEMENT_MASK);
                        else
                            args.SetValue(Keywords.Enum_CtiOs.CTIOS_ENABLEMENTMASK, LOGIN_BUTTON_ENABLEMENT_MASK);
                        // The reduced mask was written just before this into
                        // CTIOS_CTIOSAPIRESPONSE if the args already carried that key, otherwise
                        // into CTIOS_ENABLEMENTMASK. It is fired as a button-enablement change
                        // before the failure event.
                        FireEvent(EventType.eButtonEnablementEvent, EventID.eButtonEnablementMaskChange, args);

                        Arguments failEvent = new Arguments();
                        string userID;
                        // The failure text names the agent ID taken from the confirmation, not the
                        // cached one.
                        args.GetValueString(Keywords.Enum_CtiOs.CTIOS_AGENTID, out userID);
                        string evtStr = "Agent " + userID + " is already logged in. " +
                            "To use this agent ID, please log out first or ask an Administrator for help.";

                        failEvent.SetValue(Keywords.Enum_CtiOs.CTIOS_FAILURECODE, (int)FailureCode.eAgentAlreadyLoggedIn);
                        failEvent.SetValue(Keywords.Enum_CtiOs.CTIOS_SUPPORTFIELD, evtStr);
                        FireEvent(EventType.eSessionEvent, EventID.eCTIOSFailureEvent, failEvent);
                        // don't add events to session
                        m_session.SetEventsEnabledFlag(false);
                        // Events are switched off both through the setter and through the field
                        // itself before Disconnect is called.
                        m_session.m_bEventsEnabled = false;

                        m_session.Disconnect(new Arguments());

                        // shut-off further control attempts
                        LOGBYID(TraceLevel.EVT_HI, "OnQueryAgentStateConf: Rejecting Login because agent is already logged in. Now disconnecting");
                        // Returns before m_loginRejectionObsolete is set and without forwarding
                        // the confirmation to the application.
                        return CilError.CIL_OK;
                    }
                }
            }
            m_loginRejectionObsolete = true; // After the inital login event, disable this login rejection routine

            // Failure-recovery restore: the same sequence as the recovery branch in
            // OnAgentStateEvent, and in addition CTIOS_SUPPRESSVALIDATE is set on the forwarded
            // args.
            if (IsWaitingFailureRecovery() && state != (int)AgentState.eLogout
                && state != (int)AgentState.eUnknown)
            {
                // This happens when a failover occurs and a user clicks login while waiting for CTIOS to fail over
                // This call adjusts the agent state as needed
                AdjustAgentState(state);
                // This informs the agent object that a cached event will follow
                args.SetValue(Keywords.Enum_CtiOs.CTIOS_SUPPRESSVALIDATE, 1);
                RecoverStatistics();

                // Supervisors also have their team list downloaded again. A missing or zero
                // CTIOS_ISSUPERVISOR skips this.
                int supervisor;
                bOK = GetValueInt(Keywords.Enum_CtiOs.CTIOS_ISSUPERVISOR, out supervisor);
                if (bOK && supervisor != 0)
                    m_session.TriggerTeamDownLoad();
            }
            FireEvent(EventType.eAgentEvent, EventID.eQueryAgentStateConf, args);
            return CilError.CIL_OK;
        }

        /// <summary>
        /// Updates the pending login and logout flags from the new state. The event is then either
        /// re-fired as eMonitoredAgentStateEvent when CTIOS_MONITORING is set, or handled as this
        /// agent's own state, which restores state after a failover or flags a forced not-ready.
        /// </summary>
        protected internal virtual CilError OnAgentStateEvent(Arguments args)
        {
            int state = (int)AgentState.eUnknown;
            bool bOK = args.GetValueInt(Keywords.Enum_CtiOs.CTIOS_AGENTSTATE, out state);
            // This test uses the out value before the missing-state fallback is applied. Any state
            // other than eLogout or eUnknown ends a pending login.
            if ((int)AgentState.eLogout != state && (int)AgentState.eUnknown != state && GetLoginPending())
                SetLoginPending(false);
            if (!bOK) state = (int)AgentState.eUnknown;

            lock (m_csAgent)
            {
                // A logout state ends the pending logout, so a later control failure is not
                // reported as a failed logout.
                if ((int)AgentState.eLogout == state) m_logoutPending = false;
            }

            bool isMonitoring;
            bOK = args.GetValueBool(Keywords.Enum_CtiOs.CTIOS_MONITORING, out isMonitoring);
            if (!bOK) isMonitoring = false;

            int reasonCode;
            // The reason code is read as an unsigned short and defaults to 0; in this part of the
            // method it is used only in trace text.
            bOK = args.GetValueUShort(Keywords.Enum_CtiOs.CTIOS_REASONCODE, out reasonCode);
            if (!bOK) reasonCode = 0;

            if (isMonitoring)
            {
                // The event ID inside the args is rewritten too, so listeners that read
                // CTIOS_EVENT see the monitored variant.
                args.SetValue(Keywords.Enum_CtiOs.CTIOS_EVENT, (int)EventID.eMonitoredAgentStateEvent);
                TraceObjectEventArgs(EventID.eMonitoredAgentStateEvent, args,
                    "OnAgentStateEvent( " + CtiOs_EnumStrings.AgentStateToString((AgentState)state)
                    + ", Reason: " + reasonCode + ")",
                    TraceLevel.EVT_HI, TraceLevel.EVT_HI_PARM);
                FireEvent(EventType.eAgentEvent, EventID.eMonitoredAgentStateEvent, args);
            }
            else
            {
                TraceObjectEventArgs(EventID.eAgentStateEvent, args,
                    "OnAgentStateEvent(" + CtiOs_EnumStrings.AgentStateToString((AgentState)state)
                    + ", Reason: " + reasonCode + ")",
                                     TraceLevel.EVT_HI, TraceLevel.EVT_HI_PARM);
                if (IsWaitingFailureRecovery())
                {
                    if ((int)AgentState.eLogout != state && (int)AgentState.eUnknown != state)
                    {
                        // The state that arrives after a failover is compared with the saved last
                        // state. For example, a last state of eAvailable and a new state of
                        // eNotReady makes AdjustAgentState request eAvailable.
                        AdjustAgentState(state);
                        RecoverStatistics();

                        int supervisor;
                        bOK = GetValueInt(Keywords.Enum_CtiOs.CTIOS_ISSUPERVISOR, out supervisor);
                        if (bOK && supervisor != 0)
                            m_session.TriggerTeamDownLoad();
                    }
                    // During recovery the event is forwarded even when the state is eLogout or
                    // eUnknown, and no forced-not-ready check is made.
                    FireEvent(EventType.eAgentEvent, EventID.eAgentStateEvent, args);
                }
                else
                {
                    // Outside recovery the state event is fired before any forced-not-ready
                    // notice, so listeners see the state change first.
                    FireEvent(EventType.eAgentEvent, EventID.eAgentStateEvent, args);

                    // Fire an additional event informing the app framework it may need to do work
                    // during forced not ready
                    bOK = args.GetValueUShort(Keywords.Enum_CtiOs.CTIOS_REASONCODE, out reasonCode);
                    // Only the exact combination of eNotReady and FORCED_NOT_READY_REASON_CODE
                    // produces the extra failure event. For example, eNotReady with reason 0 does
                    // not.
                    if ((state == (int)AgentState.eNotReady) && bOK && reasonCode == FORCED_NOT_READY_REASON_CODE)
                    {
                        LOGBYID(TraceLevel.HI, "OnAgentStateEvent, Event was a forced NotReady");
                        NotifyForcedNotReady();
                    }
                }
            }

            return CilError.CIL_OK;
        }

        // OnAgentInfoEvent
        protected internal virtual CilError OnAgentInfoEvent(Arguments args)
        {
            TraceObjectEventArgs(EventID.eAgentInfoEvent, args,
                "OnAgentInfoEvent", TraceLevel.EVT_HI, TraceLevel.EVT_HI_PARM);

            // Forwarded unchanged; OnEvent has already merged the fields into the properties.
            FireEvent(EventType.eAgentEvent, EventID.eAgentInfoEvent, args);
            return CilError.CIL_OK;
        }

        // OnMonitoredAgentInfoEvent
        protected internal virtual CilError OnMonitoredAgentInfoEvent(Arguments args)
        {
            TraceObjectEventArgs(EventID.eMonitoredAgentInfoEvent, args,
                "OnMonitoredAgentInfoEvent", TraceLevel.EVT_HI, TraceLevel.EVT_HI_PARM);

            // Forwarded unchanged, like the agent's own info event.
            FireEvent(EventType.eAgentEvent, EventID.eMonitoredAgentInfoEvent, args);
            return CilError.CIL_OK;
        }

        // OnSetAgentModeEvent
        protected internal virtual CilError OnSetAgentModeEvent(Arguments args)
        {
            // Rebuilds the session's failover bitmask from the CTIOS_SYSTEM block. The CTI driver,
            // the CTI server, the central controller and this agent's peripheral each set or clear
            // their bit, store the bitmask and notify the application, and a component missing
            // from the message counts as offline. After forwarding the event, a waiting auto-login
            // starts once everything is online.
            TraceObjectEventArgs(EventID.eSetAgentModeEvent, args,
                "OnSetAgentModeEvent", TraceLevel.EVT_HI, TraceLevel.EVT_HI_PARM);

            if (m_session == null)
            {
                // Without a session nothing is updated, and CIL_OK is still returned.
                LOGBYID(TraceLevel.CRIT, "OnSetAgentModeEvent, ERROR: Null session pointer.");
                return CilError.CIL_OK;
            }

            // Starts from the session's current bitmask, so bits this method does not touch keep
            // their values.
            SystemStatus status = m_session.GetSystemStatus();

            // Who is it (redundant application, cti server driver, central controller, peripheral)
            Arguments systemArgs;

            // check system equipment states in session
            bool bret = args.GetValueArray(Keywords.Enum_CtiOs.CTIOS_SYSTEM, out systemArgs);
            if (!bret)
            {
                // A message without CTIOS_SYSTEM replaces the whole bitmask with
                // FAILOVER_SYS_ALL_OFFLINE and returns before forwarding the event or attempting
                // an auto-login.
                LOGBYID(TraceLevel.CRIT, "OnSetAgentModeEvent, ERROR: No system status in message. Setting to OFFLINE.");
                status = SystemStatus.FAILOVER_SYS_ALL_OFFLINE;
                m_session.SetSystemStatus(status);
                return CilError.CIL_OK;
            }
            else
            {
                bool bCTIDriverOL;
                bret = systemArgs.GetValueBool(Keywords.Enum_CtiOs.CTIOS_CTIDRIVERONLINE, out bCTIDriverOL);
                if (bret)
                {
                    if (bCTIDriverOL == false)
                    {
                        // The BIT_OFF constants are used as AND masks and the BIT_ON constants as
                        // OR masks. After each component update the bitmask is stored before
                        // NotifyOfSystemStatus reads it.
                        status = status & SystemStatus.FAILOVER_SYS_CTISERVERDRIVER_ONLINE_BIT_OFF;
                        m_session.SetSystemStatus(status);
                        NotifyOfSystemStatus(SystemEvent.eSysCtiServerDriverOffline);
                    }
                    else
                    {
                        status = status | SystemStatus.FAILOVER_SYS_CTISERVERDRIVER_ONLINE_BIT_ON;
                        m_session.SetSystemStatus(status);
                        NotifyOfSystemStatus(SystemEvent.eSysCtiServerDriverOnline);
                    }
                }
                else
                {
                    // A missing driver flag is handled exactly like an explicit offline report,
                    // with an extra warning.
                    status = status & SystemStatus.FAILOVER_SYS_CTISERVERDRIVER_ONLINE_BIT_OFF;
                    m_session.SetSystemStatus(status);
                    NotifyOfSystemStatus(SystemEvent.eSysCtiServerDriverOffline);
                    LOGBYID(TraceLevel.WARN, "OnSetAgentModeEvent, WARNING No CTI Driver status in message. Setting to OFFLINE.");
                }

                bool bCTIServerOL;
                bret = systemArgs.GetValueBool(Keywords.Enum_CtiOs.CTIOS_CTISERVERONLINE, out bCTIServerOL);
                if (bret)
                {
                    if (bCTIServerOL)
                    {
                        // The CTI server bit follows the same set, store and notify pattern.
                        status = status | SystemStatus.FAILOVER_SYS_CTISERVER_ONLINE_BIT_ON;
                        m_session.SetSystemStatus(status);
                        NotifyOfSystemStatus(SystemEvent.eSysCtiServerOnline);
                    }
                    else
                    {
                        status = status & SystemStatus.FAILOVER_SYS_CTISERVER_ONLINE_BIT_OFF;
                        m_session.SetSystemStatus(status);
                        NotifyOfSystemStatus(SystemEvent.eSysCtiServerOffline);
                    }
                }
                else
                {
                    status = status & SystemStatus.FAILOVER_SYS_CTISERVER_ONLINE_BIT_OFF;
                    m_session.SetSystemStatus(status);
                    NotifyOfSystemStatus(SystemEvent.eSysCtiServerOffline);
                    LOGBYID(TraceLevel.WARN, "OnSetAgentModeEvent, WARNING No CTI Server status in message. Setting to OFFLINE");
                }

                bool bCentralController;
                bret = systemArgs.GetValueBool(Keywords.Enum_CtiOs.CTIOS_CENTRALCONTROLLERONLINE, out bCentralController);
                if (bret)
                {
                    if (bCentralController)
                    {
                        // The central controller bit follows the same pattern as well.
                        status = status | SystemStatus.FAILOVER_SYS_CENTRALCONTROLLER_ONLINE_BIT_ON;
                        m_session.SetSystemStatus(status);
                        NotifyOfSystemStatus(SystemEvent.eSysCentralControllerOnline);
                    }
                    else
                    {
                        status = status & SystemStatus.FAILOVER_SYS_CENTRALCONTROLLER_ONLINE_BIT_OFF;
                        m_session.SetSystemStatus(status);
                        NotifyOfSystemStatus(SystemEvent.eSysCentralControllerOffline);
                    }
                }
                else
                {
                    status = status & SystemStatus.FAILOVER_SYS_CENTRALCONTROLLER_ONLINE_BIT_OFF;
                    m_session.SetSystemStatus(status);
                    NotifyOfSystemStatus(SystemEvent.eSysCentralControllerOffline);
                    LOGBYID(TraceLevel.WARN, "OnSetAgentModeEvent, WARNING No Central Controller status in message. Setting to OFFLINE");
                }

                // Matches the message to a peripheral in the system status      
                bool periphFound = false;
                // The peripheral table replaces systemArgs itself; the three top-level flags have
                // already been read by now.
                bret = systemArgs.GetValueArray(Keywords.Enum_CtiOs.CTIOS_PERIPHERALONLINESTATUS, out systemArgs);
                if (bret)
                {
                    string key;
                    int peripTable = 0;
                    int elemCount = systemArgs.NumElements();
                    int peripheralID;
                    // The table's keys are peripheral IDs written as decimal strings. For example,
                    // key "5000" matches an agent whose CTIOS_PERIPHERALID is 5000. An agent
                    // without a peripheral ID searches for 0.
                    bret = GetValueInt(Keywords.Enum_CtiOs.CTIOS_PERIPHERALID, out peripheralID);
                    if (!bret) peripheralID = 0;
                    {
                        for (int i = 1; i <= elemCount; i++)
                        {
                            try
                            {
                                bool bperipheralOL;
                                bret = systemArgs.GetElementKey(i, out key);
                                // A key that is not a number throws inside the try; the exception
                                // is logged and the loop moves on to the next key.
                                peripTable = int.Parse(key);
                                if (peripTable == peripheralID)
                                {
                                    periphFound = true;
                                    bret = systemArgs.GetValueBool(key, out bperipheralOL);
                                    // A value that cannot be read as a bool counts as offline.
                                    if (!bret || !bperipheralOL)
                                    {
                                        status = status & SystemStatus.FAILOVER_SYS_PERIPHERAL_ONLINE_BIT_OFF;
                                        m_session.SetSystemStatus(status);
                                        NotifyOfSystemStatus(SystemEvent.eSysPeripheralOffline);
                                    }
                                    else
                                    {
                                        status = status | SystemStatus.FAILOVER_SYS_PERIPHERAL_ONLINE_BIT_ON;
                                        // An online peripheral also sets the peripheral gateway
                                        // bit, while the offline paths clear only the peripheral
                                        // bit.
                                        status = status | SystemStatus.FAILOVER_SYS_PERIPHERAL_GATEWAY_ONLINE_BIT_ON;
                                        m_session.SetSystemStatus(status);
                                        NotifyOfSystemStatus(SystemEvent.eSysPeripheralOnline);
                                    }
                                    // The search stops at the first matching key.
                                    break;
                                }
                            }
                            catch (System.Exception e)
                            {
                                LOG(TraceLevel.CRIT, Utility_Methods.GetExceptionDetails(e));
                            }
                        }
                    }
                }
                // No table at all, or no key matching this peripheral, is reported as an offline
                // peripheral with a warning.
                if (!periphFound)
                {
                    status = status & SystemStatus.FAILOVER_SYS_PERIPHERAL_ONLINE_BIT_OFF;
                    m_session.SetSystemStatus(status);
                    NotifyOfSystemStatus(SystemEvent.eSysPeripheralOffline);
                    LOGBYID(TraceLevel.WARN, "OnSetAgentModeEvent, WARNING No Peripheral status in message. Setting to OFFLINE");
                }

                // Forwarded only after every bit has been updated, so listeners that query the
                // session see the new bitmask.
                FireEvent(EventType.eAgentEvent, EventID.eSetAgentModeEvent, args);

                // The SECOND agent.Login() trigger point
                // This to prevent session state validation failure
                if (IsWaitingToAutoLogin() && m_session.IsFailoverSysAllOnline())
                {
                    SetWaitingToAutoLogin(false); // we need this to avoid login() calling login

                    // Flag that a failure recovery login is in progress
                    SetValue(Keywords.Enum_CtiOs.CTIOS_LOGGINGIN, true);

                    // Empty args make Login, which is now in failure-recovery mode, take its
                    // arguments from the saved login info.
                    LOGBYID(TraceLevel.AVG, "OnSetAgentModeEvent, Initiating auto login.");
                    this.Login(new Arguments());
                }

                // Logs the final bitmask in hexadecimal; for example, a value of 255 prints as
                // "ff".
                LOGBYID(TraceLevel.HI, "OnSetAgentModeEvent, Failover Bitmask = " + Convert.ToString((int)m_session.GetSystemStatus(), 16));
                return CilError.CIL_OK;
            }
        }

        /// <summary>
        /// OnPostLogoutEvent
        /// </summary>
        /// <param name="args"></param>
        /// <returns></returns>
        protected internal virtual CilError OnPostLogoutEvent(Arguments args)
        {
            // Forwards the post-logout event. Then, only when auto-login is enabled, the reason
            // code is FORCED_LOGOUT_REASON_CODE and the system is fully online, it logs in again
            // on the instrument that was logged out.
            TraceObjectEventArgs(EventID.ePostLogoutEvent, args,
                "OnPostLogoutEvent", TraceLevel.EVT_HI, TraceLevel.EVT_HI_PARM);

            // fire the event regardless the agent enablement
            FireEvent(EventType.eAgentEvent, EventID.ePostLogoutEvent, args);

            // if the agent enablement is set to auto login, then attempt to login
            if (this.IsAutoLoginEnabled())
            {
                int reasonCode;
                bool bOK = args.GetValueUShort(Keywords.Enum_CtiOs.CTIOS_REASONCODE, out reasonCode);
                if (!bOK)
                {
                    // A missing reason code returns E_CTIOS_MISSING_ARGUMENT after the event has
                    // already been forwarded; OnEvent does not use this return value.
                    LOGBYID(TraceLevel.CRIT, "OnPostLogoutEvent, Unable to get Event Reason Code");
                    return CilError.E_CTIOS_MISSING_ARGUMENT;
                }

                // If the event reason code was a forced logout...
                if (reasonCode == FORCED_LOGOUT_REASON_CODE)
                {
                    LOGBYID(TraceLevel.HI, "OnPostLogoutEvent, Event was a forced logout, performing an auto-login.");

                    // When the system is not entirely online, no login is attempted, and CIL_OK is
                    // returned.
                    if (m_session.IsFailoverSysAllOnline())
                    {
                        string agentInstrument;
                        // Get the instrument that logged out
                        bOK = args.GetValueString(Keywords.Enum_CtiOs.CTIOS_AGENTINSTRUMENT, out agentInstrument);
                        if (!bOK)
                        {
                            LOGBYID(TraceLevel.CRIT, "OnPostLogoutEvent, Unable to get Agent Instrument");
                            return CilError.E_CTIOS_MISSING_ARGUMENT;
                        }

                        // The FIRST agent.Login() trigger point
                        // Flag that a failure recovery login is in progress
                        SetValue(Keywords.Enum_CtiOs.CTIOS_LOGGINGIN, true);

                        // Login performs integrated login (since it passes throw args)
                        Arguments newArgs = new Arguments();
                        if (newArgs == null)
                        {
                            LOGBYID(TraceLevel.CRIT, "OnPostLogoutEvent, Failed to create Arguments object");
                            return CilError.E_CTIOS_ARGUMENT_ALLOCATION_FAILED;
                        }
                        // Only the instrument is passed. Because CTIOS_LOGGINGIN was just set,
                        // Login takes its recovery branch and overlays the saved arguments on this
                        // one.
                        newArgs.SetValue(Keywords.Enum_CtiOs.CTIOS_AGENTINSTRUMENT, agentInstrument);
                        Login(newArgs);
                    } // failover ok                    
                } // if forced logout
            }
            return CilError.CIL_OK;
        }

        /// <summary>
        ///  OnChatMessageEvent
        /// </summary>
        /// <param name="args"></param>
        /// <returns></returns>
        protected internal virtual CilError OnChatMessageEvent(Arguments args)
        {
            TraceObjectEventArgs(EventID.eChatMessageEvent, args,
                "OnChatMessageEvent", TraceLevel.EVT_HI, TraceLevel.EVT_HI_PARM);

            // Chat messages reach this handler without having been merged into the agent's
            // properties.
            FireEvent(EventType.eAgentEvent, EventID.eChatMessageEvent, args);
            return CilError.CIL_OK;
        }

        /// <summary>
        ///  OnUserMessageEvent
        /// </summary>
        /// <param name="args"></param>
        /// <returns></returns>
        protected internal virtual CilError OnUserMessageEvent(Arguments args)
        {
            TraceObjectEventArgs(EventID.eUserMessageEvent, args,
                "OnUserMessageEvent", TraceLevel.EVT_HI, TraceLevel.EVT_HI_PARM);

            // Forwarded unchanged as an agent event.
            FireEvent(EventType.eAgentEvent, EventID.eUserMessageEvent, args);
            return CilError.CIL_OK;
        }

        protected internal virtual CilError OnNewAgentStatisticsEvent(Arguments args)
        {
            // Traced at the EVT_LOW levels, unlike most handlers in this class, which use the
            // higher levels.
            TraceObjectEventArgs(EventID.eOnNewAgentStatisticsEvent, args,
                "OnNewAgentStatisticsEvent", TraceLevel.EVT_LOW, TraceLevel.EVT_LOW_PARM);

            FireEvent(EventType.eAgentEvent, EventID.eOnNewAgentStatisticsEvent, args);

            return CilError.CIL_OK;
        }

        protected internal virtual CilError OnControlFailureConf(Arguments args)
        {
            // Handles a failed control request. It ends any pending login and turns a failed
            // logout into eLogoutFailedEvent. If the object manager is blocking all events, it
            // disables events and disconnects the session instead of forwarding the failure.
            TraceObjectEventArgs(EventID.eControlFailureConf, args,
                "OnControlFailureConf", TraceLevel.ALWAYS, TraceLevel.EVT_HI);

            if (args == null)
            {
                LOGBYID(TraceLevel.WARN, "OnControlFailureConf, Argument \"args\" is null");
                return CilError.E_CTIOS_INVALID_ARGUMENT;
            }

            // CTIOS_OBJECTID is set to 2 on the forwarded args; OnFailureConf does the same.
            args.SetValue(Keywords.Enum_CtiOs.CTIOS_OBJECTID, 2);

            // if in the middle of a login operation, worry not, control failure may happen we don't care
            if (GetLoginPending()) SetLoginPending(false);

            // Determine whether failure is caused by a logout request
            lock (m_csAgent)
            {
                // Only a failed eSetAgentStateRequest while a logout is pending counts as a failed
                // logout. Other failed requests leave m_logoutPending set.
                if (m_logoutPending)
                {
                    int failedRequestID;
                    bool bOK = args.GetValueInt(Keywords.Enum_CtiOs.CTIOS_FAILEDREQUESTID, out failedRequestID);
                    if (bOK && (int)EventID.eSetAgentStateRequest == failedRequestID)
                    {
                        FireEvent(EventType.eAgentEvent, EventID.eLogoutFailedEvent, args);
                        m_logoutPending = false;
                    }
                }
            }

            // When all events are blocked, the same shutdown as a rejected login follows: the
            // reduced button mask, failure code 11 with CTIOS_SUPPRESSFIRE set, events disabled,
            // then disconnect. The control failure itself is not forwarded.
            if (m_session.GetObjectManager().GetBlockAllEvents())
            {
                if (args.IsValid(Keywords.Enum_CtiOs.CTIOS_CTIOSAPIRESPONSE))
                    args.SetValueUInt(Keywords.Enum_CtiOs.CTIOS_CTIOSAPIRESPONSE, LOGIN_BUTTON_ENABLEMENT_MASK);
                else
                    args.SetValueUInt(Keywords.Enum_CtiOs.CTIOS_ENABLEMENTMASK, LOGIN_BUTTON_ENABLEMENT_MASK);

                FireEvent(EventType.eButtonEnablementEvent, EventID.eButtonEnablementMaskChange, args);
                args.SetValue(Keywords.Enum_CtiOs.CTIOS_SUPPRESSFIRE, true);

                args.SetValue(Keywords.Enum_CtiOs.CTIOS_FAILURECODE, 11);
                FireEvent(EventType.eSessionEvent, EventID.eCTIOSFailureEvent, args);

                // don't add events to session
                m_session.SetEventsEnabledFlag(false);

                m_session.Disconnect(new Arguments());
            }
            else
            {
                // fire an event to this object's primary event queue
                FireEvent(EventType.eAgentEvent, EventID.eControlFailureConf, args);
            }

            return CilError.CIL_OK;
        }

        protected internal virtual void OnFailureConf(Arguments args)
        {
            // Unlike OnControlFailureConf, this path changes no flags; it only tags the args and
            // forwards them.
            TraceObjectEventArgs(EventID.eFailureConf, args,
                "OnFailureConf", TraceLevel.CRIT, TraceLevel.WARN);

            args.SetValue(Keywords.Enum_CtiOs.CTIOS_OBJECTID, 2);

            FireEvent(EventType.eAgentEvent, EventID.eFailureConf, args);
        }

        protected internal virtual CilError OnSetAgentStateConf(Arguments args)
        {
            TraceObjectEventArgs(EventID.eSetAgentStateConf, args,
                "OnSetAgentStateConf", TraceLevel.EVT_AVG, TraceLevel.EVT_AVG_PARM);

            // Forwarded unchanged. An agent state event still has to arrive before the pending
            // login ends.
            FireEvent(EventType.eAgentEvent, EventID.eSetAgentStateConf, args);
            return CilError.CIL_OK;
        }

        protected internal virtual CilError OnUserMessageConf(Arguments args)
        {
            TraceObjectEventArgs(EventID.eUserMessageConf, args,
                "OnUserMessageConf", TraceLevel.EVT_AVG, TraceLevel.EVT_AVG_PARM);

            // Forwarded unchanged.
            FireEvent(EventType.eAgentEvent, EventID.eUserMessageConf, args);
            return CilError.CIL_OK;
        }

        protected internal virtual CilError OnMakeCallConf(Arguments args)
        {
            TraceObjectEventArgs(EventID.eMakeCallConf, args,
                "OnMakeCallConf", TraceLevel.EVT_AVG, TraceLevel.EVT_AVG_PARM);

            // Forwarded unchanged; this class keeps no call state for the call that was placed.
            FireEvent(EventType.eAgentEvent, EventID.eMakeCallConf, args);
            return CilError.CIL_OK;
        }

        protected internal virtual CilError OnMakePredictiveCallConf(Arguments args)
        {
            TraceObjectEventArgs(EventID.eMakePredictiveCallConf, args,
                "OnMakePredictiveCallConf", TraceLevel.EVT_AVG, TraceLevel.EVT_AVG_PARM);

            // Forwarded unchanged.
            FireEvent(EventType.eAgentEvent, EventID.eMakePredictiveCallConf, args);
            return CilError.CIL_OK;
        }

        /// <summary>
        /// OnButtonEnablementMaskChange
        /// </summary>
        /// <param name="args"></param>
        /// <returns></returns>
        protected internal virtual CilError OnButtonEnablementMaskChange(Arguments args)
        {
            TraceObjectEventArgs(EventID.eButtonEnablementMaskChange, args, "OnButtonEnablementMaskChange",
                                 TraceLevel.EVT_AVG, TraceLevel.EVT_AVG_PARM);

            // Fired as a button-enablement event rather than an agent event, which matches how the
            // rejection paths fire their reduced mask.
            FireEvent(EventType.eButtonEnablementEvent, EventID.eButtonEnablementMaskChange, args);

            return CilError.CIL_OK;
        }

        /// <summary>
        /// OnEmergencyCallEvent
        /// </summary>
        /// <param name="args"></param>
        /// <returns></returns>
        protected internal virtual CilError OnEmergencyCallEvent(Arguments args)
        {
            TraceObjectEventArgs(EventID.eEmergencyCallEvent, args, "OnEmergencyCallEvent",
                                 TraceLevel.EVT_AVG, TraceLevel.EVT_AVG_PARM);

            // Forwarded unchanged. The request side is MakeEmergencyCall, which adds the current
            // call's reference.
            FireEvent(EventType.eAgentEvent, EventID.eEmergencyCallEvent, args);

            return CilError.CIL_OK;
        }

        /// <summary>
        /// OnAgentTeamConfigEvent
        /// </summary>
        /// <param name="args"></param>
        /// <returns></returns>
        protected internal virtual CilError OnAgentTeamConfigEvent(Arguments args)
        {
            TraceObjectEventArgs(EventID.eAgentTeamConfigEvent, args, "OnAgentTeamConfigEvent",
                                 TraceLevel.EVT_HI, TraceLevel.EVT_AVG_PARM);

            // Forwarded unchanged.
            FireEvent(EventType.eAgentEvent, EventID.eAgentTeamConfigEvent, args);

            return CilError.CIL_OK;
        }

        /// <summary>
        /// OnNewAgentTeamMember
        /// </summary>
        /// <param name="args"></param>
        /// <returns></returns>
        protected internal virtual CilError OnNewAgentTeamMember(Arguments args)
        {
            TraceObjectEventArgs(EventID.eNewAgentTeamMember, args, "OnNewAgentTeamMember",
                TraceLevel.EVT_HI, TraceLevel.EVT_AVG_PARM);

            // Forwarded unchanged.
            FireEvent(EventType.eAgentEvent, EventID.eNewAgentTeamMember, args);

            return CilError.CIL_OK;
        }

        /// <summary>
        /// OnSupervisorButtonChange whether to show the buttons or not
        /// </summary>
        /// <param name="args"></param>
        /// <returns></returns>
        protected internal virtual CilError OnSupervisorButtonChange(Arguments args)
        {
            TraceObjectEventArgs(EventID.eSupervisorButtonChange, args, "OnSupervisorButtonChange",
                                 TraceLevel.EVT_AVG, TraceLevel.EVT_AVG_PARM);

            // Also fired as a button-enablement event, not an agent event.
            FireEvent(EventType.eButtonEnablementEvent, EventID.eSupervisorButtonChange, args);

            return CilError.CIL_OK;
        }

        /// <summary>
        /// OnStartMonitoringAgentEvent
        /// </summary>
        /// <param name="args"></param>
        /// <returns></returns>
        protected internal virtual CilError OnStartMonitoringAgentEvent(Arguments args)
        {
            TraceObjectEventArgs(EventID.eStartMonitoringAgentEvent, args,
                "OnStartMonitoringAgentEvent", TraceLevel.EVT_HI, TraceLevel.EVT_AVG_PARM);

            // Forwarded unchanged. The monitored agent was already recorded when
            // StartMonitoringAgent sent its request.
            FireEvent(EventType.eAgentEvent, EventID.eStartMonitoringAgentEvent, args);

            return CilError.CIL_OK;
        }

        /// <summary>
        /// OnStopMonitoringAgentEvent
        /// </summary>
        /// <param name="args"></param>
        /// <returns></returns>
        protected internal virtual CilError OnStopMonitoringAgentEvent(Arguments args)
        {
            TraceObjectEventArgs(EventID.eStopMonitoringAgentEvent, args,
                "OnStopMonitoringAgentEvent", TraceLevel.EVT_HI, TraceLevel.EVT_AVG_PARM);

            // Forwarded unchanged.
            FireEvent(EventType.eAgentEvent, EventID.eStopMonitoringAgentEvent, args);

            return CilError.CIL_OK;
        }

        /// <summary>
        /// OnMonitoredAgentStateChange
        /// </summary>
        /// <param name="args"></param>
        /// <returns></returns>
        protected internal virtual CilError OnMonitoredAgentStateChange(Arguments args)
        {
            TraceObjectEventArgs(EventID.eMonitoredAgentStateChange, args,
                "OnMonitoredAgentStateChange", TraceLevel.EVT_HI, TraceLevel.EVT_AVG_PARM);

            // Server might send us a different agent ID
            // This will make the agent objects map to the same agentID
            string agentID;
            // This rewrite happens after OnEvent has already merged the original args into this
            // agent's properties, so it changes only the event being forwarded. When the reference
            // is missing, the agent ID sent by the server is kept.
            if (args.GetValueString(Keywords.Enum_CtiOs.CTIOS_AGENTREFERENCE, out agentID))
                args.SetValue(Keywords.Enum_CtiOs.CTIOS_AGENTID, agentID);
            else
                LOGBYID(TraceLevel.WARN, "OnMonitoredAgentStateChange: ERROR - No AGENTREFERENCE present in event args");

            args.SetValue(Keywords.Enum_CtiOs.CTIOS_MONITORING, true);

            FireEvent(EventType.eAgentEvent, EventID.eMonitoredAgentStateChange, args);

            return CilError.CIL_OK;
        }

        /// <summary>
        /// OnMonitoredCallEvent
        /// </summary>
        /// <param name="args"></param>
        /// <returns></returns>
        protected internal virtual CilError OnMonitoredCallEvent(Arguments args)
        {
            TraceObjectEventArgs(EventID.eMonitoredCallEvent, args,
                "OnMonitoredCallEvent", TraceLevel.EVT_HI, TraceLevel.EVT_AVG_PARM);

            // Forwarded unchanged.
            FireEvent(EventType.eAgentEvent, EventID.eMonitoredCallEvent, args);

            return CilError.CIL_OK;
        }

        /// <summary>
        /// OnAgentDeskSettingsConf
        /// </summary>
        /// <param name="args"></param>
        /// <returns></returns>
        protected internal virtual CilError OnAgentDeskSettingsConf(Arguments args)
        {
            TraceObjectEventArgs(EventID.eAgentDeskSettingsConf, args,
                "OnAgentDeskSettingsConf", TraceLevel.EVT_HI, TraceLevel.EVT_AVG_PARM);

            // Forwarded unchanged.
            FireEvent(EventType.eAgentEvent, EventID.eAgentDeskSettingsConf, args);

            return CilError.CIL_OK;
        }

        /// <summary>
        /// SetAgentProperties
        /// </summary>
        /// <param name="args"></param>
        /// <returns></returns>
        protected internal virtual CilError SetAgentProperties(Arguments args)
        {
            // Check for variable inconsistencies
            if (args == null)
            {
                LOGBYID(TraceLevel.CRIT, "SetAgentProperties, Argument \"args\" is null");
                return CilError.E_CTIOS_INVALID_ARGUMENT;
            }

            // Don't always expect to get the unique ID
            string uniqueObjectID;
            // The unique object ID is stored through SetUniqueObjectID. The generic copy below
            // skips that key.
            if (args.IsValid(Keywords.Enum_CtiOs.CTIOS_UNIQUEOBJECTID))
            {
                args.GetValueString(Keywords.Enum_CtiOs.CTIOS_UNIQUEOBJECTID, out uniqueObjectID);
                SetUniqueObjectID(uniqueObjectID);
            }
            // Merges an Arguments set into the agent's properties and maintains a numbered
            // skill-group list, "SkillGroup[1]" to "SkillGroup[n]", with n stored in
            // CTIOS_NUMSKILLGROUPS. Nested skill-group entries are matched by skill group number
            // and updated or appended. A flat skill-group message, with CTIOS_SKILLGROUPNUMBER at
            // the top level, updates, appends or removes one entry, and the list is compacted
            // after a removal.
            LOGBYID(TraceLevel.METHOD_AVG, "SetAgentProperties()");
            if (ISENABLED(TraceLevel.AVG)) LOGBYID(TraceLevel.AVG, "SetAgentProperties, " + args);

            CilError cilError = CilError.CIL_OK;
            bool updateAllArgs = true;

            int lastEvent;
            bool bOK = GetValueInt(Keywords.Enum_CtiOs.CTIOS_EVENT, out lastEvent);
            if (!bOK) lastEvent = 0;
            // have we seen the number of skill groups expected within this nested Arguments structure?
            bool skillGroupExpected = false;
            // skillGroupExpected only decides whether "SkillGroup[" keys in this message are
            // handled as nested entries. The count comes from the agent's stored
            // CTIOS_NUMSKILLGROUPS, or 0 if none is stored.
            if (args.IsValid(Keywords.Enum_CtiOs.CTIOS_NUMSKILLGROUPS))
                skillGroupExpected = true;
            int numSkillGroups;
            bOK = GetValueInt(Keywords.Enum_CtiOs.CTIOS_NUMSKILLGROUPS, out numSkillGroups);
            if (!bOK) numSkillGroups = 0;
            string msg;
            if (skillGroupExpected)
            {
                msg = string.Format("SetAgentProperties, Starting CTIOS_NUMSKILLGROUPS = {0}", numSkillGroups);
                LOGBYID(TraceLevel.AVG, msg);
            }

            // If agent is logging in, clear the skill group list
            int localState;
            int newState;
            // Login transition: when the stored state is eLogout or eUnknown and the incoming
            // state is anything else, entries SkillGroup[1] to SkillGroup[n] are removed and the
            // count is reset to 0. For example, a stored eLogout with 3 groups and an incoming
            // eAvailable removes SkillGroup[1] to [3].
            if (this.IsValid(Keywords.Enum_CtiOs.CTIOS_AGENTSTATE)
                && args.IsValid(Keywords.Enum_CtiOs.CTIOS_AGENTSTATE))
            {
                this.GetValueInt(Keywords.Enum_CtiOs.CTIOS_AGENTSTATE, out localState);
                args.GetValueInt(Keywords.Enum_CtiOs.CTIOS_AGENTSTATE, out newState);
                
                // If agent moves from logged out to logged in, remove all skill groups
                if (((int)AgentState.eLogout == localState || (int)AgentState.eUnknown == localState) &&
                    ((int)AgentState.eLogout != newState && (int)AgentState.eUnknown != newState))
                {
                    string skillGroupID;
                    for (int i = 1; i <= numSkillGroups; i++)
                    {
                        skillGroupID = "SkillGroup[" + i + "]";
                        m_arProperties.RemoveItem(skillGroupID);
                    }
                    LOGBYID(TraceLevel.AVG, "SetAgentProperties, Resetting CTIOS_NUMSKILLGROUPS to 0");
                    this.SetValue(Keywords.Enum_CtiOs.CTIOS_NUMSKILLGROUPS, 0);
                    numSkillGroups = 0;
                }
            }

            string key;
            Arg value;
            Arguments skillGroup;
            int skillGroupNum;
            int skillGroupNumIncomingMessage = 0;
            int index = 1;
            // Overwrite previous properties
            for (int i = 1; updateAllArgs && i <= args.NumElements(); ++i)
            {
                // The loop stops at the first key that SetValue rejects, because updateAllArgs
                // becomes false; keys after it in the message are not stored.
                value = null;

                // get current element from arguments
                bOK = args.GetElementKey(i, out key);
                // Elements whose key or value cannot be read are skipped rather than treated as
                // errors.
                if (!bOK)
                {
                    LOGBYID(TraceLevel.WARN, "SetAgentProperties, ElementKey is null");
                    continue;
                }
                bOK = args.GetElement(i, out value);
                if (!bOK)
                {
                    LOGBYID(TraceLevel.WARN, "SetAgentProperties, Failed to get element(" + i + "), Key: " + key);
                    continue;
                }

                // flag to whether this property is to be ignored
                bool updateProperty = true;
                // Check to see if this is a skill group
                if (skillGroupExpected && key.StartsWith("SkillGroup["))
                {
                    // A nested entry is an Arguments that holds at least CTIOS_SKILLGROUPNUMBER.
                    // An entry missing the array or the number is skipped entirely, including the
                    // generic copy.
                    bOK = args.GetValueArray(key, out skillGroup);
                    if (!bOK)
                    {
                        LOGBYID(TraceLevel.WARN, "SetAgentProperties, Failed to get SkillGroup Array: " + key);
                        continue;
                    }

                    bOK = skillGroup.GetValueInt(Keywords.Enum_CtiOs.CTIOS_SKILLGROUPNUMBER, out skillGroupNumIncomingMessage);
                    if (!bOK)
                    {
                        LOGBYID(TraceLevel.WARN, "SetAgentProperties, Failed to get Incoming SkillGroup Number");
                        continue;
                    }

                    index = skillGroupNumIncomingMessage;

                    // Check for login bit off event - remove if OFF
                    int loginState;
                    // A nested entry whose state is eLogout or eUnknown is dropped, and an
                    // existing list entry with the same number is left in place. An entry with no
                    // readable state is still kept.
                    bOK = skillGroup.GetValueInt(Keywords.Enum_CtiOs.CTIOS_SKILLGROUPSTATE, out loginState);
                    if (!bOK)
                    {
                        msg = string.Format("SetAgentProperties, Failed to get Incoming SkillGroup State for skill {0}", index);
                        LOGBYID(TraceLevel.AVG, msg);
                    }
                    else if ((loginState == (int)AgentState.eLogout) || (loginState == (int)AgentState.eUnknown))
                    {
                        msg = string.Format("SetAgentProperties, Incoming SkillGroup {0} State is not logged in. Discarding property", index);
                        LOGBYID(TraceLevel.AVG, msg);
                        continue;
                    }

                    // determine whether this skillgroup already exists in the list by comparing 
                    // skill group numbers
                    bool foundInList = false;
                    string skillGroupID;
                    // Linear search of the stored list by skill group number. For example, an
                    // incoming number 12 replaces whichever SkillGroup[j] already holds number 12,
                    // keeping its position.
                    for (int j = 1; j <= numSkillGroups; ++j)
                    {
                        skillGroupID = "SkillGroup[" + j + "]";

                        bOK = GetValueArray(skillGroupID, out skillGroup);
                        if (!bOK)
                            LOGBYID(TraceLevel.WARN, "SetAgentProperties, Failed to get SkillGroup array: " + skillGroupID);
                        else
                        {
                            bOK = skillGroup.GetValueInt(Keywords.Enum_CtiOs.CTIOS_SKILLGROUPNUMBER, out skillGroupNum);
                            if (!bOK)
                                LOGBYID(TraceLevel.WARN, "SetAgentProperties, Failed to get CTIOS_SKILLGROUPNUMBER for index " + j
                                    + " from agent object");
                            else
                            {
                                if (skillGroupNumIncomingMessage == skillGroupNum)
                                {
                                    foundInList = true;
                                    updateProperty = false;
                                    SetValue(skillGroupID, value);
                                    break;
                                }
                            }
                        }
                    }

                    // A new number is appended at position n+1 and the count is stored. For
                    // example, with 2 entries a new group becomes SkillGroup[3] and
                    // CTIOS_NUMSKILLGROUPS becomes 3.
                    if (!foundInList)
                    {
                        // Skill group not found in list, so add at the end to list
                        updateProperty = false;
                        numSkillGroups += 1;
                        skillGroupID = "SkillGroup[" + numSkillGroups + "]";
                        SetValue(skillGroupID, value);
                        msg = string.Format("SetAgentProperties, Setting CTIOS_NUMSKILLGROUPS to {0}", numSkillGroups);
                        LOGBYID(TraceLevel.AVG, msg);
                        SetValue(Keywords.Enum_CtiOs.CTIOS_NUMSKILLGROUPS, numSkillGroups);
                    }
                }

                // unique ID is discarded because it is the same as the session
                if (updateProperty &&
                    key.CompareTo(Keywords.String_CtiOs.S_UNIQUEOBJECTID) != 0)
                {
                    // Keys handled as skill groups have updateProperty set to false and are not
                    // copied again under their incoming name. For example, an incoming
                    // "SkillGroup[1]" for number 12 is stored where 12 already sits, such as
                    // SkillGroup[3], and not at SkillGroup[1].
                    updateAllArgs = SetValue(key, value);
                    // Only the first rejection is recorded, since the loop ends at that point.
                    if (!updateAllArgs) cilError = CilError.E_CTIOS_INVALID_PROPERTY;
                }
            } // end 

            // Event filtering happens here
            // this part of the code takes care of the 2 special keywords that had to do with
            // skill groups: "REASONCODE" and "LOGIN BIT" 
            bOK = args.GetValueInt(Keywords.Enum_CtiOs.CTIOS_SKILLGROUPNUMBER, out index);
            // Flat skill-group message: a top-level CTIOS_SKILLGROUPNUMBER other than -1 names one
            // group to update, add or remove.
            if (bOK && -1 != index)
            {
                // Determine whether the message indicates an agent is logged out of skill group (login bit)
                bool logout = false;

                // To determine if event message is off hook, and logged out of skill group 
                // an event message of logged out of skill group and OffHook with Reason Code
                if (args.IsValid(Keywords.Enum_CtiOs.CTIOS_SKILLGROUPSTATE) &&
                    args.IsValid(Keywords.Enum_CtiOs.CTIOS_REASONCODE))
                {
                    int loginState;
                    args.GetValueInt(Keywords.Enum_CtiOs.CTIOS_SKILLGROUPSTATE, out loginState);
                    int reasonCode;
                    args.GetValueInt(Keywords.Enum_CtiOs.CTIOS_REASONCODE, out reasonCode);

                    // Removal needs both a skill group state of eLogout or eUnknown and
                    // OFFHOOK_REASON_CODE. For example, state eLogout with any other reason
                    // updates the entry instead of removing it.
                    if (loginState == (int)AgentState.eLogout || loginState == (int)AgentState.eUnknown)
                        if (reasonCode == OFFHOOK_REASON_CODE)
                        {
                            LOGBYID(TraceLevel.HI, "SetAgentProperties, Marking skill group " + index + " for removal");
                            logout = true;
                        }
                }

                // Determine whether a skill group addition/removal need to be made
                bool exists = false;
                int position = 0;
                string skillGroupID;
                // Search by number. A match is either removed, for a logout, or replaced with a
                // new Arguments built from the message's skill-group fields.
                for (int i = 1; i <= numSkillGroups; ++i)
                {
                    skillGroupID = "SkillGroup[" + i + "]";

                    bOK = GetValueArray(skillGroupID, out skillGroup);
                    if (!bOK)
                    {
                        // Stored entries that cannot be read, or that have no number, are skipped.
                        continue;
                    }
                    bOK = skillGroup.GetValueInt(Keywords.Enum_CtiOs.CTIOS_SKILLGROUPNUMBER, out skillGroupNum);
                    if (!bOK)
                    {
                        continue;
                    }

                    // found match
                    if (index == skillGroupNum)
                    {
                        exists = true;

                        // Remove from skill group list
                        if (logout)
                        {
                            // Removal leaves a gap at position i; the compaction below fills it.
                            m_arProperties.RemoveItem(skillGroupID);
                            position = i;
                            if (ISENABLED(TraceLevel.HI))
                            {
                                LOGBYID(TraceLevel.HI, "SetAgentProperties, Removing: " + skillGroupID + ", Number: " + skillGroupNum);
                            }
                        }
                        // Update with incoming information
                        else
                        {
                            // The replacement holds only those of the number, ID, state and
                            // priority fields that the message carries; any other fields of the
                            // old entry are dropped.
                            Arguments sg = new Arguments();
                            bOK = args.GetValue(Keywords.Enum_CtiOs.CTIOS_SKILLGROUPNUMBER, out value);
                            if (bOK)
                                sg.SetValue(Keywords.Enum_CtiOs.CTIOS_SKILLGROUPNUMBER, value);
                            bOK = args.GetValue(Keywords.Enum_CtiOs.CTIOS_SKILLGROUPID, out value);
                            if (bOK)
                                sg.SetValue(Keywords.Enum_CtiOs.CTIOS_SKILLGROUPID, value);
                            bOK = args.GetValue(Keywords.Enum_CtiOs.CTIOS_SKILLGROUPSTATE, out value);
                            if (bOK)
                                sg.SetValue(Keywords.Enum_CtiOs.CTIOS_SKILLGROUPSTATE, value);
                            bOK = args.GetValue(Keywords.Enum_CtiOs.CTIOS_SKILLGROUPPRIORITY, out value);
                            if (bOK)
                                sg.SetValue(Keywords.Enum_CtiOs.CTIOS_SKILLGROUPPRIORITY, value);

                            if (ISENABLED(TraceLevel.AVG))
                                LOGBYID(TraceLevel.AVG, "SetAgentProperties, Updating: "
                                    + skillGroupID + ", SkillNumber: " + skillGroupNum);
                            SetValue(skillGroupID, sg);
                            break;
                        }
                    }
                }

                // fix array indices where there are gaps in list
                if (position != 0)
                {
                    // Compaction: each entry after the removed one moves down by one, then the
                    // last slot is removed and the count decremented. For example, removing
                    // position 2 of 4 copies [3] to [2] and [4] to [3], removes [4] and sets the
                    // count to 3.
                    int arrayIndex;
                    for (arrayIndex = position; arrayIndex < numSkillGroups; ++arrayIndex)
                    {
                        LOGBYID(TraceLevel.HI, "SetAgentProperties, Overwriting skill group index " + arrayIndex);

                        string key2 = "SkillGroup[" + (arrayIndex + 1) + "]";
                        bOK = GetValue(key2, out value);
                        if (bOK)
                        {
                            string key3 = "SkillGroup[" + arrayIndex + "]";
                            SetValue(key3, value);
                        }
                        else
                            LOGBYID(TraceLevel.WARN, "SetAgentProperties, Unexpected error: Unable to get SkillGroup["
                                + (arrayIndex + 1) + "] from agent properties");
                    }
                    // The key of the last slot is computed before the count is decremented.
                    key = "SkillGroup[" + numSkillGroups + "]";
                    --numSkillGroups;
                    LOGBYID(TraceLevel.HI, "SetAgentProperties, Number of SkillGroups: " + numSkillGroups);
                    m_arProperties.RemoveItem(key);

                    msg = string.Format("SetAgentProperties, Setting CTIOS_NUMSKILLGROUPS to {0}", numSkillGroups);
                    LOGBYID(TraceLevel.AVG, msg);
                    SetValue(Keywords.Enum_CtiOs.CTIOS_NUMSKILLGROUPS, numSkillGroups);
                }

                // Runs whenever no stored entry matched the number, so the logout flag has no
                // effect for a group that is not in the list.
                if (!exists)
                {
                    // Add to skill group list
                    ++numSkillGroups;
                    string key2 = "SkillGroup[" + numSkillGroups + "]";

                    Arguments sg = new Arguments();
                    bOK = args.GetValue(Keywords.Enum_CtiOs.CTIOS_SKILLGROUPNUMBER, out value);
                    if (bOK)
                        sg.SetValue(Keywords.Enum_CtiOs.CTIOS_SKILLGROUPNUMBER, value);
                    bOK = args.GetValue(Keywords.Enum_CtiOs.CTIOS_SKILLGROUPID, out value);
                    if (bOK)
                        sg.SetValue(Keywords.Enum_CtiOs.CTIOS_SKILLGROUPID, value);
                    bOK = args.GetValue(Keywords.Enum_CtiOs.CTIOS_SKILLGROUPSTATE, out value);
                    if (bOK)
                        sg.SetValue(Keywords.Enum_CtiOs.CTIOS_SKILLGROUPSTATE, value);
                    bOK = args.GetValue(Keywords.Enum_CtiOs.CTIOS_SKILLGROUPPRIORITY, out value);
                    if (bOK)
                        sg.SetValue(Keywords.Enum_CtiOs.CTIOS_SKILLGROUPPRIORITY, value);

                    if (ISENABLED(TraceLevel.HI))
                    {
                        string sn;
                        // Read as a string only for the trace line.
                        args.GetValueString(Keywords.Enum_CtiOs.CTIOS_SKILLGROUPNUMBER, out sn);
                        LOGBYID(TraceLevel.HI, "SetAgentProperties, Adding: "
                                        + key2 + ", SkillNumber: " + sn
                                        + ", Number of Groups: " + numSkillGroups);
                    }

                    SetValue(key2, sg);
                    msg = string.Format("SetAgentProperties, Setting CTIOS_NUMSKILLGROUPS to {0}", numSkillGroups);
                    LOGBYID(TraceLevel.AVG, msg);
                    SetValue(Keywords.Enum_CtiOs.CTIOS_NUMSKILLGROUPS, numSkillGroups);                    
                }
            }
            // Returns CIL_OK or E_CTIOS_INVALID_PROPERTY from the generic copy. Problems in the
            // skill-group bookkeeping are only logged.
            return cilError;
        }

        /// <summary>
        /// SetSession
        /// Binds the agent to a session created after the agent
        /// </summary>
        /// <param name="session"></param>
        public virtual void SetSession(CtiOsSession session)
        {
            // Replaces the session without running InitProp again, so the agent's cached
            // properties are kept.
            LOGBYID(TraceLevel.METHOD_AVG, "SetSession()");
            m_session = session;
        }

        /// <summary>
        /// RequestSupervisorAssist
        /// </summary>
        /// <param name="args"></param>
        /// <returns></returns>
        public virtual CilError RequestSupervisorAssist(Arguments args)
        {
            // check for session reference
            if (args == null)
            {
                LOGBYID(TraceLevel.CRIT, "RequestSupervisorAssist, Argument \"args\" is null");
                return CilError.E_CTIOS_INVALID_ARGUMENT;
            }

            if (m_session == null)
            {
                LOGBYID(TraceLevel.CRIT, "RequestSupervisorAssist, session reference is null");
                return CilError.E_CTIOS_INVALID_SESSION;
            }

            if (!UidIsInitialized())
            {
                LOGBYID(TraceLevel.CRIT, "RequestSupervisorAssist, agent UID not initialized");
                return ReportError(CilError.E_CTIOS_INVALID_OBJECT_STATE);
            }

            Call currentCall;
            // The current call comes from the session, not from this agent. With no current call,
            // the request carries CTIOS_CALLID -1 instead of a CTIOS_CALLREFERENCE.
            currentCall = m_session.GetCurrentCall();
            if (currentCall == null)
            {
                // Server doesn't care, but the id should not be ""
                LOGBYID(TraceLevel.CRIT, "RequestSupervisorAssist, Failed to get current call");
                args.SetValue(Keywords.Enum_CtiOs.CTIOS_CALLID, -1);
            }
            else
            {
                string callID;
                if (!currentCall.GetValueString(Keywords.Enum_CtiOs.CTIOS_UNIQUEOBJECTID, out callID))
                {
                    // A call without a readable unique ID aborts the request with
                    // E_CTIOS_INVALID_PROPERTY, which is returned without ReportError.
                    LOGBYID(TraceLevel.CRIT, "RequestSupervisorAssist, Failed to get unique ID of call");
                    return CilError.E_CTIOS_INVALID_PROPERTY;
                }
                args.SetValue(Keywords.Enum_CtiOs.CTIOS_CALLREFERENCE, callID);
            }

            TraceObjectEventArgs(EventID.eSupervisorAssistRequest, args,
                "RequestSupervisorAssist", TraceLevel.EVT_HI, TraceLevel.EVT_HI_PARM);

            // The answer comes back as eSupervisorAssistConf, which OnEvent forwards without a
            // dedicated handler.
            return ReportError(MakeRequest((int)EventID.eSupervisorAssistRequest, args));
        }

        /// <summary>
        /// MakeEmergencyCall
        /// </summary>
        /// <param name="args"></param>
        /// <returns></returns>
        public virtual CilError MakeEmergencyCall(Arguments args)
        {
            // check for session reference
            if (args == null)
            {
                // Unlike RequestSupervisorAssist, the null-arguments error here goes through
                // ReportError. The call reference is handled the same way.
                LOGBYID(TraceLevel.CRIT, "MakeEmergencyCall, Argument \"args\" is null");
                return ReportError(CilError.E_CTIOS_INVALID_ARGUMENT);
            }

            if (m_session == null)
            {
                LOGBYID(TraceLevel.CRIT, "MakeEmergencyCall, session reference is null");
                return CilError.E_CTIOS_INVALID_SESSION;
            }

            if (!UidIsInitialized())
            {
                LOGBYID(TraceLevel.CRIT, "MakeEmergencyCall, agent UID not initialized");
                return ReportError(CilError.E_CTIOS_INVALID_OBJECT_STATE);
            }

            Call currentCall;
            currentCall = m_session.GetCurrentCall();
            if (currentCall == null)
            {
                // Server doesn't care, but the id should not be ""
                LOGBYID(TraceLevel.CRIT, "MakeEmergencyCall, Failed to get current call");
                args.SetValue(Keywords.Enum_CtiOs.CTIOS_CALLID, -1);
            }
            else
            {
                string callID;
                if (!currentCall.GetValueString(Keywords.Enum_CtiOs.CTIOS_UNIQUEOBJECTID, out callID))
                {
                    LOGBYID(TraceLevel.CRIT, "MakeEmergencyCall, Failed to get unique ID of call");
                    return CilError.E_CTIOS_INVALID_PROPERTY;
                }
                args.SetValue(Keywords.Enum_CtiOs.CTIOS_CALLREFERENCE, callID);
            }

            TraceObjectEventArgs(EventID.eEmergencyCallRequest, args,
                "MakeEmergencyCall", TraceLevel.EVT_HI, TraceLevel.EVT_HI_PARM);

            // The server's reply arrives as eEmergencyCallEvent and is forwarded by
            // OnEmergencyCallEvent.
            return ReportError(MakeRequest((int)EventID.eEmergencyCallRequest, args));
        }

        /// <summary>
        /// ReportBadCallLine
        /// </summary>
        /// <param name="args"></param>
        /// <returns></returns>
        public virtual CilError ReportBadCallLine(Arguments args)
        {
            // check for session reference
            if (args == null)
            {
                LOGBYID(TraceLevel.CRIT, "ReportBadCallLine, Argument \"args\" is null");
                return CilError.E_CTIOS_INVALID_ARGUMENT;
            }

            if (m_session == null)
            {
                LOGBYID(TraceLevel.CRIT, "ReportBadCallLine, session reference is null");
                return CilError.E_CTIOS_INVALID_SESSION;
            }

            if (!UidIsInitialized())
            {
                LOGBYID(TraceLevel.CRIT, "ReportBadCallLine, agent UID not initialized");
                return ReportError(CilError.E_CTIOS_INVALID_OBJECT_STATE);
            }

            // Unlike the two methods above, a missing current call is an error here and returns
            // E_CTIOS_INVALID_PROPERTY instead of sending -1.
            Call call = m_session.GetCurrentCall();
            if (call == null)
            {
                LOGBYID(TraceLevel.CRIT, "ReportBadCallLine, Failed to get current call");
                return CilError.E_CTIOS_INVALID_PROPERTY;
            }

            string callID;
            if (!call.GetValueString(Keywords.Enum_CtiOs.CTIOS_UNIQUEOBJECTID, out callID))
            {
                LOGBYID(TraceLevel.CRIT, "ReportBadCallLine, Failed to get unique ID of call");
                return CilError.E_CTIOS_INVALID_PROPERTY;
            }
            args.SetValue(Keywords.Enum_CtiOs.CTIOS_CALLREFERENCE, callID);

            TraceObjectEventArgs(EventID.eBadCallRequest, args,
                "ReportBadCallLine", TraceLevel.EVT_HI, TraceLevel.EVT_HI_PARM);

            // The confirmation arrives as eBadCallConf and is forwarded by OnEvent without a
            // dedicated handler.
            return ReportError(MakeRequest((int)EventID.eBadCallRequest, args));
        }

        /// <summary>
        /// RequestAgentTeamList
        /// </summary>
        /// <param name="args"></param>
        /// <returns></returns>
        public virtual CilError RequestAgentTeamList(Arguments args)
        {
            if (args == null)
            {
                LOGBYID(TraceLevel.CRIT, "RequestAgentTeamList, Argument \"args\" is null");
                return CilError.E_CTIOS_INVALID_ARGUMENT;
            }

            // Traced before the session check, so a request that is about to be refused still
            // appears in the trace.
            TraceObjectEventArgs(EventID.eGetAllSupervisedAgentsRequest, args,
                "RequestAgentTeamList", TraceLevel.EVT_HI, TraceLevel.EVT_HI_PARM);

            if (m_session == null)
            {
                LOGBYID(TraceLevel.CRIT, "RequestAgentTeamList, session reference is null");
                return CilError.E_CTIOS_INVALID_SESSION;
            }

            if (!UidIsInitialized())
            {
                LOGBYID(TraceLevel.CRIT, "RequestAgentTeamList, agent UID not initialized");
                return ReportError(CilError.E_CTIOS_INVALID_OBJECT_STATE);
            }

            // In the event that this is the first time a supervisor logs in,
            // treat it as if it is a failover recovery situation. Indicate that the client
            // lib will need to recover (and optionally enable watching teams) when
            // the server is brought back online.
            lock (m_csAgent)
            {
                // Set before the request is sent and never cleared in this class, so once a team
                // list has been requested, GetRequestTeamsOnFailover keeps returning true.
                this.m_requestTeamsOnFailover = true;
            }

            return ReportError(MakeRequest((int)EventID.eGetAllSupervisedAgentsRequest, args));
        }

        protected internal virtual bool GetRequestTeamsOnFailover()
        {
            // Read under m_csAgent, the same lock RequestAgentTeamList writes under.
            lock (m_csAgent)
            {
                return this.m_requestTeamsOnFailover;
            }
        }

        /// <summary>
        /// GetMonitoredAgent
        /// </summary>
        /// <returns></returns>
        public virtual Agent GetMonitoredAgent()
        {
            // Returns null when no agent is being monitored, logging a warning on each such call.
            lock (m_csAgent)
            {
                if (m_currentMonitoredAgent == null)
                    LOGBYID(TraceLevel.WARN, "GetMonitoredAgent, m_currentMonitoredAgent is null");
                return m_currentMonitoredAgent;
            }
        }

        /// <summary>
        /// StartMonitoringCall  
        /// </summary>
        /// <param name="args"></param>
        /// <returns></returns>
        public virtual CilError StartMonitoringCall(Arguments args)
        {
            // The whole method runs under m_csAgent, so the validation and the assignment of
            // m_currentMonitoredCall are atomic with respect to SuperviseCall and
            // GetMonitoredCall. No request is sent; the call is only recorded locally.
            lock (m_csAgent)
            {
                // Make sure arg have the correct fields
                if (args == null)
                {
                    LOGBYID(TraceLevel.CRIT, "StartMonitoringCall, Argument \"args\" is null");
                    return CilError.E_CTIOS_INVALID_ARGUMENT;
                }

                string callID;

                // check to see that agent was set to monitor
                bool fieldPresent = args.GetValueString(Keywords.Enum_CtiOs.CTIOS_CALLREFERENCE, out callID);
                // The call reference must be present; without it E_CTIOS_INVALID_ARGUMENT is
                // returned and nothing changes.
                if (!fieldPresent)
                {
                    LOGBYID(TraceLevel.CRIT, "StartMonitoringCall, Missing " + CtiOs_KeyStringMap.GetKeyName(Keywords.Enum_CtiOs.CTIOS_CALLREFERENCE) + " from Arguments");
                    return CilError.E_CTIOS_INVALID_ARGUMENT;
                }

                if (m_session == null)
                {
                    LOGBYID(TraceLevel.CRIT, "StartMonitoringCall, session reference is null");
                    // A missing session also clears any call that was being monitored.
                    m_currentMonitoredCall = null;
                    return CilError.E_CTIOS_INVALID_SESSION;
                }

                if (!UidIsInitialized())
                {
                    LOGBYID(TraceLevel.CRIT, "StartMonitoringCall, agent UID not initialized");
                    return ReportError(CilError.E_CTIOS_INVALID_OBJECT_STATE);
                }

                // Make sure we have a real CtiOsCall object here; get the UID reference first
                CtiOsObject tempCall;
                // Whether the ID resolves is decided by the session's IsValidCall on the looked-up
                // object, not by the lookup's return flag.
                fieldPresent = m_session.GetObjectFromObjectID(callID, out tempCall);
                if ((m_session.IsValidCall((Call)tempCall) == true))
                {
                    m_currentMonitoredCall = (Call)tempCall;
                }
                else
                {
                    // An invalid call leaves the previously monitored call in place.
                    return CilError.E_CTIOS_INVALID_CALL;
                }
            }
            return CilError.CIL_OK;
        }

        /// <summary>
        /// GetMonitoredCall
        /// </summary>
        /// <returns></returns>
        public virtual Call GetMonitoredCall()
        {
            lock (m_csAgent)
            {
                // Returns null when no call is being monitored, logging a warning.
                if (m_currentMonitoredCall == null)
                    LOGBYID(TraceLevel.WARN, "GetMonitoredAgent, m_currentMonitoredCall is null");
                return m_currentMonitoredCall;
            }
        }

        /// <summary>
        /// SuperviseCall
        /// </summary>
        /// <param name="args"></param>
        /// <returns></returns>
        public virtual CilError SuperviseCall(Arguments args)
        {
            if (args == null)
            {
                LOGBYID(TraceLevel.CRIT, "SuperviseCall, Argument \"args\" is null");
                return CilError.E_CTIOS_INVALID_ARGUMENT;
            }

            if (m_session == null)
            {
                LOGBYID(TraceLevel.CRIT, "SuperviseCall, session reference is null");
                return CilError.E_CTIOS_INVALID_SESSION;
            }

            if (!UidIsInitialized())
            {
                LOGBYID(TraceLevel.CRIT, "SuperviseCall, agent UID not initialized");
                return ReportError(CilError.E_CTIOS_INVALID_OBJECT_STATE);
            }

            // Collect the agent and call references for tracing
            string agentID = "";
            // The agent ID, call ID and action are gathered only for the trace line. args is sent
            // as given, so a call ID taken from m_currentMonitoredCall is not added to the
            // request.
            bool isPresent = args.GetValueString(Keywords.Enum_CtiOs.CTIOS_AGENTREFERENCE, out agentID);
            string callID = "";
            isPresent = args.GetValueString(Keywords.Enum_CtiOs.CTIOS_CALLREFERENCE, out callID);

            if (!isPresent)
            {
                lock (m_csAgent)
                {
                    if (m_currentMonitoredCall != null)
                        isPresent = m_currentMonitoredCall.GetValueString(Keywords.Enum_CtiOs.CTIOS_UNIQUEOBJECTID, out callID);
                }
            }

            // The action code is read for tracing only; a missing code shows as -1 in the trace
            // and is not checked.
            int action = -1; // This is an error
            isPresent = args.GetValueInt(Keywords.Enum_CtiOs.CTIOS_ACTIONCODE, out action);
            LOGBYID(TraceLevel.EVT_HI, "SuperviseCall( Action:" + action + ", Agent:" + agentID + ", Call:" + callID + " )");

            return ReportError(MakeRequest((int)EventID.eSuperviseCallRequest, args));
        }

        /// <summary>
        /// StartMonitoringAgent
        /// Sets the agent (supervised agent) for which the supervisor can request state information
        /// and sends the monitor request
        /// </summary>
        /// <param name="args"></param>
        /// <returns></returns>
        public virtual CilError StartMonitoringAgent(Arguments args)
        {
            // check for valid arguments
            if (args == null)
            {
                LOGBYID(TraceLevel.CRIT, "StartMonitoringAgent, Argument \"args\" is null");
                return CilError.E_CTIOS_INVALID_ARGUMENT;
            }

            TraceObjectEventArgs(EventID.eSessionMonitorStartRequest, args, "StartMonitoringAgent",
                TraceLevel.EVT_HI, TraceLevel.EVT_HI_PARM);

            // check for session reference
            if (m_session == null)
            {
                LOGBYID(TraceLevel.CRIT, "StartMonitoringAgent, session reference is null");
                return CilError.E_CTIOS_INVALID_SESSION;
            }

            if (!UidIsInitialized())
            {
                LOGBYID(TraceLevel.CRIT, "StartMonitoringAgent, agent UID not initialized");
                return ReportError(CilError.E_CTIOS_INVALID_OBJECT_STATE);
            }

            // Make sure arg have the correct fields
            string ID;
            // CTIOS_AGENTREFERENCE must name an object the session recognizes as a valid Agent.
            // Only then is that agent recorded and the monitor request sent.
            bool bOK = args.GetValueString(Keywords.Enum_CtiOs.CTIOS_AGENTREFERENCE, out ID);
            if (!bOK)
            {
                LOGBYID(TraceLevel.CRIT, "StartMonitoringAgent, Could not get \""
                    + Calranex.CtiOs.Util.CtiOs_KeyStringMap.GetKeyName(Keywords.Enum_CtiOs.CTIOS_AGENTREFERENCE)
                    + "\" from Arguments");
                return CilError.E_CTIOS_MISSING_ARGUMENT;
            }

            // Done with the checks, proceed with request
            CtiOsObject agentObj;
            // Make sure we have a real CtiOsAgent object here; get the UID reference first
            lock (m_csAgent)
            {
                // The session is checked again while the lock is held.
                if (m_session == null)
                {
                    LOGBYID(TraceLevel.CRIT, "StartMonitoringAgent, session reference is null");
                    return CilError.E_CTIOS_INVALID_SESSION;
                }

                bOK = m_session.GetObjectFromObjectID(ID, out agentObj);
                // An invalid reference returns E_CTIOS_INVALID_AGENT without sending anything, and
                // the previously monitored agent stays in place.
                if ((m_session.IsValidAgent((Agent)agentObj) == true))
                    m_currentMonitoredAgent = (Agent)agentObj;
                else
                    return CilError.E_CTIOS_INVALID_AGENT;
            }

            return ReportError(MakeRequest((int)EventID.eSessionMonitorStartRequest, args));
        }

        /// <summary>
        /// StopMonitoringAgent
        /// </summary>
        /// <param name="args"></param>
        /// <returns></returns>
        public virtual CilError StopMonitoringAgent(Arguments args)
        {
            if (args == null)
            {
                LOGBYID(TraceLevel.CRIT, "StopMonitoringAgent, Argument \"args\" is null");
                return CilError.E_CTIOS_INVALID_ARGUMENT;
            }

            TraceObjectEventArgs(EventID.eSessionMonitorStopRequest, args, "StopMonitoringAgent",
                TraceLevel.EVT_HI, TraceLevel.EVT_HI_PARM);

            // check for session reference
            if (m_session == null)
            {
                LOGBYID(TraceLevel.CRIT, "StopMonitoringAgent, session reference is null");
                return CilError.E_CTIOS_INVALID_SESSION;
            }

            if (!UidIsInitialized())
            {
                LOGBYID(TraceLevel.CRIT, "StopMonitoringAgent, agent UID not initialized");
                return ReportError(CilError.E_CTIOS_INVALID_OBJECT_STATE);
            }

            // erase the monitored agent reference
            // no need to lock
            if (m_currentMonitoredAgent == null)
                LOGBYID(TraceLevel.WARN, "StopMonitoringAgent, m_currentMonitoredAgent is already null");
            // Cleared before the stop request goes out, whatever the result of that request.
            m_currentMonitoredAgent = null;
            return ReportError(MakeRequest((int)EventID.eSessionMonitorStopRequest, args));
        }

        /// <summary>
        /// StartMonitoringAgentTeam
        /// </summary>
        /// <param name="args"></param>
        /// <returns></returns>
        public virtual CilError StartMonitoringAgentTeam(Arguments args)
        {
            if (args == null)
            {
                LOGBYID(TraceLevel.CRIT, "StartMonitoringAgentTeam, Argument \"args\" is null");
                return CilError.E_CTIOS_INVALID_ARGUMENT;
            }

            TraceObjectEventArgs(EventID.eMonitorAgentTeamStartRequest, args, "StartMonitoringAgentTeam",
                TraceLevel.EVT_HI, TraceLevel.EVT_HI_PARM);

            if (m_session == null)
            {
                LOGBYID(TraceLevel.CRIT, "StartMonitoringAgentTeam, session reference is null");
                return CilError.E_CTIOS_INVALID_SESSION;
            }

            if (!UidIsInitialized())
            {
                LOGBYID(TraceLevel.CRIT, "StartMonitoringAgentTeam, agent UID not initialized");
                return ReportError(CilError.E_CTIOS_INVALID_OBJECT_STATE);
            }

            // Team monitoring sets no recovery flag, unlike the all-teams variant.
            return ReportError(MakeRequest((int)EventID.eMonitorAgentTeamStartRequest, args));
        }

        /// <summary>
        /// StopMonitoringAgentTeam
        /// </summary>
        /// <param name="args"></param>
        /// <returns></returns>
        public virtual CilError StopMonitoringAgentTeam(Arguments args)
        {
            if (args == null)
            {
                LOGBYID(TraceLevel.CRIT, "StopMonitoringAgentTeam, Argument \"args\" is null");
                return CilError.E_CTIOS_INVALID_ARGUMENT;
            }

            TraceObjectEventArgs(EventID.eMonitorAgentTeamStopRequest, args, "StopMonitoringAgentTeam",
                TraceLevel.EVT_HI, TraceLevel.EVT_HI_PARM);

            if (m_session == null)
            {
                LOGBYID(TraceLevel.CRIT, "StopMonitoringAgentTeam, session reference is null");
                return CilError.E_CTIOS_INVALID_SESSION;
            }

            if (!UidIsInitialized())
            {
                LOGBYID(TraceLevel.CRIT, "StopMonitoringAgentTeam, agent UID not initialized");
                return ReportError(CilError.E_CTIOS_INVALID_OBJECT_STATE);
            }

            // Passed through unchanged after the usual session and unique ID checks.
            return ReportError(MakeRequest((int)EventID.eMonitorAgentTeamStopRequest, args));
        }

        /// <summary>
        /// StartMonitoringAllAgentTeams
        /// </summary>
        /// <param name="args"></param>
        /// <returns></returns>
        public virtual CilError StartMonitoringAllAgentTeams(Arguments args)
        {
            if (args == null)
            {
                LOGBYID(TraceLevel.CRIT, "StartMonitoringAllAgentTeams, Argument \"args\" is null");
                return CilError.E_CTIOS_INVALID_ARGUMENT;
            }

            TraceObjectEventArgs(EventID.eMonitorAllAgentTeamsRequest, args, "StartMonitoringAllAgentTeams",
                TraceLevel.EVT_HI, TraceLevel.EVT_HI_PARM);

            if (m_session == null)
            {
                LOGBYID(TraceLevel.CRIT, "StartMonitoringAllAgentTeams, session reference is null");
                return CilError.E_CTIOS_INVALID_SESSION;
            }

            if (!UidIsInitialized())
            {
                LOGBYID(TraceLevel.CRIT, "StartMonitoringAllAgentTeams, agent UID not initialized");
                return ReportError(CilError.E_CTIOS_INVALID_OBJECT_STATE);
            }

            // Start and stop share eMonitorAllAgentTeamsRequest; CTIOS_STARTMONITORING set to true
            // or false tells them apart.
            args.SetValue(Keywords.Enum_CtiOs.CTIOS_STARTMONITORING, true);

            lock (m_csAgent)
            {
                // Recorded so that failover recovery can resume watching all teams;
                // GetMonitorTeamsOnFailover reads it.
                this.m_monitorTeamsOnFailover = true;
            }

            return ReportError(MakeRequest((int)EventID.eMonitorAllAgentTeamsRequest, args));
        }

        protected internal virtual bool GetMonitorTeamsOnFailover()
        {
            // Read under the same lock that the start and stop methods write under.
            lock (m_csAgent)
            {
                return this.m_monitorTeamsOnFailover;
            }
        }

        /// <summary>
        /// StopMonitoringAllAgentTeams
        /// </summary>
        /// <param name="args"></param>
        /// <returns></returns>
        public virtual CilError StopMonitoringAllAgentTeams(Arguments args)
        {
            if (args == null)
            {
                LOGBYID(TraceLevel.CRIT, "StopMonitoringAllAgentTeams, Argument \"args\" is null");
                return CilError.E_CTIOS_INVALID_ARGUMENT;
            }

            TraceObjectEventArgs(EventID.eMonitorAllAgentTeamsRequest, args, "StopMonitoringAllAgentTeams",
                TraceLevel.EVT_HI, TraceLevel.EVT_HI_PARM);

            if (m_session == null)
            {
                LOGBYID(TraceLevel.CRIT, "StopMonitoringAllAgentTeams, session reference is null");
                return CilError.E_CTIOS_INVALID_SESSION;
            }

            if (!UidIsInitialized())
            {
                LOGBYID(TraceLevel.CRIT, "StopMonitoringAllAgentTeams, agent UID not initialized");
                return ReportError(CilError.E_CTIOS_INVALID_OBJECT_STATE);
            }

            // False marks this as the stop variant of the shared request, and the recovery flag is
            // cleared to match.
            args.SetValue(Keywords.Enum_CtiOs.CTIOS_STARTMONITORING, false);

            lock (m_csAgent)
            {
                this.m_monitorTeamsOnFailover = false;
            }

            return ReportError(MakeRequest((int)EventID.eMonitorAllAgentTeamsRequest, args));
        }

        /// <summary>
        /// IsAgent
        /// </summary>
        /// <returns></returns>
        public virtual bool IsAgent()
        {
            // Any agent not flagged as a supervisor counts as an agent, including one whose flag
            // is missing.
            return !(IsSupervisor());
        }

        /// <summary>
        /// IsSupervisor
        /// </summary>
        /// <returns></returns>
        public virtual bool IsSupervisor()
        {
            bool isSup = false;

            // A missing or unreadable CTIOS_ISSUPERVISOR reads as false.
            return GetValueBool(Keywords.Enum_CtiOs.CTIOS_ISSUPERVISOR, out isSup) ? isSup : false;
        }

        /// <summary>
        /// IsAutoLoginEnabled
        /// </summary>
        /// <returns></returns>
        public virtual bool IsAutoLoginEnabled()
        {
            bool bOK = false;
            // A missing or unreadable CTIOS_AUTOLOGIN reads as false. InitProp stores 0 here.
            return GetValueBool(Keywords.Enum_CtiOs.CTIOS_AUTOLOGIN, out bOK) ? bOK : false;
        }

        /// <summary>
        /// Reads CTIOS_REJECTIFALREADYLOGIN from the current user profile. A missing profile, a
        /// missing flag or any exception yields false, so a login is rejected only when the profile
        /// explicitly enables it.
        /// </summary>
        public virtual Boolean RejectIfAlreadyLoggedIn()
        {
            try
            {
                LOG(TraceLevel.CRIT, "RejectIfAlreadyLoggedIn, PROFILE CONTENTS: " + GetCurrentProfile());
                Arguments userProfile = GetCurrentProfile();

                Boolean rejectIfAlreadyLoggedIn = false;
                Boolean bOK = false;
                if (userProfile != null)
                {
                    bOK = userProfile.GetValueBool(Keywords.Enum_CtiOs.CTIOS_REJECTIFALREADYLOGIN, out rejectIfAlreadyLoggedIn);
                }

                return bOK ? rejectIfAlreadyLoggedIn : false;
            }
            catch (System.Exception e)
            {
                LOG(TraceLevel.CRIT, Utility_Methods.GetExceptionDetails(e));
                return false;
            }
        }

        /// <summary>
        /// Is a failure recovery login in progress?
        /// This is used by the agent failover logic.
        /// </summary>
        /// <returns></returns>
        public virtual bool IsWaitingFailureRecovery()
        {
            // A missing CTIOS_LOGGINGIN reads as false, meaning no recovery is in progress.
            bool bOK = false;
            return GetValueBool(Keywords.Enum_CtiOs.CTIOS_LOGGINGIN, out bOK) ? bOK : false;
        }

        /// <summary>
        /// Adjust the agent state after a failover has taken place
        /// </summary>
        /// <param name="agentState"></param>
        protected internal virtual void AdjustAgentState(int agentState)
        {
            // Reset the flag
            SetValue(Keywords.Enum_CtiOs.CTIOS_LOGGINGIN, false);

            // Was this not user's original intention?
            int lastState;
            // CTIOS_LOGGINGIN was cleared just before this, which ends failure recovery before any
            // request is sent. A missing last state counts as eUnknown, which matches no case
            // below.
            bool bOK = GetValueInt(Keywords.Enum_CtiOs.CTIOS_LASTAGENTSTATE, out lastState);
            if (!bOK)
                lastState = (int)AgentState.eUnknown;

            // A post-failover state of eTalking is left alone, whatever the last state was.
            if ((AgentState)agentState == AgentState.eTalking)            
                return;

            // These states are restored to available after a failover
            Arguments updateState = new Arguments();
            // If the last saved state was eAvailable, eTalking, eWorkReady or eReserved, and the
            // current state is not already eAvailable, eAvailable is requested. For example, a
            // last state of eWorkReady with a current eNotReady sends a set-state to eAvailable,
            // while a last state of eNotReady sends nothing.
            switch ((AgentState)lastState)
            {
                case AgentState.eAvailable:
                case AgentState.eTalking:
                case AgentState.eWorkReady:
                case AgentState.eReserved:
                    if ((AgentState)agentState != AgentState.eAvailable)
                        updateState.SetValue(Keywords.Enum_CtiOs.CTIOS_AGENTSTATE, (int)AgentState.eAvailable);
                    break;

                default:
                    break;
            }

            // SetAgentState is called only when the switch added the state key.
            if (updateState.NumElements()>0)
                SetAgentState(updateState);
        }

        /// <summary>
        /// Re-enables the agent and skill group statistics that were
        /// enabled before the failover
        /// </summary>
        protected internal virtual void RecoverStatistics()
        {
            // Holds m_csAgent while calling the enable methods, which take the same lock again.
            // .NET monitors are reentrant on the same thread, so this does not block itself. Each
            // enable method sets its flag to true again and still honours the profile veto.
            LOGBYID(TraceLevel.HI, "RecoverStatistics()");
            lock (m_csAgent)
            {
                if (m_enableAgentStatsAfterFail)
                    EnableAgentStatistics( new Arguments() );
                if (m_enableSkillStatsAfterFail)
                    EnableSkillGroupStatistics(new Arguments());
            }
        }

        /// <summary>
        /// SnapshotObjectRequest
        /// </summary>
        /// <param name="args"></param>
        /// <returns></returns>
        public virtual CilError SnapshotObjectRequest(Arguments args)
        {
            if (args == null)
            {
                LOGBYID(TraceLevel.WARN, "SnapshotObjectRequest, Argument \"args\" is null");
                return CilError.E_CTIOS_INVALID_ARGUMENT;
            }

            if (m_session == null)
            {
                LOGBYID(TraceLevel.CRIT, "SnapshotObjectRequest, session reference is null");
                return CilError.E_CTIOS_INVALID_SESSION;
            }

            if (!UidIsInitialized())
            {
                LOGBYID(TraceLevel.CRIT, "SnapshotObjectRequest, agent UID not initialized");
                return ReportError(CilError.E_CTIOS_INVALID_OBJECT_STATE);
            }

            bool bOK;
            // Each of the agent ID, instrument, peripheral ID and CIL reference ID is copied from
            // the cached properties only when the caller left it out and the cached value can be
            // read.
            if (!args.IsValid(Keywords.Enum_CtiOs.CTIOS_AGENTID))
            {
                string agentID;
                bOK = GetValueString(Keywords.Enum_CtiOs.CTIOS_AGENTID, out agentID);
                if (bOK) args.SetValue(Keywords.Enum_CtiOs.CTIOS_AGENTID, agentID);
            }
            
            if (!args.IsValid(Keywords.Enum_CtiOs.CTIOS_AGENTINSTRUMENT))
            {
                string agentInstrument;
                bOK = GetValueString(Keywords.Enum_CtiOs.CTIOS_AGENTINSTRUMENT, out agentInstrument);
                if (bOK) args.SetValue(Keywords.Enum_CtiOs.CTIOS_AGENTINSTRUMENT, agentInstrument);
            }

            if (!args.IsValid(Keywords.Enum_CtiOs.CTIOS_PERIPHERALID))
            {
                int peripheralID;
                bOK = GetValueInt(Keywords.Enum_CtiOs.CTIOS_PERIPHERALID, out peripheralID);
                if (bOK) args.SetValue(Keywords.Enum_CtiOs.CTIOS_PERIPHERALID, peripheralID);
            }

            if (!args.IsValid(Keywords.Enum_CtiOs.CTIOS_CILREFID))
            {
                string cilRefID;
                bOK = GetValueString(Keywords.Enum_CtiOs.CTIOS_CILREFID, out cilRefID);
                if (bOK) args.SetValue(Keywords.Enum_CtiOs.CTIOS_CILREFID, cilRefID);
            }

            TraceObjectEventArgs(EventID.eSnapshotObjectRequest, args,
                "SnapshotObjectRequest", TraceLevel.EVT_HI, TraceLevel.EVT_HI_PARM);

            // The reply, if any, comes back through OnEvent like any other event addressed to this
            // agent.
            return ReportError(MakeRequest((int)EventID.eSnapshotObjectRequest, args));
        }

        /// <summary>
        /// Saves the last agent state for recovery logins
        /// </summary>
        /// <param name="args"></param>
        protected internal virtual void SaveAgentState(Arguments args)
        {
            // Records the last logged-in state for AdjustAgentState. Nothing is recorded while
            // CTIOS_SUPPRESSVALIDATE reads as true on the agent, or when the event carries no
            // reason code.
            bool nonEmergency = true;

            bool waiting;
            bool bOK = GetValueBool(Keywords.Enum_CtiOs.CTIOS_SUPPRESSVALIDATE, out waiting);
            if (bOK) nonEmergency = !waiting;

            // Check for reason code, that may trigger auto-login/emergency login
            int reasonCode;

            bOK = args.GetValueUShort(Keywords.Enum_CtiOs.CTIOS_REASONCODE, out reasonCode);
            // An event without a reason code saves nothing.
            if (!bOK) return;


            // The two forced-logout codes and the phone-out-of-service code save nothing. Any
            // other code saves the event's state if it is neither eLogout nor eUnknown; for
            // example, reason 0 with eAvailable stores eAvailable as CTIOS_LASTAGENTSTATE.
            switch (reasonCode)
            {
                // Can't get agent state info because of these reason codes. Agent should be logged out
                case (int)ReasonCode.CTIOS_SERVER_FORCED_LOGOUT_REASON_CODE:
                case (int)ReasonCode.CTIOS_IPCC_FORCED_LOGOUT_REASON_CODE:
                case (int)ReasonCode.CTIOS_PHONE_OUT_OF_SERVICE_REASON_CODE:
                    {
                        break;
                    }
                default:
                    {
                        int agentState;

                        bOK = args.GetValueInt(Keywords.Enum_CtiOs.CTIOS_AGENTSTATE, out agentState);
                        if (!bOK) return;

                        if ((int)AgentState.eLogout != agentState && (int)AgentState.eUnknown != agentState)
                        {
                            if (nonEmergency)
                                SetValue(Keywords.Enum_CtiOs.CTIOS_LASTAGENTSTATE, agentState);
                        }
                        break;
                    }
            }
        }

        /// <summary>
        /// SetWaitingToAutoLogin
        /// </summary>
        /// <param name="waitingToAutoLogin"></param>
        protected internal virtual void SetWaitingToAutoLogin(bool waitingToAutoLogin)
        {
            // Written under m_csAgent, the lock that IsWaitingToAutoLogin also takes.
            lock (m_csAgent)
            {
                this.m_waitingToAutoLogin = waitingToAutoLogin;
            }
        }

        /// <summary>
        /// IsWaitingToAutoLogin
        /// </summary>
        /// <returns></returns>
        public virtual bool IsWaitingToAutoLogin()
        {
            // OnSetAgentModeEvent checks this before it starts an automatic login.
            lock (m_csAgent)
            {
                return (this.m_waitingToAutoLogin);
            }
        }

        /// <summary>
        /// PrepareForAutoLogin
        /// </summary>
        protected internal virtual void PrepareForAutoLogin()
        {

        }

        /// <summary>
        /// ResetLoginRejectionObsolete
        /// </summary>
        protected internal void ResetLoginRejectionObsolete()
        {
            // Re-arms the already-logged-in check in OnQueryAgentStateConf for the next
            // confirmation.
            m_loginRejectionObsolete = false;
        }
    } // end class
}
