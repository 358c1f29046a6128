/*
 * Builds a warning that no RTE configuration was found, naming the ECU configuration together with
 * ecuConfig.
 */
using torneTec.SystemDesk.Core;

namespace torneTec.SystemDesk.Components.SimulatorControl.Messages
{
    public class NoRteConfigurationFoundMessage : RawMessage
    {
        /// <summary>
        /// Creates an instance of NoRteConfigurationFoundMessage.
        /// </summary>
        public NoRteConfigurationFoundMessage(string ecuConfigurationName, string ecuConfig) :
            base(Severity.Warning)
        {
            this.ModuleName = "SimulatorControl";
            this.MainModuleNumber = 98;
            this.SubModuleNumber = 1000;
            base.MessageCode = 118;
            base.DialogFormat = DialogFormat.Dialog;
            // ecuConfig fills the second argument of this call, the same position the other
            // messages use for link info beside a name.
            AddParameter(ecuConfigurationName, ecuConfig);
        }
    }
}
