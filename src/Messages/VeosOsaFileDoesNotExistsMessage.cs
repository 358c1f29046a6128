/*
 * Builds a dialog error that an OSA file does not exist, naming the file path as plain text and
 * the simulation system with its link.
 */
using torneTec.SystemDesk.Core;

namespace torneTec.SystemDesk.Components.SimulatorControl.Messages
{
    public class VeosOsaFileDoesNotExistsMessage : RawMessage
    {
        /// <summary>
        /// Creates an instance of VeosOsaFileDoesNotExistsMessage.
        /// </summary>
        public VeosOsaFileDoesNotExistsMessage(string osaFilePath, string  simulationSystemName, string simulationSystemLink):
            base(Severity.Error)
        {
            this.ModuleName = "SimulatorControl";
            this.MainModuleNumber = 98;
            this.SubModuleNumber = 1000;
            base.MessageCode = 136;
            base.DialogFormat = DialogFormat.Dialog;
            // The path has no link, unlike the OSA path warning, which encodes one with the kind
            // "url". The system name and its link follow in a second call.
            AddParameter(osaFilePath);
            AddParameter(simulationSystemName, simulationSystemLink);
        }
    }
}
