using Calranex.CtiOs.Cil;
using Calranex.CtiOs.Util.Keywords;
using Xunit;

public class SessionTests
{
	[Fact]
	public void AgentIsSetLoggedInAndChangesState()
	{
		using StandIn standIn = new StandIn();
		Listener ag = standIn.AgentSession("AG1", "9501", true);
		Assert.Equal(AgentState.eNotReady, ag.Agent.GetAgentState());
		Assert.Equal((int)AgentState.eNotReady, standIn.Server.GetAgentState("AG1"));
	}
}
