/*
 * Implements the client-side session that holds the connection to a primary/secondary server pair
 * and routes traffic between the application and the server. A small state machine (disconnected,
 * disconnecting, connecting, connected) is guarded by a per-instance lock. Outgoing requests go
 * through MakeRequest to Service.SendMessage. Inbound events arrive at OnEvent or the On*
 * handlers, update session properties, and leave through FireEvent, which publishes to listeners,
 * signals wait objects and derives button-enablement events. Connection failures drive a failover
 * loop that swaps servers on each attempt and may back off at random, while a bitmask of subsystem
 * online bits decides when an agent is logged in again automatically.
 */
using System;
using System.Text;
using System.Threading;
using Calranex.CtiOs.Util;
using Calranex.CtiOs.Util.Keywords;

namespace Calranex.CtiOs.Cil
{
	#region CtiOSSession Object Definition
	/// <summary>
	/// Derives from CtiOsObject, so the session's settings (servers, ports, mode, current agent and
	/// call, collections) live as keyed properties read through GetValue* and written through
	/// SetValue or InitProperty; the private fields below hold the values the connection and
	/// failover code works with directly.
	/// </summary>
	public class CtiOsSession : CtiOsObject
	{
		#region Instance variables
		/// <summary>
		/// Transport object: Connect and FailOverConnect open it, Disconnect closes it, and
		/// MakeRequest sends every outgoing request through it.
		/// </summary>
		private Service				m_Service     = null;
		/// <summary>
		/// Registry of live objects (agents, calls, skill groups, wait objects); OnEvent asks it
		/// for event targets and GetValue refreshes the collection properties from it.
		/// </summary>
		private ObjectManager		m_ObjManager  = null;
		/// <summary>
		/// Delivers session, button-enablement and current-call events to the listeners registered
		/// through AddEventListener.
		/// </summary>
		private EventPublisher		m_EventPublisher = null;
		private SessionManager		m_SessManager = null;
		/// <summary>
		/// Receiving side of the service; its receiver is started before a connection is opened,
		/// both in Connect and in SetAgent.
		/// </summary>
		private CilServiceEvent		m_CilServiceEvent = null;

		/// <summary>
		/// Lock object guarding m_iSessionState and the failover flags; it is a string built at
		/// runtime, so each session locks its own instance rather than a shared literal.
		/// </summary>
		private string				m_csSession;
		private string				m_csDisconnectInProgress;

		/// <summary>
		/// Receives the same Arguments instances stored in the Agents, Calls, SkillGroups,
		/// WaitObjects and DesktopSettings properties, so refilling one of those property arrays
		/// also changes what this aggregate holds.
		/// </summary>
		private Arguments			m_rArrayAllRef; //Class holding all object arrays

		/// <summary>
		/// One bit per backend subsystem being online. Offline system events clear bits in
		/// IsAutologinRequired, and online events set them in TriggerAutoLogin and
		/// NotifyConnectionRestored. Auto-login fires only when the mask equals
		/// FAILOVER_SYS_ALL_ONLINE. Connection close and connection failure reset it to all
		/// offline.
		/// </summary>
		private SystemStatus		m_iFailoverBitmask;
		/// <summary>
		/// Target of the next open attempt; Connect may swap it with m_sSecondaryServer at random,
		/// and FailOverConnect swaps the pair on every attempt.
		/// </summary>
		private string				m_sActiveServer;
		private string				m_sSecondaryServer;
		private int					m_iActivePort;
		private int					m_iSecondaryPort;
		/// <summary>
		/// Connect timeout in milliseconds, derived in Connect from the CTIOS_TIMEOUT property
		/// given in seconds (10 becomes 10000).
		/// </summary>
		private int					m_iTimeout = 10000;

		/// <summary>
		/// Remaining failover attempts, counted only while no agent is logged in and no settings
		/// download is pending. Connect resets it to eMaxReConnAttempts, and FailOverConnect
		/// disconnects when it reaches zero.
		/// </summary>
		private int					m_iNumReconnAttempts;
        public const int            eMaxReConnAttempts = 5;

		/// <summary>
		/// True while a failover reconnect loop is running. It is set on the first
		/// OnConnectionFailure or by a failure event carrying CTIOS_FAILOVER, and cleared by
		/// OnConnection and OnConnectionClosed. Connect refuses to start and MakeRequest refuses to
		/// send while it is set.
		/// </summary>
		private bool				m_bFailOver;
		/// <summary>
		/// Armed by the second consecutive connection failure, so that the third and later failures
		/// sleep a random back-off before reconnecting.
		/// </summary>
		private bool				m_bRandom;
		/// <summary>
		/// Set by Disconnect to make a running failover loop stop; OnConnectionFailure clears it
		/// when it sees it and returns without reconnecting.
		/// </summary>
		private bool				m_bStopFailOver;
		/// <summary>
		/// When true, a SetAgent call for the agent already installed resends the set-session-mode
		/// request instead of failing with E_CTIOS_AGENT_ALREADY_IN_SESSION. It is set by the
		/// failover paths and by agent resets.
		/// </summary>
		private bool				m_bSetFilterOnReconnect;
		/// <summary>
		/// Limits AgentAutoLogin to once per recovery; cleared again when an offline event makes
		/// auto-login required.
		/// </summary>
		private bool				m_bAutoLoginSent;
		/// <summary>
		/// Heartbeat interval in milliseconds; zero also turns off the heartbeat flag passed to
		/// OpenConnection.
		/// </summary>
		private int					m_iInterval;
		private int					m_iRetrys;

        /// <summary>
        /// Starts true and is cleared by OnGlobalSettingsDownloadConf; while it is true,
        /// FailOverConnect does not use up reconnect attempts.
        /// </summary>
        private bool                m_bDownLoadInProgress;
		/// <summary>
		/// When false, OnEvent drops every inbound event except eOnConnectionClosed.
		/// </summary>
		protected internal bool		m_bEventsEnabled;

		/// <summary>
		/// Holds one of the eSess* values below; read and written under the m_csSession lock.
		/// </summary>
		private int					m_iSessionState;

		private const int			eSessDisconnected = 0;
		private const int			eSessDisconnecting = 1;
		private const int			eSessConnecting = 2;
		private const int			eSessConnected = 3;

		// Request and event identifiers
		private const int			eSetSessionModeRequest = (int) EventID.eSetSessionModeRequest;
		private const int			eGlobalSettingsDownloadRequest = (int) EventID.eGlobalSettingsDownloadRequest;
		private const int			eGetAllSupervisedAgentsRequest = (int) EventID.eGetAllSupervisedAgentsRequest;
		private const int			eMonitorAllAgentTeamsRequest = (int) EventID.eMonitorAllAgentTeamsRequest;
		private const int			eEnableSkillGroupStatisticsRequest = (int) EventID.eEnableSkillGroupStatisticsRequest;
		private const int			eDisableSkillGroupStatisticsRequest = (int) EventID.eDisableSkillGroupStatisticsRequest;
		private const int			eSetAgentStateRequest = (int) EventID.eSetAgentStateRequest;
		private const int			eLogToServerRequest = (int) EventID.eLogToServerRequest;
		private const int			eIdentifyClientRequest = (int) EventID.eIdentifyClientRequest;
		private const int			eOnConnectionClosed = (int) EventID.eOnConnectionClosed;
		private const int			eOnHeartbeat = (int) EventID.eOnHeartbeat;
		private const int			eOnNewAgentStatisticsEvent = (int) EventID.eOnNewAgentStatisticsEvent;
		private const int			eOnNewSkillGroupStatisticsEvent = (int) EventID.eOnNewSkillGroupStatisticsEvent;
		private const int			eCallEndEventID = (int) EventID.eCallEndEvent;

		/// <summary>
		/// Failure code that marks a failure event as a server connection status event; the bitmask
		/// and auto-login logic only reacts to events carrying it.
		/// </summary>
		private const int			eSystemEventFailureCode = (int) FailureCode.eServerConnectionStatus;
		private const int			eConnectionStatusOnline = 1;
		private const int			eAgentDesktop = (int) DesktopType.eAgentDesktop;
		private const int			eSupervisorDesktop = (int) DesktopType.eSupervisorDesktop;
		private const TraceLevel	eHeartbeatTraceLevel = (TraceLevel)(-2147483584);
		#endregion
	
		/// <summary>
		/// Sets the starting point of the state machine, with no subsystem online and the session
		/// disconnected; the constructor runs it before anything else.
		/// </summary>
		private void InitBlock()
		{
			m_iFailoverBitmask = SystemStatus.FAILOVER_SYS_ALL_OFFLINE;
			m_iSessionState = eSessDisconnected;
		}

		#region construction/destruction
		/// <summary>
		/// Builds the helper objects, wires each one back to this session, and seeds every property
		/// that later code reads without checking whether it exists. Any exception here ends the
		/// process with the E_CTIOS_UNEXPECTED exit code instead of leaving a half-built session.
		/// </summary>
		public CtiOsSession()
		{
			InitBlock();
			LOG(TraceLevel.ALWAYS,"CtiOsSession()\r\n\tVersion Information:\r\n\tProduct: " + CtiOs_VersionInfo.FullString() + "\r\n\tDate:    " + CtiOs_VersionInfo.BuildTimeString() +"\r\n\t" + CtiOs_VersionInfo.Copyright());
			LOG( TraceLevel.METHOD_LOW, "CCtiOsSession()");
			try
			{
	
			    m_csSession = new StringBuilder("csCtiOsSession_" + GetHashCode()).ToString();
				m_csDisconnectInProgress = new StringBuilder("csDisconnect_" + GetHashCode()).ToString();

				// The service event handler gets both the session and the service; the object
				// manager also receives the session manager it works with.
				m_Service = new Service();
				m_CilServiceEvent = new CilServiceEvent();
				m_CilServiceEvent.SetSession( this );
				m_CilServiceEvent.SetService(m_Service);

				m_EventPublisher = new EventPublisher();
				m_EventPublisher.SetSession(this);
			
				m_SessManager = new SessionManager();
				m_SessManager.SetSession(this);

				m_ObjManager = new ObjectManager();
				m_ObjManager.SetSession(this,m_SessManager);
				m_ObjManager.SetProcessedPostLogout(false);

				// Session Object Predefined PROPERTY values.
				// The Session CANNOT be created without these.
				m_iActivePort = 42028;
				m_iSecondaryPort = 42028;
				m_bFailOver = false;
				m_bRandom = false;
				m_bStopFailOver = false;
				m_bSetFilterOnReconnect = false;
				m_iInterval = 0;
				// Three retries, five failover attempts, a settings download marked as pending and
				// events enabled until the client changes them.
				m_iRetrys = 3;
				m_iNumReconnAttempts = eMaxReConnAttempts;
                m_bDownLoadInProgress = true;
				m_bEventsEnabled = true;
				m_bAutoLoginSent = false;

				// These properties are read later by Connect, Disconnect, OnConnection and
				// ToggleSkillGroupStatistics. A heartbeat of -1 gives a zero interval in Connect,
				// which turns heartbeats off; a timeout of 10 seconds becomes 10000 ms.
				SetValue(Enum_CtiOs.CTIOS_CURRENTSERVER,"");
				SetValue(Enum_CtiOs.CTIOS_CURRENTPORT,m_iActivePort);
				SetValue(Enum_CtiOs.CTIOS_SESSIONSTATE,0);
				SetValue(Enum_CtiOs.CTIOS_CONNECTIONMODE,(int)SessionMode.eSessionModeNotSet);
				SetValue(Enum_CtiOs.CTIOS_ACTIVESERVER,"");
				SetValue(Enum_CtiOs.CTIOS_ACTIVEPORT,m_iActivePort);

				SetValue(Enum_CtiOs.CTIOS_LASTFAILEDSERVER,"");
				SetValue(Enum_CtiOs.CTIOS_CTIOSHOST_A,"");
				SetValue(Enum_CtiOs.CTIOS_CTIOSPORT_A,m_iActivePort);
				SetValue(Enum_CtiOs.CTIOS_CTIOSHOST_B,"");
				SetValue(Enum_CtiOs.CTIOS_CTIOSPORT_B,m_iSecondaryPort);
				SetValue(Enum_CtiOs.CTIOS_HEARTBEAT, -1);
				SetValue(Enum_CtiOs.CTIOS_RETRYLIMIT, m_iRetrys);
				SetValue(Enum_CtiOs.CTIOS_TIMEOUT, 10);
				

				CtiOsObject i_ObjEm = null;
				// The agent and current call start as null references; GetAgent and GetCurrentCall
				// later cast whatever is stored under these keys to CilRefArg.
				SetValue(Enum_CtiOs.CTIOS_AGENT, i_ObjEm);
				SetValue(Enum_CtiOs.CTIOS_CALL, i_ObjEm);
				SetValue(Enum_CtiOs.CTIOS_CLIENTTYPE, 0 );
				SetValue(Enum_CtiOs.CTIOS_MESSAGEFILTER,"");

				// Session Object ARRAY class instantiation.
				// CAUTION: Instantiate FIRST, let Agent obj handle init.
				// same goes for other members.

				if (  (m_rArrayAllRef = new Arguments()) == null )
				{	LOG( TraceLevel.CRIT, "CCtiOsSession, Failed to create Arguments for object property \"ObjectReferences\"");
				}

				// Each collection array is stored twice, as its own property and inside
				// m_rArrayAllRef under the same key, so both places refer to one instance.
				SetValue(Enum_CtiOs.CTIOS_OBJECTREFERENCES, m_rArrayAllRef);

				/*   AGENTS  */
				Arguments i_ArrayAgent = null;
				if (  (i_ArrayAgent = new Arguments()) == null ) {	LOG( TraceLevel.CRIT, "CtiOsSession, Failed to create Arguments for property \"Agents\"");}
				SetValue(Enum_CtiOs.CTIOS_AGENTS, i_ArrayAgent);
				m_rArrayAllRef.SetValue(Enum_CtiOs.CTIOS_AGENTS, i_ArrayAgent);

				/*  CALLS  */
				Arguments i_ArrayCall = null;
				if (  (i_ArrayCall = new Arguments()) == null ) {	LOG( TraceLevel.CRIT, "CtiOsSession, Failed to create Arguments for property \"Calls\"");}
				SetValue(Enum_CtiOs.CTIOS_CALLS, i_ArrayCall);
				m_rArrayAllRef.SetValue(Enum_CtiOs.CTIOS_CALLS, i_ArrayCall);
				

				/*  SKILLGROUPS  */
				Arguments i_ArraySkillGroup = null;
				if (  (i_ArraySkillGroup = new Arguments()) == null ) {LOG( TraceLevel.CRIT, "CtiOsSession, Failed to create Arguments for property \"SkillGroups\"");}
				SetValue(Enum_CtiOs.CTIOS_SKILLGROUPS, i_ArraySkillGroup);
				m_rArrayAllRef.SetValue(Enum_CtiOs.CTIOS_SKILLGROUPS, i_ArraySkillGroup);


				/*   WAITOBJECTS */
				Arguments i_ArrayWaitObj = null;
				if (  (i_ArrayWaitObj = new Arguments()) == null ) {	LOG( TraceLevel.CRIT, "CtiOsSession, Failed to create Arguments for property \"WaitObjects\"");}
				SetValue(Enum_CtiOs.CTIOS_WAITOBJECTS, i_ArrayWaitObj);
				m_rArrayAllRef.SetValue(Enum_CtiOs.CTIOS_WAITOBJECTS, i_ArrayWaitObj);
				
				/*   DESKTOPSETTINGS */
				Arguments i_DeskSettings = null;
				if (  (i_DeskSettings = new Arguments()) == null )
				{	LOG( TraceLevel.CRIT, "CtiOsSession, Failed to create Arguments for property \"DesktopSettings\"");}
				SetValue(Enum_CtiOs.CTIOS_DESKTOPSETTINGS, i_DeskSettings);
				m_rArrayAllRef.SetValue(Enum_CtiOs.CTIOS_DESKTOPSETTINGS, i_DeskSettings);
			}
			catch(Exception ex)
			{
				LOG( TraceLevel.CRIT, "CtiOsSession, Caught exception: " + Utility_Methods.GetExceptionDetails(ex));
				Environment.Exit((int) CilError.E_CTIOS_UNEXPECTED);
			}
		}
		#endregion
		
		/// <summary>
		/// Factory with the common session-and-arguments signature; both parameters are ignored and
		/// a fresh, disconnected session is returned.
		/// </summary>
		public static CtiOsObject CreateCilObject(CtiOsSession rSession, Arguments rArgs)
		{
			return(new CtiOsSession());
		}
		
		//The method will simply return the m_ObjManager
		protected internal virtual ObjectManager GetObjectManager()
		{
			return m_ObjManager;
		}

		/// <summary>
		/// Copies every key and value of ObjCollection into rArrayRef, walking 1-based indexes up
		/// to NumElements; elements whose key or value cannot be read are skipped.
		/// </summary>
		protected internal virtual void FillUpArray(Arguments rArrayRef, Arguments ObjCollection)
		{	//Copy Collection to Ref array maintaining References.
			for(int i=1; i<= ObjCollection.NumElements() ; i++)
			{
				String sKey;
				Arg iArg;
				if(ObjCollection.GetElementKey(i, out sKey) && ObjCollection.GetValue(sKey, out iArg)) 
					rArrayRef.SetValue(sKey,iArg);
				
			}
		}

		/// <summary>
		/// Refreshes a property array from an object manager collection by clearing the stored
		/// array and refilling it, so the caller sees the current set of objects. Returns
		/// E_CTIOS_TARGET_OBJECT_NOT_FOUND when the session has no array property under sKey.
		/// </summary>
		private CilError BuildSingleArrayOfReferences(string sKey,Arguments ObjCollection)
		{	
			if(sKey == null) {	LOG( TraceLevel.WARN,"BuildSingleArrayOfReferences, Argument sKey is null");			return CilError.E_CTIOS_INVALID_ARGUMENT;	}
			else if(ObjCollection == null) { LOG( TraceLevel.WARN,"BuildSingleArrayOfReferences, Argument ObjCollection is null"); return CilError.E_CTIOS_INVALID_ARGUMENT; }
								
			//  The Session class will call this method when a property containing an
			//  array of arguments is intended to be accessed. When a user calls the
			//  get method to request access to any array, the session will call this
			//  method which will copy the appropriate array elements to the argument
			
			Arguments i_ObjArray; //Holds a CCTIOSA array
			if(! base.GetValueArray(sKey, out i_ObjArray) ) // Access the ref
			{
				LOG(TraceLevel.WARN, "BuildSingleArrayOfReferences, Failed to get property array \"" + sKey + "\"");
				return CilError.E_CTIOS_TARGET_OBJECT_NOT_FOUND;
			}

			// Clearing first drops objects that have left the collection since the array was last
			// built.
			i_ObjArray.Clear();

			FillUpArray(i_ObjArray, ObjCollection);

			return CilError.CIL_OK;		// Success
		}

		/// <summary>
		/// Validates the arguments, moves the state to connecting and stores every passed argument
		/// as a session property. It then derives hosts, ports, heartbeat, retries and timeout from
		/// the properties, so values set earlier with SetValue also count. On success the state
		/// stays connecting until OnConnection marks it connected.
		/// </summary>
		public virtual CilError Connect(Arguments rArgs)
		{
			LOG( TraceLevel.METHOD_AVG, "Connect()");
			if ( ISENABLED(TraceLevel.AVG) )
				LOG(TraceLevel.AVG, "Connect: " + rArgs);

			int i;
			string ipKey;
			Arg pValue;
			if(rArgs == null)
			{	 LOG(TraceLevel.CRIT, "Connect, ERROR: Arguments to method call are null.");
				return ReportError( CilError.E_CTIOS_INVALID_ARGUMENT );
			}

			//		sesson State Machine
			//		Disconnected when session is Constructed. OR later.
			//		Disconnecting,when "Disconnect: called. 
			//		- Test and Set
			//		Connecting, when client tries to connect. "Connect: called."
			//		Connected, when client got connected.

			lock(m_csSession) // State Machine Mutex
			{
			    // Connecting is refused while a failover loop is running or is being stopped.
			    if(m_bFailOver || m_bStopFailOver)
				{
					LOG(TraceLevel.WARN, "Connect, Not allowed during FailOver execution");
					return ReportError( CilError.E_CTIOS_IN_FAILOVER );
				}

				if(m_iSessionState != eSessDisconnected)
				{
					LOG(TraceLevel.WARN,"Connect, ERROR: Session not currently disconnected");
					return ReportError( CilError.E_CTIOS_SESSION_NOT_DISCONNECTED );
				}

				// The state moves to connecting under the lock, so a second Connect is rejected.
				// Every early return below resets it to disconnected.
				m_iSessionState = eSessConnecting;

				// Clears failover flags left over from an earlier connection and restores the full
				// reconnect budget.
				m_bEventsEnabled = true;
				m_bFailOver = false;
				m_bRandom = false;
				m_bStopFailOver = false;
				m_iNumReconnAttempts = eMaxReConnAttempts;
				
				//The Client should be able to set the properties
				//prior to making the Connect call.
				//The Client will have the OPTION! to uptate the attributes via Connect(..), or call SetValue()
				

				for(i=1; i<=rArgs.NumElements(); i++)
				{

					// A key or value that cannot be read aborts the whole connect with the state
					// back at disconnected; properties copied before the failure remain set.
					if( ( ! rArgs.GetElementKey(i, out ipKey) ) || ( ipKey == null ) ) 
					{
						m_iSessionState = eSessDisconnected;
						LOG(TraceLevel.WARN, "Connect, Failed to get key for element " + i);
						return CilError.E_CTIOS_TARGET_OBJECT_NOT_FOUND;
					}
				            
					if( !rArgs.GetValue(ipKey, out pValue) || pValue == null)
					{
						m_iSessionState = eSessDisconnected;
						LOG(TraceLevel.WARN, "Connect, Failed to get property \"" + ipKey + "\"");
						return CilError.E_CTIOS_TARGET_OBJECT_NOT_FOUND;
					}
					
					if(! SetValue(ipKey, pValue) )
					{
						m_iSessionState = eSessDisconnected;
						LOG(TraceLevel.WARN, "Connect, Failed to create property \"" + ipKey + "\"");
						return CilError.E_CTIOS_PROP_ATTRIBUTES_ACCESS_FAILED;
					}
				}

                
				// Hosts and ports are read from the properties, which now include anything passed
				// in rArgs. A port of Int32.MaxValue is treated as unset (0) and is then handled
				// by the port defaults further down.
				if(GetValueString(Enum_CtiOs.CTIOS_CTIOSHOST_A, out m_sActiveServer))
					m_sActiveServer = m_sActiveServer != null ? m_sActiveServer : "";
                
				if(GetValueInt(Enum_CtiOs.CTIOS_CTIOSPORT_A, out i))
					m_iActivePort = i < Int32.MaxValue ? i : 0;

				if(GetValueString(Enum_CtiOs.CTIOS_CTIOSHOST_B, out m_sSecondaryServer))
					m_sSecondaryServer = m_sSecondaryServer != null ? m_sSecondaryServer : "";
                
				if(GetValueInt(Enum_CtiOs.CTIOS_CTIOSPORT_B, out i))
					m_iSecondaryPort = i < Int32.MaxValue ? i : 0;

				// Heartbeat and timeout arrive in seconds and are kept in milliseconds. A
				// heartbeat of 30 gives 30000, while zero or a negative value gives 0 (off). A
				// timeout of 10 gives 10000, and a non-positive timeout becomes 10000. A negative
				// retry limit becomes 0.
				if(GetValueInt(Enum_CtiOs.CTIOS_HEARTBEAT, out i))
					m_iInterval = i > 0 ? (1000 * i) : 0;
				else
					m_iInterval = 0;

				if(GetValueInt(Enum_CtiOs.CTIOS_RETRYLIMIT, out i))
					m_iRetrys = i >= 0	? i : 0;
				else
					m_iRetrys = 0;

				if(GetValueInt(Enum_CtiOs.CTIOS_TIMEOUT, out i))
					m_iTimeout = i > 0	? (1000 * i) : 10000;
				else
					m_iTimeout = 0;


				if(m_log.IsTraceMaskEnabled((int)TraceLevel.MED))
					LOG(TraceLevel.MED, "Connect, Open Connection to\r\n\tCtiOsA -----------------["
						+ m_sActiveServer + "]\r\n\tPortA  -----------------["
						+ m_iActivePort + "]\r\n\tCtiOsB -----------------["
						+ m_sSecondaryServer + "]\r\n\tPortB  -----------------["
						+ m_iSecondaryPort + "]\r\n\tHeartbeat Interval -----["
						+ m_iInterval + " sec]\r\n\tRetrys -----------------["
						+ m_iRetrys + "]\r\n\tConnect Timeout --------["
						+ m_iTimeout + " sec]");
					   
				// Make sure Client specified machine name(s).
				if ((m_sSecondaryServer.ToUpper().Equals(("").ToUpper())) && !(m_sActiveServer.ToUpper().Equals(("").ToUpper()))) 
					m_sSecondaryServer = m_sActiveServer;
				else if((m_sActiveServer.ToUpper().Equals(("").ToUpper())) && !(m_sSecondaryServer.ToUpper().Equals(("").ToUpper()))) 
					m_sActiveServer = m_sSecondaryServer;
				else if((m_sActiveServer.ToUpper().Equals(("").ToUpper())) && (m_sSecondaryServer.ToUpper().Equals(("").ToUpper()))) 
				{
					// Reached only when both hosts are empty. When just one host is given, the
					// branches above copy it into the other slot, so failover alternates on the
					// same machine.
					m_iSessionState = eSessDisconnected;
					return CilError.E_CTIOS_MISSING_ARGUMENT;
				}
				
				// Start socket receive thread first, because it owns 
				// the socket resource.
			    m_CilServiceEvent.StartReceiver();

				

				// Make sure one port is specified, even if same.
				// Server uses one port while Secondary Server uses another.
				if ( m_iSecondaryPort <= 0 && m_iActivePort > 0 )
				{
					m_iSecondaryPort = m_iActivePort;
				}
				else if ( m_iActivePort <= 0 && m_iSecondaryPort > 0 )
				{
					m_iActivePort = m_iSecondaryPort;
				}
				else if ( m_iActivePort <= 0 && m_iSecondaryPort <= 0 )
				{
					// With neither port set, both fall back to 42028, the same default the
					// constructor uses; with one set, the other copies it.
					m_iActivePort = m_iSecondaryPort = 42028;
				}

				// Randomly picks which host is tried first. Round(NextDouble()*10) gives 0 to 10,
				// and the values 0 to 4 (draws below about 0.45) swap primary and secondary, so
				// somewhat under half of all connects start on the configured secondary.
				System.Random i_Rand = new  System.Random();
				int i_flip = (int) System.Math.Round(i_Rand.NextDouble()*10);
				if ( i_flip >= 0 && i_flip <= 4 )
				{
					string i_FlipS= m_sActiveServer;
					int i_FlipPort= m_iActivePort;   

					m_sActiveServer = m_sSecondaryServer;
					m_iActivePort = m_iSecondaryPort;   

					m_sSecondaryServer = i_FlipS;
					m_iSecondaryPort = i_FlipPort;

				}
						

				LOG(TraceLevel.MED, "Connect, Client connecting to [" + m_sActiveServer + "], port [" + m_iActivePort + "]");

				SetValue(Enum_CtiOs.CTIOS_ACTIVESERVER, m_sActiveServer);
				SetValue(Enum_CtiOs.CTIOS_ACTIVEPORT, m_iActivePort);
            
				// The heartbeat flag passed is true only for a non-zero interval, so a heartbeat
				// property of 0 or less turns heartbeats off.
				int i_ret = m_Service.OpenConnection(m_sActiveServer, m_iActivePort,m_iInterval, m_iRetrys, !(0 == m_iInterval), m_iTimeout);
                
				// OpenConnection return values: -1 and 1 leave the state at connecting and return
				// CIL_OK. 0 resets the state to disconnected and reports
				// E_CTIOS_SESSION_NOT_DISCONNECTED. Any other value also resets to disconnected
				// and is reported as a CilError.
				if((-1 != i_ret) && (1 != i_ret))
					m_iSessionState = eSessDisconnected;
				if((-1 != i_ret) && (0 != i_ret) && (1 != i_ret))
					return ReportError((CilError)i_ret);

				if(0 == i_ret)
					return ReportError(CilError.E_CTIOS_SESSION_NOT_DISCONNECTED);

				return CilError.CIL_OK;
			} // end lock
		}

		// Method: Disconnect()
		public virtual CilError Disconnect(Arguments rArgs)
		{
			// Lock for handling reentrant thread macro(s)
			lock(this)
			{
				// Locks the instance first, then the state lock; code taking both must keep this
				// order. Outside failover, a session that is already disconnected or disconnecting
				// is rejected. During failover the request always goes through, so the loop can be
				// stopped.
				lock(m_csSession) // State Machine Mutex
				{
					if(!m_bFailOver)
					{
						if((m_iSessionState == eSessDisconnected)||(m_Service ==null))
						{
							LOG(TraceLevel.WARN,"Disconnect, Session not Connected");
							return ReportError(CilError.E_CTIOS_SESSION_NOT_CONNECTED);
						}

						if(m_iSessionState == eSessDisconnecting)
						{
							LOG(TraceLevel.WARN,"Disconnect, Disconnect already in progress");
							return ReportError(CilError.E_CTIOS_SESSION_DISCONNECT_PENDING);
						}
					}

					m_iSessionState = eSessDisconnecting;
					m_bFailOver = false;
					// m_bStopFailOver tells a pending OnConnectionFailure not to reconnect, and it
					// also keeps Connect refused until a close, failure or connection event clears
					// it. The state stays disconnecting until OnConnectionClosed sets it to
					// disconnected.
					m_bStopFailOver = true;
					m_bRandom = false;

					string current_server = "null";
					int    i_nCurrPort;

					if( GetValueString(Enum_CtiOs.CTIOS_CURRENTSERVER, out current_server ) && GetValueInt(Enum_CtiOs.CTIOS_CURRENTPORT, out i_nCurrPort))
					{
						LOG(TraceLevel.MED, "Disconnect, Disconnect from\r\n\tCurrent CtiOs Server ----[" + current_server + "]\r\n\tCurrent Port ------------[" + i_nCurrPort + "]");
					}

					LOG(TraceLevel.AVG, "Disconnect, Closing service connection");

					// The service's close result is returned as a CilError; the later close event
					// resets the remaining session state.
					return (CilError)m_Service.CloseConnection();

				} // end lock 
			} // end lock this
		}
				
		// Method: EnableSkillGroupStatistics()
		public virtual CilError EnableSkillGroupStatistics(Arguments rArgs)
		{

			// Requires non-null arguments and a connected session, then delegates to
			// ToggleSkillGroupStatistics; any exception thrown there is turned into
			// E_CTIOS_UNEXPECTED.
			LOG(TraceLevel.METHOD_AVG, "EnableSkillGroupStatistics()");
			if ( ISENABLED(TraceLevel.AVG) )
				LOG(TraceLevel.AVG, "EnableSkillGroupStatistics: " + rArgs);

			if(rArgs == null)
			{	 
				LOG(TraceLevel.CRIT, "EnableSkillGroupStatistics, ERROR: Arguments to method call are null.");
				return ReportError( CilError.E_CTIOS_INVALID_ARGUMENT );
			}
			
			lock(m_csSession) // State Machine Mutex
			{
				if(m_iSessionState != eSessConnected)
				{	 
					LOG(TraceLevel.CRIT, "EnableSkillGroupStatistics, ERROR: Session not connected");
					return ReportError( CilError.E_CTIOS_INVALID_SESSION );
				}
			}
			try
			{	return ToggleSkillGroupStatistics(true, rArgs);		}
			catch(Exception ex)
			{
				LOG(TraceLevel.CRIT, "EnableSkillGroupStatistics, Caught exception: " + ex.Message);
				return ReportError( CilError.E_CTIOS_UNEXPECTED);
			}
		}

		// Method: DisableSkillGroupStatistics()
		public virtual CilError DisableSkillGroupStatistics(Arguments rArgs)
		{

			// Runs the same checks as EnableSkillGroupStatistics and sends the disable request
			// instead.
			LOG(TraceLevel.METHOD_AVG, "DisableSkillGroupStatistics()");
			if(rArgs == null)
			{	 
				LOG(TraceLevel.CRIT, "DisableSkillGroupStatistics, ERROR: Arguments to method call are null.");
				return ReportError( CilError.E_CTIOS_INVALID_ARGUMENT );
			}
			
			lock(m_csSession) // State Machine Mutex
			{
				if(m_iSessionState != eSessConnected)
				{	 
					LOG(TraceLevel.CRIT, "DisableSkillGroupStatistics, ERROR: Session not connected");
					return ReportError( CilError.E_CTIOS_INVALID_SESSION );
				}
			}

			try
			{	return ToggleSkillGroupStatistics(false, rArgs);	}
			catch(Exception ex)
			{
				LOG(TraceLevel.CRIT, "DisableSkillGroupStatistics, Caught exception: " + ex.Message);
				return ReportError( CilError.E_CTIOS_UNEXPECTED);
			}
		}
		
		/// <summary>
		/// Requires monitor mode, and rArgs with at least two elements that include a skill group
		/// number and a peripheral ID. A clone of rArgs is sent with client type 4 and
		/// CTIOS_OBJECTID built as skillgroup.&lt;peripheral&gt;.&lt;skill group&gt;; for example,
		/// peripheral 5000 and skill group 12 give skillgroup.5000.12.
		/// </summary>
		protected internal virtual CilError ToggleSkillGroupStatistics(bool bOnOff, Arguments rArgs)
		{
			// PRE:  None
			// POST: Return CIL_OK if Request to CTIOS succeeded or Error Code
			
			LOG(TraceLevel.METHOD_AVG, "CCtiOsSession::ToggleSkillGroupStatistics()");

			// Make sure we are operating in Monitor Mode

			int iMode;
			// A missing connection mode returns E_CTIOS_MISSING_ARGUMENT directly, without going
			// through ReportError.
			if(!GetValueInt(Enum_CtiOs.CTIOS_CONNECTIONMODE, out iMode))
			{	LOG(TraceLevel.WARN, "ToggleSkillGroupStatistics: CTIOS_CONNECTIONMODE is not provided with arguments");
				return CilError.E_CTIOS_MISSING_ARGUMENT; }

			try
			{
				if((int)SessionMode.eSessionModeMonitor != iMode)  //Confirm Value
				{
					LOG(TraceLevel.AVG, "ToggleSkillGroupStatistics: This method can only be invoked if session is in Monitor Mode");
					return ReportError(CilError.E_CTIOS_MODE_CONFLICT);
				}

				if(rArgs == null)
				{
					LOG(TraceLevel.AVG, "ToggleSkillGroupStatistics:  Invalid arguments received ");
					return ReportError(CilError.E_CTIOS_INVALID_ARGUMENT);
				}

				if ( ISENABLED(TraceLevel.AVG) )
					LOG(TraceLevel.AVG, "CCtiOsSession::ToggleSkillGroupStatistics: %s" + rArgs);

				if(rArgs.NumElements() < 2)
				{
					LOG(TraceLevel.AVG, "ToggleSkillGroupStatistics:  Invalid number of paramenters, expecting Skill Group Number and Peripheral ID");
					return ReportError(CilError.E_CTIOS_MISSING_ARGUMENT);
				}

				// Check skill group number
				
				if(rArgs.IsValid(Enum_CtiOs.CTIOS_SKILLGROUPNUMBER))
				{
					// Check peripheral id
						
					if(rArgs.IsValid(Enum_CtiOs.CTIOS_PERIPHERALID))
					{
						string i_szKey = "skillgroup.";
						// The clone leaves the caller's arguments unchanged when the object ID and
						// client type are added.
						Arguments i_ArgsToSend  = (Arguments)rArgs.Clone();
									
						if(null == i_ArgsToSend)
						{
							LOG(TraceLevel.CRIT, "ToggleSkillGroupStatistics:  Failed to allocate memory for message request");
							return ReportError(CilError.E_CTIOS_ARGUMENT_ALLOCATION_FAILED);
						}

						int i_SkillNum, i_PeriphID;
						
						if(rArgs.GetValueInt(Enum_CtiOs.CTIOS_PERIPHERALID, out i_PeriphID) && rArgs.GetValueInt(Enum_CtiOs.CTIOS_SKILLGROUPNUMBER, out i_SkillNum))
							i_szKey += i_PeriphID + "." + i_SkillNum;
						else
						{	LOG(TraceLevel.WARN, "ToggleSkillGroupStatistics: SkillGroup or PeriphID is not provided with arguments.");
							return CilError.E_CTIOS_MISSING_ARGUMENT; }

						i_ArgsToSend.SetValue(Enum_CtiOs.CTIOS_OBJECTID, i_szKey);
						i_ArgsToSend.SetValue(Enum_CtiOs.CTIOS_CLIENTTYPE, 4);

						// bOnOff only selects the enable or disable request id; every other step
						// is shared.
						int i_RequestID = bOnOff ? eEnableSkillGroupStatisticsRequest : eDisableSkillGroupStatisticsRequest;
							
						return MakeRequest(i_RequestID, i_ArgsToSend);
					}
					else
					{
						LOG(TraceLevel.AVG, "ToggleSkillGroupStatistics:  Missing Peripheral ID");
						return ReportError(CilError.E_CTIOS_MISSING_ARGUMENT);
					}
				}
				else
				{
					LOG(TraceLevel.AVG,"ToggleSkillGroupStatistics:  Missing Skill Group Number");
					return ReportError(CilError.E_CTIOS_MISSING_ARGUMENT);
				}
			}
			catch(Exception ex)
			{
				LOG(TraceLevel.CRIT, "CtiOsSession:ToggleSkillGroupStatistics:, Caught exception: " + ex.Message);
				return ReportError(CilError.E_CTIOS_UNEXPECTED);
			}

			return CilError.CIL_OK;
		}


		//Called by the Client
		public override bool GetValue(string sKey, out Arg rArg)
		{
			// Always clear arg returned by reference
			rArg = null;

			// Look for the possibility that we are accessing an object array.

            if( 	IsKeytoAccessAgents(sKey) 
				|| 	IsKeytoAccessCalls(sKey) 
				|| 	IsKeytoAccessSkills(sKey)
				||  IsKeytoAccessWaitObjs(sKey)	
				)
			{
				// For the four collection keys, matched case-sensitively, the property array is
				// rebuilt from the object manager before the base lookup below returns it.
				CilError e = BuildSingleArrayOfReferences(sKey, m_ObjManager.GetObjectCollection(sKey));
				ReportError((int)e);
				// Even if it fails, the property is returned below, possibly as an empty array.
			} 
			else if (sKey.Length > 15)
			{
				// Longer keys may name an object directly. The first 14 characters are compared,
				// ignoring case, with the key name of CTIOS_OBJECTID, the character at index 14 is
				// skipped as a separator, and the rest is taken as the object ID. A match returns
				// a CilRefArg wrapping the object, or false when no object has that ID, without
				// consulting the base class.
				string sKeyClipped = sKey.Substring(0,14);
				string sObjID = sKey.Substring(15,sKey.Length-15);
				if(sKeyClipped.ToLower().Equals
                    (
                        CtiOs_KeyStringMap.GetKeyName(Enum_CtiOs.CTIOS_OBJECTID).ToLower()
                    )
				)
				{
					CtiOsObject iObj = null;
					CilRefArg Ref = null;
					if( GetObjectFromObjectID(sObjID, out iObj) && iObj != null)
	    				if(  ( Ref = new CilRefArg()) != null)
						{	bool test = Ref.SetValue(iObj);  rArg = Ref; return test;	}
					return false;
				}
			}
			//Pass to CTIOSOBJECT::GetValue() only after serving keys above.
			return base.GetValue(sKey, out rArg);
		}
		
		public override bool GetValue(Enum_CtiOs eKey, out Arg rArg)
		{
            // Converts the enum to its key name, so the collection and object-ID handling above
            // also applies to enum lookups.
            return GetValue(CtiOs_KeyStringMap.GetKeyName(eKey),out rArg);
		}

        // Method: CreateWaitObject()
		public virtual WaitObject CreateWaitObject(Arguments rObjParam)
		{
			// Wait objects live in the object manager's WaitObjects collection, which FireEvent
			// walks to signal them; DestroyWaitObject removes them again.
			return (WaitObject) m_ObjManager.CreateObject("WaitObject", rObjParam);

		}
        
        // Method: DestroyWaitObject()
		public virtual void DestroyWaitObject(WaitObject rWaitObj)
		{
			m_ObjManager.DestroyObject(rWaitObj);
		}

		/// <summary>
		/// string.Compare with ignoreCase set to false, so only the exact spelling matches and a
		/// null key never matches.
		/// </summary>
		private bool IsKeytoAccessAgents(string sKey){ return (0 == string.Compare(sKey, "Agents", false))?  true : false ;  }

		private bool IsKeytoAccessCalls(string sKey){ return (0 == string.Compare(sKey, "Calls", false))?  true : false ;  }

		private bool IsKeytoAccessSkills(string sKey){ return (0 == string.Compare(sKey, "SkillGroups", false))?  true : false ;  }

		private bool IsKeytoAccessWaitObjs(string sKey){ return (0 == string.Compare(sKey, "WaitObjects", false))?  true : false  ;  }

		/// <summary>
		/// Forwards a trace message to the server. It requires a connected session and both
		/// CTIOS_TRACEMASK and CTIOS_TRACEMESSAGE in rArgs, which is sent unchanged.
		/// </summary>
		public virtual CilError LogToServer(Arguments rArgs)
		{
			if(rArgs == null)
			{
				LOG(TraceLevel.WARN, "LogToServer, rArgs is null");
				return ReportError( CilError.E_CTIOS_INVALID_ARGUMENT );
			}

			lock(m_csSession) // State Machine Mutex
			{

				if(m_iSessionState != eSessConnected)
				{	 
					LOG(TraceLevel.CRIT, "LogToServer, ERROR: Session not connected");
					return ReportError( CilError.E_CTIOS_INVALID_SESSION );
				}
			}

			if(!rArgs.IsValid(Enum_CtiOs.CTIOS_TRACEMASK) || !rArgs.IsValid(Enum_CtiOs.CTIOS_TRACEMESSAGE))
			{	
				LOG(TraceLevel.CRIT, "LogToServer, ERROR: Missing Trace Mask or Text Message");
				return ReportError( CilError.E_CTIOS_MISSING_ARGUMENT );
			}
			
			if(m_log.IsTraceMaskEnabled((int)TraceLevel.EVT_HI_PARM))
				LOG(TraceLevel.EVT_HI_PARM, "LogToServer(" + rArgs.DumpArgs() + ")");

			return MakeRequest(eLogToServerRequest, rArgs);

		}
		
		/// <summary>
		/// Single exit point for outgoing requests. It rejects null arguments, refuses to send
		/// during failover, filters requests while the object manager blocks all events, and stamps
		/// the server API version on settings-download and identify requests. It returns the
		/// service's send result through ReportError.
		/// </summary>
		protected internal virtual CilError MakeRequest(int iRequestId, Arguments rArgs)
		{

			LOG(TraceLevel.EVT_HI, "MakeRequest(" + (EventID)iRequestId + ")");

			if(m_log.IsTraceMaskEnabled((int)TraceLevel.EVT_HI))
				LOG(TraceLevel.EVT_HI, "MakeRequest, " + rArgs);

			if(rArgs == null)
			{
				LOG(TraceLevel.WARN, "MakeRequest, Argument rArgs is null");
				return ReportError( CilError.E_CTIOS_INVALID_ARGUMENT );
			}
			
			if(m_bFailOver)
			{
				// A request made during failover also re-announces the offline state through the
				// system-event path before it fails.
				NotifyConnectionIsLost();
				LOG(TraceLevel.METHOD_AVG, "MakeRequest, Cannot make a request during failover");
				return ReportError( CilError.E_CTIOS_IN_FAILOVER );
			}

			// While all events are blocked, only these requests are allowed.
			if	(GetObjectManager().GetBlockAllEvents() && iRequestId != eGetAllSupervisedAgentsRequest && iRequestId != eMonitorAllAgentTeamsRequest && iRequestId != eSetSessionModeRequest && iRequestId != eSetAgentStateRequest && iRequestId != eIdentifyClientRequest)
			{
				LOG(TraceLevel.WARN,"CCtiOsSession::MakeRequest(), requestId " + (EventID)iRequestId + " is blocked.");
				return ReportError(CilError.CIL_FAIL);
			}

			// Only these two requests carry CTIOS_SERVERAPIVERSION, and rArgs is changed in place.
			if ( iRequestId == eGlobalSettingsDownloadRequest || iRequestId == eIdentifyClientRequest )
				rArgs.SetValue(Enum_CtiOs.CTIOS_SERVERAPIVERSION, "7.1");

			if(m_Service != null)
				return ReportError( (CilError)m_Service.SendMessage(iRequestId, rArgs));
			else
			{ LOG(TraceLevel.ALWAYS, "MakeRequest, Session object is NULL"); return ReportError(CilError.E_CTIOS_INVALID_SESSION); }
		}
		

		/// <summary>
		/// Asks the server for agent or supervisor desktop settings. Only CTIOS_DESKTOPTYPE is
		/// copied into the request; other entries in rArgs are not sent. The download flag set here
		/// stays on until OnGlobalSettingsDownloadConf, so FailOverConnect does not count attempts
		/// in the meantime.
		/// </summary>
		public virtual CilError RequestDesktopSettings(Arguments rArgs)
		{
			if(rArgs == null)
			{
				LOG(TraceLevel.WARN, "RequestDesktopSettings, rArgs is null");
				return ReportError ( CilError.E_CTIOS_INVALID_ARGUMENT );
			}
			// Unlike the state check below, the failover flag is read outside the state lock.
			if(m_bFailOver)
			{
				LOG(TraceLevel.WARN, "RequestDesktopSettings, Cannot make a request during failover");
				return ReportError ( CilError.E_CTIOS_IN_FAILOVER );
			}

			lock(m_csSession) // State Machine Mutex
			{

				if(m_iSessionState != eSessConnected)
				{	 
					LOG(TraceLevel.CRIT, "RequestDesktopSettings, ERROR: Session not connected");
					return ReportError(CilError.E_CTIOS_INVALID_SESSION);
				}
			}

			int iDesktop;
			if(!rArgs.GetValueInt(Enum_CtiOs.CTIOS_DESKTOPTYPE, out iDesktop))
			{
				LOG(TraceLevel.WARN,"RequestDesktopSettings, Missing Desktop Type argument");
				return ReportError(CilError.E_CTIOS_MISSING_ARGUMENT);
			}
            else
                switch(iDesktop)
                {
                    case eAgentDesktop:
                    case eSupervisorDesktop:
                        Arguments i_ArgsToSend = new Arguments();
                        if(null == i_ArgsToSend)
                        {
                            LOG(TraceLevel.CRIT, "RequestDesktopSettings, Failed to create Arguments object.");
                            return ReportError(CilError.E_CTIOS_ARGUMENT_ALLOCATION_FAILED);
                        }
                        m_bDownLoadInProgress = true;
                        i_ArgsToSend.SetValue(Enum_CtiOs.CTIOS_DESKTOPTYPE, iDesktop);
                        // Argument should also contain desktop type
                        return MakeRequest(eGlobalSettingsDownloadRequest, i_ArgsToSend);
                    
                    default:
                    {
                        LOG(TraceLevel.WARN,"RequestDesktopSettings, Invalid DesktopType: " + iDesktop + ". Type must be \"eAgentDesktop\" or \"eSupervisorDesktop\"");
                        return ReportError(CilError.E_CTIOS_INVALID_DESKTOP_TYPE);
                    }

                }

		}

		/// <summary>
		/// Clears the current agent reference, removes that agent from the object manager's
		/// collection and fires eOnCurrentAgentReset with its object ID. It does nothing when no
		/// agent is set; the removal and the event are skipped if the agent has no object ID.
		/// </summary>
		protected internal virtual void ResetAgent()
		{

			CtiOsObject i_ObjEm = null;

			Agent i_CuAg = GetAgent(); // Get current Agent
			
			if (i_CuAg != null)
			{
				// Reset CTIOS_AGENT field.
				InitProperty(Enum_CtiOs.CTIOS_AGENT, i_ObjEm);

				//Clean Collections may have happened already, but anyway we refresh it
				Arguments pObj = new Arguments();
				string szID;

				if(pObj != null)
				{
					if(i_CuAg.GetValueString(Enum_CtiOs.CTIOS_OBJECTID, out szID) && szID != null)
					{
						pObj.SetValue(Enum_CtiOs.CTIOS_OBJECTID, szID);
						m_ObjManager.RemoveObjFromCollection(szID);	
						m_EventPublisher.FireEvent(EventType.eSessionEvent, EventID.eOnCurrentAgentReset, pObj);
					}
				}
				
				i_CuAg.ResetLoginRejectionObsolete();	
			}
		} // end ResetAgent

		/// <summary>
		/// Installs NewAgent as the session's agent and sends the set-session-mode request. The
		/// identify-client request is sent first, even before the connected check. A null agent
		/// resets the current one, and monitor mode refuses. A different agent in agent mode forces
		/// a disconnect and reconnect, while the same agent is accepted again only when
		/// m_bSetFilterOnReconnect is set.
		/// </summary>
		public virtual CilError
		SetAgent(Agent NewAgent)
		{
			
			if(CilError.CIL_OK != SendIdentifyClientRequest())
			{
				LOG(TraceLevel.CRIT, "SetAgent(), SendIdentifyClientRequest: authentication will fail, aborting..");
				return ReportError(CilError.CIL_FAIL);
			}

			CilError ret = CilError.CIL_OK;

			int i_SessState;

			lock(m_csSession) // State Machine Mutex
			{
		
				if(m_iSessionState != eSessConnected)
				{	 
					LOG(TraceLevel.CRIT, "SetAgent(), ERROR: Session not connected");
					return ReportError (CilError.E_CTIOS_INVALID_SESSION );
				}
			}

			// A null agent only resets the current agent and marks that the filter must be resent;
			// no request goes to the server.
			if(NewAgent == null)  // Reset Agent
			{
				ResetAgent();
				m_bSetFilterOnReconnect = true;
				return CilError.CIL_OK;
			}

			// Get session state, either in agentMode or monitorMode

			if(!GetValueInt(Enum_CtiOs.CTIOS_CONNECTIONMODE, out i_SessState))
				return CilError.E_CTIOS_PROP_ATTRIBUTES_ACCESS_FAILED;

			if((int)SessionMode.eSessionModeMonitor == i_SessState) // Condition of Session not willing to set agent
				return CilError.E_CTIOS_SET_AGENT_SESSION_DISCONNECT_REQUIRED;
				
			if((int)SessionMode.eSessionModeAgent == i_SessState)
			{
				const string sEventKey = "Event1";

				Agent i_CurAgent = GetAgent();

				// For the same agent without the reconnect flag, the call counts as a duplicate
				// and fails. With the flag set after a failover or reset, the mode goes back to
				// not set so the block at the end resends the set-session-mode request, and the
				// flag is consumed.
				if(NewAgent.Equals(i_CurAgent))
				{
					if(!m_bSetFilterOnReconnect) //To continue with the Initial set and reconnect, if necessary.
						return CilError.E_CTIOS_AGENT_ALREADY_IN_SESSION;
					else
					{	//if dropped the connection
						InitProperty(Enum_CtiOs.CTIOS_CONNECTIONMODE, (int)SessionMode.eSessionModeNotSet);
						m_bSetFilterOnReconnect = false;
					}
				}
				else
				{
					// Switching agents waits for the close event after Disconnect, resets the old
					// agent, restarts the receiver, reconnects with empty arguments and waits for
					// eOnConnection. Because the arguments are empty, the stored host, port and
					// timing properties are reused. Each wait object is registered before the call
					// that triggers its event.
					Arguments i_ArgsToSend = new Arguments();            					
					if(null == i_ArgsToSend)
					{
						LOG(TraceLevel.CRIT,"SetAgent, Failed to create Arguments object.");
						return CilError.E_CTIOS_ARGUMENT_ALLOCATION_FAILED;
					}
					// The wait object's argument maps a key to the event id it waits for;
					// FireEvent signals every registered wait object with each fired event id.
					i_ArgsToSend.SetValue(sEventKey, (int) EventID.eOnConnectionClosed);
					WaitObject i_ObjWait = CreateWaitObject(i_ArgsToSend);
					if(null == i_ObjWait)
					{
						LOG(TraceLevel.CRIT, "SetAgent, Failed to create WaitObject.");
						return CilError.E_CTIOS_UNEXPECTED;
					}

					if(CilError.CIL_OK == Disconnect(new Arguments()))
					{
						i_ObjWait.WaitOnMultipleEvents(300);
						ResetAgent();
					}
					DestroyWaitObject(i_ObjWait);
		
					m_CilServiceEvent.StartReceiver();
					i_ArgsToSend = new Arguments();            					
					if(null == i_ArgsToSend)
					{
						LOG(TraceLevel.CRIT, "SetAgent, Failed to create Arguments object.");
						return CilError.E_CTIOS_ARGUMENT_ALLOCATION_FAILED;
					}
					i_ArgsToSend.SetValue(sEventKey, (int) EventID.eOnConnection);
					i_ObjWait = CreateWaitObject(i_ArgsToSend);
					if(null == i_ObjWait)
					{
						LOG(TraceLevel.CRIT, "SetAgent, Failed to create WaitObject.");
						return CilError.E_CTIOS_UNEXPECTED;
					}

					CilError cr;
					if(CilError.CIL_OK == (cr = Connect(new Arguments())))
					{
						i_ObjWait.WaitOnMultipleEvents(300);
					}
				    DestroyWaitObject(i_ObjWait);
					i_ObjWait = null;

                    // When the close event was handled outside failover, OnConnectionClosed has
                    // reset the mode to not set, which lets the block below install the new agent.
                    m_bSetFilterOnReconnect = true;
				} // true clause

			}
			
			// Catch condition; Session is either in Agent request mode OR Monitoring mode Still (after above code)

			if(GetValueInt(Enum_CtiOs.CTIOS_CONNECTIONMODE, out i_SessState) && i_SessState == (int)SessionMode.eSessionModeNotSet) // Not set, available, ready to accept agent.
			{	
				// The agent is installed only when the mode is not set; otherwise ret stays CIL_OK
				// and no request is sent. CTIOS_AGENT is set before IsSupervisor is called below,
				// so that check looks at NewAgent.
				InitProperty(Enum_CtiOs.CTIOS_CONNECTIONMODE, (int)SessionMode.eSessionModeAgent);
				InitProperty(Enum_CtiOs.CTIOS_AGENT, NewAgent );

				NewAgent.SetSession(this);
				
				Arguments i_Args = NewAgent.GetAllProperties();

				if(i_Args == null)
				{
					LOG(TraceLevel.CRIT, "SetAgent, Error occurred accessing agent properties.");
					return ReportError(CilError.E_CTIOS_PROP_ATTRIBUTES_ACCESS_FAILED);
				}

				// i_Args : this argument will hold the argument to be attached to the make request call
				
				i_Args.SetValue(Enum_CtiOs.CTIOS_CONNECTIONMODE, (int)SessionMode.eSessionModeAgent);
				
				string sLoginId;

				// The login id is copied both into the request as CTIOS_REQLOGINID and onto the
				// agent itself.
				NewAgent.GetValueString(Enum_CtiOs.CTIOS_LOGINID, out sLoginId);
				
				i_Args.SetValue(Enum_CtiOs.CTIOS_REQLOGINID, sLoginId);
				
				NewAgent.InitProperty(Enum_CtiOs.CTIOS_REQLOGINID, sLoginId);

				// Supervisors are sent as client type 2; other agents send their own
				// CTIOS_CLIENTTYPE when they have one.
				if(IsSupervisor())
					i_Args.SetValue(Enum_CtiOs.CTIOS_CLIENTTYPE, 2);
				else
				{
					int i_CT;
					if(NewAgent.GetValueInt(Enum_CtiOs.CTIOS_CLIENTTYPE, out i_CT))
						i_Args.SetValue(Enum_CtiOs.CTIOS_CLIENTTYPE, i_CT);
				}
								
				NewAgent.ResetLoginRejectionObsolete();
				// The agent is registered in the object manager before the request goes out, so
				// OnEvent's target lookup can already resolve it.
				m_ObjManager.AddObject(NewAgent, i_Args);	
				
				// top level event has used the failure and it is no longer needed so it has to be removed
				// before the make request will be called down stream.
				if(NewAgent.IsValid(Enum_CtiOs.CTIOS_LOGINFAILURECODE))
					i_Args.RemoveItem(Enum_CtiOs.CTIOS_LOGINFAILURECODE);

				LOG(TraceLevel.EVT_AVG, "SetAgent()");
				if( ISENABLED(TraceLevel.EVT_AVG_PARM) )
					LOG(TraceLevel.EVT_AVG_PARM, "SetAgent, " + i_Args);

				ret = MakeRequest(eSetSessionModeRequest, i_Args);
			}
			return ret;
		}

		/// <summary>
		/// Puts the session in monitor mode with the given CTIOS_FILTER, and only when connected
		/// and the mode is not set or already monitor. The mode and filter are stored as properties
		/// first, which is what OnConnection reads to resend the filter after a reconnect. rArgs
		/// itself is changed to carry client type 0 and the monitor mode before it is sent.
		/// </summary>
		public virtual CilError
		SetMessageFilter(Arguments rArgs)
		{

			if(rArgs == null)
			{
				LOG(TraceLevel.WARN,"SetMessageFilter, rArgs is null");
				return ReportError( CilError.E_CTIOS_INVALID_ARGUMENT );
			}

			lock(m_csSession) // State Machine Mutex
			{
		
				if(m_iSessionState != eSessConnected)
				{	 
					LOG(TraceLevel.CRIT, "Connect(), ERROR: Session not connected");
					return ReportError (CilError.E_CTIOS_INVALID_SESSION );
				}
			}

			int iSessMode;
			if(!GetValueInt(Enum_CtiOs.CTIOS_CONNECTIONMODE, out iSessMode) ||
				(iSessMode != (int)SessionMode.eSessionModeNotSet && iSessMode != (int)SessionMode.eSessionModeMonitor))
			{
				LOG(TraceLevel.WARN, "SetMessageFilter, Session is not in the correct mode for this operation.");
				return CilError.E_CTIOS_MODE_CONFLICT;
			}

    
			LOG(TraceLevel.METHOD_AVG, "SetMessageFilter, Session Set in \"Monitor\" Mode...");
            
			string i_sFilter;
			// A missing or null filter returns E_CTIOS_MISSING_ARGUMENT without going through
			// ReportError.
			if( rArgs.GetValueString (Enum_CtiOs.CTIOS_FILTER, out i_sFilter ) )
				LOG(TraceLevel.AVG, "SetMessageFilter, Monitor Mode Filter: [" + i_sFilter + "]");

			if( !rArgs.IsValid(Enum_CtiOs.CTIOS_FILTER) || (null == i_sFilter) )
			{
				LOG(TraceLevel.WARN, "SetMessageFilter, No CTIOS_FILTER specified in Arguments");
				return CilError.E_CTIOS_MISSING_ARGUMENT;
			}

			InitProperty(Enum_CtiOs.CTIOS_CONNECTIONMODE, (int)SessionMode.eSessionModeMonitor);
			InitProperty(Enum_CtiOs.CTIOS_MESSAGEFILTER, i_sFilter);

			rArgs.SetValue(Enum_CtiOs.CTIOS_CLIENTTYPE,0);
           
			rArgs.SetValue(Enum_CtiOs.CTIOS_CONNECTIONMODE, (int)SessionMode.eSessionModeMonitor);
        
			return MakeRequest(eSetSessionModeRequest, rArgs);
		}

		/// <summary>
		/// Central outbound event path. It publishes the event to listeners, signals every wait
		/// object in the object manager's WaitObjects collection with the event id, and then
		/// derives a button-enablement event when the arguments carry CTIOS_ENABLEMENTMASK.
		/// </summary>
		public virtual void FireEvent(EventType iType, EventID iEventID, Arguments rArgs)
		{
		    int iButtonMask;
		    bool bbm = rArgs.GetValueInt(Enum_CtiOs.CTIOS_ENABLEMENTMASK, out iButtonMask);

			// The mask values are only formatted into a trace line; they do not affect what is
			// published.
			if ( ISENABLED(TraceLevel.METHOD_AVG) )
			{
				int iSupervisorMask;
				int iMonitored;
				rArgs.GetValueInt(Enum_CtiOs.CTIOS_SUPERVISORBTNENABLEMENTMASK, out iSupervisorMask);
				rArgs.GetValueInt(Enum_CtiOs.CTIOS_MONITORED, out iMonitored);

				StringBuilder i_SB = new StringBuilder();
				i_SB.Append("FireEvent, EventType = " + iType + ", Event = " + iEventID);
				if(iButtonMask != null)
					i_SB.Append(", ButtonMask = 0x" + Convert.ToString(iButtonMask, 16));
				if(iSupervisorMask != null)
					i_SB.Append(", SupervisorMask = 0x" + Convert.ToString(iSupervisorMask, 16));
				if(iMonitored != null)
					i_SB.Append(", Monitored = " + ( (iMonitored == 1) ? "true" : "false"));
					
				LOG(TraceLevel.METHOD_AVG, i_SB.ToString());
			}

			if ( ISENABLED(TraceLevel.AVG) )
				LOG(TraceLevel.AVG, "FireEvent, " + rArgs);

			if(rArgs == null)
			{
				LOG(TraceLevel.WARN, "FireEvent, Parameter rArgs is null.");
				return;
			}

			// Forward Event
			m_EventPublisher.FireEvent(iType, iEventID, rArgs);

			Arguments i_objWaitObjects = m_ObjManager.GetObjectCollection("WaitObjects");

			if(i_objWaitObjects != null)
			{
				// 1-based walk. Each element is a CilRefArg whose target is a WaitObject, and
				// SignalEvent is called on every wait object with the event id.
				for(int i=1; i<= i_objWaitObjects.NumElements() ; i++)
				{
					Arg i_WaitObj;
					if(i_objWaitObjects.GetElement(i, out i_WaitObj) && i_WaitObj != null)
					{
						CtiOsObject i_pObj = null;
						if(((CilRefArg)i_WaitObj).GetValue(out i_pObj))
						{  ((WaitObject)i_pObj).SignalEvent((int)iEventID);  }
					}
				}
			}

			// bbm was read before publishing, so listeners that change rArgs do not change this
			// decision.
			if(bbm)
				FireEnablementEvent(iType, iEventID, rArgs);  
		}

		/// <summary>
		/// FireEnablementEvent
		/// </summary>
        public virtual void FireEnablementEvent(EventType iType, EventID iEventID, Arguments rArgs)
		{
			// Publishes eButtonEnablementMaskChange for the object named by CTIOS_OBJECTID, only
			// for call and agent events and only for objects the object manager knows; call events
			// must concern the current call. The new event carries whichever of the enablement and
			// supervisor masks are present, read as unsigned values, plus the object ID, the
			// triggering event id and CTIOS_MONITORED when given. Nothing is fired when neither
			// mask is present.
			LOG(TraceLevel.METHOD_AVG,"FireEnablementEvent( Type(" + iType + "), Evt(" + iEventID + ") )" );

			if ( ISENABLED(TraceLevel.AVG) )
				LOG(TraceLevel.AVG, "FireEnablementEvent, " + rArgs);

			if(rArgs == null){ LOG(TraceLevel.WARN, "FireEnablementEvent, Parameter rArgs is null."); return; }
		
			string objectID;
			bool objExists = rArgs.GetValueString(Enum_CtiOs.CTIOS_OBJECTID, out objectID);

			if (objExists && (objectID != null))
        	{
				if (!((iType == EventType.eCallEvent ) || (iType == EventType.eAgentEvent ) ) ) 
						return; // button enablement only for call and agent events

		        CtiOsObject pObj = null;
				if (!m_ObjManager.GetObjectByID(objectID, out pObj))
						return;

				if(iType == EventType.eCallEvent)
				{
					Arg pCallArg;

					// Check to make sure the current call is valid
					if(!GetValue(Enum_CtiOs.CTIOS_CALL, out pCallArg)){ return; }

				
					CtiOsObject pTargetGetCall = null;

					if( !((CilRefArg)pCallArg).GetValue( out pTargetGetCall) || pTargetGetCall == null) return;
					
					string szCurrentCallID;
					((Call)pTargetGetCall).GetValueString(Enum_CtiOs.CTIOS_OBJECTID, out szCurrentCallID);
					string szEventCallID;
					((Call)pObj).GetValueString(Enum_CtiOs.CTIOS_OBJECTID, out szEventCallID);

					// String comparison by value: events for other calls leave the buttons of the
					// current call unchanged.
					if(szCurrentCallID != szEventCallID)
						return; // if not the current call, enablement change is not of interest for us.
				}
				
				bool bFlagEm = rArgs.GetValueUInt(Enum_CtiOs.CTIOS_ENABLEMENTMASK      , out long iCallEm);
		        bool bFlagSm = rArgs.GetValueUInt(Enum_CtiOs.CTIOS_SUPERVISORBTNENABLEMENTMASK    , out long iSuperVisEm);

				if (bFlagEm || bFlagSm)
        	    {	
					Arguments i_ArgsToSend = new Arguments();
	        		if(i_ArgsToSend == null){ LOG(TraceLevel.CRIT, "FireEnablementEvent, Failed to create Arguments object."); return; }

					if (bFlagEm && !i_ArgsToSend.SetValueUInt(Enum_CtiOs.CTIOS_ENABLEMENTMASK, iCallEm))
						LOG(TraceLevel.METHOD_HI, "FireEnablementEvent, SetValueUInt for CTIOS_ENABLEMENTMASK FAILED.");

					if (bFlagSm && !i_ArgsToSend.SetValueUInt(Enum_CtiOs.CTIOS_SUPERVISORBTNENABLEMENTMASK, iSuperVisEm))
						LOG(TraceLevel.METHOD_HI, "FireEnablementEvent, SetValueUInt for CTIOS_SUPERVISORBTNENABLEMENTMASK FAILED.");

					i_ArgsToSend.SetValue(Enum_CtiOs.CTIOS_OBJECTID				, objectID);
					i_ArgsToSend.SetValue(Enum_CtiOs.CTIOS_EVENTID				, (int)iEventID);
					
                    // CTIOS_MONITORED is forwarded only when it can be read from the incoming
                    // arguments.
                    if(rArgs.GetValueInt(Enum_CtiOs.CTIOS_MONITORED, out int iMonit))
						i_ArgsToSend.SetValue(Enum_CtiOs.CTIOS_MONITORED			, iMonit);

                    string i_Trace = "FireEnablementEvent, ObjectId = " + objectID + ", MessageID = " + iEventID;

					if(bFlagEm)
						i_Trace += ", ButtonMask = 0x" + Convert.ToString(iCallEm, 16);
					if(bFlagSm)
						i_Trace += ", SupervisorMask = 0x" + Convert.ToString(iSuperVisEm, 16);
					if(iMonit != null)
						i_Trace += ", Monitored = " + ((iMonit == 1) ? "true": "false");

					LOG(TraceLevel.METHOD_HI, i_Trace);

					m_EventPublisher.FireEvent(EventType.eButtonEnablementEvent, EventID.eButtonEnablementMaskChange, i_ArgsToSend);
				}
			} // else falls to return
		}
		
		/// <summary>
		/// Listener management is delegated to the event publisher; iListID selects which
		/// subscriber list is changed.
		/// </summary>
		public virtual CilError AddEventListener(IGenericEvents Listener, SubscriberList iListID)
		{ return m_EventPublisher.AddEventListener(Listener, iListID);}

		public virtual CilError RemoveEventListener(IGenericEvents Listener, SubscriberList iListID)
		{return m_EventPublisher.RemoveEventListener(Listener, iListID);}

		/// <summary>
		/// Entry point for server events. It picks trace levels by event type, drops events while
		/// events are disabled (except connection closed), and asks the object manager for the
		/// target object, which handles the event. Afterwards a call-end event removes the call
		/// from the Calls array, and the object manager runs its post-event treatment. Events
		/// without a target are reported as errors unless the manager is blocking all events, in
		/// which case they are only logged.
		/// </summary>
		protected internal override void OnEvent(object sender, EventPublisher.EventPublisherEventArgs eventArgs)
		{

			if(eventArgs == null)
			{	LOGBYID(TraceLevel.HI, "OnEvent<Session object>: Event came with NO Data, will NOT be processed.");
				ReportError(CilError.CIL_FAIL);
				return; 
			}

			if(eventArgs.rArgs == null){ LOG(TraceLevel.WARN, "OnEvent, Argument rArgs is null"); ReportError( CilError.E_CTIOS_INVALID_ARGUMENT ); return; }

			TraceLevel iTLHigh = TraceLevel.LOW;
			TraceLevel iTLLow = TraceLevel.METHOD_LOW;

			// Trace levels depend on the event. Heartbeats are traced low, agent and skill-group
			// statistics are traced average and all other events are traced high. Events marked as
			// monitored have their argument dump raised to average.
			if(eOnHeartbeat == eventArgs.iEventID)
			{
				iTLHigh = TraceLevel.METHOD_LOW;
				iTLLow  = TraceLevel.LOW;
			}
			else if(eOnNewAgentStatisticsEvent == eventArgs.iEventID ||
				eOnNewSkillGroupStatisticsEvent == eventArgs.iEventID )
			{	
				iTLHigh = TraceLevel.METHOD_AVG;
				iTLLow  = TraceLevel.AVG;
			}
			else
			{
				iTLHigh = TraceLevel.METHOD_HI;
				iTLLow  = TraceLevel.HI;
			}


			int iButtonMask;

			if(eventArgs.rArgs.GetValueInt(Enum_CtiOs.CTIOS_ENABLEMENTMASK, out iButtonMask))
				LOG(iTLHigh, "OnEvent( Evt(" + (EventID)eventArgs.iEventID + "), Button Mask(" + Convert.ToString(iButtonMask, 16) + ")" );
			else
				LOG(iTLHigh, "OnEvent( " + (EventID)eventArgs.iEventID  + " ) " );

			bool bFlag, bMon; 
			bFlag = eventArgs.rArgs.GetValueBool(Enum_CtiOs.CTIOS_MONITORED, out bMon);
			
			if(bFlag)
			{	
				if(bMon) iTLLow = TraceLevel.AVG;
			}

			if ( ISENABLED(iTLLow) )
				LOG(iTLLow, "OnEvent, " + eventArgs.rArgs.DumpArgs());

			//Do not forward events if events are disabled, except for the connection-closed event
			if(! m_bEventsEnabled && (eOnConnectionClosed != eventArgs.iEventID ))
			{
				LOG(TraceLevel.METHOD_HI, "OnEvent(Events disabled -  " + (EventID)eventArgs.iEventID + " not handled.");
				return;
			}
			
			// Find target object
			CtiOsObject pTarget = m_ObjManager.GetTarget(eventArgs.iEventID, eventArgs.rArgs);

			if(pTarget == null)
			{
				if(m_ObjManager.GetBlockAllEvents())
				{
					LOG(TraceLevel.WARN,"CCtiOsSession::OnEvent, Event " + (EventID)eventArgs.iEventID + " is blocked.");
				}
				else
				{
					LOG(TraceLevel.WARN, "CCtiOsSession::OnEvent, No CTIOS Objects are capable of processing Event( " + (EventID)eventArgs.iEventID + " )");
					ReportError( CilError.E_CTIOS_TARGET_OBJECT_NOT_FOUND);
				}
				return;
			}

			// Turn Event over to Target.
			pTarget.OnEvent(this, eventArgs);

			string t_Id = "";
			pTarget.GetValueString(Enum_CtiOs.CTIOS_OBJECTID, out t_Id);
			LOG(TraceLevel.METHOD_LOW, "OnEvent, Event( " + (EventID)eventArgs.iEventID
				+ " ) was processed by: " + pTarget.GetClassName() + "( " + t_Id + " )");


			// Cleanup the collections in cases where
			// object is destroyed as a result of event.
			CleanUpArray(eventArgs.iEventID, eventArgs.rArgs);

			// Post event treatment.
			m_ObjManager.PostEventTreatment(pTarget, eventArgs.iEventID, eventArgs.rArgs);
		} // end OnEvent

		
		/// <summary>
		/// On a call-end event, removes the call by its CTIOS_OBJECTID from the CTIOS_CALLS array
		/// read directly from the base class, bypassing the rebuild in GetValue; other events leave
		/// the array untouched.
		/// </summary>
		protected internal virtual void CleanUpArray(int iEventID, Arguments rArgs)
		{
            if(rArgs == null)
                LOG(TraceLevel.WARN, "CleanUpArray, Argument rArgs is null");
            else if(eCallEndEventID == iEventID)
            {
                string i_objectID;
                Arguments calls;

                if( rArgs.GetValueString(Enum_CtiOs.CTIOS_OBJECTID,out i_objectID) && base.GetValueArray(Enum_CtiOs.CTIOS_CALLS, out calls ) && calls != null )
                    calls.RemoveItem(i_objectID);
            } // falls to return

            return;
		}
		
		/// <summary>
		/// Handles a successful connection. It marks the session connected, records the event time,
		/// current server and port, and re-applies the previous agent or monitor mode. It then
		/// announces the server as online and fires eOnConnection. The active server and port
		/// properties are cleared and set again by the next Connect or FailOverConnect.
		/// </summary>
		protected internal virtual void OnConnection(Arguments rArgs)
		{

			lock(m_csSession)	// State Machine Mutex
			{
				// This is the only place where the state becomes connected, which is what the
				// request methods wait for.
				m_iSessionState = eSessConnected;
			}

			SetValue(Enum_CtiOs.CTIOS_ACTIVESERVER, "");
			SetValue(Enum_CtiOs.CTIOS_ACTIVEPORT, 0);

			if(rArgs == null){ LOG(TraceLevel.WARN, "OnConnection, Argument rArgs is null"); return; }

			int iEventTime, iCurrentPort;
			string pCurrentServer;

			if(!rArgs.GetValueInt(Enum_CtiOs.CTIOS_EVENTTIME, out iEventTime))
				iEventTime = 0;

			if(!rArgs.GetValueString(Enum_CtiOs.CTIOS_CURRENTSERVER, out pCurrentServer))
				pCurrentServer = "";

			if(!rArgs.GetValueInt(Enum_CtiOs.CTIOS_CURRENTPORT, out iCurrentPort))
				iCurrentPort = 0;

			LOG(TraceLevel.EVT_MED, "OnConnection()\r\n\tEventTime --------[" + iEventTime
				+ "]\r\n\tCurrentServer ----[" + pCurrentServer
				+ "]\r\n\tCurrentPort ------[" + iCurrentPort + "]");

			// Whether this connection ends a failover is captured before the flags are cleared,
			// because it decides which notification is sent below.
			bool i_Flag = m_bFailOver;
			m_bFailOver = false;
			m_bRandom = false;
			m_bStopFailOver = false;

			Arguments i_rArgsToSend = new Arguments();
			if(i_rArgsToSend == null){ LOG(TraceLevel.CRIT, "OnConnection, Failed to create Arguments object");	return; }

			int tempVal;
			if(rArgs.GetValueInt(Enum_CtiOs.CTIOS_EVENTTIME, out tempVal))
			{
				InitProperty(Enum_CtiOs.CTIOS_EVENTTIME	, tempVal);
				i_rArgsToSend.SetValue(Enum_CtiOs.CTIOS_EVENTTIME, tempVal);
			}

			if(pCurrentServer != null)
			{
				InitProperty(Enum_CtiOs.CTIOS_CURRENTSERVER, pCurrentServer);
				i_rArgsToSend.SetValue(Enum_CtiOs.CTIOS_CURRENTSERVER, pCurrentServer);
			}
			
			// A port of 0 or Int32.MaxValue counts as not supplied and leaves CTIOS_CURRENTPORT
			// unchanged; any other value, such as 42028, is stored and forwarded.
			switch(iCurrentPort)
			{
				case Int32.MaxValue:	break;					// INT_MAX
				case 0x0:			break;					// Do nothing.
				default:
					InitProperty(Enum_CtiOs.CTIOS_CURRENTPORT, iCurrentPort);
					i_rArgsToSend.SetValue(Enum_CtiOs.CTIOS_CURRENTPORT, iCurrentPort);
					break;
			}

			// Restores the previous mode after a reconnect. In agent mode, SetAgent is called with
			// the current agent; when a failover path has set m_bSetFilterOnReconnect, SetAgent
			// resets the mode and resends the set-session-mode request. In monitor mode the stored
			// filter is resent through SetMessageFilter. With no mode set, nothing is resent.
			if(GetValueInt(Enum_CtiOs.CTIOS_CONNECTIONMODE, out tempVal))
				switch((SessionMode)tempVal)
				{
					case SessionMode.eSessionModeAgent:
						{	// Find agent object
							Arg pCurAgent;
							if( GetValue(Enum_CtiOs.CTIOS_AGENT, out pCurAgent) )
							{ 
								if(pCurAgent is CilRefArg)
								{
									CilRefArg ref1 = (CilRefArg)pCurAgent;
									CtiOsObject i_pAgentObj = null;
									if(ref1.GetValue(out i_pAgentObj) && i_pAgentObj is Agent)
									{	Agent pAgent = (Agent)i_pAgentObj;	SetAgent(pAgent);	}
								}
							}
						} break;
				case SessionMode.eSessionModeMonitor:
						{
							Arguments i_Args = new Arguments();

							string szFilter;

							if( GetValueString(Enum_CtiOs.CTIOS_MESSAGEFILTER, out szFilter) )
							{
								i_Args.SetValue(Enum_CtiOs.CTIOS_FILTER, szFilter); 
								SetMessageFilter(i_Args);
							}
						} break;
				} // switch

			//Notify if reconnected
			if(i_Flag)
			{	NotifyConnectionRestored(true);
                // After a failover, the online notification runs through OnCtiOsFailure, which may
                // trigger auto-login. If the bitmask is still not all online and auto-login is
                // enabled, the agent is flagged as waiting to auto-login.
                if (!IsFailoverSysAllOnline())
				{ 
					Agent p1 = GetAgent();
					if(null != p1)
					{
						if(IsAutoLoginEnabled())
							p1.SetWaitingToAutoLogin(true);
					}
					else
					{LOG(TraceLevel.CRIT, "OnConnection, Current Agent reference is null");}
				} 
			}
			else
			{	NotifyConnectionRestored(false);}

			// Tell everybody we connected

			FireEvent(EventType.eSessionEvent, EventID.eOnConnection, i_rArgsToSend);
		} // end OnConnection

		/// <summary>
		/// Handles the close of the connection: the state becomes disconnected and the failover
		/// flags are cleared under the lock. Outside failover, the mode, current server and port
		/// are reset, and the object collections are cleaned after eOnConnectionClosed is fired.
		/// During failover they are kept, so the reconnect can restore the agent or filter. A null
		/// rArgs returns inside the lock before the flags are cleared.
		/// </summary>
		protected internal virtual void OnConnectionClosed(Arguments rArgs)
		{

			SetValue(Enum_CtiOs.CTIOS_ACTIVESERVER, "");
			SetValue(Enum_CtiOs.CTIOS_ACTIVEPORT, 0);
			
			bool i_bFailoverVal = false;

			lock(m_csSession) // State Machine Mutex
			{
				
				m_iSessionState = eSessDisconnected;

				if(rArgs == null){ LOG(TraceLevel.WARN, "OnConnectionClosed, Argument rArgs is null"); return; }

				m_iFailoverBitmask = SystemStatus.FAILOVER_SYS_ALL_OFFLINE;

				if(!m_bFailOver) // Reset these values.
				{
					InitProperty(Enum_CtiOs.CTIOS_CONNECTIONMODE, (int)SessionMode.eSessionModeNotSet);
					InitProperty(Enum_CtiOs.CTIOS_CURRENTSERVER, "");
					InitProperty(Enum_CtiOs.CTIOS_CURRENTPORT, 0);
				}

				LOG(TraceLevel.EVT_HI, "OnConnectionClosed()");

				if ( ISENABLED(TraceLevel.EVT_HI_PARM) )
					LOG(TraceLevel.EVT_HI_PARM, "OnConnectionClosed, " + rArgs);

				// The failover value is copied before clearing, so the cleanup decision at the end
				// still sees it.
				i_bFailoverVal = m_bFailOver;
				m_bFailOver = false;
				m_bRandom = false;
				m_bStopFailOver = false;
			}
				
			Arguments i_rArgsToSend = new Arguments();
			if(i_rArgsToSend == null){ LOG(TraceLevel.CRIT, "OnConnectionClosed, Failed to create Arguments object"); return; }

			FireEvent(EventType.eSessionEvent, EventID.eOnConnectionClosed, i_rArgsToSend);

			if(!i_bFailoverVal)
				m_ObjManager.CleanCollections();
		}

		/// <summary>
		/// Handles a connection the server refused. The state becomes disconnected, and the
		/// original arguments, including the rejection code, are fired as eOnConnectionRejected. No
		/// failover is started here.
		/// </summary>
		protected internal virtual void OnConnectionRejected(Arguments rArgs)
		{
			lock(m_csSession) // State Machine Mutex
			{
				m_iSessionState = eSessDisconnected;
			}

			SetValue(Enum_CtiOs.CTIOS_ACTIVESERVER, "");
			SetValue(Enum_CtiOs.CTIOS_ACTIVEPORT, 0);

			if(rArgs == null){ LOG(TraceLevel.WARN, "OnConnectionRejected, Argument rArgs is null"); return; }

			string pReasonCode;
			rArgs.GetValueString(Enum_CtiOs.CTIOS_REJECTIONCODE, out pReasonCode);

			LOG(TraceLevel.EVT_HI, "OnConnectionRejected()\r\n\tReasonCode ------- [" + pReasonCode + "]");
			FireEvent(EventType.eSessionEvent, EventID.eOnConnectionRejected, rArgs);
		}

		/// <summary>
		/// Drives the failover loop. Each failure marks the session disconnected and all subsystems
		/// offline, fires eOnConnectionFailure with the event time, failed server and reason, and
		/// announces the server as offline. Unless failover was stopped or never started, it then
		/// sleeps a back-off and calls FailOverConnect to open the next attempt.
		/// </summary>
		public virtual void OnConnectionFailure(Arguments rArgs)
		{

			int iBackOffTime = 0;

			Arguments  i_rArgsToSend = new Arguments();

			SetValue(Enum_CtiOs.CTIOS_ACTIVESERVER, "");
			SetValue(Enum_CtiOs.CTIOS_ACTIVEPORT, 0);

			lock(m_csSession) // State Machine Mutex
			{
				m_iSessionState = eSessDisconnected;
				
				if(rArgs == null){ LOG(TraceLevel.WARN, "OnConnectionFailure, Argument rArgs is null"); return; }


				m_iFailoverBitmask = SystemStatus.FAILOVER_SYS_ALL_OFFLINE;

				bool bEventTime = rArgs.GetValueInt(Enum_CtiOs.CTIOS_EVENTTIME, out int iEventTime);

				bool bFailedServer = rArgs.GetValueString(Enum_CtiOs.CTIOS_FAILEDSERVER, out string sFailedServer);

				bool bReasonCode = rArgs.GetValueString(Enum_CtiOs.CTIOS_REJECTIONCODE, out string sReasonCode);

				LOG(TraceLevel.EVT_MED, "OnConnectionFailure()\r\n\tEventTime --------[" + iEventTime + "]\r\n\tFailedServer -----[" + sFailedServer + "]\r\n\tReasonCode -------[" + sReasonCode + "]");

				if(bEventTime)
					i_rArgsToSend.SetValue(Enum_CtiOs.CTIOS_EVENTTIME	, iEventTime);
		
				if(bFailedServer)
					i_rArgsToSend.SetValue(Enum_CtiOs.CTIOS_FAILEDSERVER, sFailedServer);
		
				if(bReasonCode)
					i_rArgsToSend.SetValue(Enum_CtiOs.CTIOS_REJECTIONCODE, sReasonCode);
		
				i_rArgsToSend.SetValue(Enum_CtiOs.CTIOS_LASTERROR, "CtiOsSession: Cannot connect to a server.");


				// First failure: supervisors are marked as waiting for recovery, and failover
				// starts with no back-off. Second failure: still no back-off, but m_bRandom is
				// armed. Third and later: a random back-off of 1000 to 5000 ms; for example, a
				// draw of 0.73 rounds to 7, and 7 % 5 + 1 = 3 gives 3000 ms.
				if(!m_bStopFailOver) // distinguish from previous failover call
				{
					SetFilterOnReconnect();

					if(!m_bFailOver) // first call
					{	// Show WaitingForRecovery
						if(IsSupervisor()) 
							MarkAsWaitingForRecovery();

						m_bFailOver = true;
					}
					else
					{	// Randomize the back off time
						if ( m_bRandom  )
						{
							System.Random i_Rand = new  System.Random();
							iBackOffTime = (int)((System.Math.Round(i_Rand.NextDouble()*10)) % 5 + 1) * 1000;
						}
						m_bRandom = true;
					}
				}
				else
				{	i_rArgsToSend.SetValue(Enum_CtiOs.CTIOS_BACKOFFTIME, 0); }
			}

			// Sent with the state lock released; a Disconnect from another thread during this
			// window sets m_bStopFailOver, which the check below honours.
			FireEvent(EventType.eSessionEvent,EventID.eOnConnectionFailure, i_rArgsToSend);

			NotifyConnectionIsLost();

			lock(m_csSession) // State Machine Mutex
			{

				// Checked again after the notifications: a Disconnect in the meantime stops the
				// loop, and the stop flag is consumed. The back-off sleep and FailOverConnect run
				// while holding the state lock, so Connect, Disconnect and the state-checking
				// request methods wait until the next attempt has started.
				if(m_bStopFailOver || !m_bFailOver )	// i,e. Client has stopped fail over.
				{
					LOG(TraceLevel.EVT_HI, "OnConnectionFailure, Failover interrupted.");
					m_bStopFailOver = false;
					return;
				}
					

				try
				{
					// TimeSpan counts 100 ns ticks, 10000 per millisecond, so this sleeps
					// iBackOffTime milliseconds; 0 means no pause.
					System.Threading.Thread.Sleep( new TimeSpan( 10000*iBackOffTime) );
				}
				catch(Exception) { }

				FailOverConnect();
			}		
			return;
		}
		

		/// <summary>
		/// Marks that the agent or filter must be sent again after the next reconnect; SetAgent
		/// reads and consumes the flag.
		/// </summary>
		protected internal virtual void SetFilterOnReconnect()
		{ m_bSetFilterOnReconnect = true; }
	
		/// <summary>
		/// Logs an internal library error and forwards it to listeners unchanged.
		/// </summary>
		protected internal virtual void OnCILError(Arguments rArgs)
		{
			if(rArgs == null){ LOG(TraceLevel.WARN, "OnCILError, Argument rArgs is null"); return; }
			
			string szEventTime;
			rArgs.GetValueString(Enum_CtiOs.CTIOS_EVENTTIME, out szEventTime);
			LOG(TraceLevel.EVT_HI, "OnCILError( Time(" + szEventTime + ") )" );

			FireEvent(EventType.eSessionEvent, EventID.eOnCILError, rArgs);
		}


		/// <summary>
		/// Processes a failure or system-status event, whether it comes from the server or is built
		/// by NotifyConnectionIsLost or NotifyConnectionRestored. It updates the subsystem bitmask,
		/// prepares or performs auto-login, and labels system events as online or offline. It then
		/// fires eCTIOSFailureEvent and starts failover when the event carries CTIOS_FAILOVER.
		/// </summary>
		protected internal virtual void OnCtiOsFailure(Arguments rArgs)
		{
			if(rArgs == null){ LOG(TraceLevel.WARN, "OnCtiOsFailure, Argument rArgs is null"); return; }

			int iFailureCode;
			if(!rArgs.GetValueInt(Enum_CtiOs.CTIOS_FAILURECODE, out iFailureCode))
			{ LOG(TraceLevel.WARN,"OnCtiOsFailure, Failure code is missing from arguments"); return; }

			// EvId stays Int32.MaxValue unless the failure code is the system-event code, in which
			// case the out parameter of GetValueInt overwrites it.
			int EvId = Int32.MaxValue;
			if(eSystemEventFailureCode == iFailureCode && 
				rArgs.GetValueInt(Enum_CtiOs.CTIOS_SYSTEMEVENTID, out EvId) && (int)SystemEvent.eSysPeripheralOffline == EvId)
			{
				// Peripheral offline: ignore the event if it does not pertain to this agent
				Agent i_CurAgent = GetAgent();
				// Ignoring means returning before the bitmask, auto-login and listener steps. With
				// no current agent, or a missing peripheral id on either side, the event is
				// processed normally.
				int i_perID, i_AgentPerID;
				if(rArgs.GetValueInt(Enum_CtiOs.CTIOS_SYSTEMEVENTARG1, out i_perID)
					&& null != i_CurAgent
					&& i_CurAgent.GetValueInt(Enum_CtiOs.CTIOS_PERIPHERALID, out i_AgentPerID)
					&& i_AgentPerID != i_perID)
					return;
			}

			string sFailureMsg;
			if( !rArgs.GetValueString(Enum_CtiOs.CTIOS_LASTERROR, out sFailureMsg) )
				rArgs.GetValueString(Enum_CtiOs.CTIOS_ERRORMESSAGE, out sFailureMsg);

			LOG(TraceLevel.EVT_LOW, "OnCtiOsFailure, FAILURE CODE(" + iFailureCode + ")\r\n\tERROR MESSAGE: " + sFailureMsg);

			
			/* If auto recover (autologin) is enabled, the session is marked
			 * as awaiting recovery.
			 */
			if( ShouldNotDisconnectOnLogout(rArgs) )
				m_ObjManager.SetAwaitingRecovery(true);
			

			// Offline events clear bits in IsAutologinRequired; when auto-login is enabled, the
			// agent is prepared and m_bAutoLoginSent is cleared. Otherwise, online events set bits
			// in TriggerAutoLogin, and the first event that brings the mask to all online logs the
			// agent in, at most once until the next offline event.
			if( IsAutologinRequired(rArgs) )
			{
				LOG(TraceLevel.EVT_AVG, "OnCtiosFailure, AutoLogin required, saving state.");

				m_bAutoLoginSent = false;	//Waiting for Triggering Event

				PrepareAgentforAutologin();
			}
			else if (TriggerAutoLogin( rArgs ))
			{

				if(!m_bAutoLoginSent)
				{
					LOG(TraceLevel.EVT_AVG, "OnCtiosFailure, Performing AutoLogin.");

					AgentAutoLogin();
                    
					m_ObjManager.SetAwaitingRecovery(false);
					m_bAutoLoginSent=true;
				}
			}
			else
				LOG(TraceLevel.EVT_AVG, "OnCtiosFailure, Autologin already attempted, skipping.");

			
			// For system events, listeners see CTIOS_ERRORMESSAGE replaced by Online or Offline
			// from the current bitmask, with CTIOS_CONNECTIONSTATUS set only when online.
			if(eSystemEventFailureCode == iFailureCode)
			{
				LOG(TraceLevel.ALWAYS, "OnCtiOsFailure, Server Connection Status: " +sFailureMsg);

				if (IsFailoverSysAllOnline())
				{
					rArgs.SetValue(Enum_CtiOs.CTIOS_CONNECTIONSTATUS, eConnectionStatusOnline);
					rArgs.SetValue(Enum_CtiOs.CTIOS_ERRORMESSAGE, "Online");
				}
				else
					rArgs.SetValue(Enum_CtiOs.CTIOS_ERRORMESSAGE, "Offline");
			}

			/* Passing the CTIOS_SYSTEMEVENTID to the reciever
			 * will allow it to make alterations as needed
			 */
			if (EvId != Int32.MaxValue)
			{
				rArgs.SetValue(Enum_CtiOs.CTIOS_SYSTEMEVENTID, EvId);
				LOG(TraceLevel.EVT_MED, "OnCtiosFailure()\r\n\tSystemEventID --------[" + EvId + "]" + "\r\n\tSystemEvent ---------- " + (SystemEvent)EvId);
			}

			FireEvent(EventType.eSessionEvent, EventID.eCTIOSFailureEvent, rArgs);

			// A failure event carrying CTIOS_FAILOVER starts a reconnect to the other server
			// immediately, after listeners have been notified.
			if(rArgs.IsValid(Enum_CtiOs.CTIOS_FAILOVER))
			{
				m_bFailOver = true;
				FailOverConnect();
			}
		}

		/// <summary>
		/// Stores the heartbeat's event time (0 when absent) as a session property and forwards a
		/// new event that carries only that time.
		/// </summary>
		protected internal virtual void OnHeartbeat(Arguments rArgs)
		{
			if(rArgs == null){ LOG(TraceLevel.WARN, "OnHeartbeat, Argument rArgs is null"); return; }

			string szTime;
			rArgs.GetValueString(Enum_CtiOs.CTIOS_EVENTTIME, out szTime);
			LOG(eHeartbeatTraceLevel, "OnHeartbeat( Time(" + szTime + ") )" );

			Arguments i_rArgsToSend = new Arguments();
			if(i_rArgsToSend == null){ LOG(TraceLevel.CRIT, "OnHeartbeat, Failed to create Arguments object"); return;}
			
			int iTmp;

			if(!rArgs.GetValueInt(Enum_CtiOs.CTIOS_EVENTTIME, out iTmp))iTmp = 0;
			InitProperty(Enum_CtiOs.CTIOS_EVENTTIME, iTmp);
			i_rArgsToSend.SetValue(Enum_CtiOs.CTIOS_EVENTTIME, iTmp);

			FireEvent(EventType.eSessionEvent, EventID.eOnHeartbeat, i_rArgsToSend);
		}

		/// <summary>
		/// Records the event time, missed-heartbeat count and heartbeat interval, each 0 when
		/// absent, as session properties and fires them in a fresh argument set.
		/// </summary>
		protected internal virtual void OnMissingHeartbeat(Arguments rArgs)
		{
			if(rArgs == null){ LOG(TraceLevel.WARN, "OnMissingHeartbeat, Argument rArgs is null"); return; }

			Arguments i_rArgsToSend = new Arguments();
			if(i_rArgsToSend == null){ LOG(TraceLevel.CRIT, "OnMissingHeartbeat, Failed to create Arguments object"); return;}
			
			int iEventTime;
			iEventTime = rArgs.GetValueInt(Enum_CtiOs.CTIOS_EVENTTIME, out iEventTime) ? iEventTime : 0;
			
			int iMissedHB;
			iMissedHB = rArgs.GetValueInt(Enum_CtiOs.CTIOS_MISSEDHEARTBEATS, out iMissedHB) ?  iMissedHB : 0;

			int iHBInterval;
			iHBInterval = rArgs.GetValueInt(Enum_CtiOs.CTIOS_HEARTBEATINTERVAL, out iHBInterval) ? iHBInterval : 0;

			LOG(TraceLevel.EVT_HI, "OnMissingHeartbeat()\r\n\tEventTime ---------[" + iEventTime + "]\r\n\tMissedHeartbeats --[" + iMissedHB + "]\r\n\tHeartbeatInterval -[" + iHBInterval + "]");

			InitProperty(Enum_CtiOs.CTIOS_EVENTTIME, iEventTime);
			InitProperty(Enum_CtiOs.CTIOS_MISSEDHEARTBEATS, iMissedHB);
			InitProperty(Enum_CtiOs.CTIOS_HEARTBEATINTERVAL, iHBInterval);

			i_rArgsToSend.SetValue(Enum_CtiOs.CTIOS_EVENTTIME, iEventTime);
			i_rArgsToSend.SetValue(Enum_CtiOs.CTIOS_MISSEDHEARTBEATS, iMissedHB);
			i_rArgsToSend.SetValue(Enum_CtiOs.CTIOS_HEARTBEATINTERVAL, iHBInterval);

			FireEvent(EventType.eSessionEvent, EventID.eOnMissingHeartbeat, i_rArgsToSend);
		}

		/// <summary>
		/// Stores the event time and the connection mode reported by the server, each 0 when
		/// absent, so CTIOS_CONNECTIONMODE reflects what the server confirmed, and then forwards
		/// both.
		/// </summary>
		protected internal virtual void OnMonitorModeEstablished(Arguments rArgs)
		{
			if(rArgs == null){ LOG(TraceLevel.WARN, "OnMonitorModeEstablished, Argument rArgs is null"); return; }

			TraceObjectEventArgs( EventID.eOnMonitorModeEstablished, rArgs, "OnMonitorModeEstablished", TraceLevel.EVT_HI , TraceLevel.EVT_HI_PARM );

			Arguments i_rArgsToSend = new Arguments();
			if(i_rArgsToSend == null){ LOG(TraceLevel.CRIT, "OnMonitorModeEstablished, Failed to create Arguments object"); return;}

			int iEventTime;
			iEventTime = rArgs.GetValueInt(Enum_CtiOs.CTIOS_EVENTTIME, out iEventTime) ? iEventTime : 0;

			int iMode;
			iMode = rArgs.GetValueInt(Enum_CtiOs.CTIOS_CONNECTIONMODE, out iMode) ? iMode : 0;

			InitProperty(Enum_CtiOs.CTIOS_EVENTTIME, iEventTime);
			InitProperty(Enum_CtiOs.CTIOS_CONNECTIONMODE, iMode);

			i_rArgsToSend.SetValue(Enum_CtiOs.CTIOS_EVENTTIME, iEventTime);
			i_rArgsToSend.SetValue(Enum_CtiOs.CTIOS_CONNECTIONMODE, iMode);

			FireEvent(EventType.eSessionEvent, EventID.eOnMonitorModeEstablished, i_rArgsToSend);
		}

		/// <summary>
		/// Handles the reply to RequestDesktopSettings. It clears the download flag, so
		/// FailOverConnect counts attempts again, and copies each nested settings group of
		/// CTIOS_DESKTOPSETTINGS into a session property named by its key. Entries that are not
		/// nested argument sets are skipped, and listeners receive the cloned settings, not the
		/// original arguments.
		/// </summary>
		protected internal virtual void OnGlobalSettingsDownloadConf(Arguments rArgs)
		{
			LOG(TraceLevel.EVT_HI, "OnGlobalSettingsDownloadConf()");



			if(rArgs == null){ LOG(TraceLevel.WARN, "OnGlobalSettingsDownloadConf, Argument rArgs is null"); return; }
			else
			{
				m_bDownLoadInProgress = false;

				Arguments i_ArgsDesktopSettings;

				if( !rArgs.GetValueArray( Enum_CtiOs.CTIOS_DESKTOPSETTINGS, out i_ArgsDesktopSettings ) || i_ArgsDesktopSettings == null)
				{
					LOG(TraceLevel.CRIT, "OnGlobalSettingsDownloadConf, Unable to access Desktop Settings property.");
					return;
				}

				// Working on clones keeps the stored properties independent of the event arguments
				// and of each other.
				Arguments i_BareCopy = (Arguments) i_ArgsDesktopSettings.Clone();
            
				for( int i=1; i <= i_BareCopy.NumElements() ; i++ )
				{
					string i_InsideKey ;
					i_BareCopy.GetElementKey(i, out i_InsideKey);

					// access the arguments using the returned key
					Arguments i_Arg;
					i_BareCopy.GetElementArguments(i, out i_Arg);

					// store the result
					if(null != i_Arg)
					{
						Arguments i_Args = (Arguments) i_Arg.Clone();
						if( SetValue(i_InsideKey, i_Args))
						{
							if ( ISENABLED(TraceLevel.EVT_HI) )
								LOG(TraceLevel.EVT_HI, "DeskSetting(" + i_InsideKey + ") " + i_Args);
						}
					}
				} // for

				FireEvent(EventType.eSessionEvent, EventID.eGlobalSettingsDownloadConf, i_BareCopy);
			} 
		} // return

		/// <summary>
		/// Reconciles calls after a device snapshot, except in monitor mode. Unmonitored calls in
		/// the session's Calls array that are missing from the server's CTIOS_CALLDATALIST are
		/// ended by feeding synthetic call-end events through OnEvent; if the server sends no list,
		/// every unmonitored call is ended. The snapshot event is fired afterwards unless one of
		/// the early checks returned.
		/// </summary>
		protected internal virtual void OnSnapshotDeviceConf(Arguments rArgs)
		{
			LOG(TraceLevel.EVT_HI, "OnSnapshotDeviceConf()");

			int iMode;

			bool i_res = GetValueInt(Enum_CtiOs.CTIOS_CONNECTIONMODE, out iMode) ;

			if( i_res && iMode != (int)SessionMode.eSessionModeMonitor )
			{

				if(rArgs == null){ LOG(TraceLevel.WARN, "OnSnapshotDeviceConf, Argument rArgs is null"); return; }

				string sUID;
				bool i_Exists = rArgs.GetValueString( Enum_CtiOs.CTIOS_OBJECTID , out sUID );

				if(!i_Exists)
				{
					LOG(TraceLevel.WARN, "OnSnapshotDeviceConf, Arguments is missing UniqueObjectID");
					return;
				}

				int iNoCalls;
				iNoCalls = rArgs.GetValueInt(Enum_CtiOs.CTIOS_NOOFCALLS, out iNoCalls) ? iNoCalls : 0;

				TraceObjectEventArgs( EventID.eSnapshotDeviceConf, rArgs, "OnSnapshotDeviceConf( NumCalls = " + iNoCalls + ")", TraceLevel.EVT_HI , TraceLevel.EVT_HI_PARM );

				System.Collections.ArrayList vect =  new System.Collections.ArrayList(10);

				if (vect == null)
				{
					LOG(TraceLevel.CRIT, "OnSnapshotDeviceConf, Failed to create vector.");
					return;
				}

				Arguments i_vect;

				rArgs.GetValueArray(Enum_CtiOs.CTIOS_CALLDATALIST, out i_vect );

				Arg pCalls;
				if(GetValue(Enum_CtiOs.CTIOS_CALLS, out pCalls ))
				{
					int iNumServerCalls = 0;
					//on system restart case, server doesn't send latest call information
					if( i_vect != null ) iNumServerCalls = i_vect.NumElements();

					string key; CtiOsObject i_pCallCtiOsObj; Call i_pCall;

					if(iNumServerCalls == 0)
					{
	
						for(int i=1; i <= ((Arguments)pCalls).NumElements() ; i++ )
						{
							if(((Arguments)pCalls).GetElementKey(i, out key))
							{
								GetObjectFromObjectID(key, out i_pCallCtiOsObj);
								i_pCall = (Call)i_pCallCtiOsObj;
								
								if(i_pCall != null && !i_pCall.IsValid(Enum_CtiOs.CTIOS_MONITORED))
									vect.Add(key);
							}
						}
					}
					else
					{	
						for(int i=1; i <= ((Arguments)pCalls).NumElements() ; ++i )
						{
							if(((Arguments)pCalls).GetElementKey(i, out key))
							{
								GetObjectFromObjectID(key, out i_pCallCtiOsObj);
								i_pCall = (Call)i_pCallCtiOsObj;

								if(i_pCall != null && i_vect != null && !i_pCall.IsValid(Enum_CtiOs.CTIOS_MONITORED) && !i_vect.IsValid(key))
									vect.Add(key);
							}
						}
					}

					// Keys are collected first and the calls ended afterwards, because each
					// synthetic call-end event goes through CleanUpArray, which removes the call
					// from the Calls array being read.
					for (int i=0; i < vect.Count; ++i)
					{
						Arguments i_pArgs = new Arguments();
						if(i_pArgs == null){ LOG(TraceLevel.CRIT, "OnSnapshotDeviceConf Failed to create Arguments object"); return;}

						i_pArgs.SetValue(Enum_CtiOs.CTIOS_OBJECTID, (string)vect[i]);

						EventPublisher.EventPublisherEventArgs i_EventArgs = new EventPublisher.EventPublisherEventArgs(eCallEndEventID, i_pArgs);

						OnEvent(this, i_EventArgs);
					}	
				}
			}  // fall to return
			
			FireEvent(EventType.eSessionEvent, EventID.eSnapshotDeviceConf, rArgs);

		} // return

		/// <summary>
		/// Stores the client name and event blob confirmed by the server as session properties;
		/// nothing is fired to listeners.
		/// </summary>
		protected internal virtual void OnIdentifyClientConf(Arguments rArgs)
		{
			LOG(TraceLevel.EVT_HI, "OnIdentifyClientConf()");
			if ( ISENABLED(TraceLevel.EVT_HI_PARM) )
				LOG(TraceLevel.EVT_HI_PARM, "OnIdentifyClientConf: " + rArgs.DumpArgs());
        


			if(rArgs.IsValid(Enum_CtiOs.CTIOS_CLIENTNAME))
			{
				string i_ClientName;
				rArgs.GetValueString(Enum_CtiOs.CTIOS_CLIENTNAME, out i_ClientName);
				InitProperty(Enum_CtiOs.CTIOS_CLIENTNAME, i_ClientName);
			}

			if(rArgs.IsValid(Enum_CtiOs.CTIOS_EVENTBLOB))
			{
				string i_EventBlob;
				rArgs.GetValueString(Enum_CtiOs.CTIOS_EVENTBLOB, out i_EventBlob);
				InitProperty(Enum_CtiOs.CTIOS_EVENTBLOB, i_EventBlob);
			}
		} // return

		/// <summary>
		/// These confirmation and precall handlers add a trace line and forward the server's
		/// arguments unchanged under the matching event id.
		/// </summary>
		protected internal virtual void OnLogToServerConf(Arguments rArgs)
		{	// Just tell everybody
			LOG(TraceLevel.EVT_HI, "OnLogToServerConf()");
			FireEvent(EventType.eSessionEvent, EventID.eLogToServerConf, rArgs);
		} // return

		protected internal virtual void OnAgentPrecallEvent(Arguments rArgs)
		{
			LOG(TraceLevel.EVT_HI, "OnAgentPrecallEvent()");
			FireEvent(EventType.eSessionEvent, EventID.eAgentPrecallEvent, rArgs);
		} // return

		protected internal virtual void OnAgentPrecallAbortEvent(Arguments rArgs)
		{
			LOG(TraceLevel.EVT_HI, "OnAgentPrecallAbortEvent()");
			FireEvent(EventType.eSessionEvent, EventID.eAgentPrecallAbortEvent, rArgs);
		} // return      

		protected internal virtual void OnMonitoredAgentPrecallEvent(Arguments rArgs)
		{
			LOG(TraceLevel.EVT_HI, "OnMonitoredAgentPrecallEvent()");
			FireEvent(EventType.eSessionEvent, EventID.eMonitoredAgentPrecallEvent, rArgs);
		} // return

		protected internal virtual void OnMonitoredAgentPrecallAbortEvent(Arguments rArgs)
		{
			LOG(TraceLevel.EVT_HI, "OnMonitoredAgentPrecallAbortEvent()");
			FireEvent(EventType.eSessionEvent, EventID.eMonitoredAgentPrecallAbortEvent, rArgs);
		} // return

		/// <summary>
		/// Marks the translation route with a return code of 0 before forwarding it to listeners.
		/// </summary>
		protected internal virtual void OnTranslationRoute(Arguments rArgs)
		{

			if(rArgs == null){ LOG(TraceLevel.WARN, "OnTranslationRoute, Argument rArgs is null"); return; }
			
			TraceObjectEventArgs(EventID.eCallTranslationRouteEvent, rArgs, "OnTranslationRoute", TraceLevel.EVT_AVG , TraceLevel.EVT_AVG_PARM );

			rArgs.SetValue(Enum_CtiOs.CTIOS_RETURNCODE, 0);

			FireEvent(EventType.eSessionEvent, EventID.eCallTranslationRouteEvent, rArgs);
		} // return

		/// <summary>
		/// Starts the next failover attempt. It swaps primary and secondary host and port, so
		/// attempts alternate A, B, A and so on, flags the agent or filter for resending, publishes
		/// the new active server and opens the connection. While no agent is logged in and no
		/// settings download is pending, each attempt uses up one reconnect attempt. On the fifth
		/// such attempt after Connect, the session disconnects, which stops the loop.
		/// </summary>
		protected internal virtual void FailOverConnect()
		{

			LOG(TraceLevel.METHOD_AVG, "FailOverConnect()");

			// Switch the servers every time
			string pSwitch = m_sActiveServer;
			m_sActiveServer = m_sSecondaryServer;
			m_sSecondaryServer = pSwitch;

			int iTmp = m_iActivePort;
			m_iActivePort = m_iSecondaryPort;
			m_iSecondaryPort = iTmp;

			SetFilterOnReconnect();

			LOG(TraceLevel.EVT_LOW, "FailOverConnect, Client connecting to [" + m_sActiveServer + "], port [" + m_iActivePort + "]");

			SetValue(Enum_CtiOs.CTIOS_ACTIVESERVER, m_sActiveServer);
			SetValue(Enum_CtiOs.CTIOS_ACTIVEPORT, m_iActivePort);

			// Needs m_iTimeout to avoid infinite loop
			m_Service.OpenConnection(m_sActiveServer, m_iActivePort, m_iInterval, m_iRetrys, !(0 == m_iInterval), m_iTimeout);

			// Limit the number of tries to reconnect when the agent is not logged in.

			if(!IsCurrentAgentLoggedIn() && !IsDownloadInProgress() )
			{
				m_iNumReconnAttempts--;

				if ( m_iNumReconnAttempts == 0)
				{
					LOG(TraceLevel.ALWAYS, "FailOverConnect, WARNING Max number  of connect retries exhausted.");
					Disconnect(new Arguments());
				}
			}
		}
		
		/// <summary>
		/// Looks up an object in the object manager by its unique ID; null or empty IDs return
		/// false with rObj set to null.
		/// </summary>
		public virtual bool GetObjectFromObjectID(string sUID, out CtiOsObject rObj)
		{
			if(sUID == null || sUID.Length == 0) 
			{ LOG(TraceLevel.WARN, "GetObjectFromObjectID, sUID Argument is null");	rObj = null;return false; }
            
			return m_ObjManager.GetObjectByID(sUID, out rObj);
		}
		
		/// <summary>
		/// Returns the object behind the CTIOS_CALL reference, or null when none is set.
		/// </summary>
		public virtual Call GetCurrentCall()
		{
			Arg pCall;
			if(!GetValue(Enum_CtiOs.CTIOS_CALL, out pCall) || pCall == null) return null;

			CtiOsObject i_pCallCtiOsObj;
			if(((CilRefArg)pCall).GetValue(out i_pCallCtiOsObj))
				return((Call)i_pCallCtiOsObj);

			return null;
		}

		/// <summary>
		/// A call is valid only if the object manager still holds an object under the call's unique
		/// ID and that object equals rCall, so a call whose ID now maps to another object is
		/// rejected.
		/// </summary>
		protected internal virtual bool IsValidCall(Call rCall)
		{
			if(rCall != null)
			{
	            string szUID;
				CtiOsObject pObj  = null;

				if(rCall.GetUniqueObjectID(out szUID))
					GetObjectFromObjectID(szUID, out pObj);

				if(pObj == null)
					return false;

				if(!rCall.Equals(pObj))
					return false;

				return true;
			}

			return false;
		}

		/// <summary>
		/// Applies the same rule as IsValidCall to agents.
		/// </summary>
		protected internal virtual bool IsValidAgent(Agent rAgent)
		{
			if(rAgent != null)
			{
				CtiOsObject pObj = null;
				string szUID;

				if(rAgent.GetUniqueObjectID(out szUID))
					GetObjectFromObjectID(szUID, out pObj);

				if(pObj == null)
					return false;

				if(!rAgent.Equals(pObj))
					return false;

				return true;
			}

			return false;
		}

		
		/// <summary>
		/// Makes rCall the current call and tells listeners. Setting the call that is already
		/// current, including null when none is set, fails with
		/// E_CTIOS_CALL_ALREADY_CURRENT_IN_SESSION. eOnCurrentCallChanged is fired even for null,
		/// which then returns CIL_FAIL; for a real call, a button-enablement event follows when the
		/// call carries either mask.
		/// </summary>
		public virtual CilError SetCurrentCall(Call rCall)
		{

			if(rCall == GetCurrentCall())
				return ReportError( CilError.E_CTIOS_CALL_ALREADY_CURRENT_IN_SESSION );

			if(rCall != null && !IsValidCall(rCall)) 
				return CilError.E_CTIOS_INVALID_CALL; // Couldn't complete the request

			string szOID = null;

			if(rCall != null && rCall.GetValueString(Enum_CtiOs.CTIOS_OBJECTID, out szOID))
            { LOG(TraceLevel.CRIT, "SetCurrentCall, Setting current call to: " + szOID); }
			else
            { LOG(TraceLevel.CRIT, "SetCurrentCall, Setting current call to null."); }

			InitProperty(Enum_CtiOs.CTIOS_CALL, rCall);

			Arguments i_rArgsToSend = new Arguments();
			if(i_rArgsToSend == null){ LOG(TraceLevel.CRIT, "SetCurrentCall, Failed to create Arguments object"); return ReportError( CilError.E_CTIOS_ARGUMENT_ALLOCATION_FAILED );}

			if(rCall != null && szOID != null)
			{	// Save Last Current Call and Fire App Event OnCurrentCallChanged
                i_rArgsToSend.SetValue(Enum_CtiOs.CTIOS_OBJECTID, szOID);
				if(rCall.IsValid(Enum_CtiOs.CTIOS_MONITORED) && rCall.GetValueInt(Enum_CtiOs.CTIOS_MONITORED, out int i_CM))
				{
					i_rArgsToSend.SetValue(Enum_CtiOs.CTIOS_MONITORED, i_CM);
				}
			}

			// Published directly rather than through FireEvent, so wait objects are not signalled
			// and no enablement event is derived here; the enablement event is built explicitly
			// below.
			m_EventPublisher.FireEvent(EventType.eSessionEvent, EventID.eOnCurrentCallChanged, i_rArgsToSend);

			if(rCall == null){ return ReportError ( CilError.CIL_FAIL );}


			// Fire ButtonEnablementEvent
			bool bE = false, bS = false;
			
			// iEM serves as scratch: these two reads only record which masks exist, and the values
			// are read again when the event is built.
			if(rCall.GetValueInt(Enum_CtiOs.CTIOS_ENABLEMENTMASK, out int iEM))
				bE = true;

			if(rCall.GetValueInt(Enum_CtiOs.CTIOS_SUPERVISORBTNENABLEMENTMASK, out iEM))
				bS = true;

			if(bE || bS)
			{
				Arguments i_rbtmArgs = new Arguments();
				if(i_rbtmArgs == null){ LOG(TraceLevel.CRIT, "SetCurrentCall, Failed to create Arguments object"); return ReportError( CilError.E_CTIOS_ARGUMENT_ALLOCATION_FAILED );}

				if(rCall.GetValueString(Enum_CtiOs.CTIOS_OBJECTID, out string szCmObjID))
					if(szCmObjID != null)
						i_rbtmArgs.SetValue(Enum_CtiOs.CTIOS_OBJECTID, szCmObjID);

				if(bE && rCall.GetValueInt(Enum_CtiOs.CTIOS_ENABLEMENTMASK, out iEM))
					i_rbtmArgs.SetValue(Enum_CtiOs.CTIOS_ENABLEMENTMASK, iEM);

				if(bS && rCall.GetValueInt(Enum_CtiOs.CTIOS_SUPERVISORBTNENABLEMENTMASK, out iEM))
					i_rbtmArgs.SetValue(Enum_CtiOs.CTIOS_SUPERVISORBTNENABLEMENTMASK, iEM);


				if(rCall.IsValid(Enum_CtiOs.CTIOS_MONITORED) && rCall.GetValueInt(Enum_CtiOs.CTIOS_MONITORED, out iEM))
                {
					i_rbtmArgs.SetValue(Enum_CtiOs.CTIOS_MONITORED, iEM);
                }

				// FireEnablementEvent still checks that this is the current call, which holds now
				// that CTIOS_CALL has been set above.
				FireEnablementEvent(EventType.eCallEvent, EventID.eButtonEnablementMaskChange, i_rbtmArgs);
			}

			return CilError.CIL_OK;
		}

		/// <summary>
		/// Reads CTIOS_AGENT and unwraps the CilRefArg; returns null when the property is missing
		/// or holds no object.
		/// </summary>
		protected internal virtual Agent GetAgent()
		{
			Arg i_ArgRetVal;
			if(!GetValue(Enum_CtiOs.CTIOS_AGENT, out i_ArgRetVal))
				return null;

			CtiOsObject i_pCtiOsObj;
			if(((CilRefArg)i_ArgRetVal).GetValue(out i_pCtiOsObj))
				return((Agent)i_pCtiOsObj);

			return null;
		}
		
		public virtual Arguments GetAllAgents()
		{
			Arg pAgents;
			if(GetValue(Enum_CtiOs.CTIOS_AGENTS, out pAgents))
				return (Arguments) pAgents;
        
			return null;
		}
		
		public virtual Arguments GetAllCalls()
		{
			Arg pCalls;
			if(GetValue(Enum_CtiOs.CTIOS_CALLS, out pCalls))
				return(Arguments) pCalls;
        
			return null;
		}
		
		public virtual Arguments GetAllSkillGroups()
		{
			Arg pGroups;
			if(GetValue(Enum_CtiOs.CTIOS_SKILLGROUPS, out pGroups))
				return(Arguments) pGroups;
        
			return null;
		}

		public virtual Agent GetCurrentAgent()
		{ return GetAgent();}

		/// <summary>
		/// IsAgent and IsSupervisor defer to the current agent and return false when no agent is
		/// set.
		/// </summary>
		public virtual bool IsAgent()
		{
			Arg pGetAgent;
			if(!GetValue(Enum_CtiOs.CTIOS_AGENT, out pGetAgent) || pGetAgent == null)
				return false;

			CtiOsObject i_pCtiOsObj;
			if(!((CilRefArg)pGetAgent).GetValue(out i_pCtiOsObj) || i_pCtiOsObj == null)
				return false;

			return(((Agent)i_pCtiOsObj).IsAgent());
		}

		public virtual bool IsSupervisor()
		{
			Arg pGetAgent;
			if(!GetValue(Enum_CtiOs.CTIOS_AGENT, out pGetAgent) || pGetAgent == null)
				return false;

			CtiOsObject i_pCtiOsObj;
			if(!((CilRefArg)pGetAgent).GetValue(out i_pCtiOsObj) || i_pCtiOsObj == null)
				return false;

			return(((Agent)i_pCtiOsObj).IsSupervisor());
		}

		/// <summary>
		/// True only when the current agent's CTIOS_ISSTATUS equals the login value;
		/// FailOverConnect uses it to stop counting reconnect attempts once an agent is logged in.
		/// </summary>
		protected internal virtual bool IsCurrentAgentLoggedIn()
		{
			Arg pGetAgent;
			if(!GetValue(Enum_CtiOs.CTIOS_AGENT, out pGetAgent) || pGetAgent == null)
				return false;

			CtiOsObject i_pCtiOsObj;
			if(!((CilRefArg)pGetAgent).GetValue(out i_pCtiOsObj) || i_pCtiOsObj == null)
				return false;

			int isStatus;

			if(!((Agent)i_pCtiOsObj).GetValueInt(Enum_CtiOs.CTIOS_ISSTATUS, out isStatus))
				return false;
            
			// (enum Agent::IsStatus)
			
			if(isStatus != (int)Agent.IsStatus.eLogin)
				return false;

			return true;
		}
		
		protected internal virtual bool IsDownloadInProgress()
		{ return m_bDownLoadInProgress; }
		
		/// <summary>
		/// Announces that the server is back. After a failover, the event runs through
		/// OnCtiOsFailure so the bitmask and auto-login logic see it. Otherwise the online bit is
		/// set here, and the event is fired directly with the resulting online or offline status.
		/// </summary>
		protected internal virtual void NotifyConnectionRestored(bool bSendToSession)
		{
			Arguments i_args = new Arguments();
			if(i_args == null){ LOG(TraceLevel.CRIT, "NotifyConnectionRestored, Failed to create Arguments object"); return; }
			
			LOG(TraceLevel.CRIT, "NotifyConnectionRestored, Adding system event eSysCTIOSServerOnline");
			i_args.SetValue(Enum_CtiOs.CTIOS_SYSTEMEVENTID,(int)SystemEvent.eSysCTIOSServerOnline);
			i_args.SetValue(Enum_CtiOs.CTIOS_FAILURECODE  ,eSystemEventFailureCode);
			i_args.SetValue(Enum_CtiOs.CTIOS_ERRORMESSAGE,"CTIOS Server Online");

			if(bSendToSession)
			{
				OnCtiOsFailure(i_args);		// Immediately treat it as event failure
			}
			else
			{	// Save the event till the time to fire it
				m_iFailoverBitmask |= SystemStatus.FAILOVER_SYS_CTIOSSERVER_ONLINE_BIT_ON;

				if (IsFailoverSysAllOnline())
				{
					i_args.SetValue(Enum_CtiOs.CTIOS_CONNECTIONSTATUS, eConnectionStatusOnline);
					i_args.SetValue(Enum_CtiOs.CTIOS_ERRORMESSAGE, "Online");
				}
				else
					i_args.SetValue(Enum_CtiOs.CTIOS_ERRORMESSAGE, "Offline");

				FireEvent(EventType.eSessionEvent, EventID.eCTIOSFailureEvent, i_args);
			}
		}
		
		/// <summary>
		/// Builds a server-offline system event and runs it through OnCtiOsFailure, which clears
		/// the server bit, may prepare auto-login and notifies listeners.
		/// </summary>
		protected internal virtual void NotifyConnectionIsLost()
		{
			Arguments i_args = new Arguments();
			if(i_args == null) { LOG(TraceLevel.CRIT, "NotifyConnectionIsLost, Failed to create Arguments object"); return; }
			
			i_args.SetValue(Enum_CtiOs.CTIOS_ERRORMESSAGE,"CTI OS Server Offline");
			i_args.SetValue(Enum_CtiOs.CTIOS_FAILURECODE,eSystemEventFailureCode);

			LOG(TraceLevel.CRIT, "NotifyConnectionIsLost, Adding system event eSysCTIOSServerOffline");
			i_args.SetValue(Enum_CtiOs.CTIOS_SYSTEMEVENTID,(int)SystemEvent.eSysCTIOSServerOffline);
			OnCtiOsFailure(i_args);
		}
		
		/// <summary>
		/// Reads the auto-login flag from the current agent; false when no agent is set.
		/// </summary>
		protected internal virtual bool IsAutoLoginEnabled()
		{
			Arg pAgent;
			if( !GetValue(Enum_CtiOs.CTIOS_AGENT, out pAgent) || pAgent == null ) return false;

			CtiOsObject i_pCtiOsObj;
			if( !((CilRefArg)pAgent).GetValue(out i_pCtiOsObj) || i_pCtiOsObj == null ) return false;

			return ((Agent)i_pCtiOsObj).IsAutoLoginEnabled();
		}
		
		/// <summary>
		/// Updates the bitmask for offline system events and reports whether auto-login must be
		/// prepared. Each outage clears the bit of the failed subsystem together with the bits
		/// listed with it; for example, a CTI server outage clears the CTI server, gateway and
		/// peripheral bits. The bits are cleared whether or not auto-login is enabled, but the
		/// result is true only when it is enabled.
		/// </summary>
		protected internal virtual bool IsAutologinRequired(Arguments rArgs)
		{
			if(rArgs == null){ LOG(TraceLevel.WARN, "IsAutologinRequired, Argument rArgs is null"); return false; }

			int iErrorCode;
			if(!rArgs.GetValueInt(Enum_CtiOs.CTIOS_FAILURECODE, out iErrorCode)){ LOG(TraceLevel.WARN, "IsAutologinRequired, WARNING: No system failure code provided. Event ignored"); return false;}
			if(eSystemEventFailureCode != iErrorCode) return false;

			int iSystemEventID;
			if(!rArgs.GetValueInt(Enum_CtiOs.CTIOS_SYSTEMEVENTID, out iSystemEventID)){ LOG(TraceLevel.WARN, "IsAutologinRequired, WARNING: No SystemEventID provided. Event ignored"); return false;}

			switch((SystemEvent)iSystemEventID)
			{
				// Even when the peripheral is not the agent's and no bit changes, the event still
				// counts as handled and can return true below.
				case SystemEvent.eSysPeripheralOffline:
                    // Only clear the peripheral bit if the event is for the agent's peripheral.
                    if(rArgs.GetValueInt(Enum_CtiOs.CTIOS_SYSTEMEVENTARG1, out int perID))
                    {
                        Agent ag = GetAgent();
                        if ( ag != null && ag.GetValueInt(Enum_CtiOs.CTIOS_PERIPHERALID, out int per ) && perID.Equals(per))
                            m_iFailoverBitmask &= SystemStatus.FAILOVER_SYS_PERIPHERAL_ONLINE_BIT_OFF;//remove ST
                    
                    }
                    break;
                case SystemEvent.eSysPeripheralGatewayOffline:
                    m_iFailoverBitmask &= (SystemStatus.FAILOVER_SYS_PERIPHERAL_GATEWAY_ONLINE_BIT_OFF & SystemStatus.FAILOVER_SYS_PERIPHERAL_ONLINE_BIT_OFF);//remove GK/ST
                    break;
                case SystemEvent.eSysCtiServerDriverOffline:
                    m_iFailoverBitmask &= (SystemStatus.FAILOVER_SYS_CTISERVERDRIVER_ONLINE_BIT_OFF & SystemStatus.FAILOVER_SYS_CTISERVER_ONLINE_BIT_OFF & SystemStatus.FAILOVER_SYS_PERIPHERAL_GATEWAY_ONLINE_BIT_OFF & SystemStatus.FAILOVER_SYS_PERIPHERAL_ONLINE_BIT_OFF);//remove GD/CTI/GK/ST

                    break;

                    case SystemEvent.eSysCTIOSServerOffline:
					m_iFailoverBitmask &= SystemStatus.FAILOVER_SYS_CTIOSSERVER_ONLINE_BIT_OFF;
					break;

				case SystemEvent.eSysCentralControllerOffline:
                    m_iFailoverBitmask &= SystemStatus.FAILOVER_SYS_CENTRALCONTROLLER_ONLINE_BIT_OFF;
					break;

				case SystemEvent.eSysCtiServerOffline:
                    m_iFailoverBitmask &= (SystemStatus.FAILOVER_SYS_CTISERVER_ONLINE_BIT_OFF & SystemStatus.FAILOVER_SYS_PERIPHERAL_GATEWAY_ONLINE_BIT_OFF & SystemStatus.FAILOVER_SYS_PERIPHERAL_ONLINE_BIT_OFF);//remove CTI/GK/ST

                    break;

				default:	return false;
			}
			if(IsAutoLoginEnabled())
				return true;
			
			return false;
		}

		protected internal virtual void PrepareAgentforAutologin()
		{
			Arg pAgent;
			if( !GetValue(Enum_CtiOs.CTIOS_AGENT, out pAgent) || pAgent == null)return;

			CtiOsObject i_pCtiOsObj;
			if( !((CilRefArg)pAgent).GetValue(out i_pCtiOsObj) || i_pCtiOsObj == null ) return;

			((Agent)i_pCtiOsObj).PrepareForAutoLogin();
		}
		
		/// <summary>
		/// Updates the bitmask for online system events and reports whether the agent should now be
		/// logged in. It returns false at once when everything is already online, leaving the bits
		/// unchanged. A peripheral coming online for the agent's own peripheral sets both the
		/// peripheral and gateway bits. The result is true only when auto-login is enabled and the
		/// mask has become all online.
		/// </summary>
		protected internal virtual bool TriggerAutoLogin(Arguments rArgs)
		{
			if(IsFailoverSysAllOnline()) return false;

			if(rArgs == null){ LOG(TraceLevel.WARN, "TriggerAutoLogin, Argument rArgs is null"); return false;}

			int iErrorCode;
			if(!rArgs.GetValueInt(Enum_CtiOs.CTIOS_FAILURECODE, out iErrorCode)){ LOG(TraceLevel.WARN, "TriggerAutoLogin, WARNING: No system failure code provided. Event ignored"); return false; }
			if(eSystemEventFailureCode != iErrorCode) return false;
            
			int iSystemEventID;
			if(!rArgs.GetValueInt(Enum_CtiOs.CTIOS_SYSTEMEVENTID, out iSystemEventID)){ LOG(TraceLevel.WARN, "TriggerAutoLogin, WARNING: No SystemEventID provided. Event ignored"); return false;}

			switch((SystemEvent)iSystemEventID)
			{
				case SystemEvent.eSysCentralControllerOnline:
					m_iFailoverBitmask |= SystemStatus.FAILOVER_SYS_CENTRALCONTROLLER_ONLINE_BIT_ON;
					break;

				// A central controller outage returns false here without changing the mask; its
				// bit is cleared in IsAutologinRequired.
				case SystemEvent.eSysCentralControllerOffline:
					return false;

				case SystemEvent.eSysPeripheralOnline:      
                    if (rArgs.GetValueInt(Enum_CtiOs.CTIOS_SYSTEMEVENTARG1, out int perID))
                    {
                        Agent ag = GetAgent();
                        if (ag != null && ag.GetValueInt(Enum_CtiOs.CTIOS_PERIPHERALID, out int per) && perID.Equals(per))
                        {
                            m_iFailoverBitmask |= SystemStatus.FAILOVER_SYS_PERIPHERAL_ONLINE_BIT_ON;
                            m_iFailoverBitmask |= SystemStatus.FAILOVER_SYS_PERIPHERAL_GATEWAY_ONLINE_BIT_ON;
                        }
                    }
                    break;
                                      

				case SystemEvent.eSysCtiServerOnline:	
					m_iFailoverBitmask |= SystemStatus.FAILOVER_SYS_CTISERVER_ONLINE_BIT_ON;
					break;

				case SystemEvent.eSysCtiServerDriverOnline:	
					m_iFailoverBitmask |= SystemStatus.FAILOVER_SYS_CTISERVERDRIVER_ONLINE_BIT_ON;
					break;

				case SystemEvent.eSysCTIOSServerOnline:		
					m_iFailoverBitmask |= SystemStatus.FAILOVER_SYS_CTIOSSERVER_ONLINE_BIT_ON;
					break;

				default:	return false;
			}


			if(IsAutoLoginEnabled())
			{
				LOG(TraceLevel.HI, "TriggerAutoLogin, AutoLogin is Enabled.");
				return IsFailoverSysAllOnline();
			}
			else
			{
				LOG(TraceLevel.HI, "TriggerAutoLogin, AutoLogin is Disabled.");
				return false;
			}
		}
		
		/// <summary>
		/// Exact comparison: any missing bit, or any extra bit beyond FAILOVER_SYS_ALL_ONLINE,
		/// counts as not all online.
		/// </summary>
		protected internal virtual bool IsFailoverSysAllOnline()
		{
			LOG(TraceLevel.METHOD_AVG, "IsFailoverSysAllOnline, m_iFailoverBitmask = 0x" + Convert.ToString((long)m_iFailoverBitmask, 16));
			return (m_iFailoverBitmask == SystemStatus.FAILOVER_SYS_ALL_ONLINE);
		}
		
		/// <summary>
		/// Marks the current agent with CTIOS_AUTOLOGIN and calls its Login with empty arguments;
		/// does nothing when no agent is set.
		/// </summary>
		protected internal virtual void AgentAutoLogin()
		{
			Arg pAgent;
			if(!GetValue(Enum_CtiOs.CTIOS_AGENT, out pAgent) || pAgent == null) return;

			CtiOsObject i_pCtiOsObj;
			if(!((CilRefArg)pAgent).GetValue(out i_pCtiOsObj) || i_pCtiOsObj == null) return;

			Arguments rData = new Arguments();
			if(rData == null){ LOG(TraceLevel.CRIT, "AgentAutoLogin, Failed to create Arguments object"); return; }

			i_pCtiOsObj.SetValue(Enum_CtiOs.CTIOS_AUTOLOGIN, true);
			((Agent)i_pCtiOsObj).Login(rData);	// Permission from Session to do autologin
		}
		
		/// <summary>
		/// Supervisor recovery after failover. It requests the team list and restarts monitoring of
		/// all teams when the agent's failover options ask for it. It then ends each monitored call
		/// with a synthetic call-end event marked as monitored, and restarts monitoring of the
		/// previously monitored agent. Agents that are not supervisors are left alone.
		/// </summary>
		protected internal virtual void TriggerTeamDownLoad()
		{
			Arg pAgent;
			if( !GetValue(Enum_CtiOs.CTIOS_AGENT, out pAgent) || pAgent == null) return ;

			CtiOsObject i_pCtiOsObj;
			if(!((CilRefArg)pAgent).GetValue(out i_pCtiOsObj) || i_pCtiOsObj == null) return;

			if(IsSupervisor())
			{
				// Get all Agent Teams at  Failover
				if(((Agent)i_pCtiOsObj).GetRequestTeamsOnFailover())
					((Agent)i_pCtiOsObj).RequestAgentTeamList(new Arguments());

				// Start Monitor All Agent Teams on failover
				if(((Agent)i_pCtiOsObj).GetMonitorTeamsOnFailover())
					((Agent)i_pCtiOsObj).StartMonitoringAllAgentTeams(new Arguments());

				// Send a call end event for all monitored calls
				Arg i_pCalls;

				string key;

				if(GetValue(Enum_CtiOs.CTIOS_CALLS, out i_pCalls) && i_pCalls != null)
					for(int i=1; i <= ((Arguments)i_pCalls).NumElements() ; i++ )
					{
						if( ! ((Arguments)i_pCalls).GetElementKey(i, out key))
							continue;
            
						CtiOsObject i_pCallCtiOsObject;
						if( !GetObjectFromObjectID(key, out i_pCallCtiOsObject) || i_pCallCtiOsObject == null)
							continue;
            
						Call i_pCallObject = (Call)i_pCallCtiOsObject;

						if(i_pCallObject.IsValid(Enum_CtiOs.CTIOS_MONITORED))
						{
							Arguments rArgs = new Arguments();
							if(rArgs == null){ LOG(TraceLevel.CRIT, "TriggerTeamDownLoad, Failed to create Arguments object"); return; }

							rArgs.SetValue(Enum_CtiOs.CTIOS_MONITORED, true);
							rArgs.SetValue(Enum_CtiOs.CTIOS_OBJECTID, key);    

							EventPublisher.EventPublisherEventArgs eventArgs = new EventPublisher.EventPublisherEventArgs(eCallEndEventID, rArgs);
							OnEvent(this, eventArgs);
						}
					} // for

			

				// Restart monitoring of the monitored agent, if any

				Agent i_pMonitoredAgentAgentObj = ((Agent)i_pCtiOsObj).GetMonitoredAgent();

				if(i_pMonitoredAgentAgentObj != null)
				{
					string szMonitoredAgentObjID;
					if(i_pMonitoredAgentAgentObj.GetValueString(Enum_CtiOs.CTIOS_OBJECTID, out szMonitoredAgentObjID))
 					{
						if(szMonitoredAgentObjID != null)
						{
							Arguments i_pArgs = new Arguments();
							if(i_pArgs != null)
							{
								i_pArgs.SetValue(Enum_CtiOs.CTIOS_AGENTOBJECTID, szMonitoredAgentObjID);
								((Agent)i_pCtiOsObj).StartMonitoringAgent(i_pArgs);
							}
						}
					}		
				}
			}
		}
		
		/// <summary>
		/// Sets CTIOS_AUTOLOGIN on the current agent; OnConnectionFailure uses this for supervisors
		/// on the first failure.
		/// </summary>
		protected internal virtual void MarkAsWaitingForRecovery()
		{
			Arg pAgent;
			if(!GetValue(Enum_CtiOs.CTIOS_AGENT, out pAgent) || pAgent == null) return;

			CtiOsObject i_pCtiOsObj;
			if(!((CilRefArg)pAgent).GetValue(out i_pCtiOsObj) || i_pCtiOsObj == null) return;

			((Agent)i_pCtiOsObj).SetValue(Enum_CtiOs.CTIOS_AUTOLOGIN, true);
		}
		
		/// <summary>
		/// True only with auto-login enabled and a system event for a peripheral gateway,
		/// peripheral or CTI server outage; OnCtiOsFailure then marks the object manager as
		/// awaiting recovery. The system event id is read as a short here, while the other methods
		/// read it as an int.
		/// </summary>
		protected internal virtual bool ShouldNotDisconnectOnLogout(Arguments rArgs)
		{
			if(IsAutoLoginEnabled())
			{
				int iFailureCode;
				if(!rArgs.GetValueInt(Enum_CtiOs.CTIOS_FAILURECODE, out iFailureCode))
					return false;

				if(eSystemEventFailureCode == iFailureCode)
				{
					short nSystemEventID;
					if(!rArgs.GetValueShort(Enum_CtiOs.CTIOS_SYSTEMEVENTID, out nSystemEventID))
						return false;

					switch((SystemEvent)nSystemEventID)
					{
						case SystemEvent.eSysPeripheralGatewayOffline:
						case SystemEvent.eSysPeripheralOffline:
						case SystemEvent.eSysCtiServerOffline:
							return true;
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Reads the subsystem bitmask; SetSystemStatus replaces it directly, which changes the
		/// all-online check used for auto-login.
		/// </summary>
		public virtual SystemStatus GetSystemStatus()
		{ return m_iFailoverBitmask; }

		public virtual void SetSystemStatus(SystemStatus iBitMask)
		{ m_iFailoverBitmask = iBitMask; }
			
		/// <summary>
		/// Controls the filter in OnEvent; connection-closed events pass even when events are
		/// disabled.
		/// </summary>
		public virtual void SetEventsEnabledFlag(bool bFlag)
		{ m_bEventsEnabled = bFlag; }

		/// <summary>
		/// Walks the Login property, then its CTIOS_PROFILES array, then the array named
		/// sProfileName; any missing level or any exception returns null.
		/// </summary>
		public virtual Arguments GetProfile(string sProfileName)
		{
			try
			{
				Arguments ourLogin, i_pProfile;
				if(GetValueArray("Login", out ourLogin)
					&& ourLogin.GetValueArray(Enum_CtiOs.CTIOS_PROFILES, out i_pProfile)
					&& i_pProfile.GetValueArray(sProfileName, out Arguments ourProfile))
					return ourProfile;

				return null;
			}
			catch(Exception ex)
			{LOG(TraceLevel.CRIT, "Exception in Session::GetProfile" + Utility_Methods.GetExceptionDetails( ex) ); return null;}
		}

		/// <summary>
		/// Identifies this client to the server. The name comes from CTIOS_CLIENTNAME or, on first
		/// use, from the machine name, process id and current thread name joined together; for
		/// example, host DESK01, pid 4120 and an unnamed thread give DESK014120. The name is then
		/// stored, so later calls reuse it. The signature is sent empty, and MakeRequest lets this
		/// request through even while events are blocked.
		/// </summary>
		public CilError SendIdentifyClientRequest()
		{
			Arguments rData = new Arguments();
			if(rData == null)
			{	ReportError( CilError.E_CTIOS_ARGUMENT_ALLOCATION_FAILED);
				LOG(TraceLevel.CRIT, "CCtiOsSession::SendIdentifyClientRequest(...), Memory allocation for Arguments Failed");
				return CilError.E_CTIOS_OBJ_ALLOCATION_FAILED;
			}
			string i_ClientName;
			if (!GetValueString(Enum_CtiOs.CTIOS_CLIENTNAME, out i_ClientName))
			{
				try
				{
					System.Diagnostics.Process i_pCurrProcess = System.Diagnostics.Process.GetCurrentProcess();
					System.Text.StringBuilder sb = new System.Text.StringBuilder( );
					sb.Append(i_pCurrProcess.MachineName)
						.Append(i_pCurrProcess.Id)
						.Append(System.Threading.Thread.CurrentThread.Name);
					i_ClientName = sb.ToString();
				}
				catch(Exception ex)
				{ 
					LOG(TraceLevel.WARN, Utility_Methods.GetExceptionDetails( ex) );
					return CilError.CIL_FAIL;
				}

				SetValue(Enum_CtiOs.CTIOS_CLIENTNAME, i_ClientName);
			}

			rData.SetValue(Enum_CtiOs.CTIOS_CLIENTNAME, i_ClientName);
			rData.SetValue(Enum_CtiOs.CTIOS_CLIENTSIGNATURE, "");

			return MakeRequest(eIdentifyClientRequest, rData);
		}
	}

	#endregion

}
