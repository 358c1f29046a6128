/*
 * Builds a dialog-format warning that code size information conflicts with the RTE trace option
 * for one VPU, which is passed with its link.
 */
using torneTec.SystemDesk.Core;

namespace torneTec.SystemDesk.Components.SimulatorControl.Messages
{
    public class CodeSizeInformationNotCompatibleWithRteTraceOptionMessage : RawMessage
    {
        /// <summary>
        /// Creates an instance of CodeSizeInformationNotCompatibleWithRteTraceOptionMessage
        /// </summary>
        public CodeSizeInformationNotCompatibleWithRteTraceOptionMessage(string vpuName, string vpuLink)
            : base(Severity.Warning)
        {
            this.ModuleName = "SimulatorControl";
            this.MainModuleNumber = 98;
            this.SubModuleNumber = 1000;
            // Code 126 under module 98/1000 identifies this warning, and no other message here
            // uses it.
            base.MessageCode = 126;
            base.DialogFormat = DialogFormat.Dialog;
            AddParameter(vpuName,vpuLink);
        }
    }
}
