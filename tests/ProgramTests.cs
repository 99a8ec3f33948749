using System.Threading;
using Calranex.CtiOs.Cil;
using MultiplyCtiosSessionTest;
using Xunit;

public class ProgramTests
{
	[Fact]
	public void ConnectorConnectsLogsItsAgentInOnItsInstrumentAndDisconnects()
	{
		using StandIn standIn = new StandIn();
		CtiosConnector connector = new CtiosConnector { host = "127.0.0.1", port = standIn.Server.Port.ToString(), login = "AG1", instrument = "9501" };
		Assert.True(connector.ConnectSession());
		// An agent-mode event before LoginAgent finds no agent to log in.
		connector.OnEvent(connector.ConnectorSession, new EventPublisher.EventPublisherEventArgs((int)EventID.eSetAgentModeEvent, new Arguments()));
		Assert.True(connector.LoginAgent());
		Assert.True(SpinWait.SpinUntil(() => connector.DeviceID == "9501" && standIn.Server.GetAgentState("AG1") == (int)AgentState.eNotReady, 10000));
		connector.Dispose();
		// Once the connection is closed, the stand-in has no agent on 9501 to offer a call to.
		Assert.True(SpinWait.SpinUntil(() => !standIn.Server.OfferCall("9501"), 5000));
	}
}
