/*
 * Starts a StandInServer on a port chosen by the system and gives the tests connect arguments and
 * connected Listener objects. Connect subscribes a Listener on the all-in-one list and waits for
 * eOnConnection. AgentSession builds on Connect by setting an Agent and, when asked, logging it
 * in, waiting after each step for its event so the next request finds the agent in place. Listener
 * queues every event in a BlockingCollection, and WaitFor takes from that queue until the wanted
 * id appears, discarding everything before it.
 */
using System;
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using Calranex.CtiOs.Cil;
using Calranex.CtiOs.Util.Keywords;
using CtiOsServer;
using Xunit;

/// <summary>The stand-in server on a free loopback port, and sessions connected to it.</summary>
public sealed class StandIn : IDisposable
{
	/// <summary>
	/// Built with port 0; ConnectArgs and the tests read the actual port back through Server.Port.
	/// </summary>
	public readonly StandInServer Server = new StandInServer(0);

	public StandIn() { Server.Start(); }

	public void Dispose() { Server.Stop(); }

	public static Arguments ConnectArgs(int port)
	{
		Arguments args = new Arguments();
		args.SetValue(Enum_CtiOs.CTIOS_CTIOSHOST_A, "127.0.0.1");
		args.SetValue(Enum_CtiOs.CTIOS_CTIOSPORT_A, port);
		args.SetValue(Enum_CtiOs.CTIOS_CTIOSPORT_B, port);
		return args;
	}

	public static int FreePort()
	{
		TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
		probe.Start();
		int port = ((IPEndPoint)probe.LocalEndpoint).Port;
		// The probe is stopped before the port is returned, so nothing listens there when a test
		// connects to it.
		probe.Stop();
		return port;
	}

	public Listener Connect()
	{
		Listener listener = new Listener { Session = new CtiOsSession() };
		listener.Session.AddEventListener(listener, SubscriberList.eAllInOneList);
		Assert.Equal(CilError.CIL_OK, listener.Session.Connect(ConnectArgs(Server.Port)));
		listener.WaitFor(EventID.eOnConnection);
		return listener;
	}

	/// <summary>A connected session with its agent set and, if asked, logged in.</summary>
	public Listener AgentSession(string agentId, string instrument, bool login)
	{
		Listener listener = Connect();
		listener.Agent = new Agent();
		listener.Agent.SetValue(Enum_CtiOs.CTIOS_AGENTID, agentId);
		listener.Agent.SetValue(Enum_CtiOs.CTIOS_AGENTINSTRUMENT, instrument);
		listener.Agent.SetValue(Enum_CtiOs.CTIOS_PERIPHERALID, 5001);
		Assert.Equal(CilError.CIL_OK, listener.Session.SetAgent(listener.Agent));
		listener.WaitFor(EventID.eSetAgentModeEvent);
		if (login)
		{
			Assert.Equal(CilError.CIL_OK, listener.Agent.Login(new Arguments()));
			listener.WaitFor(EventID.eAgentStateEvent);
		}
		return listener;
	}
}

/// <summary>Records a session's events and waits for one of them.</summary>
public sealed class Listener : IGenericEvents
{
	public CtiOsSession Session;
	public Agent Agent;
	private readonly BlockingCollection<EventPublisher.EventPublisherEventArgs> m_events = new BlockingCollection<EventPublisher.EventPublisherEventArgs>();

	public void OnEvent(object sender, EventPublisher.EventPublisherEventArgs eventArgs) { m_events.Add(eventArgs); }

	/// <summary>The arguments of the next event with this id; earlier other events are dropped.</summary>
	public Arguments WaitFor(EventID id, int milliseconds = 10000)
	{
		DateTime end = DateTime.Now.AddMilliseconds(milliseconds);
		EventPublisher.EventPublisherEventArgs e;
		// The remaining time is recomputed on each pass. Math.Max keeps it at zero or above once
		// the deadline has passed, because a TryTake timeout of -1 would wait forever. For
		// example, with 10000 ms allowed and 9990 ms gone, the next take waits at most 10 ms.
		while (m_events.TryTake(out e, Math.Max(0, (int)(end - DateTime.Now).TotalMilliseconds)))
			if (e.iEventID == (int)id) return e.rArgs;
		throw new TimeoutException("no " + id);
	}
}
