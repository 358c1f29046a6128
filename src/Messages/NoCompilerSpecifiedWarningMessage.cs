/*
 * Builds a warning that no compiler is specified, giving the compiler name as plain text and the
 * VPU with its link.
 */
using torneTec.SystemDesk.Core;

namespace torneTec.SystemDesk.Components.SimulatorControl.Messages
{
    public class NoCompilerSpecifiedWarningMessage : RawMessage
    {
        /// <summary>
        /// Creates an instance of NoCompilerSpecifiedWarningMessage.
        /// </summary>
        public NoCompilerSpecifiedWarningMessage(string compilerName, string vpu, string linkInfo) :
            base(Severity.Warning)
        {
            this.ModuleName = "SimulatorControl";
            this.MainModuleNumber = 98;
            this.SubModuleNumber = 1000;
            base.MessageCode = 87;
            base.DialogFormat = DialogFormat.Dialog;
            // The compiler name comes first and carries no link. The VPU and its link follow in a
            // second call.
            AddParameter(compilerName);
            AddParameter(vpu, linkInfo);
        }
    }
}
