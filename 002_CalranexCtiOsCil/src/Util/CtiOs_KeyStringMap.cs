/*
 * Translates between Enum_CtiOs keywords and their text names in both directions. The literal
 * table s_names is the single source: the reverse table s_ids is built from it once, when the
 * class is first used, and neither table changes after that. GetKeyID goes from name to keyword
 * and falls back to ekwUnknownKeyword. The GetKeyName overloads go from keyword to name and fall
 * back to the keyword's number as decimal text. The two fallbacks do not round-trip: a numeric
 * name produced by GetKeyName is not parsed back by GetKeyID.
 */
using System;
using System.Collections.Generic;
using Calranex.CtiOs.Util.Keywords;

namespace Calranex.CtiOs.Util
{
	/// <summary>
	/// Maps each keyword to its name and back. Names are matched case-insensitively; a name that
	/// is no keyword gives ekwUnknownKeyword, so such keys stay text keys.
	/// </summary>
	public static class CtiOs_KeyStringMap
	{
		/// <summary>
		/// Holds each keyword with its exact-case name, which is what GetKeyName returns. Adding an
		/// entry here is enough for both directions, because s_ids is derived from this table.
		/// Names must stay distinct even when case is ignored, or BuildIds throws.
		/// </summary>
		private static readonly Dictionary<Enum_CtiOs, string> s_names = new Dictionary<Enum_CtiOs, string>
		{
			{ Enum_CtiOs.CTIOS_ACTIONCODE, "ActionCode" },
			{ Enum_CtiOs.CTIOS_ACTIVEPORT, "ActivePort" },
			{ Enum_CtiOs.CTIOS_ACTIVESERVER, "ActiveServer" },
			{ Enum_CtiOs.CTIOS_AGENT, "Agent" },
			{ Enum_CtiOs.CTIOS_AGENTDESKSETTINGS, "AgentDeskSettings" },
			{ Enum_CtiOs.CTIOS_AGENTID, "AgentID" },
			{ Enum_CtiOs.CTIOS_AGENTINSTRUMENT, "AgentInstrument" },
			{ Enum_CtiOs.CTIOS_AGENTOBJECTID, "AgentObjectID" },
			{ Enum_CtiOs.CTIOS_AGENTPASSWORD, "AgentPassword" },
			{ Enum_CtiOs.CTIOS_AGENTREFERENCE, "AgentReference" },
			{ Enum_CtiOs.CTIOS_AGENTS, "Agents" },
			{ Enum_CtiOs.CTIOS_AGENTSTATE, "AgentState" },
			{ Enum_CtiOs.CTIOS_AUTOLOGIN, "AutoLogin" },
			{ Enum_CtiOs.CTIOS_BACKOFFTIME, "BackoffTime" },
			{ Enum_CtiOs.CTIOS_CALL, "Call" },
			{ Enum_CtiOs.CTIOS_CALLDATALIST, "CallDataList" },
			{ Enum_CtiOs.CTIOS_CALLID, "CallID" },
			{ Enum_CtiOs.CTIOS_CALLMODE, "CallMode" },
			{ Enum_CtiOs.CTIOS_CALLMODECONTROL, "CallModeControl" },
			{ Enum_CtiOs.CTIOS_CALLREFERENCE, "CallReference" },
			{ Enum_CtiOs.CTIOS_CALLROUTINGMODE, "CallRoutingMode" },
			{ Enum_CtiOs.CTIOS_CALLS, "Calls" },
			{ Enum_CtiOs.CTIOS_CENTRALCONTROLLERONLINE, "CentralControllerOnline" },
			{ Enum_CtiOs.CTIOS_CILREFID, "CilRefID" },
			{ Enum_CtiOs.CTIOS_CLASSIDENTIFIER, "ClassIdentifier" },
			{ Enum_CtiOs.CTIOS_CLIENTCORRELATIONID, "ClientCorrelationID" },
			{ Enum_CtiOs.CTIOS_CLIENTNAME, "ClientName" },
			{ Enum_CtiOs.CTIOS_CLIENTSIGNATURE, "ClientSignature" },
			{ Enum_CtiOs.CTIOS_CLIENTTYPE, "ClientType" },
			{ Enum_CtiOs.CTIOS_CONNECTIONMODE, "ConnectionMode" },
			{ Enum_CtiOs.CTIOS_CONNECTIONSTATUS, "ConnectionStatus" },
			{ Enum_CtiOs.CTIOS_CTIDRIVERONLINE, "CtiDriverOnline" },
			{ Enum_CtiOs.CTIOS_CTIOSAPIRESPONSE, "CtiOsApiResponse" },
			{ Enum_CtiOs.CTIOS_CTIOSHOST_A, "CtiOsHostA" },
			{ Enum_CtiOs.CTIOS_CTIOSHOST_B, "CtiOsHostB" },
			{ Enum_CtiOs.CTIOS_CTIOSPORT_A, "CtiOsPortA" },
			{ Enum_CtiOs.CTIOS_CTIOSPORT_B, "CtiOsPortB" },
			{ Enum_CtiOs.CTIOS_CTISERVERONLINE, "CtiServerOnline" },
			{ Enum_CtiOs.CTIOS_CURRENTPORT, "CurrentPort" },
			{ Enum_CtiOs.CTIOS_CURRENTSERVER, "CurrentServer" },
			{ Enum_CtiOs.CTIOS_DESKTOPSETTINGS, "DesktopSettings" },
			{ Enum_CtiOs.CTIOS_DESKTOPTYPE, "DesktopType" },
			{ Enum_CtiOs.CTIOS_DISABLEAGENTSTATISTICS, "DisableAgentStatistics" },
			{ Enum_CtiOs.CTIOS_DISABLESKILLGROUPSTATISTICS, "DisableSkillGroupStatistics" },
			{ Enum_CtiOs.CTIOS_EMERGENCYMODE, "EmergencyMode" },
			{ Enum_CtiOs.CTIOS_ENABLEMENTMASK, "EnablementMask" },
			{ Enum_CtiOs.CTIOS_ERRORCODE, "ErrorCode" },
			{ Enum_CtiOs.CTIOS_ERRORMESSAGE, "ErrorMessage" },
			{ Enum_CtiOs.CTIOS_EVENT, "Event" },
			{ Enum_CtiOs.CTIOS_EVENTBLOB, "EventBlob" },
			{ Enum_CtiOs.CTIOS_EVENTID, "EventID" },
			{ Enum_CtiOs.CTIOS_EVENTTIME, "EventTime" },
			{ Enum_CtiOs.CTIOS_FAILEDREQUESTID, "FailedRequestID" },
			{ Enum_CtiOs.CTIOS_FAILEDSERVER, "FailedServer" },
			{ Enum_CtiOs.CTIOS_FAILOVER, "Failover" },
			{ Enum_CtiOs.CTIOS_FAILURECODE, "FailureCode" },
			{ Enum_CtiOs.CTIOS_FILTER, "Filter" },
			{ Enum_CtiOs.CTIOS_HEARTBEAT, "Heartbeat" },
			{ Enum_CtiOs.CTIOS_HEARTBEATINTERVAL, "HeartbeatInterval" },
			{ Enum_CtiOs.CTIOS_ISSTATUS, "IsStatus" },
			{ Enum_CtiOs.CTIOS_ISSUPERVISOR, "IsSupervisor" },
			{ Enum_CtiOs.CTIOS_LASTAGENTSTATE, "LastAgentState" },
			{ Enum_CtiOs.CTIOS_LASTERROR, "LastError" },
			{ Enum_CtiOs.CTIOS_LASTFAILEDSERVER, "LastFailedServer" },
			{ Enum_CtiOs.CTIOS_LOGGINGIN, "LoggingIn" },
			{ Enum_CtiOs.CTIOS_LOGINFAILURECODE, "LoginFailureCode" },
			{ Enum_CtiOs.CTIOS_LOGINID, "LoginID" },
			{ Enum_CtiOs.CTIOS_MESSAGEFILTER, "MessageFilter" },
			{ Enum_CtiOs.CTIOS_MISSEDHEARTBEATS, "MissedHeartbeats" },
			{ Enum_CtiOs.CTIOS_MONITORED, "Monitored" },
			{ Enum_CtiOs.CTIOS_MONITORING, "Monitoring" },
			{ Enum_CtiOs.CTIOS_NOOFCALLS, "NoOfCalls" },
			{ Enum_CtiOs.CTIOS_NUMSKILLGROUPS, "NumSkillGroups" },
			{ Enum_CtiOs.CTIOS_OBJECTREFERENCES, "ObjectReferences" },
			{ Enum_CtiOs.CTIOS_PERIPHERALID, "PeripheralID" },
			{ Enum_CtiOs.CTIOS_PERIPHERALONLINESTATUS, "PeripheralOnlineStatus" },
			{ Enum_CtiOs.CTIOS_PROFILES, "Profiles" },
			{ Enum_CtiOs.CTIOS_RASDEVICEID, "RasDeviceID" },
			{ Enum_CtiOs.CTIOS_REASONCODE, "ReasonCode" },
			{ Enum_CtiOs.CTIOS_REJECTIFALREADYLOGIN, "RejectIfAlreadyLogin" },
			{ Enum_CtiOs.CTIOS_REJECTIONCODE, "RejectionCode" },
			{ Enum_CtiOs.CTIOS_REQLOGINID, "ReqLoginID" },
			{ Enum_CtiOs.CTIOS_RETRYLIMIT, "RetryLimit" },
			{ Enum_CtiOs.CTIOS_RETURNCODE, "ReturnCode" },
			{ Enum_CtiOs.CTIOS_SAVEDLOGININFO, "SavedLoginInfo" },
			{ Enum_CtiOs.CTIOS_SERVERAPIVERSION, "ServerApiVersion" },
			{ Enum_CtiOs.CTIOS_SERVICETYPE, "ServiceType" },
			{ Enum_CtiOs.CTIOS_SESSIONSTATE, "SessionState" },
			{ Enum_CtiOs.CTIOS_SKILLGROUPID, "SkillGroupID" },
			{ Enum_CtiOs.CTIOS_SKILLGROUPNUMBER, "SkillGroupNumber" },
			{ Enum_CtiOs.CTIOS_SKILLGROUPPRIORITY, "SkillGroupPriority" },
			{ Enum_CtiOs.CTIOS_SKILLGROUPS, "SkillGroups" },
			{ Enum_CtiOs.CTIOS_SKILLGROUPSTATE, "SkillGroupState" },
			{ Enum_CtiOs.CTIOS_STARTMONITORING, "StartMonitoring" },
			{ Enum_CtiOs.CTIOS_SUPERVISORBTNENABLEMENTMASK, "SupervisorBtnEnablementMask" },
			{ Enum_CtiOs.CTIOS_SUPPORTFIELD, "SupportField" },
			{ Enum_CtiOs.CTIOS_SUPPRESSFIRE, "SuppressFire" },
			{ Enum_CtiOs.CTIOS_SUPPRESSVALIDATE, "SuppressValidate" },
			{ Enum_CtiOs.CTIOS_SYSTEM, "System" },
			{ Enum_CtiOs.CTIOS_SYSTEMEVENTARG1, "SystemEventArg1" },
			{ Enum_CtiOs.CTIOS_SYSTEMEVENTID, "SystemEventID" },
			{ Enum_CtiOs.CTIOS_SYSTEMTIME, "SystemTime" },
			{ Enum_CtiOs.CTIOS_TIMEOUT, "Timeout" },
			{ Enum_CtiOs.CTIOS_TRACEMASK, "TraceMask" },
			{ Enum_CtiOs.CTIOS_TRACEMESSAGE, "TraceMessage" },
			{ Enum_CtiOs.CTIOS_UNIQUEOBJECTID, "UniqueObjectID" },
			{ Enum_CtiOs.CTIOS_USERPROFILEID, "UserProfileID" },
			{ Enum_CtiOs.CTIOS_WAITOBJECTS, "WaitObjects" },
			{ Enum_CtiOs.CTIOS_WARMSTARTCOUNT, "WarmStartCount" },
			{ Enum_CtiOs.S_CALLDATA, "CallData" },
			{ Enum_CtiOs.S_CALLEDPARTIES, "CalledParties" },
			{ Enum_CtiOs.S_CALLGUID, "CallGUID" },
			{ Enum_CtiOs.S_CALLSRESERVED1, "CallsReserved1" },
			{ Enum_CtiOs.S_CALLSRESERVED2, "CallsReserved2" },
			{ Enum_CtiOs.S_CALLSRESERVED3, "CallsReserved3" },
			{ Enum_CtiOs.S_CALLTYPE, "CallType" },
			{ Enum_CtiOs.S_CALLVARIABLE1, "CallVariable1" },
			{ Enum_CtiOs.S_CALLVARIABLE2, "CallVariable2" },
			{ Enum_CtiOs.S_CALLVARIABLE3, "CallVariable3" },
			{ Enum_CtiOs.S_CALLVARIABLE4, "CallVariable4" },
			{ Enum_CtiOs.S_CALLVARIABLE5, "CallVariable5" },
			{ Enum_CtiOs.S_CONNECTIONCALLID, "ConnectionCallID" },
			{ Enum_CtiOs.S_DIALEDNUMBER, "DialedNumber" },
			{ Enum_CtiOs.S_ISMONITORCALL, "IsMonitorCall" },
			{ Enum_CtiOs.S_LASTDEVICEINCONNECTION, "LastDeviceInConnection" },
			{ Enum_CtiOs.S_MRDOMAIN, "MRDomain" },
			{ Enum_CtiOs.S_MRDOMAINASSIGNED, "MRDomainAssigned" },
			{ Enum_CtiOs.S_ORIGINALCONNDEVICEID, "OriginalConnDeviceID" },
			{ Enum_CtiOs.S_STATE_CHANGED, "StateChanged" },
			{ Enum_CtiOs.S_WRAPUPREASON, "WrapupReason" },
			{ Enum_CtiOs.eAgentDesktopInstrument, "AgentDesktopInstrument" },
			{ Enum_CtiOs.eBlockAllEvents, "BlockAllEvents" },
			{ Enum_CtiOs.eCallStatus, "CallStatus" },
			{ Enum_CtiOs.eConnectionDeviceID, "ConnectionDeviceID" },
			{ Enum_CtiOs.eConnectionDeviceIDType, "ConnectionDeviceIDType" },
			{ Enum_CtiOs.eCtiOsID, "CtiOsID" },
			{ Enum_CtiOs.eEventType, "EventType" },
			{ Enum_CtiOs.eGeneratedUniqueObjectID, "GeneratedUniqueObjectID" },
			{ Enum_CtiOs.eNestedUDMData, "NestedUDMData" },
			{ Enum_CtiOs.eNotifyPeer, "NotifyPeer" },
			{ Enum_CtiOs.eOKToCreateAsCurrentCall, "OKToCreateAsCurrentCall" },
			{ Enum_CtiOs.ePeripheralNumber, "PeripheralNumber" },
			{ Enum_CtiOs.ePeripheralType, "PeripheralType" },
			{ Enum_CtiOs.eScriptErrorCode, "ScriptErrorCode" },
			{ Enum_CtiOs.eSessionUniqueObjectID, "SessionUniqueObjectID" },
			{ Enum_CtiOs.ePropertyCallVariableVector, "CallVariableVector" },
			{ Enum_CtiOs.ePropertyDBID, "DBID" },
			{ Enum_CtiOs.ePropertyEventMask, "EventMask" },
			{ Enum_CtiOs.ePropertySkillTargetID, "SkillTargetID" },
			{ Enum_CtiOs.ekwCallConnectionStatus, "CallConnectionStatus" },
			{ Enum_CtiOs.ekwRequestHandle, "RequestHandle" },
		};

		/// <summary>
		/// This field must stay below s_names. Static field initializers run in textual order, so
		/// BuildIds reads s_names only after it is filled. Placed above, it would see null and the
		/// type's initialization would fail.
		/// </summary>
		private static readonly Dictionary<string, Enum_CtiOs> s_ids = BuildIds();

		private static Dictionary<string, Enum_CtiOs> BuildIds()
		{
			// OrdinalIgnoreCase compares character by character, independent of culture, so
			// "agentid", "AgentID" and "AGENTID" all find CTIOS_AGENTID.
			Dictionary<string, Enum_CtiOs> ids = new Dictionary<string, Enum_CtiOs>(StringComparer.OrdinalIgnoreCase);
			// Add is used rather than the indexer. Two names equal apart from case throw
			// ArgumentException here, which surfaces as a TypeInitializationException on the
			// class's first use, instead of one keyword silently replacing the other.
			foreach (KeyValuePair<Enum_CtiOs, string> entry in s_names) ids.Add(entry.Value, entry.Key);
			return ids;
		}

		/// <summary>
		/// Looks the name up in s_ids. A null name, an empty name or a name with no entry all give
		/// ekwUnknownKeyword. A number in text, such as GetKeyName's fallback "12345", is also no
		/// entry and gives ekwUnknownKeyword, not the keyword with that number.
		/// </summary>
		public static Enum_CtiOs GetKeyID(string sName)
		{
			Enum_CtiOs eKey;
			// Null is checked first because Dictionary.TryGetValue throws ArgumentNullException
			// for a null key.
			if (sName != null && s_ids.TryGetValue(sName, out eKey)) return eKey;
			// The fallback is an Int32_CtiOs value cast to the keyword enum, so it compares equal
			// to any Enum_CtiOs member with the same number.
			return (Enum_CtiOs)Int32_CtiOs.ekwUnknownKeyword;
		}

		/// <summary>The keyword's name, or its number as text when it is no keyword.</summary>
		public static string GetKeyName(Enum_CtiOs eKey)
		{
			string sName;
			// For example, CTIOS_CALLID gives "CallID". A value with no entry, say one whose
			// number is 12345, gives "12345" through the int cast. Such an unmapped value never
			// throws.
			return s_names.TryGetValue(eKey, out sName) ? sName : ((int)eKey).ToString();
		}

		/// <summary>
		/// The int is cast without a range check, so any integer is accepted. A number with no
		/// entry comes back as its decimal text; -1, if unmapped, gives "-1".
		/// </summary>
		public static string GetKeyName(int iKey) { return GetKeyName((Enum_CtiOs)iKey); }
	}
}
