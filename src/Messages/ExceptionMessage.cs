namespace torneTec.SystemDesk.Components.SimulatorControl.Messages
{
  using torneTec.SystemDesk.Components.SimulatorControl.Properties;
  using torneTec.SystemDesk.Core;

  /// <summary>
  /// Since an exception occured this message should appear.
  /// This is possible since the resources of the translation file will be given directly.
  /// </summary>
  public class ExceptionMessage : RawMessage
  {
    /// <summary>
    /// The constructor of the ExceptionMessage class
    /// </summary>
    /// <param name="param1">param1 = the .NET exception</param>
    public ExceptionMessage(
      string param1)
      : base(Severity.Exception)
    {
      // Severity Exception with SubmitAndDisplay, so the text is both logged and shown. The VFB
      // helper submits it after the aborted-schedule message.
      ModuleName = "SimulatorControl";
      MainModuleNumber = 98;
      SubModuleNumber = 1000;
      MessageCode = 70;
      DialogFormat = DialogFormat.SubmitAndDisplay;
      AddParameter(param1);
    }
  }
}
