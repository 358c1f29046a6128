namespace torneTec.SystemDesk.Components.SimulatorControl.Messages
{
  using torneTec.SystemDesk.Components.SimulatorControl.Properties;
  using torneTec.SystemDesk.Core;

  /// <summary>
  /// Message informing that there are two source files with same file name but the source files are located in different folders on disk
  /// </summary>
  public class DuplicateSourceFileInDifferentFoldersMessage : RawMessage
  {
    /// <summary>
    /// The constructor of the DuplicateSourceFileInDifferentFoldersMessage class
    /// </summary>
    /// <param name="filename1">Name of the first source file</param>
    /// <param name="link1">Link to the first source file</param>
    /// <param name="filename2">Name of the second source file</param>
    /// <param name="link2">Link to the second source file</param>
    public DuplicateSourceFileInDifferentFoldersMessage(
      string filename1,
      string link1,
      string filename2,
      string link2)
      : base(Severity.Error)
    {
      // Code 75 is an error, while the matching header-file case (code 76) is only a warning. The
      // two files are passed in order.
      ModuleName = "SimulatorControl";
      MainModuleNumber = 98;
      SubModuleNumber = 1000;
      MessageCode = 75;
      DialogFormat = DialogFormat.Submit;
      AddParameter(filename1, link1);
      AddParameter(filename2, link2);
    }
  }
}
