namespace torneTec.SystemDesk.Components.SimulatorControl.Messages
{
  using torneTec.SystemDesk.Components.SimulatorControl.Properties;
  using torneTec.SystemDesk.Core;

  /// <summary>
  /// Message which informs that the simulation has to stop since the two ids (application model ByteOrder:ID and VEOS VPU ByteOrder:ID) mismatch.
  /// This is possible since the resources of the translation file will be given directly.
  /// </summary>
  public class VpuIdMismatchMessage : RawMessage
  {
    /// <summary>
    /// The constructor of the VpuIdMismatchMessage class
    /// </summary>
    /// <param name="vpu">Name of the VEOS VPU that cause the message</param>
    /// <param name="vpuLink">Link to the VEOS VPU that cause the message</param>
    public VpuIdMismatchMessage(
      string vpu,
      string vpuLink)
      : base(Severity.Error)
    {
      // Code 44 names only the VPU, without the two mismatching IDs.
      ModuleName = "SimulatorControl";
      MainModuleNumber = 98;
      SubModuleNumber = 1000;
      MessageCode = 44;
      DialogFormat = DialogFormat.Submit;
      AddParameter(vpu, vpuLink);
    }
  }
}
