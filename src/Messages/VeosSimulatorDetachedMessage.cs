/*
 * Builds a dialog warning with no parameters, code 133, for a VEOS simulator being detached.
 */
using torneTec.SystemDesk.Core;

namespace torneTec.SystemDesk.Components.SimulatorControl.Messages
{
    public class VeosSimulatorDetachedMessage : RawMessage
    {
        /// <summary>
        /// Creates an instance of VeosSimulatorDetachedMessage.
        /// </summary>
        public VeosSimulatorDetachedMessage():
            base(Severity.Warning)
        {
            this.ModuleName = "SimulatorControl";
            this.MainModuleNumber = 98;
            this.SubModuleNumber = 1000;
            // Detaching is reported as a warning, while attaching (132) is only information.
            base.MessageCode = 133;
            base.DialogFormat = DialogFormat.Dialog;
        }
    }
}
