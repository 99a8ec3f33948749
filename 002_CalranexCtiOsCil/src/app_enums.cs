/*
 * Defines the numeric codes shared across the CIL: agent availability and states, argument classes
 * and data types, property attributes, button-enable bit masks, call connection statuses and call
 * types, CilError result codes, object class IDs, consult call types, agent-state event types and
 * desktop types. Most are plain value sets whose members are listed out of numeric order.
 * ButtonEnablement alone is a [Flags] enum over long. It combines single-bit ENABLE_* values with
 * DISABLE_* complements that clear bits when ANDed into a mask.
 */
namespace Calranex.CtiOs.Cil
{
    using System;

    public enum AgentAvailStatus
    {
        eAgentAvailUnknown = -1,
        eApplicationAvail = 2,
        eICMAvail = 1,
        eICMNotAvail = 0
    }

    public enum AgentState
    {
        /// <summary>
        /// Members are declared out of numeric order; the values run from eLogin = 0 to eHold = 10.
        /// </summary>
        eAvailable = 3,
        eBusyOther = 7,
        eHold = 10,
        eLogin = 0,
        eLogout = 1,
        eNotReady = 2,
        eReserved = 8,
        eTalking = 4,
        eUnknown = 9,
        eWorkNotReady = 5,
        eWorkReady = 6
    }

    public enum ArgClassID
    {
        eArg = 1,
        eArgArguments = 5,
        eArguments = 6,
        eCILObjectFactoryArg = 9,
        eCILRefArg = 8,
        eComArg = 4,
        eComArguments = 7,
        eRawArg = 2,
        eRefArg = 3,
        eUnknownArgType = 0
    }

    public enum ArgDataType
    {
        ARG_ARGARRAY = 7,
        ARG_ARGUMENT = 8,
        ARG_BOOL = 5,
        ARG_INT = 1,
        ARG_NOTSET = 0,
        ARG_OBJFACTORY = 10,
        ARG_REFERENCE = 9,
        /// <summary>
        /// The ARG_SERIAL_* codes run from 11 to 0x13 (19), after the plain types 0 to 10.
        /// </summary>
        ARG_SERIAL_INT_AS_BYTE = 14,
        ARG_SERIAL_INT_AS_SHORT = 11,
        ARG_SERIAL_INT_AS_UBYTE = 15,
        ARG_SERIAL_INT_AS_USHORT = 12,
        ARG_SERIAL_SHORT_AS_BYTE = 0x11,
        ARG_SERIAL_SHORT_AS_UBYTE = 0x12,
        ARG_SERIAL_UINT_AS_UBYTE = 0x10,
        ARG_SERIAL_UINT_AS_USHORT = 13,
        ARG_SERIAL_USHORT_AS_UBYTE = 0x13,
        ARG_SHORT = 4,
        ARG_STRING = 6,
        ARG_UINT = 2,
        ARG_USHORT = 3
    }

    public enum Attribute
    {
        CTIOS_ATTRIBUTE_DEFINED_BY = 3,
        CTIOS_ATTRIBUTE_ISARRAY = 5,
        CTIOS_ATTRIBUTE_ISVALID = 4,
        CTIOS_ATTRIBUTE_LENGTH = 1,
        CTIOS_ATTRIBUTE_NUM_ELEMENTS = 6,
        CTIOS_ATTRIBUTE_SIZE = 2,
        CTIOS_ATTRIBUTE_TYPE = 0,
        /// <summary>
        /// CTIOS_ATTRIBUTE_UNKNOWN = -1 lies outside the 0 to 6 range of the defined attributes.
        /// </summary>
        CTIOS_ATTRIBUTE_UNKNOWN = -1
    }

    /// <summary>
    /// The long underlying type keeps 0x80000000 and the 32-bit DISABLE_* masks positive; an int
    /// enum could not hold them.
    /// </summary>
    [Flags]
    public enum ButtonEnablement : long
    {
        /// <summary>
        /// In this first group, each ENABLE_* member is a distinct single bit: 0x1 to 0x200000,
        /// then 0x1000000 to 0x80000000 for the agent-state buttons. DISABLE_ALL is itself one of
        /// these single bits, 0x400000, not a mask.
        /// </summary>
        ENABLE_RELEASE = 2L,
        ENABLE_ANSWER = 1L,            
        ENABLE_MAKECALL = 0x10L,
        ENABLE_HOLD = 4L,
        ENABLE_RETRIEVE = 8L,
        ENABLE_TRANSFER_INIT = 0x20L,
        ENABLE_TRANSFER_COMPLETE = 0x40L,
        ENABLE_SINGLE_STEP_TRANSFER =0x80L,
        ENABLE_CONFERENCE_INIT = 0x100L,
        ENABLE_CONFERENCE_COMPLETE = 0x200L,
        ENABLE_SINGLE_STEP_CONFERENCE = 0x400L,
        ENABLE_ALTERNATE = 0x800L,
        ENABLE_RECONNECT = 0x1000L,
        ENABLE_WRAPUP = 0x2000L,    
        ENABLE_INSIDE_MAKECALL = 0x4000L,
        ENABLE_OUTSIDE_MAKECALL = 0x8000L,
        ENABLE_SUPERVISOR_ASSIST = 0x10000L,
        ENABLE_EMERGENCY_CALL = 0x20000L,
        ENABLE_BAD_LINE_CALL = 0x40000L,
        ENABLE_STATISTICS = 0x80000L,   
        ENABLE_CHAT = 0x100000L,
        ENABLE_RECORD = 0x200000L,
        DISABLE_ALL = 0x400000L,
        ENABLE_LOGIN = 0x1000000L,            
        ENABLE_LOGOUT = 0x2000000L,
        ENABLE_LOGOUT_WITH_REASON =0x4000000L,
        ENABLE_READY = 0x8000000L,
        ENABLE_NOTREADY = 0x10000000L,
        ENABLE_NOTREADY_WITH_REASON = 0x20000000L,
        ENABLE_WORKREADY = 0x40000000L,
        ENABLE_WORKNOTREADY = 0x80000000L,
        /// <summary>
        /// These are 32-bit complements for use with AND. DISABLE_READY (0xF7FFFFFF) clears
        /// 0x8000000, which is ENABLE_READY. DISABLE_NOTREADY (0xCFFFFFFF) clears both not-ready
        /// bits, 0x10000000 and 0x20000000. DISABLE_WORKREADY (0xBFFFFFFF) clears 0x40000000.
        /// </summary>
        DISABLE_READY = 0xF7FFFFFFL,
        DISABLE_NOTREADY = 0xCFFFFFFFL,
        DISABLE_WORKREADY = 0xBFFFFFFFL,
        /// <summary>
        /// A second bit set that reuses the low bits of the first group, so its values only make
        /// sense in a separate mask. Silent monitor and barge-in share bit 0x4.
        /// </summary>
        ENABLE_SET_AGENT_LOGOUT     = 0x0001L,
        ENABLE_SET_AGENT_READY      = 0x0002L,
        ENABLE_SILENTMONITOR        = 0x0004L,
        ENABLE_BARGE_IN             = 0x0004L,
        ENABLE_INTERCEPT            = 0x0008L,
        ENABLE_CLEAR                = 0x0010L,
        /// <summary>
        /// Decimal 32-bit complements of the bits above. 4294967294 is 0xFFFFFFFE and clears 0x1.
        /// DISABLE_SUPERVISE_CALL, 4294967267, is 0xFFFFFFE3 and clears 0x4, 0x8 and 0x10 together.
        /// DISABLE_SET_AGENT_STATE clears 0x1 and 0x2. DISABLE_ALL_AGENT_SELECT, 0xFFFFFFE0, clears
        /// all five low bits.
        /// </summary>
        DISABLE_SET_AGENT_LOGOUT     = 4294967294L,
        DISABLE_SET_AGENT_READY      = 4294967293L,
        DISABLE_SILENTMONITOR        = 4294967291L,
        DISABLE_BARGE_IN             = 4294967291L,
        DISABLE_INTERCEPT            = 4294967287L,
        DISABLE_CLEAR                = 4294967279L,
        DISABLE_SUPERVISE_CALL       = 4294967267L,
        DISABLE_SET_AGENT_STATE      = 4294967292L,
        DISABLE_ALL_AGENT_SELECT     = 4294967264L,
    }

    public enum CallConnectionStatus
    {
        eCallConnectionAlerting = 2,
        eCallConnectionConnect = 3,
        eCallConnectionFail = 6,
        eCallConnectionHold = 4,
        eCallConnectionInitiate = 1,
        /// <summary>
        /// eCallConnectionNone (0xffff, that is 65535) is a separate value from eCallConnectionNull
        /// (0).
        /// </summary>
        eCallConnectionNone = 0xffff,
        eCallConnectionNull = 0,
        eCallConnectionQueued = 5
    }

    public enum CallType
    {
        eCTypeACDIn = 1,
        eCTypeAgentInside = 10,
        eCTypeAgentOut = 8,
        eCTypeAssist = 0x13,
        eCTypeAutoOut = 7,
        eCTypeConference = 15,
        eCTypeConsult = 12,
        eCTypeConsultConference = 14,
        eCTypeConsultOffered = 13,
        eCTypeEmergency = 20,
        eCTypeOffered = 11,
        eCTypeOtherIn = 6,
        eCTypeOut = 9,
        eCTypeOverflowIn = 5,
        eCTypePreRouteACDIn = 2,
        eCTypePreRouteDirectAgent = 3,
        eCTypePreview = 0x11,
        eCTypeReservation = 0x12,
        eCTypeSupervisorBargeIn = 0x17,
        eCTypeSupervisorIntercept = 0x18,
        eCTypeSupervisorMonitor = 0x15,
        eCTypeSupervisorWhisper = 0x16,
        eCTypeTaskRoutedByICM = 0x19,
        eCTypeTaskRoutedByApplication = 0x1a,
        eCTypeTransferIn = 4,
        eCTypeUnmonitored = 0x10
    }

    public enum CilError
    {
        /// <summary>
        /// Success is 1, plain failure is 0 and specific errors are negative. Results are therefore
        /// compared against CIL_OK rather than zero, as SkillGroup does.
        /// </summary>
        CIL_OK = 1,
        CIL_FAIL = 0,
        E_CTIOS_METHOD_NO_IMPLEMENTED = -99,
        E_CTIOS_INVALID_PROPERTY = -100,
        E_CTIOS_MODE_CONFLICT = -101,
        E_CTIOS_INVALID_EVENTID = -102,
        E_CTIOS_INVALID_ARGUMENT = -103,
        E_CTIOS_INVALID_SESSION = -104,
        E_CTIOS_UNEXPECTED = -105,
        E_CTIOS_OBJ_ALLOCATION_FAILED = -106,
        E_CTIOS_ARRAYREF_ALLOCATION_FAILED = -107,
        E_CTIOS_ARGUMENT_ALLOCATION_FAILED = -108,
        E_CTIOS_TARGET_OBJECT_NOT_FOUND = -109,
        E_CTIOS_PROP_ATTRIBUTES_ACCESS_FAILED = -110,
        E_CTIOS_INVALID_OBJECT_TYPE = -111,
        E_CTIOS_INVALID_AGENT = -112,
        E_CTIOS_INVALID_CALL = -113,
        E_CTIOS_IN_FAILOVER = -114,
        E_CTIOS_INVALID_DESKTOP_TYPE = -115,
        E_CTIOS_MISSING_ARGUMENT = -116,
        E_CTIOS_CALL_NOT_ON_HOLD = -117,
        E_CTIOS_CALL_ALREADY_ON_HOLD = -118,
        E_CTIOS_CALL_NOT_ALERTING = -119,
        E_CTIOS_AGENT_NOT_LOGIN = -120,
        E_CTIOS_INVALID_METHOD_PARAMETER = -121,
        E_CTIOS_INVALID_OBJECT_STATE = -150,
        E_CTIOS_SESSION_DISCONNECT_PENDING = -300,
        E_CTIOS_SESSION_NOT_CONNECTED = -301,
        E_CTIOS_LISTENER_ALREADY_SUBSCRIBED = -302,
        E_CTIOS_SESSION_NOT_DISCONNECTED = -351,
        E_CTIOS_AGENT_ALREADY_IN_SESSION = -900,
        E_CTIOS_SET_AGENT_SESSION_DISCONNECT_REQUIRED = -901,
        E_CTIOS_SERVICE_SEND_MESSAGE_FAILED = -902,
        E_CTIOS_CALL_ALREADY_CURRENT_IN_SESSION = -903,
        E_CTIOS_LOGIN_INCONSISTENT_ARGUMENTS = -904
    }

    public enum ClassID
    {
        eAgentClassId = 1,
        eCallClassId = 3,
        eDeviceClassId = 6,
        eSessionClassId = 0,
        /// <summary>
        /// SkillGroup stores this value as its ePropertyObjectType.
        /// </summary>
        eSkillGroupClassId = 4,
        eSupervisorClassId = 2,
        eSystemClassId = 7,
        eTeamClassId = 5
    }

    public enum ConsultCallType
    {
        eCCallConference = 2,
        eCCallTransfer = 1,
        eCCallTypeUnspecified = 0
    }

    /// <summary>Event type of an agent-state event; Shutdown resets the session's agent.</summary>
    public enum ESTypes
    {
        ES_Normal = 0,
        ES_Shutdown = 1
    }

    public enum DesktopType
    {
        eAgentDesktop = 0,
        /// <summary>
        /// Unknown is -1, below the two defined desktop types.
        /// </summary>
        eDesktopTypeUnknown = -1,
        eSupervisorDesktop = 1
    }
}
