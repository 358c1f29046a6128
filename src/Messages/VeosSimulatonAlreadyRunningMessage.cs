/*
 * Builds a dialog error with no parameters, code 150, for a VEOS simulation that is already
 * running.
 */
using torneTec.SystemDesk.Core;

namespace torneTec.SystemDesk.Components.SimulatorControl.Messages
{
    public class VeosSimulatonAlreadyRunningMessage : RawMessage
    {
        /// <summary>
        /// Creates an instance of VeosSimulatonAlreadyRunningMessage.
        /// </summary>
        public VeosSimulatonAlreadyRunningMessage():
            base(Severity.Error)
        {
            this.ModuleName = "SimulatorControl";
            this.MainModuleNumber = 98;
            this.SubModuleNumber = 1000;
            // This VEOS error is separate from SimulationStartDuringSimulationMessage, which uses
            // code 91.
            base.MessageCode = 150;
            base.DialogFormat = DialogFormat.Dialog;
        }
    }
}
