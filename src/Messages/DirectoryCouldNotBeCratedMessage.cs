/*
 * Builds the error message for a directory that could not be created, with the directory path as
 * its only parameter.
 */
using torneTec.SystemDesk.Core;

namespace torneTec.SystemDesk.Components.SimulatorControl.Messages
{
    public class DirectoryCouldNotBeCratedMessage : RawMessage
    {
        /// <summary>
        /// Creates an instance of DirectoryCouldNotBeCratedMessage.
        /// </summary>
        public DirectoryCouldNotBeCratedMessage(string pathToDirectory):
            base(Severity.Error)
        {
            this.ModuleName = "SimulatorControl";
            this.MainModuleNumber = 98;
            this.SubModuleNumber = 1000;
            base.MessageCode = 142;
            base.DialogFormat = DialogFormat.Text;
            // The path is added without link info, unlike the OSA path warning, which encodes a
            // link.
            AddParameter(pathToDirectory);
        }
    }
}
