/*
 * Builds a dialog error with no parameters, code 138, for a system builder that could not be
 * initialized.
 */
using torneTec.SystemDesk.Core;

namespace torneTec.SystemDesk.Components.SimulatorControl.Messages
{
    public class VeosUnableToInitializeSystemBuilderMessage : RawMessage
    {
        /// <summary>
        /// Creates an instance of VeosUnableToInitializeSystemBuilderMessage.
        /// </summary>
        public VeosUnableToInitializeSystemBuilderMessage():
            base(Severity.Error)
        {
            this.ModuleName = "SimulatorControl";
            this.MainModuleNumber = 98;
            this.SubModuleNumber = 1000;
            // Code 138 precedes 139 of the experimentation support error, and the two classes
            // differ only in this code.
            base.MessageCode = 138;
            base.DialogFormat = DialogFormat.Dialog;
        }
    }
}
