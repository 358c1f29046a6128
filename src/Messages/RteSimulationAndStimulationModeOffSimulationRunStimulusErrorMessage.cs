/*
 * Builds a summary-format error for a simulation run with a stimulus while RTE simulation and
 * stimulation mode is off. It names the VPU, the ECU configuration and the RTE, each with its
 * link.
 */
using torneTec.SystemDesk.Core;

namespace torneTec.SystemDesk.Components.SimulatorControl.Messages
{
    public class RteSimulationAndStimulationModeOffSimulationRunStimulusErrorMessage : RawMessage
    {
        /// <summary>
        /// Creates an instance of RteSimulationAndStimulationModeOffSimulationRunStimulusErrorMessage.
        /// </summary>
        public RteSimulationAndStimulationModeOffSimulationRunStimulusErrorMessage(string vpu, string vpuLink, string ecuConfiguration, string ecuConfigurationLink, string rte, string rteLink) : base(Severity.Error)
        {
            this.ModuleName = "SimulatorControl";
            this.MainModuleNumber = 98;
            this.SubModuleNumber = 1000;
            base.MessageCode = 85;
            base.DialogFormat = DialogFormat.Summary;
            // The three name and link pairs are added in the order VPU, ECU configuration, RTE,
            // which follows the order of the constructor's arguments.
            AddParameter(vpu, vpuLink);
            AddParameter(ecuConfiguration, ecuConfigurationLink);
            AddParameter(rte, rteLink);
        }
    }
}
