/*
 * Builds an information message in dialog format with no parameters, code 132, for a VEOS
 * simulator being attached.
 */
using torneTec.SystemDesk.Core;

namespace torneTec.SystemDesk.Components.SimulatorControl.Messages
{
    public class VeosSimulatorAttachedMessage : RawMessage
    {
        /// <summary>
        /// Creates an instance of VeosSimulatorAttachedMessage.
        /// </summary>
        public VeosSimulatorAttachedMessage():
            base(Severity.Information)
        {
            this.ModuleName = "SimulatorControl";
            this.MainModuleNumber = 98;
            this.SubModuleNumber = 1000;
            // Code 132 pairs with 133, used by the detached message, which has warning severity
            // instead.
            base.MessageCode = 132;
            base.DialogFormat = DialogFormat.Dialog;
        }
    }
}
