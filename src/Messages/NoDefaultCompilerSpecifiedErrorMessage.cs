/*
 * Builds a dialog error that no default compiler is specified for a VPU, which is passed with its
 * link info.
 */
using torneTec.SystemDesk.Core;

namespace torneTec.SystemDesk.Components.SimulatorControl.Messages
{
    public class NoDefaultCompilerSpecifiedErrorMessage : RawMessage
    {
        /// <summary>
        /// Creates an instance of NoDefaultCompilerSpecifiedErrorMessage.
        /// </summary>
        public NoDefaultCompilerSpecifiedErrorMessage(string vpu, string linkInfo) :
            base(Severity.Error)
        {
            this.ModuleName = "SimulatorControl";
            this.MainModuleNumber = 98;
            this.SubModuleNumber = 1000;
            // Code 86 is next to 87, used by the no-compiler warning, which also takes a compiler
            // name.
            base.MessageCode = 86;
            base.DialogFormat = DialogFormat.Dialog;
            AddParameter(vpu, linkInfo);
        }
    }
}
