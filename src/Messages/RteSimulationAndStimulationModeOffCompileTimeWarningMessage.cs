/*
 * Builds a summary-format, compile-time warning that RTE simulation and stimulation mode is off.
 * It names the ECU configuration and the RTE configuration, each with its link.
 */
using torneTec.SystemDesk.Core;

namespace torneTec.SystemDesk.Components.SimulatorControl.Messages
{
    public class RteSimulationAndStimulationModeOffCompileTimeWarningMessage : RawMessage
    {
        /// <summary>
        /// Creates an instance of RteSimulationAndStimulationModeOffCompileTimeWarningMessage.
        /// </summary>
        public RteSimulationAndStimulationModeOffCompileTimeWarningMessage(string ecuConfiguration, string linkInfo, string rteConfiguration,string rteLink) : base(Severity.Warning)
        {
            this.ModuleName = "SimulatorControl";
            this.MainModuleNumber = 98;
            this.SubModuleNumber = 1000;
            base.MessageCode = 83;
            base.DialogFormat = DialogFormat.Summary;
            // The ECU configuration is added before the RTE configuration. Code 83 starts the run
            // of codes 83 to 85 used by these RTE mode messages.
            AddParameter(ecuConfiguration,linkInfo);
            AddParameter(rteConfiguration,rteLink);
        }
    }

}
