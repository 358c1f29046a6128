namespace torneTec.SystemDesk.Components.SimulatorControl.Messages
{
  using torneTec.SystemDesk.Components.SimulatorControl.Properties;
  using torneTec.SystemDesk.Core;

  /// <summary>
  /// Message which informs you that a signal generator has no assigned signal
  /// </summary>
  public class SignalGeneratorWithoutSignalMessage : RawMessage
  {
    /// <summary>
    /// The constructor of the SignalGeneratorWithoutSignalMessage class
    /// </summary>
    /// <param name="signalGenerator">Name of the signal generator.</param>
    /// <param name="signalGeneratorLink">Link to the signal generatpr.</param>
    public SignalGeneratorWithoutSignalMessage(
      string signalGenerator,
      string signalGeneratorLink)
      : base(Severity.Error)
    {
      // Code 64 takes one linked parameter, the signal generator that has no signal.
      ModuleName = "SimulatorControl";
      MainModuleNumber = 98;
      SubModuleNumber = 1000;
      MessageCode = 64;
      DialogFormat = DialogFormat.Submit;
      AddParameter(signalGenerator, signalGeneratorLink);
    }
  }
}
