/*
 * Builds a text-format error, code 145, that a VPU could not be added to a simulation system,
 * naming the VPU without link info.
 */
using torneTec.SystemDesk.Core;

namespace torneTec.SystemDesk.Components.SimulatorControl.Messages
{
    public class VpuCouldNotBeAddedToSimulationSystemMessage : RawMessage
    {
        /// <summary>
        /// Creates an instance of VpuCouldNotBeAddedToSimulationSystemMessage.
        /// </summary>
        public VpuCouldNotBeAddedToSimulationSystemMessage(string vpuName) :
            base(Severity.Error)
        {
            this.ModuleName = "SimulatorControl";
            this.MainModuleNumber = 98;
            this.SubModuleNumber = 1000;
            base.MessageCode = 145;
            base.DialogFormat = DialogFormat.Text;
            // Only the name is passed here, unlike the code size warning, which takes the VPU with
            // its link.
            AddParameter(vpuName);
        }
    }
}
