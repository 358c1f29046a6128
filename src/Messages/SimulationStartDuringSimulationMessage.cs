/*
 * Builds a dialog error, code 91, for starting a simulation while one is already running. It
 * carries no parameters.
 */
using torneTec.SystemDesk.Core;

namespace torneTec.SystemDesk.Components.SimulatorControl.Messages
{
    public class SimulationStartDuringSimulationMessage : RawMessage
    {
        /// <summary>
        /// Creates an instance of SimulationStartDuringSimulationMessage.
        /// </summary>
        public SimulationStartDuringSimulationMessage() :
            base(Severity.Error)
        {
            this.ModuleName = "SimulatorControl";
            this.MainModuleNumber = 98;
            this.SubModuleNumber = 1000;
            // Code 91 follows 90 of the simulation root message under the same module numbers.
            base.MessageCode = 91;
            base.DialogFormat = DialogFormat.Dialog;
        }
    }
}
