/*
 * Builds a dialog error, code 134, for a simulation that could not be prepared for start, carrying
 * exception text as one plain parameter.
 */
using torneTec.SystemDesk.Core;

namespace torneTec.SystemDesk.Components.SimulatorControl.Messages
{
    public class VeosUnableToPrepareSimulationForStartMessage : RawMessage
    {
        /// <summary>
        /// Creates an instance of VeosUnableToPrepareSimulationForStartMessage.
        /// </summary>
        public VeosUnableToPrepareSimulationForStartMessage(string exceptionText):
            base(Severity.Error)
        {
            this.ModuleName = "SimulatorControl";
            this.MainModuleNumber = 98;
            this.SubModuleNumber = 1000;
            base.MessageCode = 134;
            base.DialogFormat = DialogFormat.Dialog;
            // This has the same shape as VeosExceptionMessage (code 152): one text parameter with
            // no link.
            AddParameter(exceptionText);
        }
    }
}
