/*
 * Drives CtiOsSession against a StandIn server or a raw socket, checking that connect, heartbeat,
 * connection failure, rejection, disconnect and reconnect each arrive as events on a Listener.
 * Most tests make a request that returns at once, then block in Listener.WaitFor until the
 * expected EventID arrives. Because WaitFor discards other events ahead of the match, a wait only
 * needs its event to arrive, not to arrive first. Agent tests build on StandIn.AgentSession, which
 * sets the agent and waits for eSetAgentModeEvent before any agent request. The remaining tests
 * check the synchronous return codes for duplicate listeners and missing arguments.
 */
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Calranex.CtiOs.Cil;
using Calranex.CtiOs.Util.Keywords;
using Xunit;

public class SessionTests
{
	[Fact]
	public void ConnectedSessionGetsHeartbeats()
	{
		using StandIn standIn = new StandIn();
		Listener listener = new Listener { Session = new CtiOsSession() };
		// Subscribes on the session list only, so the connection and heartbeat events awaited
		// below must reach session-list subscribers.
		listener.Session.AddEventListener(listener, SubscriberList.eSessionList);
		Arguments args = StandIn.ConnectArgs(standIn.Server.Port);
		// A CTIOS_HEARTBEAT value of 1 is added to the plain connect arguments, and the heartbeat
		// event then gets 5000 ms to arrive after the connection.
		args.SetValue(Enum_CtiOs.CTIOS_HEARTBEAT, 1);
		Assert.Equal(CilError.CIL_OK, listener.Session.Connect(args));
		listener.WaitFor(EventID.eOnConnection);
		listener.WaitFor(EventID.eOnHeartbeat, 5000);
	}

	[Fact]
	public void ConnectWithNoListenerFailsAndTriesAgain()
	{
		Listener listener = new Listener { Session = new CtiOsSession() };
		listener.Session.AddEventListener(listener, SubscriberList.eAllInOneList);
		// FreePort stops its probe before returning, so nothing accepts on this port. Connect
		// still returns CIL_OK because the failure is reported later as an event.
		Assert.Equal(CilError.CIL_OK, listener.Session.Connect(StandIn.ConnectArgs(StandIn.FreePort())));
		// The failure event carries its reason in CTIOS_REJECTIONCODE, which must be present and
		// equal to CilConnection.eConnectFail.
		Assert.True(listener.WaitFor(EventID.eOnConnectionFailure).GetValueInt(Enum_CtiOs.CTIOS_REJECTIONCODE, out int reason));
		Assert.Equal(CilConnection.eConnectFail, reason);
		// A second failure event shows that the session tries to connect again after the first
		// failure.
		listener.WaitFor(EventID.eOnConnectionFailure);
		// A connection that never opened sends nothing, and says so.
		Assert.Equal(-1, new CilConnection("127.0.0.1", 1, 0, 0, false, null).SendData(new byte[1], 1));
	}

	[Fact]
	public void RefusedOpenLinkIsReportedAsRejected()
	{
		// A bare TcpListener on a system-chosen port plays the server, so the test controls every
		// byte of the reply.
		TcpListener server = new TcpListener(IPAddress.Loopback, 0);
		server.Start();
		Listener listener = new Listener { Session = new CtiOsSession() };
		listener.Session.AddEventListener(listener, SubscriberList.eAllInOneList);
		listener.Session.Connect(StandIn.ConnectArgs(((IPEndPoint)server.LocalEndpoint).Port));
		using (TcpClient client = server.AcceptTcpClient())
		{
			// Blocks until the session's first 13 bytes arrive, so the reply below answers a
			// request that was already sent.
			client.GetStream().ReadExactly(new byte[13]);
			// The open-link response without the ACK bit.
			client.GetStream().Write(new byte[] { 0, 13, 0, 1, 1, 1, 2, 0, 11, 0, 1, 2, 1 });
			listener.WaitFor(EventID.eOnConnectionRejected);
		}
		// The raw listener is not in a using block, so it is stopped by hand.
		server.Stop();
	}

	[Fact]
	public void DisconnectClosesAndALaterConnectWorks()
	{
		using StandIn standIn = new StandIn();
		Listener listener = standIn.AgentSession("AG1", "9501", true);
		// Disconnect returns before the link is down. Only eOnConnectionClosed confirms the close,
		// and the same session is reconnected only after that event.
		Assert.Equal(CilError.CIL_OK, listener.Session.Disconnect(new Arguments()));
		listener.WaitFor(EventID.eOnConnectionClosed);
		Assert.Equal(CilError.CIL_OK, listener.Session.Connect(StandIn.ConnectArgs(standIn.Server.Port)));
		listener.WaitFor(EventID.eOnConnection);
		// The same agent is taken again.
		Assert.Equal(CilError.CIL_OK, listener.Session.SetAgent(listener.Agent));
		listener.WaitFor(EventID.eSetAgentModeEvent);
		Assert.Equal(CilError.CIL_OK, listener.Agent.Login(new Arguments()));
		// Looking up the agent's unique object id on the reconnected session must give back the
		// same Agent instance, not a copy.
		Assert.True(listener.Agent.GetValueString(Enum_CtiOs.CTIOS_UNIQUEOBJECTID, out string uid));
		Assert.True(listener.Session.GetObjectFromObjectID(uid, out CtiOsObject agent));
		Assert.Same(listener.Agent, agent);
	}

	[Fact]
	public void ListenersAreAddedOnceAndRemovedPerList()
	{
		CtiOsSession session = new CtiOsSession();
		Listener listener = new Listener();
		// Steps through each SubscriberList value from eAllInOneList to eSilentMonitorList. A
		// second add on the same list is refused, and removing the listener before the next step
		// shows that each list keeps its own subscription.
		for (SubscriberList list = SubscriberList.eAllInOneList; list <= SubscriberList.eSilentMonitorList; list++)
		{
			Assert.Equal(CilError.CIL_OK, session.AddEventListener(listener, list));
			Assert.Equal(CilError.E_CTIOS_LISTENER_ALREADY_SUBSCRIBED, session.AddEventListener(listener, list));
			Assert.Equal(CilError.CIL_OK, session.RemoveEventListener(listener, list));
		}
	}

	[Fact]
	public void SetAgentPutsTheSessionInAgentMode()
	{
		using StandIn standIn = new StandIn();
		// With login false the agent is only set, yet the session already reports agent mode.
		Listener ag = standIn.AgentSession("AG1", "9501", false);
		Assert.True(ag.Session.IsAgent());
		Assert.Same(ag.Agent, ag.Session.GetCurrentAgent());
		// The "Agents" value is itself an Arguments holding one entry per agent known to the
		// session, here exactly one.
		Assert.True(ag.Session.GetValue("Agents", out Arg agents));
		Assert.Equal(1, ((Arguments)agents).NumElements());
	}

	[Fact]
	public void AgentLogsInChangesStateAndLogsOut()
	{
		using StandIn standIn = new StandIn();
		Listener ag = standIn.AgentSession("AG1", "9501", true);
		Assert.Equal(AgentState.eNotReady, ag.Agent.GetAgentState());
		Assert.Equal((int)AgentState.eNotReady, standIn.Server.GetAgentState("AG1"));

		Arguments available = new Arguments();
		available.SetValue(Enum_CtiOs.CTIOS_AGENTSTATE, (int)AgentState.eAvailable);
		Assert.Equal(CilError.CIL_OK, ag.Agent.SetAgentState(available));
		// SetAgentState returns before the change is applied. GetAgentState shows eAvailable only
		// after eAgentStateEvent has been received.
		ag.WaitFor(EventID.eAgentStateEvent);
		Assert.Equal(AgentState.eAvailable, ag.Agent.GetAgentState());

		Assert.Equal(CilError.CIL_OK, ag.Agent.QueryAgentState(new Arguments()));
		Assert.True(ag.WaitFor(EventID.eQueryAgentStateConf).GetValueInt(Enum_CtiOs.CTIOS_AGENTSTATE, out int state));
		Assert.Equal((int)AgentState.eAvailable, state);

		Assert.Equal(CilError.CIL_OK, ag.Agent.Logout(new Arguments()));
		ag.WaitFor(EventID.eAgentStateEvent);
		Assert.Equal(AgentState.eLogout, ag.Agent.GetAgentState());

		// A login with a remote device puts the device after the instrument.
		Arguments ras = new Arguments();
		ras.SetValue(Enum_CtiOs.CTIOS_RASDEVICEID, "R7");
		ras.SetValue(Enum_CtiOs.CTIOS_CALLMODE, 1);
		Assert.Equal(CilError.CIL_OK, ag.Agent.Login(ras));
		// Login writes the combined instrument back into the arguments it was given, so the
		// caller's ras object can be read afterwards.
		Assert.True(ras.GetValueString(Enum_CtiOs.CTIOS_AGENTINSTRUMENT, out string instrument));
		Assert.Equal("9501;R7", instrument);
	}

	[Fact]
	public void MissingConnectAndLoginArgumentsAreRefused()
	{
		CtiOsSession session = new CtiOsSession();
		// With no host or port given, Connect fails synchronously, before any server is involved.
		Assert.Equal(CilError.E_CTIOS_MISSING_ARGUMENT, session.Connect(new Arguments()));

		using StandIn standIn = new StandIn();
		Listener listener = standIn.Connect();
		Agent agent = new Agent();
		agent.SetValue(Enum_CtiOs.CTIOS_PERIPHERALID, 5001);
		// SetAgent accepts an agent that has only a peripheral id, but that agent's Login is
		// refused with E_CTIOS_INVALID_SESSION.
		Assert.Equal(CilError.CIL_OK, listener.Session.SetAgent(agent));
		Assert.Equal(CilError.E_CTIOS_INVALID_SESSION, agent.Login(new Arguments()));
	}
}
