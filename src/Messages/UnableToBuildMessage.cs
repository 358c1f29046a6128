namespace torneTec.SystemDesk.Components.SimulatorControl.Messages
{
  using torneTec.SystemDesk.Components.SimulatorControl.Properties;
  using torneTec.SystemDesk.Core;

  /// <summary>
  /// Since an error occured while building the simulation system this message should appear.
  /// It refers to the ErrorWhileBuildingBeforeSimulateMessage. Submit after ErrorWhileBuildingBeforeSimulateMessage using the Submit() function for this message only.
  /// The SubmitAndDisplay() function for this message is obsolete sinze this information is already at hand.
  /// This is possible since the resources of the translation file will be given directly.
  /// </summary>
  public class UnableToBuildMessage : RawMessage
  {
    /// <summary>
    /// The constructor of the UnableToBuildMessage class
    /// </summary>
    public UnableToBuildMessage()
      : base(Severity.Error)
    {
      // The error identity is the module name and main module number together with sub-module 1000
      // and code 11; the text comes from the translation resources under that key.
      ModuleName = "SimulatorControl";
      MainModuleNumber = 98;
      SubModuleNumber = 1000;
      MessageCode = 11;
      DialogFormat = DialogFormat.Submit;
    }
  }
}
