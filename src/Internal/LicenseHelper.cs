/*
 * Acquires, checks and releases the three licenses needed for building and running simulations.
 * Each license object is fetched on first use through LMCouple and cached in a static field until
 * ReleaseLicense releases it and clears the field. After that, the next check fetches it again.
 * CheckSimulationLicense combines the single ECU designer, RTE base and simulator checks and
 * reports one missing license name. The build, VFB and run checks wrap it, and when it fails they
 * submit and display an error message specific to their context.
 */
using torneTec.Common.MessageHandler;
using torneTec.SystemDesk.Components;
using torneTec.SystemDesk.Components.SimulatorControl.Messages;
using torneTec.SystemDesk.Core;

namespace torneTec.SystemDesk.Components.SimulatorControl.Internal
{
    internal static class LicenseHelper
    {
        /// <summary>
        /// Cached license objects: null means not yet acquired or already released, and a null
        /// after acquisition counts as a missing license.
        /// </summary>
        private static LicenseObject licenseObjectSim;
        private static LicenseObject licenseObjectSingleEcu;
        private static LicenseObject licenseObjectRteBase;

        internal static void ShutDown()
        {
            ReleaseObjects();
        }

        internal static void ReleaseObjects()
        {
            ReleaseLicense();
        }

        internal static void ReleaseLicense()
        {
            if (licenseObjectRteBase != null)
            {
                licenseObjectRteBase.ReleaseLicense();
                licenseObjectRteBase = null;
            }
            if (licenseObjectSingleEcu != null)
            {
                licenseObjectSingleEcu.ReleaseLicense();
                licenseObjectSingleEcu = null;
            }
            if (licenseObjectSim != null)
            {
                licenseObjectSim.ReleaseLicense();
                licenseObjectSim = null;
            }
        }

        /// <summary>
        /// Checks if the user is a current license for building the experiment.
        /// </summary>
        /// <returns>if the user has a valid license, returns true else false</returns>
        internal static bool CheckBuildLicense()
        {
            string missingLicense;
            bool result = CheckSimulationLicense(out missingLicense);
            if (!result)
            {
                IMessage message = MessageForwarder.SubmitAndReturnMessage(new LicenseForBuildNotValidErrorMessage(missingLicense));
                MessageForwarder.DisplayMessage(message);
            }
            return result;
        }

        /// <summary>
        /// Runs the same check as CheckBuildLicense, but on failure also returns a message helper
        /// built from the displayed message; rootMessage is null on success.
        /// </summary>
        internal static bool CheckVfbLicense(out IMessageHelper rootMessage)
        {
            rootMessage = null;
            string missingLicense;
            if (!CheckSimulationLicense(out missingLicense))
            {
                IMessage message = MessageForwarder.SubmitAndReturnMessage(new LicenseForVfbNotValidErrorMessage(missingLicense));
                MessageForwarder.DisplayMessage(message);

                rootMessage = MessageForwarder.CreateMessageHelper(message);
                return false;
            }
            return true;
        }

        internal static bool CheckSimulationLicense(out string missingLicense)
        {
            bool bResult = true;
            missingLicense = string.Empty;
            // The designer result seeds bResult and is never reset to true, so a missing designer
            // license fails the whole check even when the other two pass.
            bResult = CheckSingleEcuDesignerLicense(out missingLicense);
            GuiCommandHelper.ShowWaitCursor();

            if (licenseObjectRteBase == null)
            {
                bool isNewLicense;
                licenseObjectRteBase = LMCouple.CreateOrGetLicense(LicenseType.RTE_BASE, 1, false, out isNewLicense);
            }
            if (licenseObjectSim == null)
            {
                bool isNewLicense;
                licenseObjectSim = LMCouple.CreateOrGetLicense(LicenseType.SIMULATOR_SYSTEMDESK, 1, false, out isNewLicense);
            }

            // Only one name is reported, and later failures overwrite the designer's. With the
            // designer and simulator licenses missing but RTE base present, the result is false
            // and missingLicense names SIMULATOR_SYSTEMDESK; RTE base is checked before the
            // simulator.
            if (licenseObjectRteBase == null || !licenseObjectRteBase.CheckLicense())
            {
                missingLicense = LicenseType.RTE_BASE.ToString();
                bResult = false;
            }
            else if (licenseObjectSim == null || !licenseObjectSim.CheckLicense())
            {
                missingLicense = LicenseType.SIMULATOR_SYSTEMDESK.ToString();
                bResult = false;
            }


            GuiCommandHelper.ShowDefaultCursor();

            return bResult;
        }

        internal static bool CheckSingleEcuDesignerLicense(out string missingLicense)
        {
            bool bResult = true;
            missingLicense = string.Empty;
            // The cursor is restored before returning; when this is called from
            // CheckSimulationLicense, the wait cursor is shown again right after.
            GuiCommandHelper.ShowWaitCursor();
            if (licenseObjectSingleEcu == null)
            {
                bool bIsNewLicense;
                licenseObjectSingleEcu = LMCouple.CreateOrGetLicense(LicenseType.ECUCODEGENERATION_BUILD_DESIGNER, 1, false, out bIsNewLicense);
            }
            if (licenseObjectSingleEcu == null || !licenseObjectSingleEcu.CheckLicense())
            {
                missingLicense = LicenseType.ECUCODEGENERATION_BUILD_DESIGNER.ToString();
                bResult = false;
            }

            GuiCommandHelper.ShowDefaultCursor();

            return bResult;
        }

        internal static bool CheckAndDisplayLicense()
        {
            bool bResult = true;
            string missingLicense = string.Empty;

            // Same as CheckBuildLicense except for the run-specific error message.
            if (!CheckSimulationLicense(out missingLicense))
            {
                IMessage message = MessageForwarder.SubmitAndReturnMessage(new LicenseForRunNotValidErrorMessage(missingLicense));
                MessageForwarder.DisplayMessage(message);
                bResult = false;
            }
            return bResult;
        }
    }
}
