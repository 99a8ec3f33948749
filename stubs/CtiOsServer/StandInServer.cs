// Stand-in for the CTI OS server, which can't be had here (see Program.cs). It speaks the client
// library's own framing (CilPacket) and message packing (a packed Arguments whose CTIOS_EVENTID
// is the request or event id), keeps the agents, their states and the calls, and answers each
// request from what it received. It logs every request and reply on its console.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Calranex.CtiOs.Cil;
using Calranex.CtiOs.Util;
using Calranex.CtiOs.Util.Keywords;

namespace CtiOsServer
{
	/// <summary>One client connection, and the agent that its session set.</summary>
	class Client
	{
		public int Id;
		public TcpClient Socket;
		public NetworkStream Stream;
		public int Sequence;
		public string AgentUid;
		public string AgentId;
		public string Instrument;
		public int PeripheralId;
	}

	/// <summary>A call: the instruments on it and the call variables set on it.</summary>
	class CallInfo
	{
		public string Uid;
		public int CallId;
		public string Dialed;
		public List<string> Parties = new List<string>();
		public Arguments Data = new Arguments();
	}

	public partial class StandInServer
	{
		private TcpListener m_listener;
		private List<Client> m_clients = new List<Client>();
		private Dictionary<string, CallInfo> m_calls = new Dictionary<string, CallInfo>();
		// Agent states by agent id; they outlive the connection that set them.
		private Dictionary<string, int> m_agentStates = new Dictionary<string, int>();
		private int m_lastClientId;
		private int m_lastCallId;
		private object m_lock = new object();

		public StandInServer(int port) { m_listener = new TcpListener(IPAddress.Loopback, port); }

		public int Port { get { return ((IPEndPoint)m_listener.LocalEndpoint).Port; } }

		public void Start()
		{
			m_listener.Start();
			new Thread(AcceptLoop) { IsBackground = true }.Start();
		}

		public void Stop()
		{
			m_listener.Stop();
			lock (m_lock) foreach (Client c in m_clients.ToArray()) c.Socket.Close();
		}

		/// <summary>The state that the server holds for an agent, or -1 if it knows none.</summary>
		public int GetAgentState(string agentId)
		{
			lock (m_lock) return m_agentStates.TryGetValue(agentId, out int state) ? state : -1;
		}

		/// <summary>Offers an inbound call to an instrument whose agent is logged in.</summary>
		public bool OfferCall(string instrument)
		{
			lock (m_lock)
			{
				if (FindAgent(instrument) == null) return false;
				CallInfo call = NewCall(instrument);
				Join(call, instrument, EventID.eCallDeliveredEvent);
				return true;
			}
		}

		private void AcceptLoop()
		{
			while (true)
			{
				TcpClient socket;
				try { socket = m_listener.AcceptTcpClient(); }
				catch (Exception) { return; }
				Client c = new Client { Socket = socket, Stream = socket.GetStream() };
				lock (m_lock) { c.Id = ++m_lastClientId; m_clients.Add(c); }
				Console.WriteLine("[" + c.Id + "] connected from " + socket.Client.RemoteEndPoint);
				new Thread(() => Serve(c)) { IsBackground = true }.Start();
			}
		}

		private void Serve(Client c)
		{
			try
			{
				byte[] head;
				while ((head = ReadExact(c.Stream, 2)) != null)
				{
					byte[] frame = new byte[(head[0] << 8) | head[1]];
					head.CopyTo(frame, 0);
					byte[] rest = ReadExact(c.Stream, frame.Length - 2);
					if (rest == null) break;
					rest.CopyTo(frame, 2);
					CilPacket packet = new CilPacket();
					if (!packet.Attach(frame)) { Console.WriteLine("[" + c.Id + "] bad frame"); break; }
					switch (packet.GetControlCode())
					{
						case CilPacket.eOpenLinkRequest:
							Console.WriteLine("[" + c.Id + "] <- open link, -> accepted");
							SendFrame(c, CilPacket.eOpenLinkResponse, new byte[] { 2 });
							break;
						case CilPacket.eHeartbeatRequest:
							SendFrame(c, CilPacket.eHeartbeatResponse, new byte[0]);
							break;
						case CilPacket.eInfoMessage:
							byte[] data = packet.GetUserData();
							Arguments request = (Arguments)ArgPackager.Unpack2(new Serialize(data, data.Length, data.Length));
							if (request != null) lock (m_lock) OnRequest(c, request);
							break;
					}
				}
			}
			catch (Exception e) { Console.WriteLine("[" + c.Id + "] " + e.Message); }
			lock (m_lock) m_clients.Remove(c);
			c.Socket.Close();
			Console.WriteLine("[" + c.Id + "] closed");
		}

		private static byte[] ReadExact(NetworkStream stream, int count)
		{
			byte[] buffer = new byte[count];
			for (int read = 0, n; read < count; read += n)
				if ((n = stream.Read(buffer, read, count - read)) <= 0) return null;
			return buffer;
		}

		/// <summary>One frame: the CilPacket header, the data and the end-of-transmission byte.</summary>
		private void SendFrame(Client c, byte code, byte[] data)
		{
			lock (c)
			{
				int count = 12 + data.Length;
				c.Sequence = c.Sequence % 0xFFFF + 1;
				byte[] frame = new byte[count];
				frame[0] = (byte)(count >> 8); frame[1] = (byte)count;
				frame[2] = (byte)(c.Sequence >> 8); frame[3] = (byte)c.Sequence;
				frame[4] = 1; frame[5] = 1; frame[6] = (byte)(0x80 | code);
				frame[8] = 11; frame[9] = (byte)(data.Length >> 8); frame[10] = (byte)data.Length;
				data.CopyTo(frame, 11);
				frame[count - 1] = 1;
				try { c.Stream.Write(frame, 0, count); }
				catch (Exception e) { Console.WriteLine("[" + c.Id + "] send failed: " + e.Message); }
			}
		}

		private void Send(Client c, Arguments message)
		{
			message.GetValueInt(Enum_CtiOs.CTIOS_EVENTID, out int id);
			Console.WriteLine("[" + c.Id + "] -> " + CtiOs_EnumStrings.EventIDToString((EventID)id) + " " + message);
			Serialize s = new Serialize(0xFFF0);
			ArgPackager.Pack2(s, message);
			SendFrame(c, CilPacket.eInfoMessage, s.GetBytes());
			Forward(c, message);
		}

		private static Arguments Message(EventID id, string uid)
		{
			Arguments message = new Arguments();
			message.SetValue(Enum_CtiOs.CTIOS_EVENTID, (int)id);
			if (uid != null) message.SetValue(Enum_CtiOs.CTIOS_UNIQUEOBJECTID, uid);
			return message;
		}

		/// <summary>
		/// Request N is confirmed by N+1 where EventID pairs them (a request and its
		/// confirmation); any other request gets the control failure.
		/// </summary>
		private void Confirm(Client c, int id, string uid)
		{
			string request = ((EventID)id).ToString(), conf = ((EventID)(id + 1)).ToString();
			if ((request.EndsWith("Request") || request.EndsWith("Req")) && conf.EndsWith("Conf"))
			{
				Send(c, Message((EventID)(id + 1), uid));
				return;
			}
			Fail(c, id, uid, FailureCode.eOperationNotSupported);
		}

		/// <summary>The control failure for a request that can't be done.</summary>
		private void Fail(Client c, int id, string uid, FailureCode code)
		{
			Arguments failure = Message(EventID.eControlFailureConf, uid);
			failure.SetValue(Enum_CtiOs.CTIOS_FAILEDREQUESTID, id);
			failure.SetValue(Enum_CtiOs.CTIOS_FAILURECODE, (int)code);
			Send(c, failure);
		}

		private void OnRequest(Client c, Arguments request)
		{
			request.GetValueInt(Enum_CtiOs.CTIOS_EVENTID, out int id);
			request.GetValueString(Enum_CtiOs.CTIOS_UNIQUEOBJECTID, out string uid);
			request.GetValueString(Enum_CtiOs.S_DIALEDNUMBER, out string dialed);
			Console.WriteLine("[" + c.Id + "] <- " + CtiOs_EnumStrings.EventIDToString((EventID)id) + " " + request);
			CallInfo call = uid != null && m_calls.TryGetValue(uid, out CallInfo found) ? found : null;
			CallInfo other = call == null ? null : OtherCall(call, c.Instrument);
			// A request that dials needs the number.
			if (string.IsNullOrEmpty(dialed) && (id == (int)EventID.eMakeCallRequest || id == (int)EventID.eConsultationCallRequest || id == (int)EventID.eDeflectCallRequest
				|| id == (int)EventID.eSingleStepTransferRequest || id == (int)EventID.eSingleStepConferenceRequest))
			{
				Fail(c, id, uid, FailureCode.eRequiredArgMissing);
				return;
			}
			switch ((EventID)id)
			{
				case EventID.eIdentifyClientRequest:
					Arguments conf = Message(EventID.eIdentifyClientConf, null);
					request.GetValueString(Enum_CtiOs.CTIOS_CLIENTNAME, out string clientName);
					conf.SetValue(Enum_CtiOs.CTIOS_CLIENTNAME, clientName);
					Send(c, conf);
					break;
				case EventID.eSetSessionModeRequest:
					SetSessionMode(c, request);
					break;
				case EventID.eSetAgentStateRequest:
					if (!request.GetValueInt(Enum_CtiOs.CTIOS_AGENTSTATE, out int state)) { Fail(c, id, uid, FailureCode.eRequiredArgMissing); break; }
					Confirm(c, id, uid);
					// A login leaves the agent not ready; other states are taken as asked.
					SetAgentState(c, state == (int)AgentState.eLogin ? (int)AgentState.eNotReady : state);
					break;
				case EventID.eQueryAgentStateRequest:
					Arguments agent = AgentMessage(c, EventID.eQueryAgentStateConf);
					agent.SetValue(Enum_CtiOs.CTIOS_AGENTSTATE, GetAgentState(c.AgentId));
					Send(c, agent);
					break;
				case EventID.eMakeCallRequest:
					Confirm(c, id, uid);
					MakeCall(c, dialed);
					break;
				case EventID.eConsultationCallRequest:
					if (call == null) { Fail(c, id, uid, FailureCode.eUnknownObjectID); break; }
					Confirm(c, id, uid);
					Notify(call, EventID.eCallHeldEvent);
					MakeCall(c, dialed);
					break;
				case EventID.eAnswerCallRequest:
				case EventID.eHoldCallRequest:
				case EventID.eRetrieveCallRequest:
					if (call == null) { Fail(c, id, uid, FailureCode.eUnknownObjectID); break; }
					Confirm(c, id, uid);
					Notify(call, id == (int)EventID.eAnswerCallRequest ? EventID.eCallEstablishedEvent
						: id == (int)EventID.eHoldCallRequest ? EventID.eCallHeldEvent : EventID.eCallRetrievedEvent);
					break;
				case EventID.eClearCallRequest:
				case EventID.eClearConnectionRequest:
					if (call == null) { Fail(c, id, uid, FailureCode.eUnknownObjectID); break; }
					Confirm(c, id, uid);
					if (id == (int)EventID.eClearConnectionRequest) { ClearConnection(call, c.Instrument); break; }
					Notify(call, EventID.eCallClearedEvent);
					foreach (string party in call.Parties.ToArray()) Leave(call, party);
					break;
				case EventID.eAlternateCallRequest:
				case EventID.eReconnectCallRequest:
					if (other == null) { Fail(c, id, uid, FailureCode.eInvalidObjectState); break; }
					Confirm(c, id, uid);
					// Alternate holds this call; Reconnect leaves it. The other call is retrieved.
					if (id == (int)EventID.eAlternateCallRequest) Notify(call, EventID.eCallHeldEvent);
					else ClearConnection(call, c.Instrument);
					Notify(other, EventID.eCallRetrievedEvent);
					break;
				case EventID.eDeflectCallRequest:
					// Only a call delivered to the agent's instrument goes on to a logged-in agent.
					if (call == null || call.Dialed != c.Instrument || !call.Parties.Contains(c.Instrument) || FindAgent(dialed) == null)
					{
						Fail(c, id, uid, FailureCode.eInvalidObjectState);
						break;
					}
					Confirm(c, id, uid);
					SendToParty(call, c.Instrument, EventID.eCallDivertedEvent);
					Join(call, dialed, EventID.eCallDeliveredEvent);
					Leave(call, c.Instrument);
					break;
				case EventID.eSnapshotCallRequest:
					if (call == null) { Fail(c, id, uid, FailureCode.eUnknownObjectID); break; }
					Send(c, CallMessage(call, EventID.eSnapshotCallConf));
					break;
				case EventID.eSetCallDataRequest:
					if (call == null) { Fail(c, id, uid, FailureCode.eUnknownObjectID); break; }
					Confirm(c, id, uid);
					for (int i = 1; i <= request.NumElements(); i++)
						if (request.GetElementKey(i, out string key) && key.StartsWith("CallVariable") && request.GetElement(i, out Arg value))
							call.Data.SetValue(key, value);
					Notify(call, EventID.eCallDataUpdateEvent);
					break;
				case EventID.eTransferCallRequest:
				case EventID.eConferenceCallRequest:
					if (other == null) { Fail(c, id, uid, FailureCode.eInvalidObjectState); break; }
					Confirm(c, id, uid);
					// The parties of the agent's other call join this one.
					foreach (string party in other.Parties.ToArray())
						if (party != c.Instrument) { Leave(other, party); Join(call, party, null); }
					Leave(other, c.Instrument);
					Notify(call, id == (int)EventID.eTransferCallRequest ? EventID.eCallTransferredEvent : EventID.eCallConferencedEvent);
					if (id == (int)EventID.eTransferCallRequest) Leave(call, c.Instrument);
					break;
				case EventID.eSingleStepTransferRequest:
				case EventID.eSingleStepConferenceRequest:
					if (call == null) { Fail(c, id, uid, FailureCode.eUnknownObjectID); break; }
					// EventID has no confirmation of its own for these: they are confirmed as a
					// transfer and a conference.
					bool single = id == (int)EventID.eSingleStepTransferRequest;
					Send(c, Message(single ? EventID.eTransferCallConf : EventID.eConferenceCallConf, uid));
					if (FindAgent(dialed) != null) Join(call, dialed, null);
					Notify(call, single ? EventID.eCallTransferredEvent : EventID.eCallConferencedEvent);
					if (single) Leave(call, c.Instrument);
					break;
				default:
					if (!OnSupervisorRequest(c, id, uid, request)) Confirm(c, id, uid);
					break;
			}
		}

		/// <summary>
		/// Agent mode: the agent is registered on this connection and told its mode with the
		/// system status, all online.
		/// </summary>
		private void SetSessionMode(Client c, Arguments request)
		{
			if (SetMonitorMode(c, request)) return;
			request.GetValueString(Enum_CtiOs.CTIOS_CILREFID, out c.AgentUid);
			request.GetValueString(Enum_CtiOs.CTIOS_AGENTID, out c.AgentId);
			request.GetValueString(Enum_CtiOs.CTIOS_AGENTINSTRUMENT, out c.Instrument);
			request.GetValueInt(Enum_CtiOs.CTIOS_PERIPHERALID, out c.PeripheralId);
			if (!m_agentStates.ContainsKey(c.AgentId)) m_agentStates[c.AgentId] = (int)AgentState.eLogout;

			Arguments peripherals = new Arguments();
			peripherals.SetValue(c.PeripheralId.ToString(), 1);
			Arguments system = new Arguments();
			system.SetValue(Enum_CtiOs.CTIOS_CTIDRIVERONLINE, 1);
			system.SetValue(Enum_CtiOs.CTIOS_CTISERVERONLINE, 1);
			system.SetValue(Enum_CtiOs.CTIOS_CENTRALCONTROLLERONLINE, 1);
			system.SetValue(Enum_CtiOs.CTIOS_PERIPHERALONLINESTATUS, peripherals);
			Arguments mode = AgentMessage(c, EventID.eSetAgentModeEvent);
			mode.SetValue(Enum_CtiOs.CTIOS_CILREFID, c.AgentUid);
			mode.SetValue(Enum_CtiOs.CTIOS_SYSTEM, system);
			Send(c, mode);
		}

		private Arguments AgentMessage(Client c, EventID id)
		{
			Arguments message = Message(id, c.AgentUid);
			message.SetValue(Enum_CtiOs.CTIOS_AGENTID, c.AgentId);
			message.SetValue(Enum_CtiOs.CTIOS_AGENTINSTRUMENT, c.Instrument);
			message.SetValue(Enum_CtiOs.CTIOS_PERIPHERALID, c.PeripheralId);
			return message;
		}

		private void SetAgentState(Client c, int state)
		{
			if (m_agentStates[c.AgentId] == state) return;
			m_agentStates[c.AgentId] = state;
			Arguments message = AgentMessage(c, EventID.eAgentStateEvent);
			message.SetValue(Enum_CtiOs.CTIOS_AGENTSTATE, state);
			Send(c, message);
		}

		/// <summary>The connection of the logged-in agent on an instrument.</summary>
		private Client FindAgent(string instrument)
		{
			foreach (Client c in m_clients)
				if (c.Instrument != null && c.Instrument == instrument && m_agentStates[c.AgentId] != (int)AgentState.eLogout) return c;
			return null;
		}

		private CallInfo NewCall(string dialed)
		{
			CallInfo call = new CallInfo { CallId = ++m_lastCallId, Dialed = dialed };
			call.Uid = "call." + call.CallId;
			m_calls[call.Uid] = call;
			return call;
		}

		private CallInfo OtherCall(CallInfo call, string instrument)
		{
			foreach (CallInfo other in m_calls.Values)
				if (other != call && other.Parties.Contains(instrument)) return other;
			return null;
		}

		/// <summary>
		/// A call from the agent's instrument: the caller is told it began and was originated, and
		/// a logged-in agent on the dialled number that it began and was delivered. A number that
		/// no logged-in agent holds leaves the call with the caller alone.
		/// </summary>
		private void MakeCall(Client c, string dialed)
		{
			CallInfo call = NewCall(dialed);
			Join(call, c.Instrument, EventID.eCallOriginatedEvent);
			if (dialed != null && FindAgent(dialed) != null) Join(call, dialed, EventID.eCallDeliveredEvent);
		}

		private Arguments CallMessage(CallInfo call, EventID id)
		{
			Arguments message = Message(id, call.Uid);
			message.SetValue(Enum_CtiOs.S_CALLID, call.CallId);
			message.SetValue(Enum_CtiOs.S_DIALEDNUMBER, call.Dialed);
			message.SetValueArguments(call.Data);
			return message;
		}

		private void SendToParty(CallInfo call, string party, EventID id)
		{
			foreach (Client c in m_clients)
				if (c.Instrument == party) Send(c, CallMessage(call, id));
		}

		/// <summary>A party joins the call: it is told the call began, then the given event.</summary>
		private void Join(CallInfo call, string party, EventID? id)
		{
			call.Parties.Add(party);
			SendToParty(call, party, EventID.eCallBeginEvent);
			if (id != null) SendToParty(call, party, id.Value);
		}

		/// <summary>A party leaves the call: it is told the call ended; a call with no party is gone.</summary>
		private void Leave(CallInfo call, string party)
		{
			if (!call.Parties.Remove(party)) return;
			SendToParty(call, party, EventID.eCallEndEvent);
			if (call.Parties.Count == 0) m_calls.Remove(call.Uid);
		}

		/// <summary>A party's connection is cleared; a call with a single party left ends for all on it.</summary>
		private void ClearConnection(CallInfo call, string party)
		{
			Notify(call, EventID.eCallConnectionClearedEvent);
			Leave(call, party);
			if (call.Parties.Count < 2)
				foreach (string other in call.Parties.ToArray()) Leave(call, other);
		}

		private void Notify(CallInfo call, EventID id)
		{
			foreach (string party in call.Parties) SendToParty(call, party, id);
		}
	}
}
