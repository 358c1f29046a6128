/*
 * Builds the error message for a license that is not valid for VFB, with the license type as its
 * single text parameter.
 */
using torneTec.SystemDesk.Core;

namespace torneTec.SystemDesk.Components.SimulatorControl.Messages
{
    /// <summary>
    /// LicenseForVfbNotValidErrorMessage
    /// </summary>
    public class LicenseForVfbNotValidErrorMessage : RawMessage
    {
        /// <summary>
        /// Creates an instance of LicenseForVfbNotValidErrorMessage.
        /// </summary>
        public LicenseForVfbNotValidErrorMessage(string licenseType) :
            base(Severity.Error)
        {
            this.ModuleName = "SimulatorControl";
            this.MainModuleNumber = 98;
            this.SubModuleNumber = 1000;
            // Code 96 pairs with 95 of the run license error. The two classes differ only in this
            // code.
            base.MessageCode = 96;
            base.DialogFormat = DialogFormat.Text;
            AddParameter(licenseType);
        }
    }

}
