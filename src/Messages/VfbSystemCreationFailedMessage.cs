namespace torneTec.SystemDesk.Components.SimulatorControl.Messages
{
  using torneTec.SystemDesk.Components.SimulatorControl.Properties;
  using torneTec.SystemDesk.Core;

  /// <summary>
  /// Information message about a failed VFB system creation. To be used with MessageForwarder.
  /// </summary>
  public class VfbSystemCreationFailedMessage : RawMessage
  {
    /// <summary>
    /// The constructor of the VfbSystemCreationFailedMessage class
    /// </summary>
    /// <param name="swa">Software architecture the failed cration is based upon</param>
    /// <param name="swaLink">Link to the software architecture the failed cration is based upon</param>
    public VfbSystemCreationFailedMessage(
      string swa,
      string swaLink)
      : base(Severity.Error)
    {
      // Code 72 takes one linked parameter, the software architecture the failed creation was
      // based on.
      this.ModuleName = "SimulatorControl";
      this.MainModuleNumber = 98;
      this.SubModuleNumber = 1000;
      this.MessageCode = 72;
      this.DialogFormat = DialogFormat.Submit;
      base.AddParameter(swa, swaLink);
    }
  }
}
