/*
 * Builds a dialog error with no parameters, code 151, for a refresh attempted while a simulation
 * is running.
 */
using torneTec.SystemDesk.Core;

namespace torneTec.SystemDesk.Components.SimulatorControl.Messages
{
    public class VeosRefreshNotPossibleDuringRunningSimulation : RawMessage
    {
        /// <summary>
        /// Creates an instance of VeosRefreshNotPossibleDuringRunningSimulation.
        /// </summary>
        public VeosRefreshNotPossibleDuringRunningSimulation():
            base(Severity.Error)
        {
            this.ModuleName = "SimulatorControl";
            this.MainModuleNumber = 98;
            this.SubModuleNumber = 1000;
            // Code 151 follows 150, used by the already-running simulation error. Neither message
            // takes arguments.
            base.MessageCode = 151;
            base.DialogFormat = DialogFormat.Dialog;
        }
    }
}
