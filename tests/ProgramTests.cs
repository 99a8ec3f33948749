using System.Threading;
using Calranex.CtiOs.Cil;
using MultiplyCtiosSessionTest;
using Xunit;

public class ProgramTests
{
	[Fact]
	public void ConnectorConnectsAndLogsItsAgentInOnItsInstrument()
	{
		using StandIn standIn = new StandIn();
		CtiosConnector connector = new CtiosConnector { host = "127.0.0.1", port = standIn.Server.Port.ToString(), login = "AG1", instrument = "9501" };
		Assert.True(connector.ConnectSession());
		Assert.True(connector.LoginAgent());
		Assert.True(SpinWait.SpinUntil(() => connector.DeviceID == "9501" && standIn.Server.GetAgentState("AG1") == (int)AgentState.eNotReady, 10000));
	}
}
