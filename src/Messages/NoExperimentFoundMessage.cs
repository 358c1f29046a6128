namespace torneTec.SystemDesk.Components.SimulatorControl.Messages
{
  using torneTec.SystemDesk.Components.SimulatorControl.Properties;
  using torneTec.SystemDesk.Core;

  /// <summary>
  /// Since the experiment for the elaboration wasn't found. This message should appear.
  /// This is possible since the resources of the translation file will be given directly.
  /// </summary>
  public class NoExperimentFoundMessage : RawMessage
  {
    /// <summary>
    /// The constructor of the NoExperimentFoundMessage class
    /// </summary>
    /// <param name="param1">param1 = the experiment name</param>
    /// <param name="link">linkage, the link to the experiment</param>
    public NoExperimentFoundMessage(
      string param1,
      string link)
      : base(Severity.Error)
    {
      // Code 34 takes one linked parameter, the experiment that was not found.
      ModuleName = "SimulatorControl";
      MainModuleNumber = 98;
      SubModuleNumber = 1000;
      MessageCode = 34;
      DialogFormat = DialogFormat.Submit;
      AddParameter(param1, link);
    }
  }
}
