/*
 * Builds a dialog error with no parameters, code 130, for a failed communication with VEOS.
 */
using torneTec.SystemDesk.Core;

namespace torneTec.SystemDesk.Components.SimulatorControl.Messages
{
    public class VeosCommunicationErrorMessage : RawMessage
    {
        /// <summary>
        /// Creates an instance of VeosCommunicationErrorMessage.
        /// </summary>
        public VeosCommunicationErrorMessage():
            base(Severity.Error)
        {
            this.ModuleName = "SimulatorControl";
            this.MainModuleNumber = 98;
            this.SubModuleNumber = 1000;
            // Codes 130 to 141 all belong to VEOS messages, and so do 146 and 150 to 152.
            base.MessageCode = 130;
            base.DialogFormat = DialogFormat.Dialog;
        }
    }
}
