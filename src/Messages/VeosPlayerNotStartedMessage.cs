/*
 * Builds a text-format error with no parameters, code 146, for a VEOS player that did not start.
 */
using torneTec.SystemDesk.Core;

namespace torneTec.SystemDesk.Components.SimulatorControl.Messages
{
    public class VeosPlayerNotStartedMessage : RawMessage
    {
        /// <summary>
        /// Creates an instance of VeosPlayerNotStartedMessage.
        /// </summary>
        public VeosPlayerNotStartedMessage() :
            base(Severity.Error)
        {
            this.ModuleName = "SimulatorControl";
            this.MainModuleNumber = 98;
            this.SubModuleNumber = 1000;
            base.MessageCode = 146;
            // This is the only VEOS message that uses text format; the others here use dialog
            // format.
            base.DialogFormat = DialogFormat.Text;
        }
    }
}
