namespace torneTec.SystemDesk.Components.SimulatorControl.Messages
{
  using torneTec.SystemDesk.Components.SimulatorControl.Properties;
  using torneTec.SystemDesk.Core;

  /// <summary>
  /// Message informing that a simulation variable could not be read because its source file was not found
  /// </summary>
  public class SourceFileNotFoundMessage : RawMessage
  {
    /// <summary>
    /// The constructor of the SourceFileNotFoundMessage class
    /// </summary>
    /// <param name="file">file = the missing file</param>
    /// <param name="linkFile">linkage, the link to the missing file</param>
    /// <param name="entity">entity = the related simulation entity (VariableDescriptor or SensorActuatorSignalGenerator)</param>
    /// <param name="linkEntity">linkage, the link to simulation entity</param>
    public SourceFileNotFoundMessage(
      string file,
      string linkFile,
      string entity,
      string linkEntity)
      : base(Severity.Error)
    {
      // Code 19 takes two linked parameters in a fixed order: the missing file first, then the
      // entity that refers to it. The resource text depends on that order.
      ModuleName = "SimulatorControl";
      MainModuleNumber = 98;
      SubModuleNumber = 1000;
      MessageCode = 19;
      DialogFormat = DialogFormat.Submit;
      AddParameter(file, linkFile);
      AddParameter(entity, linkEntity);
    }
  }
}
