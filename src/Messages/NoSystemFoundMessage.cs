namespace torneTec.SystemDesk.Components.SimulatorControl.Messages
{
  using torneTec.SystemDesk.Components.SimulatorControl.Properties;
  using torneTec.SystemDesk.Core;

  /// <summary>
  /// Since the system for the elaboration wasn't found. This message should appear.
  /// This is possible since the resources of the translation file will be given directly.
  /// </summary>
  public class NoSystemFoundMessage : RawMessage
  {
    /// <summary>
    /// The constructor of the NoSystemFoundMessage class
    /// </summary>
    /// <param name="param1">param1 = the system name</param>
    /// <param name="link">linkage, the link to the system</param>
    public NoSystemFoundMessage(
      string param1,
      string link)
      : base(Severity.Error)
    {
      // Code 12 takes one linked parameter for the system that was not found.
      ModuleName = "SimulatorControl";
      MainModuleNumber = 98;
      SubModuleNumber = 1000;
      MessageCode = 12;
      DialogFormat = DialogFormat.Submit;
      AddParameter(param1, link);
    }
  }
}
