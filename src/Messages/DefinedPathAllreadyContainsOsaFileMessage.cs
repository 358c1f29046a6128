/*
 * Builds a warning that the chosen path already holds an OSA file. Unlike most messages here, it
 * derives the link info itself from the path.
 */
using torneTec.SystemDesk.Core;

namespace torneTec.SystemDesk.Components.SimulatorControl.Messages
{
    public class DefinedPathAllreadyContainsOsaFileMessage : RawMessage
    {
        /// <summary>
        /// Creates an instance of DefinedPathAllreadyContainsOsaFileMessage.
        /// </summary>
        public DefinedPathAllreadyContainsOsaFileMessage(string pathToOsaFile) :
            base(Severity.Warning)
        {
            this.ModuleName = "SimulatorControl";
            this.MainModuleNumber = 98;
            this.SubModuleNumber = 1000;
            base.MessageCode = 144;
            base.DialogFormat = DialogFormat.Text;
            // The link is encoded from the path with the kind "url", so callers pass only the
            // plain path, which serves both as the text and as the source of the link.
            string pathToOsaFileLink = MessageForwarder.EncodeParameterLinkInfo("url", pathToOsaFile);
            AddParameter(pathToOsaFile, pathToOsaFileLink);
        }
    }
}
