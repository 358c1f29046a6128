/*
 * Checks that the host publishes ISimulatorControl. The tests run one at a time because they share
 * static state such as MessageForwarder and GuiCommandHelper.
 */
using torneTec.SystemDesk.Components;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SimulatorControl.Tests
{
    public class ComponentTests
    {
        [Fact]
        public void ComponentPublishesTheSimulatorControlService()
        {
            using (var test = new TestHost())
            {
                Assert.IsAssignableFrom<ISimulatorControl>(test.SimulatorControl);
            }
        }
    }
}
