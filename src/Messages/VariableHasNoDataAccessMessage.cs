/*
 * Builds a dialog error that a simulation variable has no data access, naming the variable and the
 * SWA element, each with its link.
 */
using torneTec.SystemDesk.Core;

namespace torneTec.SystemDesk.Components.SimulatorControl.Messages
{
    /// <summary>
    /// VariableHasNoDataAccessMessage
    /// </summary>
    public class VariableHasNoDataAccessMessage : RawMessage
    {
        /// <summary>
        /// Creates an instance of VariableHasNoDataAccessMessage.
        /// </summary>
        public VariableHasNoDataAccessMessage(string simulationVariable, string linkInfoSimulationVariable,
            string swaElement, string linkInfoSwaElement) :
            base(Severity.Error)
        {
            this.ModuleName = "SimulatorControl";
            this.MainModuleNumber = 98;
            this.SubModuleNumber = 1000;
            base.MessageCode = 110;
            base.DialogFormat = DialogFormat.Dialog;
            // Each name is paired with the link argument that directly follows it in the
            // constructor, the variable first and the SWA element second. Code 110 identifies this
            // message.
            AddParameter(simulationVariable, linkInfoSimulationVariable);
            AddParameter(swaElement, linkInfoSwaElement);
        }
    }

}
