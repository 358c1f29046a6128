/*
 * Builds a dialog error with no parameters, code 131, for an invalid VEOS resource path. The path
 * itself is not added to the message.
 */
using torneTec.SystemDesk.Core;

namespace torneTec.SystemDesk.Components.SimulatorControl.Messages
{
    public class VeosInvalidResourcePathMessage : RawMessage
    {
        /// <summary>
        /// Creates an instance of VeosInvalidResourcePathMessage.
        /// </summary>
        public VeosInvalidResourcePathMessage():
            base(Severity.Error)
        {
            this.ModuleName = "SimulatorControl";
            this.MainModuleNumber = 98;
            this.SubModuleNumber = 1000;
            // Code 131 follows 130, used by the VEOS communication error.
            base.MessageCode = 131;
            base.DialogFormat = DialogFormat.Dialog;
        }
    }
}
