/*
 * Builds a dialog error that an SWC could not be mapped to an ECU, naming both with their link
 * info.
 */
using torneTec.SystemDesk.Core;

namespace torneTec.SystemDesk.Components.SimulatorControl.Messages
{
    /// <summary>
    /// UnableToMapSwcToEcuMessage
    /// </summary>
    public class UnableToMapSwcToEcuMessage : RawMessage
    {
        /// <summary>
        /// Creates an instance of UnableToMapSwcToEcuMessage
        /// </summary>
        public UnableToMapSwcToEcuMessage(string swc, string swcLink, string ecu, string ecuLink) :
            base(Severity.Error)
        {
            this.ModuleName = "SimulatorControl";
            this.MainModuleNumber = 98;
            this.SubModuleNumber = 1000;
            base.MessageCode = 88;
            base.DialogFormat = DialogFormat.Dialog;
            // The SWC pair is added before the ECU pair, following the constructor's order of swc,
            // swcLink, ecu, ecuLink.
            AddParameter(swc, swcLink);
            AddParameter(ecu, ecuLink);
        }
    }

}
