namespace torneTec.SystemDesk.Components.SimulatorControl.Messages
{
  using torneTec.SystemDesk.Components.SimulatorControl.Properties;
  using torneTec.SystemDesk.Core;

  /// <summary>
  /// Message which informs the user that the simulation progress is active for the selected ECU.
  /// This is possible since the resources of the translation file will be given directly.
  /// </summary>
  public class SimulationRunningMessage : RawMessage
  {
    /// <summary>
    /// The constructor of the SimulationRunningMessage class
    /// </summary>
    public SimulationRunningMessage()
      : base(Severity.Error)
    {
      // Code 15 takes no parameters; the message text alone identifies the condition.
      ModuleName = "SimulatorControl";
      MainModuleNumber = 98;
      SubModuleNumber = 1000;
      MessageCode = 15;
      DialogFormat = DialogFormat.Submit;
    }
  }
}
