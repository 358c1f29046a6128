namespace torneTec.SystemDesk.Components.SimulatorControl.Messages
{
  using torneTec.SystemDesk.Components.SimulatorControl.Properties;
  using torneTec.SystemDesk.Core;

  /// <summary>
  /// Message for informing that the VEOS simulator could not be initialized. This message
  /// may refer to the message "License check failed" when initialization failed because of 
  /// occurred license problems.
  /// </summary>
  public class VeosSimulatorInitializationFailedMessage : RawMessage
  {
    /// <summary>
    /// The constructor of the VeosSimulatorInitializationFailedMessage class
    /// </summary>
    /// <param name="exceptionText">Text of the occurred exception</param>
    public VeosSimulatorInitializationFailedMessage(
    string exceptionText)
      : base(Severity.Error)
    {
      // Code 17 passes the exception text as a plain parameter without a link, so the user sees
      // the cause but cannot navigate to it.
      ModuleName = "SimulatorControl";
      MainModuleNumber = 98;
      SubModuleNumber = 1000;
      MessageCode = 17;
      DialogFormat = DialogFormat.Submit;
      AddParameter(exceptionText);
    }
  }
}
