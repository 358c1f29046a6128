namespace torneTec.SystemDesk.Components.SimulatorControl.Messages
{
  using torneTec.SystemDesk.Components.SimulatorControl.Properties;
  using torneTec.SystemDesk.Core;

  /// <summary>
  /// Message which informs the user that a build process is already running.
  /// This is possible since the resources of the translation file will be given directly.
  /// </summary>
  public class BuildRunningMessage : RawMessage
  {
    /// <summary>
    /// The constructor of the BuildRunningMessage class
    /// </summary>
    public BuildRunningMessage()
      : base(Severity.Error)
    {
      // Code 14 is shown when a build is already running; it takes no parameters.
      ModuleName = "SimulatorControl";
      MainModuleNumber = 98;
      SubModuleNumber = 1000;
      MessageCode = 14;
      DialogFormat = DialogFormat.Submit;
    }
  }
}
