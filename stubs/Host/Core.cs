// Stand-in for the host's help system and command-line settings.
using torneTec.SystemDesk.HostStandIn;

namespace torneTec.SystemDesk.Core
{
    public interface IHelpContext
    {
        void Show();
    }

    public static class HelpManager
    {
        public static IHelpContext CreateHelpContext(int mainModule, int subModule, int topic)
        {
            return new HelpContext(mainModule + "/" + subModule + "/" + topic);
        }
    }

    public static class CommandLineManager
    {
        public static bool BatchMode { get; set; }
    }
}
