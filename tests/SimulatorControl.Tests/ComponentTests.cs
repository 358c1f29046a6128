using torneTec.SystemDesk.Components;
using torneTec.SystemDesk.HostStandIn;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SimulatorControl.Tests
{
    public class ComponentTests
    {
        [Fact]
        public void ComponentPublishesTheSimulatorControlService()
        {
            var host = new ComponentHost();
            host.Load(new SimulatorControlComponent());

            Assert.IsAssignableFrom<ISimulatorControl>(host.GetService(typeof(ISimulatorControl)));
            host.Shutdown();
        }
    }
}
