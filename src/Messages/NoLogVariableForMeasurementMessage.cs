namespace torneTec.SystemDesk.Components.SimulatorControl.Messages
{
  using torneTec.SystemDesk.Components.SimulatorControl.Properties;
  using torneTec.SystemDesk.Core;

  /// <summary>
  /// Message which informs you that a measurement has no log variable that is used to log the measurement data
  /// </summary>
  public class NoLogVariableForMeasurementMessage : RawMessage
  {
    /// <summary>
    /// The constructor of the NoLogVariableForMeasurementMessage class
    /// </summary>
    /// <param name="measurement">Name of the measurement that has no log variable.</param>
    /// <param name="measurementLink">Link to the measurement that has no log variable.</param>
    public NoLogVariableForMeasurementMessage(
      string measurement,
      string measurementLink)
      : base(Severity.Error)
    {
      // Code 63 links the measurement so the missing log variable can be added from there.
      ModuleName = "SimulatorControl";
      MainModuleNumber = 98;
      SubModuleNumber = 1000;
      MessageCode = 63;
      DialogFormat = DialogFormat.Submit;
      AddParameter(measurement, measurementLink);
    }
  }
}
