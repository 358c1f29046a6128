/*
 * Builds an information message in dialog format with code 89 and no parameters.
 */
using torneTec.SystemDesk.Core;

namespace torneTec.SystemDesk.Components.SimulatorControl.Messages
{
    public class VpuBuildRootMessage : RawMessage
    {
        /// <summary>
        /// Creates an instance of VpuBuildRootMessage.
        /// </summary>
        public VpuBuildRootMessage() :
            base(Severity.Information)
        {
            this.ModuleName = "SimulatorControl";
            this.MainModuleNumber = 98;
            this.SubModuleNumber = 1000;
            // Code 89 precedes the 90 used by the simulation root message, and both have
            // information severity.
            base.MessageCode = 89;
            base.DialogFormat = DialogFormat.Dialog;
        }
    }
}
