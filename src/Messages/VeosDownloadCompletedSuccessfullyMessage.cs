/*
 * Builds an information message in dialog format that the VEOS download finished successfully,
 * naming the simulation system with its link.
 */
using torneTec.SystemDesk.Core;

namespace torneTec.SystemDesk.Components.SimulatorControl.Messages
{
    public class VeosDownloadCompletedSuccessfullyMessage : RawMessage
    {
        /// <summary>
        /// Creates an instance of VeosDownloadCompletedSuccessfullyMessage
        /// </summary>
        public VeosDownloadCompletedSuccessfullyMessage(string simulationSystenName, string simulationSystemLink) :
            base(Severity.Information)
        {
            this.ModuleName = "SimulatorControl";
            this.MainModuleNumber = 98;
            this.SubModuleNumber = 1000;
            // Code 140 pairs with 137, used by the starting-download message, which takes the same
            // name and link arguments.
            base.MessageCode = 140;
            base.DialogFormat = DialogFormat.Dialog;
            AddParameter(simulationSystenName,simulationSystemLink);
        }
    }
}
