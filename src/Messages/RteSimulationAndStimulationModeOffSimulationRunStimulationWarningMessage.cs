/*
 * Builds a details-format warning that RTE simulation and stimulation mode is off for a simulation
 * run with stimulation. It names the VPU and the ECU configuration, each with its link.
 */
using torneTec.SystemDesk.Core;

namespace torneTec.SystemDesk.Components.SimulatorControl.Messages
{
    public class RteSimulationAndStimulationModeOffSimulationRunStimulationWarningMessage : RawMessage
    {
        /// <summary>
        /// Creates an instance of RteSimulationAndStimulationModeOffSimulationRunStimulationWarningMessage.
        /// </summary>
        public RteSimulationAndStimulationModeOffSimulationRunStimulationWarningMessage(string vpu, string linkVpu, string ecuConfiguration, string linkEcu):base(Severity.Warning)
        {
            this.ModuleName = "SimulatorControl";
            this.MainModuleNumber = 98;
            this.SubModuleNumber = 1000;
            // Code 84 lies between the compile-time warning (83) and the stimulus error (85). This
            // is the only message here that uses the details format.
            base.MessageCode = 84;
            base.DialogFormat = DialogFormat.Details;
            AddParameter(vpu,linkVpu);
            AddParameter(ecuConfiguration,linkEcu);
        }
    }
}
