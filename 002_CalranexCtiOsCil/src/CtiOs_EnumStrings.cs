/*
 * Maps values of several enumerations to strings, with one static switch-based method per
 * enumeration. The enumerations are event IDs, agent states, failure codes, library errors, system
 * events, connection statuses, event types, session modes, call types, line types and subscriber
 * lists. The methods share no state and none calls another, so they can be used in any order. Each
 * returns a fixed string for a listed value, and for any other value a fallback that contains the
 * value in hexadecimal, so every call returns a non-null string. Most results repeat the enum
 * member name, CilErrorToString returns sentences, and the call type, connection status and line
 * type methods return names with their prefix removed.
 */
using System;

namespace Calranex.CtiOs.Cil
{
	/// <summary>
	/// The class has only static methods and no fields, so an instance made through the public
	/// parameterless constructor holds nothing, and callers reach the methods through the type
	/// name.
	/// </summary>
	public class CtiOs_EnumStrings
	{
		public CtiOs_EnumStrings()
		{
		}

		/// <summary>
		/// The value is cast to int and matched mostly against integer literals, so the result
		/// follows the numeric code rather than the enum member. If an EventID member's value
		/// changed, the literal case would still match the old number. Case order has no effect in
		/// a C# switch. The compiler rejects two cases with the same value, so a new entry cannot
		/// shadow an existing one.
		/// </summary>
		public static string EventIDToString(EventID iEventID)
		{
			// Casting to int lets literal hex labels and labels written as (int)EventID members
			// sit in the same switch, since both are compile-time int constants.
			int lEventID = (int)iEventID;

			switch(lEventID)
			{
				// Codes come in contiguous runs with gaps between them, for example nothing
				// between 0x41 and 0x52. A value that falls in a gap reaches the default branch.
				case 0x00000001:		return "eFailureConf";
				case 0x00000002:		return "eFailureEvent";
				case 0x00000003:		return "eOpenReq";
				case 0x00000004:		return "eOpenConf";
				case 0x00000005:		return "eHeartbeatReq";
				case 0x00000006:		return "eHeartbeatConf";
				case 0x00000007:		return "eCloseReq";
				case 0x00000008:		return "eCloseConf";

				case 0x00000009:		return "eCallDeliveredEvent";
				case 0x0000000A:		return "eCallEstablishedEvent";
				case 0x0000000B:		return "eCallHeldEvent";
				case 0x0000000C:		return "eCallRetrievedEvent";
				case 0x0000000D:		return "eCallClearedEvent";
				case 0x0000000E:		return "eCallConnectionClearedEvent";
				case 0x0000000F:		return "eCallOriginatedEvent";
				case 0x00000010:		return "eCallFailedEvent";
				case 0x00000011:		return "eCallConferencedEvent";
				case 0x00000012:		return "eCallTransferredEvent";
				case 0x00000013:		return "eCallDivertedEvent";
				case 0x00000014:		return "eCallServiceInitiatedEvent";
				case 0x00000015:		return "eCallQueuedEvent";
				case 0x00000016:		return "eCallTranslationRouteEvent";
				case 0x00000017:		return "eCallBeginEvent";
				case 0x00000018:		return "eCallEndEvent";
				case 0x00000019:		return "eCallDataUpdateEvent";
				case 0x0000001A:		return "eSetCallDataRequest";
				case 0x0000001B:		return "eSetCallDataConf";
				case 0x0000001C:		return "eReleaseCallRequest";
				case 0x0000001D:		return "eReleaseCallConf";
				case 0x0000001E:		return "eAgentStateEvent";
				case 0x0000001F:		return "eSystemEvent";
				case 0x00000020:		return "eClientEventReportReq";
				case 0x00000021:		return "eClientEventReportConf";
				case 0x00000022:		return "eCallReachedNetworkEvent";
				case 0x00000023:		return "eControlFailureConf";
				case 0x00000024:		return "eQueryAgentStateRequest";
				case 0x00000025:		return "eQueryAgentStateConf";
				case 0x00000026:		return "eSetAgentStateRequest";
				case 0x00000027:		return "eSetAgentStateConf";
				case 0x00000028:		return "eAlternateCallRequest";
				case 0x00000029:		return "eAlternateCallConf";
				case 0x0000002A:		return "eAnswerCallRequest";
				case 0x0000002B:		return "eAnswerCallConf";
				case 0x0000002C:		return "eClearCallRequest";
				case 0x0000002D:		return "eClearCallConf";
				case 0x0000002E:		return "eClearConnectionRequest";
				case 0x0000002F:		return "eClearConnectionConf";
				case 0x00000030:		return "eConferenceCallRequest";
				case 0x00000031:		return "eConferenceCallConf";
				case 0x00000032:		return "eConsultationCallRequest";
				case 0x00000033:		return "eConsultationCallConf";
				case 0x00000034:		return "eDeflectCallRequest";
				case 0x00000035:		return "eDeflectCallConf";
				case 0x00000036:		return "eHoldCallRequest";
				case 0x00000037:		return "eHoldCallConf";
				case 0x00000038:		return "eMakeCallRequest";
				case 0x00000039:		return "eMakeCallConf";
				case 0x0000003A:		return "eMakePredictiveCallRequest";
				case 0x0000003B:		return "eMakePredictiveCallConf";
				case 0x0000003C:		return "eReconnectCallRequest";
				case 0x0000003D:		return "eReconnectCallConf";
				case 0x0000003E:		return "eRetrieveCallRequest";
				case 0x0000003F:		return "eRetrieveCallConf";
				case 0x00000040:		return "eTransferCallRequest";
				case 0x00000041:		return "eTransferCallConf";

				// Each label stands alone, so the blank-line grouping here is only visual, and
				// eCallDequeuedEvent at 0x56 matches like any other case.
				case 0x00000052:		return "eSnapshotCallRequest";
				case 0x00000053:		return "eSnapshotCallConf";
				case 0x00000054:		return "eSnapshotDeviceRequest";
				case 0x00000055:		return "eSnapshotDeviceConf";
				case 0x00000056:		return "eCallDequeuedEvent";

				case 0x0000005B:		return "eSendDTMFRequest";
				case 0x0000005C:		return "eSendDTMFConf";

				case 0x00000065:		return "eStartMonitoringAgentRequest";
				case 0x00000066:		return "eSessionMonitorStartConf";
				case 0x00000067:		return "eStopMonitoringAgentRequest";
				case 0x00000068:		return "eSessionMonitorStopConf";
				case 0x00000069:		return "eAgentPrecallEvent";
				case 0x0000006A:		return "eAgentPrecallAbortEvent";
				case 0x0000006B:		return "eUserMessageRequest";
				case 0x0000006C:		return "eUserMessageConf";
				case 0x0000006D:		return "eUserMessageEvent";

				case 0x00000070:		return "eQueryAgentStatisticsRequest";
				case 0x00000071:		return "eQueryAgentStatisticsConf";
				case 0x00000072:		return "eQuerySkillGroupStatisticsRequest";
				case 0x00000073:		return "eQuerySkillGroupStatisticsConf";
				case 0x00000074:		return "eRTPStartedEvent";
				case 0x00000075:		return "eRTPStoppedEvent";
				case 0x00000076:		return "eSupervisorAssistRequest";
				case 0x00000077:		return "eSupervisorAssistConf";

				case 0x00000079:		return "eEmergencyCallRequest";
				case 0x0000007A:		return "eEmergencyCallConf";
				case 0x0000007B:		return "eEmergencyCallEvent";
				case 0x0000007C:		return "eSuperviseCallRequest";
				case 0x0000007D:		return "eSuperviseCallConf";
				case 0x0000007E:		return "eAgentTeamConfigRequest";
				case 0x0000007F:		return "eAgentTeamConfigConf";
				case 0x00000080:		return "eAgentTeamConfigEvent";
				case 0x00000081:		return "eSetAppDataRequest";
				case 0x00000082:		return "eSetAppDataConf";
				case 0x00000083:		return "eAgentDeskSettingsRequest";
				case 0x00000084:		return "eAgentDeskSettingsConf";
				case 0x00000085:		return "eListAgentTeamRequest";
				case 0x00000086:		return "eListAgentTeamConf";
				case 0x00000087:		return "eMonitorAgentTeamStartRequest";
				case 0x00000088:		return "eMonitorAgentTeamStartConf";
				case 0x00000089:		return "eMonitorAgentTeamStopRequest";
				case 0x0000008A:		return "eMonitorAgentTeamStopConf";
				case 0x0000008B:		return "eBadCallRequest";
				case 0x0000008C:		return "eBadCallConf";
				case 0x0000008D:		return "eSetDeviceAttributesRequest";
				case 0x0000008E:		return "eSetDeviceAttributesConf";

				case 0x00000093:		return "eStartRecordingRequest";
				case 0x00000094:		return "eCallStartRecordingConf";
				case 0x00000095:		return "eStopRecordingRequest";
				case 0x00000096:		return "eCallStopRecordingConf";

				// Each label is compared with the whole 32-bit value, so 0x10000001 and 0x00000001
				// are separate cases even though their low digits are the same.
				case 0x10000001:					return "eOpenConnection";
				case 0x10000002:					return "eCloseConnection";
				case 0x10000003:					return "eSetSessionModeRequest";
				case 0x10000004:					return "eGlobalSettingsDownloadRequest";
				case 0x10000005:					return "eSnapshotObjectRequest";
				case 0x10000006:					return "eSnapshotObjectRequestAfterDelay";
				case 0x10000007:					return "eSingleStepTransferRequest";
				case 0x10000008:					return "eSingleStepConferenceRequest";
				case 0x10000009:					return "eGetAllSupervisedAgentsRequest";
				case 0x1000000A:					return "eSetMonitoredAgentStateRequest";
				case 0x1000000B:					return "eMonitorAllAgentTeamsRequest";
				case 0x1000000C:					return "eEnableAgentStatisticsRequest";
				case 0x1000000D:					return "eEnableSkillGroupStatisticsRequest";
				case 0x1000000E:					return "eDisableAgentStatisticsRequest";
				case 0x1000000F:					return "eDisableSkillGroupStatisticsRequest";
				case 0x10000010:					return "eSubscribeForStatisticsRequest";
				case 0x10000011:					return "eUnsubscribeForStatisticsRequest";
				case 0x10000012:					return "eStartTimerRequest";
				case 0x10000013:					return "eStopTimerRequest";
				case 0x10000014:					return "eAssignToTeamRequest";
				case 0x10000015:					return "eRemoveFromTeamRequest";
				case 0x10000016:					return "eSnapshotAllCallsRequest";
				case 0x10000017:					return "eSnapshotAllDevicesRequest";
				case 0x10000018:					return "eSnapshotAllAgentsRequest";
				case 0x10000019:					return "eGarbageCollectionSnapshotCallRequest";
				// This label is the enum member cast to int, so it matches whatever value
				// eSendChatMessageReq has. If that value ever equals one of the literal labels,
				// the duplicate case stops compilation.
				case (int)EventID.eSendChatMessageReq:	return "eSendChatMessageReq";

				// Labels in this block are not in ascending order, for example 0x2000006C comes
				// before 0x20000001. Because a switch matches by value, the listing order does not
				// change any result.
				case 0x2000006C:					return "eSendChatMessageConf";
				case 0x2000006D:					return "eChatMessageEvent";
				case 0x20000001:					return "eOnConnection";
				case 0x20000002:					return "eOnConnectionClosed";
				case 0x20000003:					return "eOnConnectionRejected";
				case 0x20000004:					return "eOnConnectionFailure";
				case 0x20000005:					return "eOnCILError";
				case 0x20000006:					return "eCTIOSFailureEvent";
				case 0x20000007:					return "eOnHeartbeat";
				case 0x20000008:					return "eOnMissingHeartbeat";
				case 0x20000009:					return "eOnMonitorModeEstablished";
				case 0x2000000a:					return "eOnCurrentCallChanged";
				case 0x2000000b:					return "eSetAgentModeEvent";
				case 0x2000000c:					return "eButtonEnablementMaskChange";
				case 0x2000000d:					return "eSupervisorNotifyAgent";
				case 0x2000000e:					return "eMonitoredAgentStateChange";
				case 0x2000000f:					return "eMonitoredCallEvent";
				case 0x20000010:					return "eNewAgentTeamMember";
				case 0x20000011:					return "eSupervisorButtonChange";
				case 0x20000012:					return "eStartMonitoringAgentEvent";
				case 0x20000013:					return "eStopMonitoringAgentEvent";
				case 0x20000014:					return "eAddFilterEvent";
				case 0x20000015:					return "eRemoveFilterEvent";
				case 0x20000016:					return "eOnCurrentAgentReset";
				case 0x20000017:					return "eGlobalSettingsDownloadConf";
				case 0x20000018:					return "eTeamSkillGroupDataUpdateEvent";
				case 0x20000019:					return "ePreLogoutEvent";
				case 0x2000001A:					return "ePostLogoutEvent";
				case 0x2000001B:					return "eLogoutFailedEvent";
				case 0x2000001C:					return "eGetAgentNameRequest";
				case 0x2000001D:					return "eAgentInfoEvent";
				case 0x5000001E:					return "eSkillInfoEvent";
				case 0x2000001E:					return "eAgentPrecallEventTimeout";
				case 0x20000020:					return "eIncrementClientCount";
				case 0x20000021:					return "eDecrementClientCount";
				case 0x4000000A:					return "eAddAgentRequest";
				case 0x4000000B:					return "eAddAgentConf";
				case 0x4000000C:					return "eRemoveAgentRequest";
				case 0x4000000D:					return "eRemoveAgentConf";
				case 0x20000022:					return "eLogToServerRequest";
				case 0x20000023:					return "eLogToServerConf";
				case 0x20000024:					return "eIdentifyClientRequest";
				case 0x20000025:					return "eIdentifyClientConf";
				case 0x40000000:					return "eStartSilentMonitorRequest";
				case 0x40000001:					return "eStopSilentMonitorRequest";
				case 0x40000002:					return "eReportSilentMonitorStatusRequest";
				case 0x40000003:					return "eSilentMonitorStartRequestedEvent";
				case 0x40000004:					return "eSilentMonitorStopRequestedEvent";
				case 0x40000005:					return "eSilentMonitorStatusReportEvent";
				case 0x40000006:					return "eStartSilentMonitorConf";
				case 0x40000007:					return "eStopSilentMonitorConf";
				case 0x40000008:					return "eReportSilentMonitorStatusConf";
				case 0x40000009:					return "eSessionDisconnected";

				case 0x20000071:					return "eOnNewAgentStatisticsEvent";
				case 0x20000073:					return "eOnNewSkillGroupStatisticsEvent";

				// The low digits of these labels repeat those of the plain call events above, for
				// example 0x30000009 and 0x00000009 both end in 09. Matching still uses the full
				// value, so each block returns its own name.
				case 0x30000009:					return "eMonitoredCallDeliveredEvent";
				case 0x3000000a:					return "eMonitoredCallEstablishedEvent";
				case 0x3000000b:					return "eMonitoredCallHeldEvent";
				case 0x3000000c:					return "eMonitoredCallRetrievedEvent";
				case 0x3000000d:					return "eMonitoredCallClearedEvent";
				case 0x3000000e:					return "eMonitoredCallConnectionClearedEvent";
				case 0x3000000f:					return "eMonitoredCallOriginatedEvent";
				case 0x30000010:					return "eMonitoredCallFailedEvent";
				case 0x30000011:					return "eMonitoredCallConferencedEvent";
				case 0x30000012:					return "eMonitoredCallTransferredEvent";
				case 0x30000013:					return "eMonitoredCallDivertedEvent";
				case 0x30000014:					return "eMonitoredCallServiceInitiatedEvent";
				case 0x30000015:					return "eMonitoredCallQueuedEvent";
				case 0x30000016:					return "eMonitoredCallTranslationRouteEvent";
				case 0x30000017:					return "eMonitoredCallBeginEvent";
				case 0x30000018:					return "eMonitoredCallEndEvent";
				case 0x30000019:					return "eMonitoredCallDataUpdateEvent";
				case 0x30000022:					return "eMonitoredCallReachedNetworkEvent";
				// Like eSendChatMessageReq above, this label takes its value from the enum member
				// and not from a literal, so it follows any change to that member.
				case (int)EventID.eMonitoredCallDequeuedEvent:	return "eMonitoredCallDequeuedEvent";
				case 0x30000069:					return "eMonitoredAgentPrecallEvent";
				case 0x3000006a:					return "eMonitoredAgentPrecallAbortEvent";
				case 0x3000001e:					return "eMonitoredAgentStateEvent";
				case 0x5000001D:					return "eMonitoredAgentInfoEvent";
				default:
					// Values with no case end here. Enum.ToString("X") prints the underlying value
					// in hexadecimal without a prefix, zero-padded to two digits per byte of the
					// enum's underlying type. For an int-based enum, the value 0x42 gives
					// "0x00000042, ?". The trailing ", ?" sets this fallback apart from a real
					// name.
					return "0x" + iEventID.ToString("X") + ", ?";
			}
		}

		/// <summary>
		/// Switches on the enum itself, so each label matches the member's current value. Eleven
		/// states are named, and any other value goes to the default, including an integer cast
		/// into AgentState that matches no member.
		/// </summary>
		public static string AgentStateToString(AgentState iAgentState)
		{
			switch (iAgentState)
			{
				case AgentState.eLogin:				return "eLogin";
				case AgentState.eLogout:			return "eLogout";
				case AgentState.eNotReady:			return "eNotReady";
				case AgentState.eAvailable:			return "eAvailable";
				case AgentState.eTalking:			return "eTalking";
				case AgentState.eWorkNotReady:		return "eWorkNotReady";
				case AgentState.eWorkReady:			return "eWorkReady";
				case AgentState.eBusyOther:			return "eBusyOther";
				case AgentState.eReserved:			return "eReserved";
				// eUnknown is an ordinary member here and returns its own name. Only values
				// outside the listed members produce the hexadecimal fallback.
				case AgentState.eUnknown:			return "eUnknown";
				case AgentState.eHold:				return "eHold";

				// Same fallback shape as EventIDToString: "0x", the value in hex padded for the
				// underlying type, then ", ?".
				default:							return "0x" + iAgentState.ToString("X") + ", ?";
			}
		}

		/// <summary>
		/// Names eleven failure codes, using exactly the member spelling. Any other value produces
		/// the "0x…, ?" fallback.
		/// </summary>
		public static string FailureCodeToString(FailureCode iFailureCode)
		{
			switch (iFailureCode)
			{
				case FailureCode.eDriverOutOfService:		return "eDriverOutOfService";
				case FailureCode.eServiceNotSupported:		return "eServiceNotSupported";
				case FailureCode.eOperationNotSupported:	return "eOperationNotSupported";
				case FailureCode.eInvalidPriviledge:		return "eInvalidPriviledge";
				case FailureCode.eUnknownRequestID:			return "eUnknownRequestID";
				case FailureCode.eUnknownEventID:			return "eUnknownEventID";
				case FailureCode.eUnknownObjectID:			return "eUnknownObjectID";
				case FailureCode.eRequiredArgMissing:		return "eRequiredArgMissing";
				case FailureCode.eInvalidObjectState:		return "eInvalidObjectState";
				case FailureCode.eServerConnectionStatus:	return "eServerConnectionStatus";
				case FailureCode.eInconsistentAgentData:	return "eInconsistentAgentData";
				default:									return "0x" + iFailureCode.ToString("X") + ", ?";
			}
		}

		/// <summary>
		/// Unlike the other methods, this one returns a sentence that describes the error rather
		/// than the member name, so its output cannot be matched back to a member by text. For an
		/// int-based CilError, an unlisted code 0x10 would give "Unknown Error: 0x00000010, ?".
		/// </summary>
		public static string CilErrorToString(CilError iError)
		{
			switch (iError)
			{
				case CilError.E_CTIOS_METHOD_NO_IMPLEMENTED:			return "Method not implemented";
				case CilError.E_CTIOS_INVALID_PROPERTY:					return "One or more properties being set or retrieved are invalid or could not be found";
				case CilError.E_CTIOS_MODE_CONFLICT:					return "Error setting session mode or with attempted operation in current mode";
				case CilError.E_CTIOS_INVALID_EVENTID:					return "Event ID is invalid";
				case CilError.E_CTIOS_INVALID_ARGUMENT:					return "Invalid Argument";
				case CilError.E_CTIOS_INVALID_SESSION:					return "Invalid Session";
				case CilError.E_CTIOS_UNEXPECTED:						return "Unexpected error";
				case CilError.E_CTIOS_OBJ_ALLOCATION_FAILED:			return "Creation of a CtiOsObject failed. System may be low on memory";
				case CilError.E_CTIOS_ARRAYREF_ALLOCATION_FAILED:		return "Creation of an array failed. System may be low on memory";
				case CilError.E_CTIOS_ARGUMENT_ALLOCATION_FAILED:		return "Creation of an Arguments object failed. System may be low on memory";
				case CilError.E_CTIOS_TARGET_OBJECT_NOT_FOUND:			return "There are no CTI OS Objects capable of processing an incoming event";
				case CilError.E_CTIOS_PROP_ATTRIBUTES_ACCESS_FAILED:	return "An error occured while accessing a property's attributes. System may be running out of memory";
				case CilError.E_CTIOS_INVALID_OBJECT_TYPE:				return "The object type is not an Agent, Call, SkillGroup, Supervisor or WaitObject";
				case CilError.E_CTIOS_INVALID_AGENT:					return "No valid agent for operation";
				case CilError.E_CTIOS_INVALID_CALL:						return "No valid call for operation";
				case CilError.E_CTIOS_IN_FAILOVER:						return "The session is currently in failover mode";
				case CilError.E_CTIOS_INVALID_DESKTOP_TYPE:				return "Desktop type specified in DeskSettings request is not valid";
				case CilError.E_CTIOS_MISSING_ARGUMENT:					return "Missing argument";
				case CilError.E_CTIOS_CALL_NOT_ON_HOLD:					return "Call is not on hold";
				case CilError.E_CTIOS_CALL_ALREADY_ON_HOLD:				return "Call is already on hold";
				case CilError.E_CTIOS_CALL_NOT_ALERTING:				return "Call is not in alert state, it can not be answered";
				case CilError.E_CTIOS_AGENT_NOT_LOGIN:					return "Agent is not logged in";
				case CilError.E_CTIOS_INVALID_METHOD_PARAMETER:			return "The input parameter is invalid";
				
				// The cases after the blank line work the same way. Each returns a fixed sentence,
				// and none includes the numeric code.
				case CilError.E_CTIOS_SESSION_DISCONNECT_PENDING:		return "A disconnect is already pending";
				case CilError.E_CTIOS_SESSION_NOT_CONNECTED:			return "Session is not connected";
				case CilError.E_CTIOS_AGENT_ALREADY_IN_SESSION:			return "An object for this agent already exists in the session";
				// The return on the next line is still the body of this case and is split only
				// because of its length.
				case CilError.E_CTIOS_SET_AGENT_SESSION_DISCONNECT_REQUIRED:
																		return "Session must be disconnected before operation";
				case CilError.E_CTIOS_SERVICE_SEND_MESSAGE_FAILED:		return "Could not send message. Session may not be connected";
				case CilError.E_CTIOS_CALL_ALREADY_CURRENT_IN_SESSION:	return "An object for this call is already set as current in the session";
				case CilError.E_CTIOS_LOGIN_INCONSISTENT_ARGUMENTS:		return "The AgentID and/or PeripheralID provided to Login are inconsistent with those when SetAgent() was called";
				case CilError.E_CTIOS_LISTENER_ALREADY_SUBSCRIBED:		return "Event Listener already added";
				case CilError.E_CTIOS_INVALID_OBJECT_STATE:				return "The object is not in the correct state for this request. SetAgent may not have completed";
				case CilError.E_CTIOS_SESSION_NOT_DISCONNECTED:			return "The connection attempt failed because the session is not in a disconnected state.";

				default:												return "Unknown Error: 0x" + iError.ToString("X") + ", ?";
			}
		}

		/// <summary>
		/// Works on the separate SystemEvent enumeration and names its seventeen listed members. An
		/// EventID value is not accepted without a cast, and after a cast it would be matched
		/// against SystemEvent values.
		/// </summary>
		public static string SystemEventIDToString(SystemEvent iEventID)
		{
			switch (iEventID)
			{
				case SystemEvent.eSysCentralControllerOnline:		return "eSysCentralControllerOnline";
				case SystemEvent.eSysCentralControllerOffline:		return "eSysCentralControllerOffline";
				case SystemEvent.eSysPeripheralOnline:				return "eSysPeripheralOnline";
				case SystemEvent.eSysPeripheralOffline:				return "eSysPeripheralOffline";
				case SystemEvent.eSysTextFYI:						return "eSysTextFYI";
				case SystemEvent.eSysPeripheralGatewayOffline:		return "eSysPeripheralGatewayOffline";
				case SystemEvent.eSysCtiServerOffline:				return "eSysCtiServerOffline";
				case SystemEvent.eSysCtiServerOnline:				return "eSysCtiServerOnline";
				case SystemEvent.eSysHalfHourChange:				return "eSysHalfHourChange";
				case SystemEvent.eSysInstrumentOutOfService:		return "eSysInstrumentOutOfService";
				case SystemEvent.eSysInstrumentBackInService:		return "eSysInstrumentBackInService";
				case SystemEvent.eSysCtiServerDriverOnline:			return "eSysCtiServerDriverOnline";
				case SystemEvent.eSysCtiServerDriverOffline:		return "eSysCtiServerDriverOffline";
				case SystemEvent.eSysCTIOSServerOffline:			return "eSysCTIOSServerOffline";
				case SystemEvent.eSysCTIOSServerOnline:				return "eSysCTIOSServerOnline";
				case SystemEvent.eSysAgentSummaryStatusOnline:		return "eSysAgentSummaryStatusOnline";
				case SystemEvent.eSysAgentSummaryStatusOffline:		return "eSysAgentSummaryStatusOffline";

				default:											return "0x" + iEventID.ToString("X") + ", ?";
			}
		}

		/// <summary>
		/// Returns the full member name of a CallConnectionStatus. CallConnectionStatusToString
		/// below takes the same enum but returns short labels, so the two methods give different
		/// text for the same value. The fallback here reads "LCS 0x… Unknown" instead of ending in
		/// ", ?".
		/// </summary>
		public static string LCSToString(CallConnectionStatus iLCS)
		{
			switch (iLCS)
			{
				case CallConnectionStatus.eCallConnectionNone:			return "eCallConnectionNone";
				case CallConnectionStatus.eCallConnectionNull:			return "eCallConnectionNull";
				case CallConnectionStatus.eCallConnectionInitiate:		return "eCallConnectionInitiate";
				case CallConnectionStatus.eCallConnectionAlerting:		return "eCallConnectionAlerting";
				case CallConnectionStatus.eCallConnectionConnect:		return "eCallConnectionConnect";
				case CallConnectionStatus.eCallConnectionHold:			return "eCallConnectionHold";
				case CallConnectionStatus.eCallConnectionQueued:		return "eCallConnectionQueued";
				case CallConnectionStatus.eCallConnectionFail:			return "eCallConnectionFail";

				default:											return "LCS 0x" + iLCS.ToString("X") + " Unknown";
			}
		}

		/// <summary>
		/// Names the eight listed EventType members. Any other value returns "Event Type 0x"
		/// followed by the hex value and " Unknown".
		/// </summary>
		public static string EventTypeToString(EventType iType)
		{
			switch (iType)
			{
				case EventType.eAgentEvent:				return "eAgentEvent";
				case EventType.eButtonEnablementEvent:	return "eButtonEnablementEvent";
				case EventType.eCallEvent:				return "eCallEvent";
				case EventType.eControlErrorEvent:		return "eControlErrorEvent";
				case EventType.eErrorEvent:				return "eErrorEvent";
				case EventType.eSessionEvent:			return "eSessionEvent";
				case EventType.eSkillGroupEvent:		return "eSkillGroupEvent";
				case EventType.eSupervisorEvent:		return "eSupervisorEvent";

				default:								return "Event Type 0x" + iType.ToString("X") + " Unknown";
			}
		}

		/// <summary>
		/// Four modes are named. eSessionModeNotSet is a real member, so it returns its name and
		/// not the "Session Mode: 0x… Unknown" fallback.
		/// </summary>
		public static string SessionModeToString(SessionMode iMode)
		{
			switch (iMode)
			{
				case SessionMode.eSessionModeNotSet:	return "eSessionModeNotSet";
				case SessionMode.eSessionModeAgent:		return "eSessionModeAgent";
				case SessionMode.eSessionModeMultiAgent:return "eSessionModeMultiAgent";
				case SessionMode.eSessionModeMonitor:	return "eSessionModeMonitor";

				default:								return "Session Mode: 0x" + iMode.ToString("X") + " Unknown";
			}
		}

		/// <summary>
		/// Each of the 26 listed call types returns its member name with the eCType prefix removed,
		/// for example eCTypeACDIn gives "ACDIn". Unlisted values give "Call Type: 0x… Unknown".
		/// </summary>
		public static string CallTypeToString(CallType iCallType)
		{
			switch(iCallType)
			{
				case CallType.eCTypeACDIn:				return "ACDIn";
				case CallType.eCTypeAgentInside:		return "AgentInside";
				case CallType.eCTypeAgentOut:			return "AgentOut";
				case CallType.eCTypeAssist:				return "Assist";
				case CallType.eCTypeAutoOut:			return "AutoOut";
				case CallType.eCTypeConference:			return "Conference";
				case CallType.eCTypeConsult:			return "Consult";
				case CallType.eCTypeConsultConference:	return "ConsultConference";
				case CallType.eCTypeConsultOffered:		return "ConsultOffered";
				case CallType.eCTypeEmergency:			return "Emergency";
				case CallType.eCTypeOffered:			return "Offered";
				case CallType.eCTypeOtherIn:			return "OtherIn";
				case CallType.eCTypeOut:				return "Out";
				case CallType.eCTypeOverflowIn:			return "OverflowIn";
				case CallType.eCTypePreRouteACDIn:		return "PreRouteACDIn";
				case CallType.eCTypePreRouteDirectAgent:return "PreRouteDirectAgent";
				case CallType.eCTypePreview:			return "Preview";
				case CallType.eCTypeReservation:		return "Reservation";
				case CallType.eCTypeSupervisorBargeIn:	return "SupervisorBargeIn";
				case CallType.eCTypeSupervisorIntercept:return "SupervisorIntercept";
				case CallType.eCTypeSupervisorMonitor:	return "SupervisorMonitor";
				case CallType.eCTypeSupervisorWhisper:	return "SupervisorWhisper";
				case CallType.eCTypeTaskRoutedByApplication: return "TaskRoutedByApplication";
				case CallType.eCTypeTaskRoutedByICM:	return "TaskRoutedByICM";
				case CallType.eCTypeTransferIn:			return "TransferIn";
				case CallType.eCTypeUnmonitored:		return "Unmonitored";

				default:								return "Call Type: 0x" + iCallType.ToString("X") + " Unknown";
			}
		}

		/// <summary>
		/// Uses the same enum as LCSToString but returns short labels: eCallConnectionAlerting
		/// gives "Alerting" here and "eCallConnectionAlerting" there. The cases are in alphabetical
		/// order, which has no effect on matching.
		/// </summary>
		public static string CallConnectionStatusToString(CallConnectionStatus iStatus)
		{
			switch(iStatus)
			{
				case CallConnectionStatus.eCallConnectionAlerting:	return "Alerting";
				case CallConnectionStatus.eCallConnectionConnect:	return "Connect";
				case CallConnectionStatus.eCallConnectionFail:		return "Fail";
				case CallConnectionStatus.eCallConnectionHold:		return "Hold";
				case CallConnectionStatus.eCallConnectionInitiate:	return "Initiate";
				case CallConnectionStatus.eCallConnectionNone:		return "None";
				case CallConnectionStatus.eCallConnectionNull:		return "Null";
				case CallConnectionStatus.eCallConnectionQueued:	return "Queued";

				default:											return "Call Connection Status: 0x" + iStatus.ToString("X") + " Unknown";
			}
		}

		/// <summary>
		/// Strips the eLineType prefix. eLineTypeUnknown is a listed member and returns "Unknown",
		/// while an unlisted value returns "Line Type: 0x… Unknown", so both results contain the
		/// word Unknown but only the second carries the hex value.
		/// </summary>
		public static string LineTypeToString(LineType iType)
		{
			switch(iType)
			{
				case LineType.eLineTypeDID:				return "DID";
				case LineType.eLineTypeHelp:			return "Help";
				case LineType.eLineTypeInboundACD:		return "InboundACD";
				case LineType.eLineTypeInside:			return "Inside";
				case LineType.eLineTypeMessage:			return "Message";
				case LineType.eLineTypeOutbound:		return "Outbound";
				case LineType.eLineTypeOutboundACD:		return "OutboundACD";
				case LineType.eLineTypeSupervisor:		return "Supervisor";
				case LineType.eLineTypeUnknown:			return "Unknown";

				default:								return "Line Type: 0x" + iType.ToString("X") + " Unknown";
			}
		}

		/// <summary>
		/// Names seven subscriber lists and keeps the full member name with its e prefix, unlike
		/// the call and line type methods. Other values return "Subscriber List: 0x… Unknown".
		/// </summary>
		public static string SubscriberListIDToString(SubscriberList iListID)
		{
			switch(iListID)
			{
				case SubscriberList.eAgentList:					return "eAgentList";
				case SubscriberList.eAllInOneList:				return "eAllInOneList";
				case SubscriberList.eButtonEnablementList:		return "eButtonEnablementList";
				case SubscriberList.eCallList:					return "eCallList";
				case SubscriberList.eSessionList:				return "eSessionList";
				case SubscriberList.eSilentMonitorList:			return "eSilentMonitorList";
				case SubscriberList.eSkillGroupList:			return "eSkillGroupList";

				default:										return "Subscriber List: 0x" + iListID.ToString("X") + " Unknown";
			}
		}

	}
}
