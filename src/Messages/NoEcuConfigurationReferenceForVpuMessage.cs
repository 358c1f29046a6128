namespace torneTec.SystemDesk.Components.SimulatorControl.Messages
{
  using torneTec.SystemDesk.Components.SimulatorControl.Properties;
  using torneTec.SystemDesk.Core;

  /// <summary>
  /// Message which informs you that a VPU has no reference to an ECU Configuration
  /// </summary>
  public class NoEcuConfigurationReferenceForVpuMessage : RawMessage
  {
    /// <summary>
    /// The constructor of the NoEcuConfigurationReferenceForVpuMessage class
    /// </summary>
    /// <param name="vpu">Name of the VEOS VPU.</param>
    /// <param name="vpuLink">Link to the VEOS VPU.</param>
    public NoEcuConfigurationReferenceForVpuMessage(
      string vpu,
      string vpuLink)
      : base(Severity.Error)
    {
      // Code 55 takes one linked parameter, the VPU that lacks an ECU configuration reference.
      ModuleName = "SimulatorControl";
      MainModuleNumber = 98;
      SubModuleNumber = 1000;
      MessageCode = 55;
      DialogFormat = DialogFormat.Submit;
      AddParameter(vpu, vpuLink);
    }
  }
}
