namespace torneTec.SystemDesk.Components.SimulatorControl.Messages
{
  using torneTec.SystemDesk.Components.SimulatorControl.Properties;
  using torneTec.SystemDesk.Core;

  /// <summary>
  /// Message informing that a simulation variable could not be read because its source file has an invalid file extension
  /// </summary>
  public class NoValidFileExtensionMessage : RawMessage
  {
    /// <summary>
    /// The constructor of the NoValidFileExtensionMessage class
    /// </summary>
    /// <param name="filename">File with the invalid file extension</param>
    /// <param name="link">Link to the file</param>
    public NoValidFileExtensionMessage(
      string filename,
      string link)
      : base(Severity.Error)
    {
      // Code 42 takes one parameter, the file with the invalid extension, linked so the user can
      // jump to it.
      ModuleName = "SimulatorControl";
      MainModuleNumber = 98;
      SubModuleNumber = 1000;
      MessageCode = 42;
      DialogFormat = DialogFormat.Submit;
      AddParameter(filename, link);
    }
  }
}
