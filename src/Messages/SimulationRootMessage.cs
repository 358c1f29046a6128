/*
 * Builds an information message in dialog format with code 90 and no parameters.
 */
using torneTec.SystemDesk.Core;

namespace torneTec.SystemDesk.Components.SimulatorControl.Messages
{
    public class SimulationRootMessage : RawMessage
    {
        /// <summary>
        /// Creates an instance of SimulationRootMessage.
        /// </summary>
        public SimulationRootMessage() :
            base(Severity.Information)
        {
            // Only code 90 sets this apart from VpuBuildRootMessage, which has the same severity
            // and format but uses code 89.
            this.ModuleName = "SimulatorControl";
            this.MainModuleNumber = 98;
            this.SubModuleNumber = 1000;
            base.MessageCode = 90;
            base.DialogFormat = DialogFormat.Dialog;
        }
    }
}
