using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Calranex.CtiOs.Cil;
using Calranex.CtiOs.Util;
using Calranex.CtiOs.Util.Keywords;
using Xunit;

public class CallTests
{
	static Arguments Number(string number)
	{
		Arguments args = new Arguments();
		args.SetValue(Enum_CtiOs.S_DIALEDNUMBER, number);
		return args;
	}

	/// <summary>
	/// Asserts that the object carries a unique object id and returns it; the overload below does
	/// the same for an event's arguments.
	/// </summary>
	static string Uid(CtiOsObject call)
	{
		Assert.True(call.GetValueString(Enum_CtiOs.CTIOS_UNIQUEOBJECTID, out string uid));
		return uid;
	}

	static string Uid(Arguments callEvent)
	{
		Assert.True(callEvent.GetValueString(Enum_CtiOs.CTIOS_UNIQUEOBJECTID, out string uid));
		return uid;
	}

	/// <summary>The call that a party's session holds under the unique object id of a call event.</summary>
	static Call CallOf(Listener party, Arguments callEvent)
	{
		Assert.True(party.Session.GetObjectFromObjectID(Uid(callEvent), out CtiOsObject call));
		return (Call)call;
	}

	/// <summary>The caller's new call, once it has begun and been originated.</summary>
	static Call Originated(Listener caller)
	{
		// The server's Join sends CallBegin before the event it names, so the begin is awaited
		// first and its uid locates the session's call object.
		Call call = CallOf(caller, caller.WaitFor(EventID.eCallBeginEvent));
		caller.WaitFor(EventID.eCallOriginatedEvent);
		return call;
	}

	/// <summary>A party's new call, once it has begun and been delivered.</summary>
	static Call Delivered(Listener party)
	{
		Call call = CallOf(party, party.WaitFor(EventID.eCallBeginEvent));
		party.WaitFor(EventID.eCallDeliveredEvent);
		return call;
	}

	static Call Dial(Listener caller, string number)
	{
		// CIL_OK only means the request went out; the confirmation and call events come back later
		// from the server and are awaited in turn.
		Assert.Equal(CilError.CIL_OK, caller.Agent.MakeCall(Number(number)));
		caller.WaitFor(EventID.eMakeCallConf);
		return Originated(caller);
	}

	/// <summary>Answers a party's call and waits until every given session sees it established.</summary>
	static void Answer(Call call, Listener party, params Listener[] others)
	{
		// The server sends the established event to every party on the call, so each session
		// passed in must see it.
		Assert.Equal(CilError.CIL_OK, call.Answer(new Arguments()));
		party.WaitFor(EventID.eAnswerCallConf);
		party.WaitFor(EventID.eCallEstablishedEvent);
		foreach (Listener other in others) other.WaitFor(EventID.eCallEstablishedEvent);
	}

	static bool NoCalls(Listener party)
	{
		// Calls leave a session only after their end event arrives, so this polls for up to 5
		// seconds for an empty call list and no current call.
		return SpinWait.SpinUntil(() => party.Session.GetAllCalls().NumElements() == 0 && party.Session.GetCurrentCall() == null, 5000);
	}

	[Fact]
	public void MakeCallGivesBothSessionsTheCall()
	{
		using StandIn standIn = new StandIn();
		Listener a = standIn.AgentSession("AG1", "9501", true), b = standIn.AgentSession("AG2", "9502", true);
		Call call = Dial(a, "9502");
		// The first call on a fresh server gets id 1, so its uid is "call.1".
		Assert.Equal("call.1", Uid(call));
		Assert.Same(call, a.Session.GetCurrentCall());
		Assert.Equal(1, a.Session.GetAllCalls().NumElements());
		Assert.Same(Delivered(b), b.Session.GetCurrentCall());
	}

	[Fact]
	public void EmergencyCallReachesTheSupervisorThatMonitorsTheAgent()
	{
		using StandIn standIn = new StandIn();
		Listener a = standIn.AgentSession("AG1", "9501", true), b = standIn.AgentSession("AG2", "9502", true);
		Dial(a, "9502");
		Delivered(b);
		// With no one monitoring the agent, the request is refused.
		Assert.Equal(CilError.CIL_OK, b.Agent.MakeEmergencyCall(new Arguments()));
		// MakeEmergencyCall returns CIL_OK because the request is sent; the refusal comes back as
		// a control failure whose code the test expects to be eInvalidObjectState.
		Assert.True(b.WaitFor(EventID.eControlFailureConf).GetValueInt(Enum_CtiOs.CTIOS_FAILURECODE, out int code));
		Assert.Equal((int)FailureCode.eInvalidObjectState, code);

		Listener sv = standIn.AgentSession("SV1", "9600", true);
		// Waiting for a monitored agent state change makes sure monitoring is in place before the
		// agent asks again.
		Assert.Equal(CilError.CIL_OK, sv.Agent.StartMonitoringAgentTeam(new Arguments()));
		sv.WaitFor(EventID.eMonitoredAgentStateChange);
		Assert.Equal(CilError.CIL_OK, b.Agent.MakeEmergencyCall(new Arguments()));
		Arguments emergency = sv.WaitFor(EventID.eEmergencyCallEvent);
		Assert.True(emergency.GetValueString(Enum_CtiOs.CTIOS_AGENTID, out string agent) && agent == "AG2");
		// The emergency event names the agent and the call it was on, "call.1", and a second call,
		// "call.2", is then originated by the agent and delivered to the supervisor.
		Assert.True(emergency.GetValueString(Enum_CtiOs.CTIOS_CALLREFERENCE, out string reference) && reference == "call.1");
		Assert.Equal("call.2", Uid(Originated(b)));
		Assert.Equal(2, b.Session.GetAllCalls().NumElements());
		Assert.Equal("call.2", Uid(Delivered(sv)));
	}

	[Fact]
	public void RequestsThatMissTheStateOrTheNumberAreRefused()
	{
		using StandIn standIn = new StandIn();
		Listener a = standIn.AgentSession("AG1", "9501", true);
		// Empty arguments carry no agent state and no number, so both requests fail with
		// eRequiredArgMissing, and the failures are checked in the order the requests were sent.
		Assert.Equal(CilError.CIL_OK, a.Agent.SetAgentState(new Arguments()));
		Assert.Equal(CilError.CIL_OK, a.Agent.MakeCall(new Arguments()));
		foreach (EventID request in new[] { EventID.eSetAgentStateRequest, EventID.eMakeCallRequest })
		{
			Arguments failure = a.WaitFor(EventID.eControlFailureConf);
			Assert.True(failure.GetValueInt(Enum_CtiOs.CTIOS_FAILEDREQUESTID, out int id) && id == (int)request);
			Assert.True(failure.GetValueInt(Enum_CtiOs.CTIOS_FAILURECODE, out int code) && code == (int)FailureCode.eRequiredArgMissing);
		}
		Assert.Equal((int)AgentState.eNotReady, standIn.Server.GetAgentState("AG1"));
		// The refused MakeCall never reached MakeCall on the server, so no call was created.
		Assert.True(NoCalls(a));
	}

	[Fact]
	public void CallIsAnsweredControlledAndCleared()
	{
		using StandIn standIn = new StandIn();
		Listener a = standIn.AgentSession("AG1", "9501", true), b = standIn.AgentSession("AG2", "9502", true), c = standIn.AgentSession("AG3", "9503", true);
		Call call = Dial(a, "9502");
		Answer(Delivered(b), b, a);
		// The server answers a snapshot with the call's id and dialled number and no separate
		// confirmation; here the id is 1 and the number is "9502".
		Assert.Equal(CilError.CIL_OK, call.Snapshot(new Arguments()));
		Arguments snapshot = a.WaitFor(EventID.eSnapshotCallConf);
		Assert.True(snapshot.GetValueInt(Enum_CtiOs.S_CALLID, out int callId) && callId == 1);
		Assert.True(snapshot.GetValueString(Enum_CtiOs.S_DIALEDNUMBER, out string dialed) && dialed == "9502");

		// Alternate holds the consult call and retrieves the first; Reconnect leaves the consult call.
		Assert.Equal(CilError.CIL_OK, call.MakeConsultCall(Number("9503")));
		a.WaitFor(EventID.eConsultationCallConf);
		Call consult = Originated(a);
		Answer(Delivered(c), c, a);
		// For Alternate the server uses the agent's other call, the first one: the consult call is
		// held for a and c, and the first call is retrieved for a and b.
		Assert.Equal(CilError.CIL_OK, consult.Alternate(new Arguments()));
		a.WaitFor(EventID.eAlternateCallConf);
		foreach (Listener party in new[] { a, c }) Assert.Equal(Uid(consult), Uid(party.WaitFor(EventID.eCallHeldEvent)));
		foreach (Listener party in new[] { a, b }) Assert.Equal(Uid(call), Uid(party.WaitFor(EventID.eCallRetrievedEvent)));
		// Reconnect clears a's connection on the consult call, leaving c alone on it; with fewer
		// than two parties left, c is removed too, and that call is gone.
		Assert.Equal(CilError.CIL_OK, consult.Reconnect(new Arguments()));
		a.WaitFor(EventID.eReconnectCallConf);
		foreach (Listener party in new[] { a, c }) Assert.Equal(Uid(consult), Uid(party.WaitFor(EventID.eCallEndEvent)));
		foreach (Listener party in new[] { a, b }) Assert.Equal(Uid(call), Uid(party.WaitFor(EventID.eCallRetrievedEvent)));
		Assert.True(NoCalls(c));

		// Each request, its confirmation, and the call event that both parties then get, if any.
		var requests = new (Func<Arguments, CilError> Request, EventID Conf, EventID Event)[]
		{
			(call.Hold, EventID.eHoldCallConf, EventID.eCallHeldEvent),
			(call.Retrieve, EventID.eRetrieveCallConf, EventID.eCallRetrievedEvent),
			(call.SendDTMFSignal, EventID.eSendDTMFConf, 0),
			(call.StartRecord, EventID.eCallStartRecordingConf, 0),
			(call.StopRecord, EventID.eCallStopRecordingConf, 0),
			(call.Clear, EventID.eClearCallConf, EventID.eCallClearedEvent),
		};
		// DTMF and recording have no case of their own in the server and are confirmed through the
		// request-to-confirmation pairing, with no call event, marked by 0. Clear sends
		// CallCleared to both parties, and then each party leaves and gets CallEnd, which is
		// awaited below.
		foreach (var r in requests)
		{
			Assert.Equal(CilError.CIL_OK, r.Request(new Arguments()));
			a.WaitFor(r.Conf);
			if (r.Event != 0) foreach (Listener party in new[] { a, b }) party.WaitFor(r.Event);
		}
		foreach (Listener party in new[] { a, b })
		{
			party.WaitFor(EventID.eCallEndEvent);
			Assert.True(NoCalls(party));
		}

		// Deflect sends a delivered call on to a logged-in agent's number, and to no other.
		Assert.True(standIn.Server.OfferCall("9503"));
		Call offered = Delivered(c);
		// No logged-in agent holds 9999, so the server refuses the deflect and the call stays with
		// c.
		Assert.Equal(CilError.CIL_OK, offered.Deflect(Number("9999")));
		c.WaitFor(EventID.eControlFailureConf);
		// 9501 belongs to a logged-in agent: c gets the confirmation, the diverted event and the
		// end event, and a receives the same call under the same uid.
		Assert.Equal(CilError.CIL_OK, offered.Deflect(Number("9501")));
		c.WaitFor(EventID.eDeflectCallConf);
		c.WaitFor(EventID.eCallDivertedEvent);
		c.WaitFor(EventID.eCallEndEvent);
		Assert.Equal(Uid(offered), Uid(Delivered(a)));
		Assert.True(NoCalls(c));
	}

	[Fact]
	public void CallRequestsWithoutArgumentsOrSessionAreRefused()
	{
		// Objects without a session refuse requests locally, and a null argument list is refused
		// as an invalid argument; none of these requests reaches a server.
		Assert.Equal(CilError.E_CTIOS_INVALID_SESSION, new Agent().MakeCall(new Arguments()));
		Assert.Equal(CilError.E_CTIOS_INVALID_ARGUMENT, new Agent().MakeEmergencyCall(null));
		Assert.Equal(CilError.E_CTIOS_INVALID_SESSION, new Call().Answer(new Arguments()));
		Assert.Equal(CilError.E_CTIOS_INVALID_ARGUMENT, new Call().Hold(null));
	}

	[Theory]
	[InlineData(true)]
	[InlineData(false)]
	public void ConsultCallIsTransferredOrConferenced(bool transfer)
	{
		using StandIn standIn = new StandIn();
		Listener a = standIn.AgentSession("AG1", "9501", true), b = standIn.AgentSession("AG2", "9502", true), c = standIn.AgentSession("AG3", "9503", true);
		Call call = Dial(a, "9502");
		Answer(Delivered(b), b, a);
		Assert.Equal(CilError.CIL_OK, call.MakeConsultCall(Number("9503")));
		a.WaitFor(EventID.eConsultationCallConf);
		// The consult request first puts the original call on hold for both of its parties, before
		// the new call is originated.
		a.WaitFor(EventID.eCallHeldEvent);
		b.WaitFor(EventID.eCallHeldEvent);
		Originated(a);
		Answer(Delivered(c), c, a);

		// The server takes the parties of a's consult call other than a into this call and ends
		// the consult call for a. On a transfer, a then leaves this call too, so c holds just the
		// one call with b.
		Assert.Equal(CilError.CIL_OK, transfer ? call.Transfer(new Arguments()) : call.Conference(new Arguments()));
		EventID done = transfer ? EventID.eCallTransferredEvent : EventID.eCallConferencedEvent;
		a.WaitFor(transfer ? EventID.eTransferCallConf : EventID.eConferenceCallConf);
		foreach (Listener party in new[] { a, b, c }) Assert.Equal(Uid(call), Uid(party.WaitFor(done)));
		Assert.Equal(1, c.Session.GetAllCalls().NumElements());
		if (transfer)
		{
			Assert.True(NoCalls(a));
			return;
		}
		// The conference goes on without the party that leaves it.
		Assert.Equal(1, a.Session.GetAllCalls().NumElements());
		// With a, b and c on the conference, c's clear connection notifies all three and removes
		// only c; two parties remain, so the call goes on for a and b.
		Assert.Equal(CilError.CIL_OK, c.Session.GetCurrentCall().ClearConnection(new Arguments()));
		c.WaitFor(EventID.eClearConnectionConf);
		foreach (Listener party in new[] { a, b, c }) party.WaitFor(EventID.eCallConnectionClearedEvent);
		c.WaitFor(EventID.eCallEndEvent);
		Assert.True(NoCalls(c));
		Assert.Same(call, a.Session.GetCurrentCall());
	}

	[Theory]
	[InlineData(true)]
	[InlineData(false)]
	public void SingleStepTransferOrConferenceBringsInTheNumber(bool transfer)
	{
		using StandIn standIn = new StandIn();
		Listener a = standIn.AgentSession("AG1", "9501", true), b = standIn.AgentSession("AG2", "9502", true), c = standIn.AgentSession("AG3", "9503", true);
		Call call = Dial(a, "9502");
		Answer(Delivered(b), b, a);
		// These requests have no confirmation of their own, so they are confirmed as a transfer or
		// a conference. 9503 joins with CallBegin only, with no delivered event, then all three
		// parties get the transferred or conferenced event.
		Assert.Equal(CilError.CIL_OK, transfer ? call.SingleStepTransfer(Number("9503")) : call.SingleStepConference(Number("9503")));
		a.WaitFor(transfer ? EventID.eTransferCallConf : EventID.eConferenceCallConf);
		EventID done = transfer ? EventID.eCallTransferredEvent : EventID.eCallConferencedEvent;
		c.WaitFor(EventID.eCallBeginEvent);
		foreach (Listener party in new[] { a, b, c }) party.WaitFor(done);
		if (transfer) Assert.True(NoCalls(a));
		else Assert.Same(call, a.Session.GetCurrentCall());
	}

	[Fact]
	public void TransferWithoutAConsultCallFails()
	{
		using StandIn standIn = new StandIn();
		Listener a = standIn.AgentSession("AG1", "9501", true);
		Call call = Dial(a, "9502");
		// A null argument list is refused locally; the empty one reaches the server, which finds
		// no other call for a and fails the request.
		Assert.Equal(CilError.E_CTIOS_INVALID_ARGUMENT, call.Transfer(null));
		Assert.Equal(CilError.CIL_OK, call.Transfer(new Arguments()));
		Assert.True(a.WaitFor(EventID.eControlFailureConf).GetValueInt(Enum_CtiOs.CTIOS_FAILEDREQUESTID, out int request));
		Assert.Equal((int)EventID.eTransferCallRequest, request);
	}

	[Fact]
	public void CurrentCallFollowsSetCurrentCallAndCallDataIsKept()
	{
		using StandIn standIn = new StandIn();
		Listener a = standIn.AgentSession("AG1", "9501", true), b = standIn.AgentSession("AG2", "9502", true), c = standIn.AgentSession("AG3", "9503", true);
		// Dialling a second call leaves the first one current, as the assertion below expects.
		Call first = Dial(a, "9502"), second = Dial(a, "9503");
		Delivered(b);
		Call theirs = Delivered(c);
		Assert.Same(first, a.Session.GetCurrentCall());
		Assert.Equal(CilError.CIL_OK, a.Session.SetCurrentCall(second));
		// Changing the current call raises eOnCurrentCallChanged, which carries the new call's uid
		// under CTIOS_OBJECTID.
		Assert.True(a.WaitFor(EventID.eOnCurrentCallChanged).GetValueString(Enum_CtiOs.CTIOS_OBJECTID, out string uid));
		Assert.Equal(Uid(second), uid);
		Assert.Same(second, a.Session.GetCurrentCall());

		Arguments data = new Arguments();
		data.SetValue(Enum_CtiOs.S_CALLVARIABLE1, "order 42");
		// The server keeps only keys whose names start with "CallVariable" and sends the data
		// update to every party, so both a's call and c's call should show the value.
		Assert.Equal(CilError.CIL_OK, second.SetCallData(data));
		a.WaitFor(EventID.eCallDataUpdateEvent);
		c.WaitFor(EventID.eCallDataUpdateEvent);
		foreach (Call call in new[] { second, theirs })
		{
			Assert.True(call.GetCallData().GetValueString(Enum_CtiOs.S_CALLVARIABLE1, out string value));
			Assert.Equal("order 42", value);
		}
	}

	[Fact]
	public void EndedCallsLeaveTheSessionAndTheLastOneLeftIsCurrent()
	{
		using StandIn standIn = new StandIn();
		Listener a = standIn.AgentSession("AG1", "9501", true);
		// No agent holds these numbers, so each call has a as its only party, and clearing it ends
		// it at once.
		Call first = Dial(a, "9601"), second = Dial(a, "9602"), third = Dial(a, "9603");
		Assert.Same(first, a.Session.GetCurrentCall());
		Assert.Equal(CilError.CIL_OK, first.Clear(new Arguments()));
		// Clearing the current call leaves none current; after the second one is cleared, the only
		// call left becomes current.
		Assert.True(SpinWait.SpinUntil(() => a.Session.GetCurrentCall() == null, 5000));
		Assert.Equal(CilError.CIL_OK, second.Clear(new Arguments()));
		Assert.True(SpinWait.SpinUntil(() => a.Session.GetCurrentCall() == third && a.Session.GetAllCalls().NumElements() == 1, 5000));
	}

	[Fact]
	public void CallReportedUnderANewIdKeepsItsObject()
	{
		// Plays the server over a raw socket on a free port, so that the test can write any event
		// it likes.
		TcpListener server = new TcpListener(IPAddress.Loopback, 0);
		server.Start();
		Listener listener = new Listener { Session = new CtiOsSession() };
		listener.Session.AddEventListener(listener, SubscriberList.eAllInOneList);
		listener.Session.Connect(StandIn.ConnectArgs(((IPEndPoint)server.LocalEndpoint).Port));
		using TcpClient client = server.AcceptTcpClient();
		StreamPort port = new StreamPort { Stream = client.GetStream() };
		port.Stream.ReadExactly(new byte[13]);
		port.Send(CilPacket.eOpenLinkResponse, new byte[] { 2 });
		listener.WaitFor(EventID.eOnConnection);

		Arguments begin = new Arguments();
		begin.SetValue(Enum_CtiOs.CTIOS_EVENTID, (int)EventID.eCallBeginEvent);
		begin.SetValue(Enum_CtiOs.CTIOS_UNIQUEOBJECTID, "call.1");
		port.Send(begin);
		Call call = CallOf(listener, listener.WaitFor(EventID.eCallBeginEvent));
		// The server names the call anew, with its old id as the LRM id.
		Arguments update = new Arguments();
		update.SetValue(Enum_CtiOs.CTIOS_EVENTID, (int)EventID.eCallDataUpdateEvent);
		update.SetValue(Enum_CtiOs.CTIOS_UNIQUEOBJECTID, "call.9");
		update.SetValue(Enum_CtiOs.eLrmUniqueObjectID, "call.1");
		port.Send(update);
		listener.WaitFor(EventID.eCallDataUpdateEvent);
		// The session finds the same Call object under the new id, so a renamed call does not
		// become a second object.
		Assert.True(listener.Session.GetObjectFromObjectID("call.9", out CtiOsObject renamed));
		Assert.Same(call, renamed);
		server.Stop();
	}

	/// <summary>Writes the library's own packets to a server-side stream.</summary>
	sealed class StreamPort : NetPort
	{
		public NetworkStream Stream;

		/// <summary>
		/// Writes the whole buffer and reports all of it as sent.
		/// </summary>
		public override int SendData(byte[] byteBuf) { Stream.Write(byteBuf); return byteBuf.Length; }

		/// <summary>
		/// Builds a packet with the given control code around the data and has the packet write
		/// itself to this port through SendData.
		/// </summary>
		public void Send(byte code, byte[] data) { new CilPacket(data, data.Length, code, 1, true).WriteToPort(this); }

		public void Send(Arguments message)
		{
			Serialize packed = new Serialize(4000);
			ArgPackager.Pack2(packed, message);
			Send(CilPacket.eInfoMessage, packed.GetBytes());
		}
	}

	[Fact]
	public void SetCurrentCallRefusesACallTheSessionDoesNotHold()
	{
		using StandIn standIn = new StandIn();
		Listener a = standIn.AgentSession("AG1", "9501", true), b = standIn.AgentSession("AG2", "9502", true);
		Call call = Dial(a, "9502");
		// A call held only by b's session is unknown to a's session, and making the current call
		// current again gets its own error.
		Assert.Equal(CilError.E_CTIOS_INVALID_CALL, a.Session.SetCurrentCall(Delivered(b)));
		Assert.Equal(CilError.E_CTIOS_CALL_ALREADY_CURRENT_IN_SESSION, a.Session.SetCurrentCall(call));
	}

	[Fact]
	public void WaitObjectWakesOnAnEventInItsMaskAndTimesOutOtherwise()
	{
		using StandIn standIn = new StandIn();
		Listener a = standIn.AgentSession("AG1", "9501", true);
		Arguments mask = new Arguments();
		// The mask holds the event ids as values under the keys "1" and "2", and only these events
		// should wake the wait.
		mask.SetValue("1", (int)EventID.eCallEstablishedEvent);
		mask.SetValue("2", (int)EventID.eCallClearedEvent);
		WaitObject wait = a.Session.CreateWaitObject(mask);
		Assert.True(standIn.Server.OfferCall("9501"));
		Call call = Delivered(a);
		// Delivery raises neither masked event, so a short wait times out; answering the call
		// brings the established event, which signals the wait.
		Assert.Equal(WaitObject.EVENT_WAIT_TIMEDOUT, wait.WaitOnMultipleEvents(100));
		Assert.Equal(CilError.CIL_OK, call.Answer(new Arguments()));
		Assert.Equal(WaitObject.EVENT_SIGNALED, wait.WaitOnMultipleEvents(5000));
		Assert.Equal(EventID.eCallEstablishedEvent, wait.GetTriggerEvent());
		a.Session.DestroyWaitObject(wait);
	}
}
