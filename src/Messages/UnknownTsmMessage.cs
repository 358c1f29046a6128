namespace torneTec.SystemDesk.Components.SimulatorControl.Messages
{
  using torneTec.SystemDesk.Components.SimulatorControl.Properties;
  using torneTec.SystemDesk.Core;

  /// <summary>
  /// Messages to handle Unknown Targetsimulationplatform values
  /// </summary>
  public class UnknownTsmMessage : RawMessage
  {
    /// <summary>
    /// The constructor the UnknownTsmMessage class
    /// </summary>
    /// <param name="param1">targetsimulationplatform - value mismatch</param>
    public UnknownTsmMessage(
      string param1)
      : base(Severity.Error)
    {
      // Code 24 has one plain, unlinked parameter that holds the unrecognized value.
      ModuleName = "SimulatorControl";
      MainModuleNumber = 98;
      SubModuleNumber = 1000;
      MessageCode = 24;
      DialogFormat = DialogFormat.Submit;
      AddParameter(param1);
    }
  }
}
