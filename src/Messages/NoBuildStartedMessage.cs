namespace torneTec.SystemDesk.Components.SimulatorControl.Messages
{
  using torneTec.SystemDesk.Components.SimulatorControl.Properties;
  using torneTec.SystemDesk.Core;

  /// <summary>
  /// Since an error occured while building the simulation system this message should appear.
  /// It refers to the ErrorWhileBuildingBeforeSimulateMessage
  /// This is possible since the resources of the translation file will be given directly.
  /// </summary>
  public class NoBuildStartedMessage : RawMessage
  {
    /// <summary>
    /// The constructor of the NoBuildStartedMessage class
    /// </summary>
    public NoBuildStartedMessage()
      : base(Severity.Error)
    {
      // Error code 13 of sub-module 1000 in this module's range, with no parameters.
      ModuleName = "SimulatorControl";
      MainModuleNumber = 98;
      SubModuleNumber = 1000;
      MessageCode = 13;
      DialogFormat = DialogFormat.Submit;
    }
  }
}
