// Stand-in for the licence manager: a licence server that always refuses. No licence is ever available; no key, setting or switch passes it.
namespace torneTec.SystemDesk.Core
{
    public enum LicenseType
    {
        RTE_BASE,
        SIMULATOR_SYSTEMDESK,
        ECUCODEGENERATION_BUILD_DESIGNER
    }

    public class LicenseObject
    {
        private LicenseObject()
        {
        }

        public bool CheckLicense()
        {
            return false;
        }

        public void ReleaseLicense()
        {
        }
    }

    public static class LMCouple
    {
        public static LicenseObject CreateOrGetLicense(LicenseType type, int count, bool wait, out bool isNewLicense)
        {
            isNewLicense = false;
            return null;
        }
    }
}
