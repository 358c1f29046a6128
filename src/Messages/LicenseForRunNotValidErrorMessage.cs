/*
 * Builds the error message for a license that is not valid for a run, with the license type as its
 * single text parameter.
 */
using torneTec.SystemDesk.Core;

namespace torneTec.SystemDesk.Components.SimulatorControl.Messages
{
    /// <summary>
    /// LicenseForRunNotValidErrorMessage
    /// </summary>
    public class LicenseForRunNotValidErrorMessage : RawMessage
    {
        /// <summary>
        /// Creates an instance of LicenseForRunNotValidErrorMessage.
        /// </summary>
        public LicenseForRunNotValidErrorMessage(string licenseType) :
            base(Severity.Error)
        {
            this.ModuleName = "SimulatorControl";
            this.MainModuleNumber = 98;
            this.SubModuleNumber = 1000;
            // Code 95 sits next to 96, which the matching VFB license error uses. Keep the two
            // codes distinct under module 98/1000.
            base.MessageCode = 95;
            base.DialogFormat = DialogFormat.Text;
            AddParameter(licenseType);
        }
    }

}
