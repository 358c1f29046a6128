namespace torneTec.SystemDesk.Components.SimulatorControl.Messages
{
  using torneTec.SystemDesk.Components.SimulatorControl.Properties;
  using torneTec.SystemDesk.Core;

  /// <summary>
  /// Message which informs you that a simulation entity has no reference to a VEOS VPU
  /// </summary>
  public class NoReferenceToVpuForSimulationEntityMessage : RawMessage
  {
    /// <summary>
    /// The constructor of the NoReferenceToVpuForSimulationEntityMessage class
    /// </summary>
    /// <param name="simulationObject">Name of the simulation entity</param>
    /// <param name="simulationObjectLink">Link to the simulation entity</param>
    public NoReferenceToVpuForSimulationEntityMessage(
      string simulationObject,
      string simulationObjectLink)
      : base(Severity.Error)
    {
      // Code 62 takes one linked parameter, the simulation entity that has no VPU.
      ModuleName = "SimulatorControl";
      MainModuleNumber = 98;
      SubModuleNumber = 1000;
      MessageCode = 62;
      DialogFormat = DialogFormat.Submit;
      AddParameter(simulationObject, simulationObjectLink);
    }
  }
}
