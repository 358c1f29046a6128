/*
 * Builds a dialog warning, code 141, that a simulation system is already initialized, naming the
 * system with its link.
 */
using torneTec.SystemDesk.Core;

namespace torneTec.SystemDesk.Components.SimulatorControl.Messages
{
    public class VeosSimulationSystemIsAlreadyInitializedMessage:RawMessage
    {
        /// <summary>
        /// Creates the message for an already initialized simulation system.
        /// </summary>
        public VeosSimulationSystemIsAlreadyInitializedMessage(string simulationSystenName, string simulationSystemLink):
            base(Severity.Warning)
        {
            this.ModuleName = "SimulatorControl";
            this.MainModuleNumber = 98;
            this.SubModuleNumber = 1000;
            // This case is a warning, while the initialization failures with codes 138 and 139 are
            // errors.
            base.MessageCode = 141;
            base.DialogFormat = DialogFormat.Dialog;
            AddParameter(simulationSystenName, simulationSystemLink);
        }
    }
}
