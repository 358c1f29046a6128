/*
 * Builds the error message for an OSA file that could not be accessed, naming the system together
 * with its link info in a single AddParameter call.
 */
using torneTec.SystemDesk.Core;

namespace torneTec.SystemDesk.Components.SimulatorControl.Messages
{
    public class AccessToOsaFileFailedMessage : RawMessage
    {
        /// <summary>
        /// Creates an instance of AccessToOsaFileFailedMessage
        /// </summary>
        public AccessToOsaFileFailedMessage(string systemName,string systemLink) :
            base(Severity.Error)
        {
            this.ModuleName = "SimulatorControl";
            this.MainModuleNumber = 98;
            this.SubModuleNumber = 1000;
            // Code 147 under module 98 and submodule 1000; no other SimulatorControl message in
            // this set uses it.
            base.MessageCode = 147;
            base.DialogFormat = DialogFormat.Text;
            AddParameter(systemName,systemLink);
        }
    }
}
