/*
 * Builds a summary-format error that a license is unavailable, naming the action that failed and
 * the license type.
 */
using torneTec.SystemDesk.Core;

namespace torneTec.SystemDesk.Components.SimulatorControl.Messages
{
    public class LicenseNotAvailableErrorMessage : RawMessage
    {
        /// <summary>
        /// Creates an instance of LicenseNotAvailableErrorMessage.
        /// </summary>
        public LicenseNotAvailableErrorMessage(string actionFailed, string licenseType) :
            base(Severity.Error)
        {
            this.ModuleName = "SimulatorControl";
            this.MainModuleNumber = 98;
            this.SubModuleNumber = 1000;
            base.MessageCode = 100;
            base.DialogFormat = DialogFormat.Summary;
            // Two separate single-argument calls add the action first and the license type second.
            // Swapping them would change the parameter order.
            AddParameter(actionFailed);
            AddParameter(licenseType);
        }
    }

}
