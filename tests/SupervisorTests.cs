/*
 * Exercises agent and skill-group statistics, monitor mode, supervisor monitoring and barge-in,
 * supervisor assist, bad-line reports, chat, desktop settings, server logging and argument checks,
 * each test against a fresh StandIn. Args builds Arguments from alternating keys and values so
 * that requests fit on one line. Int, Text and State read values back and assert that they are
 * present. Most tests make a request, assert that it returns CIL_OK, then wait on the Listener for
 * the event that confirms it. SetState combines both steps for agent state changes.
 */
using System.Threading;
using Calranex.CtiOs.Cil;
using Calranex.CtiOs.Util;
using Calranex.CtiOs.Util.Keywords;
using Xunit;

public class SupervisorTests
{
	/// <summary>Arguments from key/value pairs; keys are keywords or names, values ints or text.</summary>
	static Arguments Args(params object[] pairs)
	{
		Arguments args = new Arguments();
		// The pairs must alternate key and value and be of even length, or pairs[i + 1] runs past
		// the end. For example, Args(CTIOS_AGENTID, "AG2", "Message", "hello") gives two entries,
		// the first keyed by the keyword's mapped name and the second by the literal "Message".
		for (int i = 0; i < pairs.Length; i += 2)
		{
			string key = pairs[i] is Enum_CtiOs e ? CtiOs_KeyStringMap.GetKeyName(e) : (string)pairs[i];
			if (pairs[i + 1] is int n) args.SetValue(key, n); else args.SetValue(key, (string)pairs[i + 1]);
		}
		return args;
	}

	static int Int(Arguments args, string key) { Assert.True(args.GetValueInt(key, out int value)); return value; }
	static string Text(Arguments args, Enum_CtiOs key) { Assert.True(args.GetValueString(key, out string value)); return value; }
	static int State(Arguments args) { return Int(args, "AgentState"); }

	static void SetState(Listener ag, AgentState state)
	{
		Assert.Equal(CilError.CIL_OK, ag.Agent.SetAgentState(Args(Enum_CtiOs.CTIOS_AGENTSTATE, (int)state)));
		// The agent's own state event must carry the state that was just requested.
		Assert.Equal((int)state, State(ag.WaitFor(EventID.eAgentStateEvent)));
	}

	[Fact]
	public void AgentAndSkillGroupStatisticsFollowTheAgent()
	{
		using StandIn standIn = new StandIn();
		Listener ag = standIn.AgentSession("AG1", "9501", true);
		Assert.Equal(CilError.CIL_OK, ag.Agent.EnableAgentStatistics(new Arguments()));
		// Enabling statistics sends an immediate statistics event carrying the agent's current
		// state, NotReady right after login.
		Assert.Equal((int)AgentState.eNotReady, State(ag.WaitFor(EventID.eOnNewAgentStatisticsEvent)));
		Assert.Equal(CilError.CIL_OK, ag.Agent.EnableSkillGroupStatistics(new Arguments()));
		// AgentsReady is 0 while the only agent is NotReady, and it becomes 1 at the second
		// statistics event after the agent turns Available.
		Assert.Equal(0, Int(ag.WaitFor(EventID.eOnNewSkillGroupStatisticsEvent), "AgentsReady"));
		Assert.Equal(1, ag.Session.GetAllSkillGroups().NumElements());
		SetState(ag, AgentState.eAvailable);
		Assert.Equal((int)AgentState.eAvailable, State(ag.WaitFor(EventID.eOnNewAgentStatisticsEvent)));
		Assert.Equal(1, Int(ag.WaitFor(EventID.eOnNewSkillGroupStatisticsEvent), "AgentsReady"));

		// The object id string is looked up exactly as written. Disabling and re-enabling through
		// the SkillGroup object itself triggers a fresh statistics event, which counts the one
		// logged-on agent.
		Assert.True(ag.Session.GetObjectFromObjectID("skillgroup.5001.1", out CtiOsObject group));
		SkillGroup skillGroup = (SkillGroup)group;
		Assert.Equal(CilError.CIL_OK, skillGroup.DisableSkillGroupStatistics(new Arguments()));
		Assert.Equal(CilError.CIL_OK, skillGroup.EnableSkillGroupStatistics(new Arguments()));
		Assert.Equal(1, Int(ag.WaitFor(EventID.eOnNewSkillGroupStatisticsEvent), "AgentsLoggedOn"));
		Assert.Equal(CilError.CIL_OK, ag.Agent.DisableSkillGroupStatistics(new Arguments()));
		Assert.Equal(CilError.CIL_OK, ag.Agent.DisableAgentStatistics(new Arguments()));
	}

	[Fact]
	public void MonitorModeSessionGetsFilteredEventsAndSkillGroupStatistics()
	{
		using StandIn standIn = new StandIn();
		Listener monitor = standIn.Connect();
		// The filter turns the session into a monitor. Waiting for eOnMonitorModeEstablished
		// before any agent logs in ensures that their events are captured.
		Assert.Equal(CilError.CIL_OK, monitor.Session.SetMessageFilter(Args(Enum_CtiOs.CTIOS_FILTER, "AgentID=AG1")));
		monitor.WaitFor(EventID.eOnMonitorModeEstablished);
		// AG2 logs in first. Its state event would share the id being waited for and be taken
		// first, so getting AG1 shows that the filter held AG2 back.
		standIn.AgentSession("AG2", "9502", true);
		standIn.AgentSession("AG1", "9501", true);
		Assert.Equal("AG1", Text(monitor.WaitFor(EventID.eAgentStateEvent), Enum_CtiOs.CTIOS_AGENTID));

		Arguments group = Args(Enum_CtiOs.CTIOS_PERIPHERALID, 5001, Enum_CtiOs.CTIOS_SKILLGROUPNUMBER, 1);
		Assert.Equal(CilError.CIL_OK, monitor.Session.EnableSkillGroupStatistics(group));
		// AgentsLoggedOn counts both agents even though the event filter names only AG1.
		Assert.Equal(2, Int(monitor.WaitFor(EventID.eOnNewSkillGroupStatisticsEvent), "AgentsLoggedOn"));
		Assert.Equal(1, monitor.Session.GetAllSkillGroups().NumElements());
		Assert.Equal(CilError.CIL_OK, monitor.Session.DisableSkillGroupStatistics(group));
	}

	[Fact]
	public void SupervisorMonitorsAnAgentAndBargesIntoItsCall()
	{
		using StandIn standIn = new StandIn();
		Listener ag = standIn.AgentSession("AG1", "9501", true);
		Listener sv = standIn.AgentSession("SV1", "9600", true);
		Assert.Equal(CilError.CIL_OK, sv.Agent.RequestAgentTeamList(new Arguments()));
		// The team list supplies the member's agent reference, which is then passed back to start
		// monitoring that agent.
		string member = Text(sv.WaitFor(EventID.eNewAgentTeamMember), Enum_CtiOs.CTIOS_AGENTREFERENCE);
		Assert.Equal(CilError.CIL_OK, sv.Agent.StartMonitoringAgent(Args(Enum_CtiOs.CTIOS_AGENTREFERENCE, member)));
		Assert.Equal("AG1", Text(sv.WaitFor(EventID.eMonitoredAgentStateChange), Enum_CtiOs.CTIOS_AGENTID));

		Assert.True(standIn.Server.OfferCall("9501"));
		// The monitored call's unique object id serves as the CTIOS_CALLREFERENCE in the two
		// requests that follow.
		string call = Text(sv.WaitFor(EventID.eMonitoredCallDeliveredEvent), Enum_CtiOs.CTIOS_UNIQUEOBJECTID);
		Assert.Equal(CilError.CIL_OK, sv.Agent.StartMonitoringCall(Args(Enum_CtiOs.CTIOS_CALLREFERENCE, call)));
		Assert.Equal(CilError.CIL_OK, sv.Agent.SuperviseCall(Args(Enum_CtiOs.CTIOS_CALLREFERENCE, call,
			Enum_CtiOs.CTIOS_ACTIONCODE, (int)SupervisoryAction.eSupervisorBargeIn)));
		// A barge-in conferences the call, so both the supervisor and the monitored agent receive
		// eCallConferencedEvent.
		sv.WaitFor(EventID.eCallConferencedEvent);
		ag.WaitFor(EventID.eCallConferencedEvent);
		Assert.Equal(CilError.CIL_OK, sv.Agent.StopMonitoringAgent(new Arguments()));
		sv.WaitFor(EventID.eStopMonitoringAgentEvent);
	}

	[Fact]
	public void SupervisorMonitorsItsTeamUntilStopped()
	{
		using StandIn standIn = new StandIn();
		Listener ag = standIn.AgentSession("AG1", "9501", true);
		Listener sv = standIn.AgentSession("SV1", "9600", true);
		Assert.Equal(CilError.CIL_OK, sv.Agent.StartMonitoringAgentTeam(new Arguments()));
		Assert.Equal((int)AgentState.eNotReady, State(sv.WaitFor(EventID.eMonitoredAgentStateChange)));
		Assert.Equal(CilError.CIL_OK, sv.Agent.StopMonitoringAgentTeam(new Arguments()));
		// Requests leave through a queue: a confirmed request after the stop shows it arrived.
		Assert.Equal(CilError.CIL_OK, sv.Session.LogToServer(Args(Enum_CtiOs.CTIOS_TRACEMASK, 1, Enum_CtiOs.CTIOS_TRACEMESSAGE, "sync")));
		sv.WaitFor(EventID.eLogToServerConf);
		// Both changes happen while team monitoring is stopped, so neither should reach the
		// supervisor's queue.
		SetState(ag, AgentState.eAvailable);
		SetState(ag, AgentState.eNotReady);
		// Had the stop failed, the Available change would come first.
		Assert.Equal(CilError.CIL_OK, sv.Agent.StartMonitoringAllAgentTeams(new Arguments()));
		Assert.Equal((int)AgentState.eNotReady, State(sv.WaitFor(EventID.eMonitoredAgentStateChange)));
		Assert.Equal(CilError.CIL_OK, sv.Agent.StopMonitoringAllAgentTeams(new Arguments()));
	}

	[Fact]
	public void SupervisorAssistAndBadLineAreConfirmed()
	{
		using StandIn standIn = new StandIn();
		Listener ag = standIn.AgentSession("AG1", "9501", true);
		Assert.Equal(CilError.CIL_OK, ag.Agent.RequestSupervisorAssist(new Arguments()));
		// Supervisor assist is confirmed without any call. A bad-line report only succeeds once a
		// call has been delivered; without one it returns E_CTIOS_INVALID_PROPERTY, as
		// HarmlessMistakesAreRefused shows.
		ag.WaitFor(EventID.eSupervisorAssistConf);
		Assert.True(standIn.Server.OfferCall("9501"));
		ag.WaitFor(EventID.eCallDeliveredEvent);
		Assert.Equal(CilError.CIL_OK, ag.Agent.ReportBadCallLine(new Arguments()));
		ag.WaitFor(EventID.eBadCallConf);
	}

	[Fact]
	public void ChatMessageReachesTheAddressedAgent()
	{
		using StandIn standIn = new StandIn();
		Listener ag1 = standIn.AgentSession("AG1", "9501", true);
		Listener ag2 = standIn.AgentSession("AG2", "9502", true);
		// The chat is addressed by CTIOS_AGENTID, while the text travels under the literal key
		// "Message".
		Assert.Equal(CilError.CIL_OK, ag1.Agent.SendChatMessage(Args(Enum_CtiOs.CTIOS_AGENTID, "AG2", "Message", "hello")));
		Arguments chat = ag2.WaitFor(EventID.eChatMessageEvent);
		// On arrival, CTIOS_AGENTID names the sender rather than the addressee.
		Assert.Equal("AG1", Text(chat, Enum_CtiOs.CTIOS_AGENTID));
		Assert.True(chat.GetValueString("Message", out string text) && text == "hello");
	}

	[Fact]
	public void DesktopSettingsGiveTheProfiles()
	{
		using StandIn standIn = new StandIn();
		Listener session = standIn.Connect();
		Assert.Equal(CilError.CIL_OK, session.Session.RequestDesktopSettings(Args(Enum_CtiOs.CTIOS_DESKTOPTYPE, 0)));
		session.WaitFor(EventID.eGlobalSettingsDownloadConf);
		// Profiles can be read only after the settings download is confirmed. An unknown profile
		// name returns null rather than an empty Arguments.
		Assert.Equal(1, Int(session.Session.GetProfile("NoStatistics"), "DisableAgentStatistics"));
		Assert.Null(session.Session.GetProfile("NoSuchProfile"));
	}

	[Fact]
	public void LogToServerIsConfirmedAndAMissingMessageIsTheLastError()
	{
		using StandIn standIn = new StandIn();
		Listener session = standIn.Connect();
		Assert.Equal(CilError.CIL_OK, session.Session.LogToServer(Args(Enum_CtiOs.CTIOS_TRACEMASK, 1, Enum_CtiOs.CTIOS_TRACEMESSAGE, "hello")));
		session.WaitFor(EventID.eLogToServerConf);
		// From a thread of its own, which has no name; an error of this thread's meanwhile leaves it.
		int last = 0;
		using ManualResetEventSlim reported = new ManualResetEventSlim(), other = new ManualResetEventSlim();
		// The worker makes its own error, signals, and reads GetLastError only after the main
		// thread has made a different error. Getting MISSING_ARGUMENT therefore shows that the
		// last error is kept per calling thread.
		Thread caller = new Thread(() => { session.Session.LogToServer(Args(Enum_CtiOs.CTIOS_TRACEMASK, 1)); reported.Set(); other.Wait(); session.Session.GetLastError(out last); });
		caller.Start();
		reported.Wait();
		// Null arguments are refused synchronously with INVALID_ARGUMENT, which is a different
		// code from the worker's missing-message error.
		Assert.Equal(CilError.E_CTIOS_INVALID_ARGUMENT, session.Session.LogToServer(null));
		other.Set();
		caller.Join();
		Assert.Equal((int)CilError.E_CTIOS_MISSING_ARGUMENT, last);
	}

	[Fact]
	public void HarmlessMistakesAreRefused()
	{
		using StandIn standIn = new StandIn();
		Listener ag = standIn.AgentSession("AG1", "9501", true);
		Listener session = standIn.Connect();
		// A session in agent mode cannot enable skill-group statistics directly; the monitor-mode
		// session in MonitorModeSessionGetsFilteredEventsAndSkillGroupStatistics can.
		Assert.Equal(CilError.E_CTIOS_MODE_CONFLICT, ag.Session.EnableSkillGroupStatistics(
			Args(Enum_CtiOs.CTIOS_PERIPHERALID, 5001, Enum_CtiOs.CTIOS_SKILLGROUPNUMBER, 1)));
		Assert.Equal(CilError.E_CTIOS_MISSING_ARGUMENT, session.Session.SetMessageFilter(new Arguments()));
		Assert.Equal(CilError.E_CTIOS_MISSING_ARGUMENT, ag.Agent.StartMonitoringAgent(new Arguments()));
		Assert.Equal(CilError.E_CTIOS_INVALID_PROPERTY, ag.Agent.ReportBadCallLine(new Arguments()));
		// A new Agent attached to no session is refused before anything is sent.
		Assert.Equal(CilError.E_CTIOS_INVALID_SESSION, new Agent().SendChatMessage(new Arguments()));
		// Desktop type 0 is accepted in DesktopSettingsGiveTheProfiles, while 7 is refused here.
		Assert.Equal(CilError.E_CTIOS_INVALID_DESKTOP_TYPE, session.Session.RequestDesktopSettings(Args(Enum_CtiOs.CTIOS_DESKTOPTYPE, 7)));
	}
}
