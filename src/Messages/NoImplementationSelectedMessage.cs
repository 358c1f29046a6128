namespace torneTec.SystemDesk.Components.SimulatorControl.Messages
{
  using torneTec.SystemDesk.Components.SimulatorControl.Properties;
  using torneTec.SystemDesk.Core;

  /// <summary>
  /// Message which informs that no implementation was selected for a component.
  /// This is possible since the resources of the translation file will be given directly.
  /// </summary>
  public class NoImplementationSelectedMessage : RawMessage
  {
    /// <summary>
    /// The constructor of the NoImplementationSelectedMessage class
    /// </summary>
    /// <param name="swc">swc = a software component name</param>
    /// <param name="link">link = a linkage</param>
    public NoImplementationSelectedMessage(
      string swc,
      string link)
      : base(Severity.Error)
    {
      // Code 38 links the component so the user can jump to it and select an implementation.
      ModuleName = "SimulatorControl";
      MainModuleNumber = 98;
      SubModuleNumber = 1000;
      MessageCode = 38;
      DialogFormat = DialogFormat.Submit;
      AddParameter(swc, link);
    }
  }
}
