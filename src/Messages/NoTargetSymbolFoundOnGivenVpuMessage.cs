namespace torneTec.SystemDesk.Components.SimulatorControl.Messages
{
  using torneTec.SystemDesk.Components.SimulatorControl.Properties;
  using torneTec.SystemDesk.Core;

  /// <summary>
  /// Message informing that a simulation variable could not be read because no matching symbol on the respective target was found
  /// </summary>
  public class NoTargetSymbolFoundOnGivenVpuMessage : RawMessage
  {
    /// <summary>
    /// The constructor of the NoTargetSymbolFoundOnGivenVpuMessage class
    /// </summary>
    /// <param name="param1">simulation variable</param>
    /// <param name="linkVariable">linkage, the link to the simulation variable</param>
    /// <param name="param2">Name of the VPU</param>
    /// <param name="linkVpu">Linkage, the link to the VPU</param>
    public NoTargetSymbolFoundOnGivenVpuMessage(
      string param1,
      string linkVariable,
      string param2,
      string linkVpu)
      : base(Severity.Error)
    {
      // Code 22 takes two parameters in order, the variable first and then the VPU, each with its
      // own link.
      ModuleName = "SimulatorControl";
      MainModuleNumber = 98;
      SubModuleNumber = 1000;
      MessageCode = 22;
      DialogFormat = DialogFormat.Submit;
      AddParameter(param1, linkVariable);
      AddParameter(param2, linkVpu);
    }
  }
}
