/*
 * Builds the error message for a build that could not be performed. It takes no arguments and adds
 * no parameters, so only severity, format, module numbers and code 143 describe it.
 */
using torneTec.SystemDesk.Core;

namespace torneTec.SystemDesk.Components.SimulatorControl.Messages
{
    public class BuildCouldNotBePerformedMessage : RawMessage
    {
        /// <summary>
        /// Creates an instance of BuildCouldNotBePerformedMessage.
        /// </summary>
        public BuildCouldNotBePerformedMessage():
            base(Severity.Error)
        {
            this.ModuleName = "SimulatorControl";
            this.MainModuleNumber = 98;
            this.SubModuleNumber = 1000;
            base.MessageCode = 143;
            base.DialogFormat = DialogFormat.Text;
        }
    }
}
