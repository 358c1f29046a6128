namespace torneTec.SystemDesk.Components.SimulatorControl.Messages
{
  using torneTec.SystemDesk.Components.SimulatorControl.Properties;
  using torneTec.SystemDesk.Core;

  /// <summary>
  /// Message informing that there are two header files with same file name but the header files are located in different folders on disk
  /// </summary>
  public class DuplicateHeaderFileInDifferentFoldersMessage : RawMessage
  {
    /// <summary>
    /// The constructor of the DuplicateHeaderFileInDifferentFoldersMessage class
    /// </summary>
    /// <param name="param1">Name of the first header file</param>
    /// <param name="link1">Link to the first header file</param>
    /// <param name="param2">Name of the second header file</param>
    /// <param name="link2">Link to the second header file</param>
    public DuplicateHeaderFileInDifferentFoldersMessage(
      string param1,
      string link1,
      string param2,
      string link2)
      : base(Severity.Warning)
    {
      // This is a warning, not an error, unlike the duplicate source file message with code 75.
      ModuleName = "SimulatorControl";
      MainModuleNumber = 98;
      SubModuleNumber = 1000;
      MessageCode = 76;
      DialogFormat = DialogFormat.Submit;
      AddParameter(param1, link1);
      AddParameter(param2, link2);
    }
  }
}
