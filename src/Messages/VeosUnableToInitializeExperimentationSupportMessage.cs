/*
 * Builds a dialog error with no parameters, code 139, for experimentation support that could not
 * be initialized.
 */
using torneTec.SystemDesk.Core;

namespace torneTec.SystemDesk.Components.SimulatorControl.Messages
{
    public class VeosUnableToInitializeExperimentationSupportMessage : RawMessage
    {
        /// <summary>
        /// Creates an instance of VeosUnableToInitializeExperimentationSupportMessage.
        /// </summary>
        public VeosUnableToInitializeExperimentationSupportMessage():
            base(Severity.Error)
        {
            this.ModuleName = "SimulatorControl";
            this.MainModuleNumber = 98;
            this.SubModuleNumber = 1000;
            // Code 139 follows 138, used by the system builder initialization error. Neither
            // message carries any details.
            base.MessageCode = 139;
            base.DialogFormat = DialogFormat.Dialog;
        }
    }
}
