using torneTec.SystemDesk.Core;

namespace torneTec.SystemDesk.Components.SimulatorControl.Messages
{
    public class OsaFileIsCorruptedMessage : RawMessage
    {
        /// <summary>
        /// Creates an instance of OsaFileIsCorruptedMessage
        /// </summary>
        /// <param name="pathToOsaFile">Path to the OSA file managed by SystemDesk.</param>
        /// <param name="pathToOsaFileLink">Link info for file.</param>
        public OsaFileIsCorruptedMessage(string pathToOsaFile, string pathToOsaFileLink) :
            base(Severity.Error)
        {
            this.ModuleName = "SimulatorControl";
            this.MainModuleNumber = 98;
            this.SubModuleNumber = 1000;
            // Code 148 is paired with Text format, unlike the dialog messages, so this error
            // appears as text with a linked path.
            base.MessageCode = 148;
            base.DialogFormat = DialogFormat.Text;
            AddParameter(pathToOsaFile, pathToOsaFileLink);
        }
    }
}
