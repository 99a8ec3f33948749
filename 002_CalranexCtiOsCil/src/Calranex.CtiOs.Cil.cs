namespace Calranex.CtiOs.Cil {
	using System;

	/// <summary>
	///    <para>Identifiers of the events, requests and confirmations exchanged with the server.</para>
	/// </summary>
	[Flags()]
	public enum EventID : long {
		/* 	request/response event offset */
		CTIOS_REQUEST_OFFSET = 0x10000000,
		/* 	event only offset */
		CTIOS_EVENT_OFFSET = 0x20000000,
		/* 	monitored events offset */
		CTIOS_MONITORED_EVENT_OFFSET = 0x30000000,
		/* 	silent monitor event offset */
		CTIOS_SILENT_MONITOR_OFFSET = 0x40000000,

		/// <summary>
		/// EventID is [Flags] and long, but the offsets are not separate bits.
		/// CTIOS_MONITORED_EVENT_OFFSET (0x30000000) is the request bit and the event bit together.
		/// So a single bit test cannot tell a monitored event from a request or an event.
		/// </summary>
		eUnknownEvent = 0,

		/// <summary>
		/// Values count up from 0 without gaps to eCallDataUpdateEvent = 25 (eFailureConf = 1,
		/// eCallDeliveredEvent = 9). Inserting or reordering a name here shifts every later value
		/// and breaks the monitored copies further down.
		/// </summary>
		eFailureConf,
		eFailureEvent,

		eOpenReq,
		eOpenConf,
		eHeartbeatReq,
		eHeartbeatConf,
		eCloseReq,
		eCloseConf,

		eCallDeliveredEvent,
		eCallEstablishedEvent,
		eCallHeldEvent,
		eCallRetrievedEvent,
		eCallClearedEvent,
		eCallConnectionClearedEvent,
		eCallOriginatedEvent,
		eCallFailedEvent,
		eCallConferencedEvent,
		eCallTransferredEvent,
		eCallDivertedEvent,
		eCallServiceInitiatedEvent,
		eCallQueuedEvent,
		eCallTranslationRouteEvent,
		eCallBeginEvent,
		eCallEndEvent,
		eCallDataUpdateEvent,
		/// <summary>
		/// This value and the ones after it are set by hand. Keep each one distinct from the
		/// implicitly numbered values above.
		/// </summary>
		eCallReachedNetworkEvent = 34,
		eCallDequeuedEvent = 86,
		eAgentPrecallEvent = 105,
		eAgentPrecallAbortEvent = 106,

		eSystemEvent = 31,

		eClientEventReportReq = 32,

		eAgentStateEvent = 30,

		eUserMessageEvent = 109,

		/// <summary>
		/// Adding the event offset keeps this value (0x20000071) apart from
		/// eQueryAgentStatisticsConf, which is a plain 113.
		/// </summary>
		eOnNewAgentStatisticsEvent = CTIOS_EVENT_OFFSET + 113,
		eOnNewSkillGroupStatisticsEvent = CTIOS_EVENT_OFFSET + 115,

		eRTPStartedEvent = 116,
		eRTPStoppedEvent = 117,
		eEmergencyCallEvent = 123,
		eAgentTeamConfigEvent = 128,

		eSetCallDataRequest = 26,
		eReleaseCallRequest = 28,

		eAlternateCallRequest = 40,
		eAnswerCallRequest = 42,
		eClearCallRequest = 44,
		eClearConnectionRequest = 46,
		eConferenceCallRequest = 48,
		eConsultationCallRequest = 50,
		eDeflectCallRequest = 52,
		eHoldCallRequest = 54,
		eReconnectCallRequest = 60,
		eRetrieveCallRequest = 62,
		eTransferCallRequest = 64,
		eSnapshotCallRequest = 82,
		eSendDTMFRequest = 91,

		eQueryAgentStateRequest = 36,
		eSetAgentStateRequest = 38,

		eMakeCallRequest = 56,
		eMakePredictiveCallRequest = 58,
		eSnapshotDeviceRequest = 84,

		eUserMessageRequest = 107,

		eQueryAgentStatisticsRequest = 112,
		eQuerySkillGroupStatisticsRequest = 114,

		/// <summary>
		/// The session monitor and agent monitor names share the values 101 and 103. A switch
		/// cannot have a case for both names. Enum.ToString may return either name.
		/// </summary>
		eSessionMonitorStartRequest = 101,
		eSessionMonitorStopRequest = 103,
		eStartMonitoringAgentRequest = 101,
		eStopMonitoringAgentRequest = 103,
		eMonitorAgentTeamStartRequest = 135,
		eMonitorAgentTeamStopRequest = 137,

		eSupervisorAssistRequest = 118,
		eEmergencyCallRequest = 121,
		eSuperviseCallRequest = 124,

		eAgentTeamConfigRequest = 126,
		eSetAppDataRequest = 129,
		eAgentDeskSettingsRequest = 131,
		eListAgentTeamRequest = 133,
		eBadCallRequest = 139,
		eSetDeviceAttributesRequest = 141,
		eStartRecordingRequest = 147,
		eStopRecordingRequest = 149,

		eClientEventReportConf = 33,
		eControlFailureConf = 35,

		eSetCallDataConf = 27,
		eReleaseCallConf = 29,

		eAlternateCallConf = 41,
		eAnswerCallConf = 43,
		eClearCallConf = 45,
		eClearConnectionConf = 47,
		eConferenceCallConf = 49,
		eConsultationCallConf = 51,
		eDeflectCallConf = 53,
		eHoldCallConf = 55,
		eReconnectCallConf = 61,
		eRetrieveCallConf = 63,
		eTransferCallConf = 65,
		eSnapshotCallConf = 83,
		eSendDTMFConf = 92,

		eQueryAgentStateConf = 37,
		eSetAgentStateConf = 39,

		eSnapshotDeviceConf = 85,

		eUserMessageConf = 108,

		eQueryAgentStatisticsConf = 113,
		eQuerySkillGroupStatisticsConf = 115,

		eMakeCallConf = 57,
		eMakePredictiveCallConf = 59,

		eSessionMonitorStartConf = 102,
		eSessionMonitorStopConf = 104,
		eMonitorAgentTeamStartConf = 136,
		eMonitorAgentTeamStopConf = 138,

		eSupervisorAssistConf = 119,
		eEmergencyCallConf = 122,
		eSuperviseCallConf = 125,

		eAgentTeamConfigConf = 127,
		eSetAppDataConf = 130,
		eAgentDeskSettingsConf = 132,
		eListAgentTeamConf = 134,
		eBadCallConf = 140,
		eSetDeviceAttributesConf = 142,

		eCallStartRecordingConf = 148,
		eCallStopRecordingConf = 150,

		/* 	internal events after offset */
		eOpenConnection = CTIOS_REQUEST_OFFSET+1,
		eCloseConnection = CTIOS_REQUEST_OFFSET+2,
		eSetSessionModeRequest = CTIOS_REQUEST_OFFSET+3,
		eGlobalSettingsDownloadRequest = CTIOS_REQUEST_OFFSET+4,
		eSnapshotObjectRequest = CTIOS_REQUEST_OFFSET+5,
		eSnapshotObjectRequestAfterDelay = CTIOS_REQUEST_OFFSET+6,
		eSingleStepTransferRequest = CTIOS_REQUEST_OFFSET+7,
		eSingleStepConferenceRequest = CTIOS_REQUEST_OFFSET+8,
		eGetAllSupervisedAgentsRequest = CTIOS_REQUEST_OFFSET+9,
		eSetMonitoredAgentStateRequest = CTIOS_REQUEST_OFFSET+10,
		eMonitorAllAgentTeamsRequest = CTIOS_REQUEST_OFFSET+11,
		eEnableAgentStatisticsRequest = CTIOS_REQUEST_OFFSET+12,
		eEnableSkillGroupStatisticsRequest = CTIOS_REQUEST_OFFSET+13,
		eDisableAgentStatisticsRequest = CTIOS_REQUEST_OFFSET+14,
		eDisableSkillGroupStatisticsRequest = CTIOS_REQUEST_OFFSET+15,
		eSubscribeForStatisticsRequest = CTIOS_REQUEST_OFFSET+16,
		eUnsubscribeForStatisticsRequest = CTIOS_REQUEST_OFFSET+17,
		eStartTimerRequest = CTIOS_REQUEST_OFFSET+18,
		eStopTimerRequest = CTIOS_REQUEST_OFFSET+19,

		eAssignToTeamRequest = CTIOS_REQUEST_OFFSET+20,
		eRemoveFromTeamRequest = CTIOS_REQUEST_OFFSET+21,

		eSnapshotAllCallsRequest = CTIOS_REQUEST_OFFSET+22,
		eSnapshotAllDevicesRequest = CTIOS_REQUEST_OFFSET+23,
		eSnapshotAllAgentsRequest = CTIOS_REQUEST_OFFSET+24,
		eGarbageCollectionSnapshotCallRequest = CTIOS_REQUEST_OFFSET+25,
		
		/// <summary>
		/// The request offset plus 107 gives 0x1000006B, distinct from the plain 107 of
		/// eUserMessageRequest.
		/// </summary>
		eSendChatMessageReq = CTIOS_REQUEST_OFFSET+107,

		/// <summary>
		/// The confirmation and the chat event take the event offset, not the request offset, so
		/// they do not collide with the plain 108 and 109.
		/// </summary>
		eSendChatMessageConf = CTIOS_EVENT_OFFSET+108,
		eChatMessageEvent = CTIOS_EVENT_OFFSET+109,

		/* 	internal events after offset */
		eOnConnection = CTIOS_EVENT_OFFSET+1,
		eOnConnectionClosed = CTIOS_EVENT_OFFSET+2,
		eOnConnectionRejected = CTIOS_EVENT_OFFSET+3,
		eOnConnectionFailure = CTIOS_EVENT_OFFSET+4,
		eOnCILError = CTIOS_EVENT_OFFSET+5,
		eCTIOSFailureEvent = CTIOS_EVENT_OFFSET+6,
		eOnHeartbeat = CTIOS_EVENT_OFFSET+7,
		eOnMissingHeartbeat = CTIOS_EVENT_OFFSET+8,

		eOnMonitorModeEstablished = CTIOS_EVENT_OFFSET+9,
		eOnCurrentCallChanged = CTIOS_EVENT_OFFSET+10,
		eSetAgentModeEvent = CTIOS_EVENT_OFFSET+11,
		eButtonEnablementMaskChange = CTIOS_EVENT_OFFSET+12,
		eSupervisorNotifyAgent = CTIOS_EVENT_OFFSET+13,
		eMonitoredAgentStateChange = CTIOS_EVENT_OFFSET+14,
		eMonitoredCallEvent = CTIOS_EVENT_OFFSET+15,
		eNewAgentTeamMember = CTIOS_EVENT_OFFSET+16,
		eSupervisorButtonChange = CTIOS_EVENT_OFFSET+17,
		eStartMonitoringAgentEvent = CTIOS_EVENT_OFFSET+18,
		eStopMonitoringAgentEvent = CTIOS_EVENT_OFFSET+19,
		
		eAddFilterEvent = CTIOS_EVENT_OFFSET+20,
		eRemoveFilterEvent = CTIOS_EVENT_OFFSET+21,

		eOnCurrentAgentReset = CTIOS_EVENT_OFFSET+22,

		eGlobalSettingsDownloadConf = CTIOS_EVENT_OFFSET+23,

		eTeamSkillGroupDataUpdateEvent = CTIOS_EVENT_OFFSET+24,
		ePreLogoutEvent = CTIOS_EVENT_OFFSET+25,
		ePostLogoutEvent = CTIOS_EVENT_OFFSET+26,
		eLogoutFailedEvent = CTIOS_EVENT_OFFSET+27,
		eGetAgentNameRequest = CTIOS_EVENT_OFFSET+28,
		eAgentInfoEvent = CTIOS_EVENT_OFFSET+29,

		eAgentPrecallEventTimeout = CTIOS_EVENT_OFFSET+30,
		eOnLastSessionClosedEvent = CTIOS_EVENT_OFFSET+31,
		eIncrementClientCount = CTIOS_EVENT_OFFSET+32,
		eDecrementClientCount = CTIOS_EVENT_OFFSET+33,
		eLogToServerRequest = CTIOS_EVENT_OFFSET+34,
		eLogToServerConf = CTIOS_EVENT_OFFSET+35,
		eIdentifyClientRequest = CTIOS_EVENT_OFFSET+36,
		eIdentifyClientConf = CTIOS_EVENT_OFFSET+37,

		/* 	events of the object manager's routing lists */
		eSessionEventBegin = CTIOS_EVENT_OFFSET+38,
		eBeginReconnectionEvent = CTIOS_EVENT_OFFSET+39,
		eBeginRecoveryEvent = CTIOS_EVENT_OFFSET+40,
		eEndReconnectionEvent = CTIOS_EVENT_OFFSET+41,
		eEndRecoveryEvent = CTIOS_EVENT_OFFSET+42,
		eConfigurationLoadFailedEvent = CTIOS_EVENT_OFFSET+43,
		eGlobalSettingsDownloadFailedEvent = CTIOS_EVENT_OFFSET+44,
		eGlobalSettingsChangeEvent = CTIOS_EVENT_OFFSET+45,
		eConnectionStateEvent = CTIOS_EVENT_OFFSET+46,
		eSystemInfoEvent = CTIOS_EVENT_OFFSET+47,
		eSnapshotDeviceEvent = CTIOS_EVENT_OFFSET+48,
		eSnapshotDeviceFailedEvent = CTIOS_EVENT_OFFSET+49,
		eSessionEventEnd = CTIOS_EVENT_OFFSET+50,
		eAgentStateConf = CTIOS_EVENT_OFFSET+51,
		eDeskSettingsChangeEvent = CTIOS_EVENT_OFFSET+52,
		eLogoutConf = CTIOS_EVENT_OFFSET+53,
		eReloadAgentStateEvent = CTIOS_EVENT_OFFSET+54,
		eAgentStateFailedEvent = CTIOS_EVENT_OFFSET+55,
		eQueryAgentStatisticsFailedEvent = CTIOS_EVENT_OFFSET+56,
		eMonitorStartFailedEvent = CTIOS_EVENT_OFFSET+57,
		eMonitorStopFailedEvent = CTIOS_EVENT_OFFSET+58,
		eMakeCallFailedEvent = CTIOS_EVENT_OFFSET+59,
		eCallInfoEvent = CTIOS_EVENT_OFFSET+60,
		eSnapshotCallEvent = CTIOS_EVENT_OFFSET+61,
		eSnapshotCallFailedEvent = CTIOS_EVENT_OFFSET+62,
		ePostRouteEvent = CTIOS_EVENT_OFFSET+63,
		ePostRoute = CTIOS_EVENT_OFFSET+64,
		ePostRouteFailed = CTIOS_EVENT_OFFSET+65,
		eCallDataEvent = CTIOS_EVENT_OFFSET+66,
		eSubscribedEvent = CTIOS_EVENT_OFFSET+67,
		eUnSubscribedEvent = CTIOS_EVENT_OFFSET+68,
		eClearCallFailedEvent = CTIOS_EVENT_OFFSET+69,
		eAnswerCallFailedEvent = CTIOS_EVENT_OFFSET+70,
		eMakePredictiveCallFailedEvent = CTIOS_EVENT_OFFSET+71,
		eMakePreviewCallConf = CTIOS_EVENT_OFFSET+72,
		eMakePreviewCallFailedEvent = CTIOS_EVENT_OFFSET+73,
		eMoveConferenceStartedEvent = CTIOS_EVENT_OFFSET+74,
		eSessionRequestReset = CTIOS_EVENT_OFFSET+75,
		eDisconnectConf = CTIOS_EVENT_OFFSET+76,

		/* 	event after offset */
		///////////////////////////////////////////////////////////////////
		/* Silent Monitor Events */
		///////////////////////////////////////////////////////////////////
		// Events issued by the agent to initiate silent monitoring
		eStartSilentMonitorRequest = CTIOS_SILENT_MONITOR_OFFSET +0,
		eStopSilentMonitorRequest = CTIOS_SILENT_MONITOR_OFFSET +1,
		eReportSilentMonitorStatusRequest = CTIOS_SILENT_MONITOR_OFFSET +2,

		// Events issued to the monitored agent when silent monitoring is started
		eSilentMonitorStartRequestedEvent = CTIOS_SILENT_MONITOR_OFFSET +3,
		eSilentMonitorStopRequestedEvent =  CTIOS_SILENT_MONITOR_OFFSET +4,
		eSilentMonitorStatusReportEvent =	CTIOS_SILENT_MONITOR_OFFSET +5,

		// Response messages
		eStartSilentMonitorConf =			CTIOS_SILENT_MONITOR_OFFSET +6,
		eStopSilentMonitorConf =			CTIOS_SILENT_MONITOR_OFFSET +7,
		eReportSilentMonitorStatusConf =	CTIOS_SILENT_MONITOR_OFFSET +8,

		eSessionDisconnected =				CTIOS_SILENT_MONITOR_OFFSET +9,
	    eAddAgentRequest =					CTIOS_SILENT_MONITOR_OFFSET +10,
	    eAddAgentConf =						CTIOS_SILENT_MONITOR_OFFSET +11,
		eRemoveAgentRequest =				CTIOS_SILENT_MONITOR_OFFSET +12,
		eRemoveAgentConf =					CTIOS_SILENT_MONITOR_OFFSET +13,


		/// <summary>
		/// Each monitored call event is the monitored offset plus the value of the matching plain
		/// event. For example, eMonitoredCallHeldEvent is 0x30000000 + 11 = 0x3000000B, and
		/// eCallHeldEvent is 11. The implicit count from +9 to +25 only lines up while both lists
		/// keep the same order.
		/// </summary>
		eMonitoredCallDeliveredEvent = CTIOS_MONITORED_EVENT_OFFSET+9,
		eMonitoredCallEstablishedEvent,
		eMonitoredCallHeldEvent,
		eMonitoredCallRetrievedEvent,
		eMonitoredCallClearedEvent,
		eMonitoredCallConnectionClearedEvent,
		eMonitoredCallOriginatedEvent,
		eMonitoredCallFailedEvent,
		eMonitoredCallConferencedEvent,
		eMonitoredCallTransferredEvent,
		eMonitoredCallDivertedEvent,
		eMonitoredCallServiceInitiatedEvent,
		eMonitoredCallQueuedEvent,
		eMonitoredCallTranslationRouteEvent,
		eMonitoredCallBeginEvent,
		eMonitoredCallEndEvent,
		eMonitoredCallDataUpdateEvent,
		/// <summary>
		/// The explicit offsets repeat the plain values 34, 86, 105, 106 and 30, so the
		/// offset-plus-base pairing still holds.
		/// </summary>
		eMonitoredCallReachedNetworkEvent = CTIOS_MONITORED_EVENT_OFFSET+34,
		eMonitoredCallDequeuedEvent = CTIOS_MONITORED_EVENT_OFFSET+86,
		eMonitoredAgentPrecallEvent = CTIOS_MONITORED_EVENT_OFFSET+105,
		eMonitoredAgentPrecallAbortEvent = CTIOS_MONITORED_EVENT_OFFSET+106,
		eMonitoredAgentStateEvent = CTIOS_MONITORED_EVENT_OFFSET+30,
		
		/* Data monitoring events */
		eMonitoredAgentInfoEvent = CTIOS_MONITORED_EVENT_OFFSET+CTIOS_EVENT_OFFSET+29,
		/// <summary>
		/// Also two offsets: 0x30000000 + 0x20000000 + 30 = 0x5000001E.
		/// </summary>
		eSkillInfoEvent = CTIOS_MONITORED_EVENT_OFFSET+CTIOS_EVENT_OFFSET+30
		
	}

	/// <summary>
	/// This enum provides the categories an event belongs to.
	/// </summary>
	public enum EventType {
		/// <summary>
		/// The first category is 0, so an EventType field left at its default reads as a session
		/// event.
		/// </summary>
		eSessionEvent = 0,
		eCallEvent,
		eAgentEvent,
		eSkillGroupEvent,
		eButtonEnablementEvent,
		eSupervisorEvent,
		eErrorEvent,
		eControlErrorEvent,
		eSilentMonitorEvent
	}

	/// <summary>
	/// This enum provides the supervisory action which is being performed.
	/// </summary>
	public enum SupervisoryAction {
		eSupervisorClear = 0,
		eSupervisorMonitor,
		eSupervisorWhisper,
		eSupervisorBargeIn,
		eSupervisorIntercept,
		/// <summary>
		/// eLastSupervisoryAction is an alias of the highest action (4), for range checks from 0 to
		/// 4. Move it if an action is added.
		/// </summary>
		eLastSupervisoryAction = eSupervisorIntercept
	}

	/// <summary>
	/// Enum for Wrapup direction
	/// </summary>
	public enum WrapupDirection {
		/// <summary>
		/// UNKNOWN is 0, the default for an unset wrap-up direction.
		/// </summary>
		UNKNOWN=0,
		INCOMING=1,
		OUTGOING=2
	}

	/// <summary>
	/// <para>This enum provides all the flag which Clients can use to determine if they are 
	/// some of Supervisor of regular agent.
	/// </para>
	/// </summary>
	public enum TeamConfigFlag {
		/// <summary>
		/// The agent flags 1, 2 and 4 are single bits and can be combined, with 0 meaning a regular
		/// agent.
		/// </summary>
		AGENT_FLAG_REGULAR_AGENT = 0,
		AGENT_FLAG_PRIMARY_SUPERVISOR = 1,
		AGENT_FLAG_TEMPORARY_AGENT = 2,
		AGENT_FLAG_SUPERVISOR = 4,

		// for operation in TeamConfigData
		CONFIG_OPERATION_RESTORE = 0,
		CONFIG_OPERATION_ADD_AGENT = 1,
		CONFIG_OPERATION_REMOVE_AGENT = 2
	}

	/// <summary>
	/// This enum provides the failure codes reported for a request.
	/// </summary>
	public enum FailureCode {
		/// <summary>
		/// Codes start at 1. A value of 0 has no name here.
		/// </summary>
		eDriverOutOfService = 1,
		eServiceNotSupported,
		eOperationNotSupported,
		eInvalidPriviledge,
		eUnknownRequestID,
		eUnknownEventID,
		eUnknownObjectID,
		eRequiredArgMissing,
		eInvalidObjectState,
		eServerConnectionStatus,
		eInconsistentAgentData,
		eAgentAlreadyLoggedIn,
		eForcedNotReadyForConfigError

	}

	/// <summary>
	/// <para>This enum provides all the types of call lines which an Call can be on.
	/// </para>
	/// </summary>
	public enum LineType {
		eLineTypeInboundACD = 0,
		eLineTypeOutboundACD,
		eLineTypeInside,
		eLineTypeUnknown,		
		eLineTypeSupervisor,
		eLineTypeMessage,
		eLineTypeHelp,
		eLineTypeOutbound,
		eLineTypeDID,
		/// <summary>
		/// eLastLineType aliases eLineTypeDID (8), so valid line types run from 0 to 8.
		/// </summary>
		eLastLineType = eLineTypeDID
	}

	/// <summary>
	/// <para>This enum provides all the types of subscriber lists.
	/// </para>
	/// </summary>
	public enum SubscriberList {
		/// <summary>
		/// eAllInOneList is 0, the default for a SubscriberList field.
		/// </summary>
		eAllInOneList = 0,
		eSessionList,
		eAgentList,
		eCallList,
		eSkillGroupList,
		eButtonEnablementList,
		eSilentMonitorList
	}

	/// <summary>
	/// This enum provides text values for system events
	/// </summary>
	public enum SystemEvent {
		/// <summary>
		/// Numbering starts at 1 and runs to 17 (eSysAgentSummaryStatusOffline). No name has the
		/// value 0.
		/// </summary>
		eSysCentralControllerOnline = 1,	/* ICM Central controller is online. */
		eSysCentralControllerOffline,	/* ICM Central controller is offline. */
		eSysPeripheralOnline,		/* A system Peripheral is online. */
		eSysPeripheralOffline,		/* A system Peripheral is offline. */
		eSysTextFYI,				/* A text message to be displayed. */
		eSysPeripheralGatewayOffline,/* The Peripheral Gateway is offline. */
		eSysCtiServerOffline,			/* The CTI server is offline. */ 
		eSysCtiServerOnline,	       	/* The CTI server is online. */ 
		eSysHalfHourChange,			/* The system detected a change in the ½-hour period. */ 
		eSysInstrumentOutOfService,	/* An Instrument has been taken out of service. */ 
		eSysInstrumentBackInService,	/* An Instrument has been put back in service. */ 
		eSysCtiServerDriverOnline,	/* The call control driver is online. */ 
		eSysCtiServerDriverOffline,  /* The call control driver is offline. */ 
		eSysCTIOSServerOffline,		/* The CTI OS server is offline.*/		  
		eSysCTIOSServerOnline,			/* The CTI OS server is online.*/		
		eSysAgentSummaryStatusOnline,      /* starting from 6.5, supervisor is online. */
		eSysAgentSummaryStatusOffline      /* starting from 6.5, supervisor is offline. */
	}

	/// <summary>
	/// Bit flags describing which parts of the system are online.
	/// </summary>
	/// <example>
	/// bool IsPhoneOutOfService( long systemStatus )
	/// {
	///		bool bIsPhoneOutOfService = false;
	///     
	///		if( (systemStatus & (long) SystemStatus.FAILOVER_SYS_PERIPHERAL_ONLINE_BIT_ON) == 0 )
	///		{
	///			bIsPhoneOutOfService = true;
	///		}
	/// 
	///		return bIsPhoneOutOfService;
	/// }
	/// </example>
	[Flags()]
	public enum SystemStatus : long
	{
		FAILOVER_SYS_ALL_OFFLINE = 0x00000000,
		/// <summary>
		/// ALL_ONLINE (0x3F) is the six ONLINE bits below ORed together. Add a new bit here too, or
		/// a fully online system will not compare equal.
		/// </summary>
		FAILOVER_SYS_ALL_ONLINE = 0x0000003F,
		FAILOVER_SYS_PERIPHERAL_ONLINE_BIT_ON = 0x00000001,
		FAILOVER_SYS_CTISERVERDRIVER_ONLINE_BIT_ON = 0x00000002,
		FAILOVER_SYS_CTIOSSERVER_ONLINE_BIT_ON = 0x00000004,
		FAILOVER_SYS_CENTRALCONTROLLER_ONLINE_BIT_ON = 0x00000008,
		FAILOVER_SYS_CTISERVER_ONLINE_BIT_ON = 0x00000010,
		FAILOVER_SYS_PERIPHERAL_GATEWAY_ONLINE_BIT_ON = 0x00000020,
		/// <summary>
		/// The BIT_OFF values are the 32-bit complements of the matching BIT_ON values, for
		/// clearing one flag with &amp;. For example, 0x3F &amp; 0xFFFFFFFE = 0x3E. As long values
		/// their upper 32 bits are zero, so &amp; also clears any bits above bit 31.
		/// </summary>
		FAILOVER_SYS_PERIPHERAL_ONLINE_BIT_OFF = 0xFFFFFFFE,
		FAILOVER_SYS_CTISERVERDRIVER_ONLINE_BIT_OFF = 0xFFFFFFFD,
		FAILOVER_SYS_CTIOSSERVER_ONLINE_BIT_OFF = 0xFFFFFFFB,
		FAILOVER_SYS_CENTRALCONTROLLER_ONLINE_BIT_OFF = 0xFFFFFFF7,
		FAILOVER_SYS_CTISERVER_ONLINE_BIT_OFF = 0xFFFFFFEF,
		FAILOVER_SYS_PERIPHERAL_GATEWAY_ONLINE_BIT_OFF = 0xFFFFFFDF,

		// used for check failover_agent token
		FAILOVER_SYS_AGENT_SUMMARY_STATUS_ON = 0x00001,
		FAILOVER_SYS_AGENT_SUMMARY_STATUS_OFF = 0x00000,
	}

	public enum ReasonCode
	{
		/// <summary>
		/// The next two names take 50002 and 50003 implicitly. The later codes are set explicitly
		/// to 50010 and 50020.
		/// </summary>
		CTIOS_SERVER_FORCED_LOGOUT_REASON_CODE = 50001,
		CTIOS_IPCC_FORCED_LOGOUT_REASON_CODE,
		CTIOS_PHONE_OUT_OF_SERVICE_REASON_CODE,
		CTIOS_IPCC_FORCED_NOT_READY_REASON_CODE = 50010,
		CTIOS_AW_DYNAMIC_AGENT_SKILL_GROUP_CHANGE = 50020	
	}

	////////////////////////////////////////////////////////////////////////////
	// Enum for Session Mode
	//
	public enum SessionMode 
	{
		/// <summary>
		/// The first name is 0, so a SessionMode field left at its default reads as not set.
		/// </summary>
		eSessionModeNotSet,
		eSessionModeAgent,
		eSessionModeMonitor,
		eSessionModeMultiAgent
	}

	/// <summary>
	/// Enum defines the different trace levels to be used when logging
	/// </summary>
	public enum TraceLevel {
		/// <summary>
		/// Apart from ALWAYS, each level is a single bit, so levels can be ORed into a trace mask.
		/// </summary>
		ALWAYS = 0,							//0
		METHOD_LOW = 0x1000,				// 4096
		METHOD_AVG = 0x400,					// 1024
		/// <summary>
		/// METHOD_HI and METHOD_HIGH are both 256, and HI and HIGH are both 512. Each pair is one
		/// value with two names.
		/// </summary>
		METHOD_HI = 0x100,					// 256
		METHOD_HIGH = 0x100,				// 256
		LOW = 0x2000,						// 8192
		AVG = 0x800,						// 2048
		HI = 0x200,							// 512
		HIGH = 0x200,						// 512
		WARN = 0x0002,
		CRIT = 0x0001,						// 1
		EVT_LOW = 0x0040,
		EVT_LOW_PARM = 0x0080,
		EVT_AVG = 0x0010,
		EVT_AVG_PARM = 0x0020,
		EVT_HI = 0x0004,
		EVT_HI_PARM = 0x0008,
		MED = AVG,
		EVT_MED = EVT_AVG,
		CONFIG = 0x4000,
		INFO = 0x8000,
		FINALIZE = 0x10000,
		TIMED_WAIT = 0x20000
	}

	/// <summary>
	/// Interface for raising events to the Calranex.CtiOs.Session and other interested 
	/// classes that deal with Connection events from the CIL.
	///
	/// @updated 3.6
	/// </summary>
	public interface IConnectionEvent {
		/// <summary>
		/// Invoked when connection to the server is shuts down. 
		/// </summary>
		void OnLinkClosed();

		/// <summary>
		/// Invoked when connection to the server is established. 
		/// </summary>
		void OnLinkEstablished();

		/// <summary>
		/// Invoked when connection with the server is being rejected. 
		/// </summary>
		/// <param name="reasonCode">The reason that server rejected the connection. </param>
		void OnLinkRejected( int reasonCode );

		/// <summary>
		/// Invoked when the connection to the server has failed.
		/// </summary>
		/// <param name="reasonCode">The reason the connection failed. </param>
		void OnLinkFailed( int reasonCode );

		/// <summary>
		/// Invoked when a new message has been received from the server 
		/// through the AbstractConnection.
		/// </summary>
		/// <param name="msgBuf">The incoming message buffer. </param>
		/// <param name="msgLen">The length of the message. </param>
		void OnNewMessage(
			byte [] msgBuf,
			int msgLen);
	}

	/// <summary>
	/// <para>Interface used to raise connection events that are related 
	/// to the CIL, specifically  onConnection event.  This implements
	/// the IConnectionEvent interface class because we share the connection
	/// events with the IConnectionEvent Class.
	/// </para>
	/// @updated 4.8
	/// </summary>
	public interface ICilConnectionEvent : IConnectionEvent {
		/// <summary>
		/// These overloads add a time of day and details to the inherited callbacks. They do not
		/// replace them, so an implementer must supply both forms of OnLinkEstablished,
		/// OnLinkRejected and OnLinkFailed.
		/// </summary>
		void OnLinkEstablished( long timeOfDay, string server, int port );
		void OnLinkRejected( long timeOfDay, int reasonCode );
		void OnLinkFailed( long timeOfDay, string server, int reasonCode );
		void OnHeartbeat( long timeOfDay );
		/// <summary>
		/// Both the count of missed heartbeats and the timeout are passed along with the time of
		/// day.
		/// </summary>
		void OnMissedHeartbeat( long timeOfDay, int numberMissed, int timeout );
	}

	/// <summary>
	/// This enum provides the data types of properties
	/// </summary>
	public enum PropertyType {
		/// <summary>
		/// Unknown is -1, so the valid data types run from 0 (string) to 4 (array).
		/// </summary>
		CTIOS_DATATYPE_UNKNOWN = -1,
		CTIOS_DATATYPE_STRING = 0,
		CTIOS_DATATYPE_INTEGER,
		CTIOS_DATATYPE_BOOLEAN,
		CTIOS_DATATYPE_REFERENCE,
		CTIOS_DATATYPE_ARRAY
	}
	
	/// <summary>
	/// This enum provides the data sizes of property types
	/// </summary>
	public enum PropertyTypeSize {
		/// <summary>
		/// These sizes come out as 32767, 1 and 4, since sizeof(bool) is 1 and sizeof(int) is 4 in
		/// C#.
		/// </summary>
		CTIOS_DATASIZE_UNLIMITED = Int16.MaxValue,
		CTIOS_DATASIZE_BOOLEAN = sizeof(bool),
		CTIOS_DATASIZE_INTEGER = sizeof(int)
	}

	/// <summary>
	/// <para>Enum for Supervisor Supervised Actions</para>
	/// </summary>
	public enum SupervisorySupervisedAction
	{
		/// <summary>
		/// -1 marks no support. The real actions start at 0.
		/// </summary>
		NO_SUPPORT_SUPERVISED=-1
		,START_MONITOR=0
		,STOP_MONITOR
		,CONVERT_TO_BARGE_IN
		,CONVERT_TO_INTERCEPT		
	}

	public enum ExceptionID
	{
		/// <summary>
		/// All exception IDs are negative.
		/// </summary>
		EXCEPTION_INVALID_ARGUMENT = -1,
		EXCEPTION_MEMORY_ALLOCATION = -2,
		EXCEPTION_SYSOBJ_CREATE_FAILED = -3
	}

	////////////////////////////////////////////////////////////////////////////
	// IArgFactory		
	//
	public interface IArgFactory {
		Arg NewArg( int iClassID  );
	}

	public interface IGenericEvents {
		void OnEvent( object sender, EventPublisher.EventPublisherEventArgs eventArgs );
	}
}
