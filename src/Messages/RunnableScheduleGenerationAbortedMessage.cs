namespace torneTec.SystemDesk.Components.SimulatorControl.Messages
{
  using torneTec.SystemDesk.Components.SimulatorControl.Properties;
  using torneTec.SystemDesk.Core;

  /// <summary>
  /// Informs you that the RTE generation has aborted due to unfixable errors
  /// </summary>
  public class RunnableScheduleGenerationAbortedMessage : RawMessage
  {
    /// <summary>
    /// The constructor of the RunnableScheduleGenerationAbortedMessage class
    /// </summary>
    /// <param name="ecuConfiguration">Name of the ECU configuration</param>
    /// <param name="ecuConfigurationLink">Link to the ECU configuration</param>
    public RunnableScheduleGenerationAbortedMessage(
      string ecuConfiguration,
      string ecuConfigurationLink)
      : base(Severity.Error)
    {
      ModuleName = "SimulatorControl";
      MainModuleNumber = 98;
      SubModuleNumber = 1000;
      // Code 69 is raised by the VFB helper when schedule generation fails; its link points to the
      // ECU configuration.
      MessageCode = 69;
      DialogFormat = DialogFormat.Submit;
      AddParameter(ecuConfiguration, ecuConfigurationLink);
    }
  }
}
