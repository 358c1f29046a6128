/*
 * Builds a dialog-format error for a module wrapper that could not be created, naming the module
 * reference type as plain text.
 */
using torneTec.SystemDesk.Core;

namespace torneTec.SystemDesk.Components.SimulatorControl.Messages
{
    public class ModuleWrapperCreationFailedMessage : RawMessage
    {
        /// <summary>
        /// Creates an instance of ModuleWrapperCreationFailedMessage.
        /// </summary>
        public ModuleWrapperCreationFailedMessage(string moduleReferenceType) :
            base(Severity.Error)
        {
            this.ModuleName = "SimulatorControl";
            this.MainModuleNumber = 98;
            this.SubModuleNumber = 1000;
            // Code 129 under module 98/1000. The reference type is added without any link info.
            base.MessageCode = 129;
            base.DialogFormat = DialogFormat.Dialog;
            AddParameter(moduleReferenceType);
        }
    }
}
