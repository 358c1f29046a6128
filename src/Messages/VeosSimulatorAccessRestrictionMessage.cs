/*
 * Builds a summary-format error that names the required and the current simulator access
 * restriction, both as plain text.
 */
using torneTec.SystemDesk.Core;

namespace torneTec.SystemDesk.Components.SimulatorControl.Messages
{
    public class VeosSimulatorAccessRestrictionMessage : RawMessage
    {
        /// <summary>
        /// Creates an instance of VeosSimulatorAccessRestrictionMessage.
        /// </summary>
        public VeosSimulatorAccessRestrictionMessage(string requiredAccessRestriction, string currentAccessRestriction):
            base(Severity.Error)
        {
            this.ModuleName = "SimulatorControl";
            this.MainModuleNumber = 98;
            this.SubModuleNumber = 1000;
            base.MessageCode = 128;
            base.DialogFormat = DialogFormat.Summary;
            // The required restriction is added first and the current one second. Code 128
            // identifies the message under module 98/1000.
            AddParameter(requiredAccessRestriction);
            AddParameter(currentAccessRestriction);
        }
    }
}
