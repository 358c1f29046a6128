/*
 * Builds an information message in dialog format, code 135, that a simulation is starting, naming
 * the simulation with its link.
 */
using torneTec.SystemDesk.Core;

namespace torneTec.SystemDesk.Components.SimulatorControl.Messages
{
    public class VeosStartingSimulationMessage : RawMessage
    {
        /// <summary>
        /// Creates an instance of VeosStartingSimulationMessage.
        /// </summary>
        public VeosStartingSimulationMessage(string simulation,string simulationLink) :
            base(Severity.Information)
        {
            this.ModuleName = "SimulatorControl";
            this.MainModuleNumber = 98;
            this.SubModuleNumber = 1000;
            base.MessageCode = 135;
            base.DialogFormat = DialogFormat.Dialog;
            // The name and link are given together in one call, as in the starting-download
            // message.
            AddParameter(simulation,simulationLink);
        }
    }
}
