/*
 * Checks that the resources resolve: the description separator is a backslash followed by n, and
 * the build icon is 16 pixels wide.
 */
using torneTec.SystemDesk.Components.SimulatorControl.Properties;
using Xunit;

namespace SimulatorControl.Tests
{
    public class ResourcesTests
    {
        [Fact]
        public void ResourcesAreFoundUnderTheDesignerName()
        {
            Assert.Equal("\\n", Resources.DescriptionSeparator);
            Assert.Equal(16, Resources.BuildIcon.Width);
        }
    }
}
