// Part of the stand-in for the CTI OS server, which can't be had here (see Program.cs): monitor
// mode, statistics, supervisor monitoring, emergency calls, chat and the desktop settings
// download. It answers from the agents, states and calls that StandInServer.cs keeps, from the
// skill-group table below and from DesktopSettings.txt.
using System;
using System.Collections.Generic;
using System.IO;
using Calranex.CtiOs.Cil;
using Calranex.CtiOs.Util.Keywords;

namespace CtiOsServer
{
	/// <summary>What a connection watches besides its own agent.</summary>
	class Watch
	{
		// The message filter of a monitor-mode session; null in agent mode.
		public string Filter;
		public bool AgentStatistics;
		// Object ids "skillgroup.<peripheral>.<number>" of the skill groups with statistics on.
		public HashSet<string> SkillGroups = new HashSet<string>();
		// Agent ids monitored one by one; the own team (the peripheral's agents); all agents.
		public HashSet<string> Agents = new HashSet<string>();
		public bool Team, AllTeams;
		// Unique ids of the agents that this session has been told about.
		public HashSet<string> Known = new HashSet<string>();
	}

	public partial class StandInServer
	{
		// The skill groups by "<peripheral>.<number>", with the ids of the agents in each.
		private static readonly Dictionary<string, string[]> s_skillGroups = new Dictionary<string, string[]>
		{
			{ "5001.1", new[] { "AG1", "AG2" } },
			{ "5001.2", new[] { "AG2" } },
		};
		private Dictionary<Client, Watch> m_watches = new Dictionary<Client, Watch>();
		private bool m_forwarding;

		private Watch WatchOf(Client c)
		{
			if (!m_watches.TryGetValue(c, out Watch w)) m_watches[c] = w = new Watch();
			return w;
		}

		/// <summary>
		/// Monitor mode (CONNECTIONMODE eSessionModeMonitor): the session's filter is kept and
		/// eOnMonitorModeEstablished answers. False for any other mode.
		/// </summary>
		private bool SetMonitorMode(Client c, Arguments request)
		{
			request.GetValueInt(Enum_CtiOs.CTIOS_CONNECTIONMODE, out int mode);
			if (mode != (int)SessionMode.eSessionModeMonitor) return false;
			request.GetValueString(Enum_CtiOs.CTIOS_FILTER, out WatchOf(c).Filter);
			Arguments established = Message(EventID.eOnMonitorModeEstablished, null);
			established.SetValue(Enum_CtiOs.CTIOS_CONNECTIONMODE, mode);
			Send(c, established);
			return true;
		}

		/// <summary>
		/// The monitor-mode filter: terms "key=value" separated by ';', all of which must hold. The
		/// key names an event key (as "AgentID" or "EventID") and the value is compared as text,
		/// so "AgentID=AG1;EventID=30" passes AG1's agent state events. An empty filter passes all.
		/// </summary>
		private static bool Passes(string filter, Arguments message)
		{
			foreach (string term in filter.Split(';', StringSplitOptions.RemoveEmptyEntries))
			{
				string[] pair = term.Split('=', 2);
				if (pair.Length < 2 || !message.GetValueString(pair[0].Trim(), out string value) || value != pair[1].Trim()) return false;
			}
			return true;
		}

		/// <summary>
		/// Called by Send. An event about a client's own agent or one of its calls also goes to the
		/// monitor-mode sessions whose filter it passes, and to the supervisors that monitor the
		/// agent: its state as eMonitoredAgentStateChange, its call events marked IsMonitorCall
		/// (unless the supervisor is on the call). Agent state and call begin and end events then
		/// refresh the statistics that sessions have enabled.
		/// </summary>
		private void Forward(Client from, Arguments message)
		{
			if (m_forwarding || from.AgentId == null) return;
			m_forwarding = true;
			try
			{
				message.GetValueInt(Enum_CtiOs.CTIOS_EVENTID, out int id);
				message.GetValueString(Enum_CtiOs.CTIOS_AGENTID, out string agentId);
				message.GetValueString(Enum_CtiOs.CTIOS_UNIQUEOBJECTID, out string uid);
				bool isCall = message.IsValid(Enum_CtiOs.S_CALLID);
				if (!isCall && agentId != from.AgentId) return;
				m_calls.TryGetValue(uid, out CallInfo call);
				foreach (Client c in m_clients.ToArray())
				{
					if (c == from || !m_watches.TryGetValue(c, out Watch w)) continue;
					if (w.Filter != null)
					{
						if (Passes(w.Filter, message)) Send(c, message);
					}
					else if (Monitors(c, w, from) && id == (int)EventID.eAgentStateEvent)
						SendMonitoredState(c, w, from);
					else if (Monitors(c, w, from) && isCall && (call == null || !call.Parties.Contains(c.Instrument)))
					{
						Arguments copy = (Arguments)message.Clone();
						copy.SetValue(Enum_CtiOs.S_ISMONITORCALL, 1);
						Send(c, copy);
					}
				}
				if (id == (int)EventID.eAgentStateEvent || id == (int)EventID.eCallBeginEvent || id == (int)EventID.eCallEndEvent)
					RefreshStatistics();
			}
			finally { m_forwarding = false; }
		}

		/// <summary>
		/// The requests of this part; false for any other, which then gets the generic answer.
		/// </summary>
		private bool OnSupervisorRequest(Client c, int id, string uid, Arguments request)
		{
			Watch w = WatchOf(c);
			switch ((EventID)id)
			{
				case EventID.eGlobalSettingsDownloadRequest:
					Arguments settings = Message(EventID.eGlobalSettingsDownloadConf, null);
					settings.SetValue(Enum_CtiOs.CTIOS_DESKTOPSETTINGS, DesktopSettings());
					Send(c, settings);
					return true;
				case EventID.eEnableAgentStatisticsRequest:
				case EventID.eDisableAgentStatisticsRequest:
					w.AgentStatistics = id == (int)EventID.eEnableAgentStatisticsRequest;
					if (w.AgentStatistics) Send(c, AgentStatistics(c));
					return true;
				case EventID.eEnableSkillGroupStatisticsRequest:
				case EventID.eDisableSkillGroupStatisticsRequest:
					// A skill group's or a monitor-mode session's request names the group by its
					// object id; an agent's request means all the agent's groups.
					foreach (string group in uid.StartsWith("skillgroup.") ? new List<string> { uid } : GroupsOf(c))
						if (id == (int)EventID.eDisableSkillGroupStatisticsRequest) w.SkillGroups.Remove(group);
						else if (w.SkillGroups.Add(group)) Send(c, SkillGroupStatistics(group));
					return true;
				case EventID.eGetAllSupervisedAgentsRequest:
					foreach (Client m in Team(c, false))
					{
						Introduce(c, w, m);
						Arguments member = Message(EventID.eNewAgentTeamMember, c.AgentUid);
						member.SetValue(Enum_CtiOs.CTIOS_AGENTREFERENCE, m.AgentUid);
						Send(c, member);
					}
					return true;
				case EventID.eStartMonitoringAgentRequest:
					request.GetValueString(Enum_CtiOs.CTIOS_AGENTREFERENCE, out string reference);
					Client agent = Team(c, true).Find(m => m.AgentUid == reference);
					if (agent == null) { Fail(c, id, uid, FailureCode.eUnknownObjectID); return true; }
					Confirm(c, id, uid);
					w.Agents.Add(agent.AgentId);
					Arguments started = Message(EventID.eStartMonitoringAgentEvent, c.AgentUid);
					started.SetValue(Enum_CtiOs.CTIOS_AGENTREFERENCE, agent.AgentUid);
					Send(c, started);
					SendMonitoredState(c, w, agent);
					foreach (CallInfo call in m_calls.Values)
						if (call.Parties.Contains(agent.Instrument))
						{
							Arguments begin = CallMessage(call, EventID.eCallBeginEvent);
							begin.SetValue(Enum_CtiOs.S_ISMONITORCALL, 1);
							Send(c, begin);
						}
					return true;
				case EventID.eStopMonitoringAgentRequest:
					Confirm(c, id, uid);
					w.Agents.Clear();
					Send(c, Message(EventID.eStopMonitoringAgentEvent, c.AgentUid));
					return true;
				case EventID.eMonitorAgentTeamStartRequest:
				case EventID.eMonitorAgentTeamStopRequest:
				case EventID.eMonitorAllAgentTeamsRequest:
					bool all = id == (int)EventID.eMonitorAllAgentTeamsRequest, start = id == (int)EventID.eMonitorAgentTeamStartRequest;
					if (all) request.GetValueBool(Enum_CtiOs.CTIOS_STARTMONITORING, out start);
					else Confirm(c, id, uid);
					if (all) w.AllTeams = start; else w.Team = start;
					if (start) foreach (Client m in Team(c, all)) SendMonitoredState(c, w, m);
					return true;
				case EventID.eSuperviseCallRequest:
					request.GetValueString(Enum_CtiOs.CTIOS_CALLREFERENCE, out string callUid);
					request.GetValueInt(Enum_CtiOs.CTIOS_ACTIONCODE, out int action);
					if (callUid == null || !m_calls.TryGetValue(callUid, out CallInfo supervised)) { Fail(c, id, uid, FailureCode.eUnknownObjectID); return true; }
					Confirm(c, id, uid);
					// Barge-in: the supervisor joins the call. Intercept: it joins and the agents
					// on the call leave. Clear, monitor and whisper change nothing here.
					if (action != (int)SupervisoryAction.eSupervisorBargeIn && action != (int)SupervisoryAction.eSupervisorIntercept) return true;
					Join(supervised, c.Instrument, null);
					Notify(supervised, action == (int)SupervisoryAction.eSupervisorBargeIn ? EventID.eCallConferencedEvent : EventID.eCallTransferredEvent);
					if (action == (int)SupervisoryAction.eSupervisorIntercept)
						foreach (string party in supervised.Parties.ToArray())
							if (party != c.Instrument) Leave(supervised, party);
					return true;
				case EventID.eEmergencyCallRequest:
					EmergencyCall(c, id, uid, request);
					return true;
				case EventID.eSendChatMessageReq:
					// The request names the addressed agent under AgentID; the chat event names
					// the sender there and carries the request's other keys as they came.
					request.GetValueString(Enum_CtiOs.CTIOS_AGENTID, out string addressee);
					List<Client> to = m_clients.FindAll(m => m != c && m.AgentId != null && m.AgentId == addressee);
					if (to.Count == 0) { Fail(c, id, uid, FailureCode.eUnknownObjectID); return true; }
					Send(c, Message(EventID.eSendChatMessageConf, uid));
					foreach (Client m in to)
					{
						Arguments chat = (Arguments)request.Clone();
						chat.SetValue(Enum_CtiOs.CTIOS_EVENTID, (int)EventID.eChatMessageEvent);
						chat.SetValue(Enum_CtiOs.CTIOS_UNIQUEOBJECTID, m.AgentUid);
						chat.SetValue(Enum_CtiOs.CTIOS_AGENTID, c.AgentId);
						Send(m, chat);
					}
					return true;
			}
			return false;
		}

		/// <summary>
		/// An emergency call: the sessions that monitor the agent are told, and the call goes to the
		/// first of their logged-in agents. With no one monitoring the agent, nothing is done.
		/// </summary>
		private void EmergencyCall(Client c, int id, string uid, Arguments request)
		{
			List<Client> supervisors = Team(c, true).FindAll(m => m_watches.TryGetValue(m, out Watch watch) && Monitors(m, watch, c));
			if (supervisors.Count == 0) { Fail(c, id, uid, FailureCode.eInvalidObjectState); return; }
			Confirm(c, id, uid);
			request.GetValueString(Enum_CtiOs.CTIOS_CALLREFERENCE, out string reference);
			foreach (Client supervisor in supervisors)
			{
				Introduce(supervisor, m_watches[supervisor], c);
				Arguments emergency = AgentMessage(c, EventID.eEmergencyCallEvent);
				if (reference != null) emergency.SetValue(Enum_CtiOs.CTIOS_CALLREFERENCE, reference);
				Send(supervisor, emergency);
			}
			MakeCall(c, supervisors[0].Instrument);
		}

		/// <summary>A supervisor's team: the other agents logged in on its peripheral, or on any.</summary>
		private List<Client> Team(Client supervisor, bool allTeams)
		{
			return m_clients.FindAll(m => m != supervisor && m.AgentId != null && m_agentStates[m.AgentId] != (int)AgentState.eLogout
				&& (allTeams || m.PeripheralId == supervisor.PeripheralId));
		}

		private static bool Monitors(Client supervisor, Watch w, Client agent)
		{
			return w.Agents.Contains(agent.AgentId) || w.AllTeams || (w.Team && agent.PeripheralId == supervisor.PeripheralId);
		}

		/// <summary>
		/// eMonitoredAgentInfoEvent, from which a supervisor's session makes an Agent object for
		/// another agent; sent once per agent.
		/// </summary>
		private void Introduce(Client supervisor, Watch w, Client agent)
		{
			if (!w.Known.Add(agent.AgentUid)) return;
			Arguments info = AgentMessage(agent, EventID.eMonitoredAgentInfoEvent);
			info.SetValue(Enum_CtiOs.CTIOS_AGENTSTATE, m_agentStates[agent.AgentId]);
			Send(supervisor, info);
		}

		private void SendMonitoredState(Client supervisor, Watch w, Client agent)
		{
			Introduce(supervisor, w, agent);
			Arguments state = Message(EventID.eMonitoredAgentStateChange, agent.AgentUid);
			state.SetValue(Enum_CtiOs.CTIOS_AGENTREFERENCE, agent.AgentId);
			state.SetValue(Enum_CtiOs.CTIOS_AGENTSTATE, m_agentStates[agent.AgentId]);
			Send(supervisor, state);
		}

		/// <summary>The object ids of the skill groups of a client's agent.</summary>
		private static List<string> GroupsOf(Client c)
		{
			List<string> groups = new List<string>();
			foreach (KeyValuePair<string, string[]> group in s_skillGroups)
				if (group.Key.StartsWith(c.PeripheralId + ".") && Array.IndexOf(group.Value, c.AgentId) >= 0) groups.Add("skillgroup." + group.Key);
			return groups;
		}

		/// <summary>The number of calls that an agent's instrument is on.</summary>
		private int CallsOf(string agentId)
		{
			int calls = 0;
			foreach (CallInfo call in m_calls.Values)
				if (m_clients.Exists(m => m.AgentId == agentId && call.Parties.Contains(m.Instrument))) calls++;
			return calls;
		}

		private Arguments AgentStatistics(Client c)
		{
			Arguments stats = AgentMessage(c, EventID.eOnNewAgentStatisticsEvent);
			stats.SetValue(Enum_CtiOs.CTIOS_AGENTSTATE, m_agentStates[c.AgentId]);
			stats.SetValue("CallsInProgress", CallsOf(c.AgentId));
			return stats;
		}

		/// <summary>A skill group's statistics, counted over its agents' states and calls.</summary>
		private Arguments SkillGroupStatistics(string group)
		{
			string[] parts = group.Split('.');
			Arguments stats = Message(EventID.eOnNewSkillGroupStatisticsEvent, group);
			stats.SetValue(Enum_CtiOs.CTIOS_PERIPHERALID, int.Parse(parts[1]));
			stats.SetValue(Enum_CtiOs.CTIOS_SKILLGROUPNUMBER, int.Parse(parts[2]));
			int loggedOn = 0, ready = 0, notReady = 0, calls = 0;
			if (s_skillGroups.TryGetValue(parts[1] + "." + parts[2], out string[] agents))
				foreach (string agentId in agents)
				{
					int state = m_agentStates.TryGetValue(agentId, out int s) ? s : (int)AgentState.eLogout;
					if (state != (int)AgentState.eLogout) loggedOn++;
					if (state == (int)AgentState.eAvailable) ready++;
					if (state == (int)AgentState.eNotReady) notReady++;
					calls += CallsOf(agentId);
				}
			stats.SetValue("AgentsLoggedOn", loggedOn);
			stats.SetValue("AgentsReady", ready);
			stats.SetValue("AgentsNotReady", notReady);
			stats.SetValue("CallsInProgress", calls);
			return stats;
		}

		private void RefreshStatistics()
		{
			foreach (Client c in m_clients.ToArray())
				if (m_watches.TryGetValue(c, out Watch w))
				{
					if (w.AgentStatistics) Send(c, AgentStatistics(c));
					foreach (string group in w.SkillGroups) Send(c, SkillGroupStatistics(group));
				}
		}

		/// <summary>
		/// The desktop settings in DesktopSettings.txt beside the stand-in: a line "a/b/c = value"
		/// puts the value (a number, else text) under c in table b in table a; '#' starts a comment.
		/// </summary>
		private static Arguments DesktopSettings()
		{
			Arguments settings = new Arguments();
			foreach (string line in File.ReadAllLines(Path.Combine(AppContext.BaseDirectory, "DesktopSettings.txt")))
			{
				string[] pair = line.Split('=', 2);
				if (line.StartsWith("#") || pair.Length < 2) continue;
				string[] path = pair[0].Trim().Split('/');
				Arguments table = settings;
				for (int i = 0; i < path.Length - 1; i++)
				{
					if (!table.GetValueArray(path[i], out Arguments inner)) table.SetValue(path[i], inner = new Arguments());
					table = inner;
				}
				string value = pair[1].Trim();
				if (int.TryParse(value, out int number)) table.SetValue(path[^1], number);
				else table.SetValue(path[^1], value);
			}
			return settings;
		}
	}
}
