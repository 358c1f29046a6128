/*
 * Builds a dialog error, code 152, that shows exception text as a single plain parameter without
 * link info.
 */
using torneTec.SystemDesk.Core;

namespace torneTec.SystemDesk.Components.SimulatorControl.Messages
{
    /// <summary>
    /// VeosExceptionMessage
    /// </summary>
    public class VeosExceptionMessage : RawMessage
    {
        /// <summary>
        /// Creates an instance of VeosExceptionMessage
        /// </summary>
        public VeosExceptionMessage(string exceptionText) :
            base(Severity.Error)
        {
            this.ModuleName = "SimulatorControl";
            this.MainModuleNumber = 98;
            this.SubModuleNumber = 1000;
            base.MessageCode = 152;
            base.DialogFormat = DialogFormat.Dialog;
            // The text is handed to AddParameter as given. The constructor does not check it for
            // null or empty values.
            AddParameter(exceptionText);
        }
    }
}
