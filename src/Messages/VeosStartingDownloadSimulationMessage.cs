/*
 * Builds an information message in dialog format, code 137, that a download of the simulation is
 * starting, naming the simulation system with its link.
 */
using torneTec.SystemDesk.Core;

namespace torneTec.SystemDesk.Components.SimulatorControl.Messages
{
    public class VeosStartingDownloadSimulationMessage : RawMessage
    {
        /// <summary>
        /// Creates an instance of VeosStartingDownloadSimulationMessage.
        /// </summary>
        public VeosStartingDownloadSimulationMessage(string simulationSystemName, string simulationSystemLink) :
            base(Severity.Information)
        {
            this.ModuleName = "SimulatorControl";
            this.MainModuleNumber = 98;
            this.SubModuleNumber = 1000;
            base.MessageCode = 137;
            base.DialogFormat = DialogFormat.Dialog;
            // The completed-download message, code 140, takes the same name and link arguments.
            AddParameter(simulationSystemName, simulationSystemLink);
        }
    }
}
