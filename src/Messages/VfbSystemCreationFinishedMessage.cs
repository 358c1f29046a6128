namespace torneTec.SystemDesk.Components.SimulatorControl.Messages
{
  using torneTec.SystemDesk.Components.SimulatorControl.Properties;
  using torneTec.SystemDesk.Core;

  /// <summary>
  /// Information message about a finished VFB system creation. To be used with MessageForwarder.
  /// </summary>
  public class VfbSystemCreationFinishedMessage : RawMessage
  {
    /// <summary>
    /// The constructor of the VfbSystemCreationFinishedMessage class
    /// </summary>
    /// <param name="swaName">Name of the software architecture the VFB system is based upon</param>
    /// <param name="swaLink">Link to the software architecture the VFB system is based upon</param>
    public VfbSystemCreationFinishedMessage(
      string swaName,
      string swaLink)
      : base(Severity.Information)
    {
      // Severity Information, code 73; the VFB helper submits and displays it, and wraps the
      // result in a message helper.
      this.ModuleName = "SimulatorControl";
      this.MainModuleNumber = 98;
      this.SubModuleNumber = 1000;
      this.MessageCode = 73;
      this.DialogFormat = DialogFormat.Submit;
      base.AddParameter(swaName, swaLink);
    }
  }
}
