/*
 * Builds a dialog error, code 149, for a VECU container export that failed. It takes no arguments
 * and adds no parameters.
 */
using torneTec.SystemDesk.Core;

namespace torneTec.SystemDesk.Components.SimulatorControl.Messages
{
    public class VecuContainerExportFailedMessage : RawMessage
    {
        /// <summary>
        /// Creates an instance of VecuContainerExportFailedMessage.
        /// </summary>
        public VecuContainerExportFailedMessage():
            base(Severity.Error)
        {
            this.ModuleName = "SimulatorControl";
            this.MainModuleNumber = 98;
            this.SubModuleNumber = 1000;
            // Code 149 follows 148, used by the corrupted OSA file error, under the same module
            // numbers.
            base.MessageCode = 149;
            base.DialogFormat = DialogFormat.Dialog;
        }
    }
}
