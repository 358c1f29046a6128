namespace torneTec.SystemDesk.Components.SimulatorControl.Messages
{
  using torneTec.SystemDesk.Components.SimulatorControl.Properties;
  using torneTec.SystemDesk.Core;

  /// <summary>
  /// Message which informs you that a simulation entity has no reference to a <see cref="torneTec.SystemDesk.Entities.Target.Target"/>
  /// </summary>
  public class NoReferenceFromSimulationEntityToTargetMessage : RawMessage
  {
    /// <summary>
    /// The constructor of the NoReferenceFromSimulationEntityToTargetMessage class
    /// </summary>
    /// <param name="simulationVariable">Name of the simulation entity that has no reference to a target.</param>
    /// <param name="simulationEntity">Link to the simulation entity that has no reference to a target.</param>
    public NoReferenceFromSimulationEntityToTargetMessage(
      string simulationVariable,
      string simulationEntity)
      : base(Severity.Error)
    {
      // Code 60 takes the entity name and its link; despite the parameter name, the second
      // argument is the link.
      ModuleName = "SimulatorControl";
      MainModuleNumber = 98;
      SubModuleNumber = 1000;
      MessageCode = 60;
      DialogFormat = DialogFormat.Submit;
      AddParameter(simulationVariable, simulationEntity);
    }
  }
}
