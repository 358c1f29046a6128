namespace torneTec.SystemDesk.Components.SimulatorControl.Messages
{
  using torneTec.SystemDesk.Components.SimulatorControl.Properties;
  using torneTec.SystemDesk.Core;

  /// <summary>
  /// Message which informs you, that you can't build due to license missing
  /// </summary>
  public class LicenseForBuildNotValidErrorMessage : RawMessage
  {
    /// <summary>
    /// The constructor of the LicenseForBuildNotValidErrorMessage class
    /// </summary>
    /// <param name="licenseType">Detailed information of the license check status. Possible are: no license, invalid license or time limit exceeded</param>
    public LicenseForBuildNotValidErrorMessage(string licenseType)
      : base(Severity.Error)
    {
      ModuleName = "SimulatorControl";
      MainModuleNumber = 98;
      SubModuleNumber = 1000;
      MessageCode = 46;
      // Unlike the other errors here, this one uses OkOnly, so it is a dialog the user has to
      // acknowledge.
      DialogFormat = DialogFormat.OkOnly;
      AddParameter(licenseType);
    }
  }
}
