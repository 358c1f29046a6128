namespace torneTec.SystemDesk.Components.SimulatorControl.Messages
{
  using torneTec.SystemDesk.Components.SimulatorControl.Properties;
  using torneTec.SystemDesk.Core;

  /// <summary>
  /// Message informing that the VEOS Simulation is disabled. It is disabled 
  /// if no ECU is selected to be simulated on VEOS or if there is an invalid 
  /// license (i.e. VEOS Simulation is not initialized).
  /// </summary>
  public class NoSimulationEnabledMessage : RawMessage
  {
    /// <summary>
    /// The constructor of the NoSimulationEnabledMessage class
    /// </summary>
    public NoSimulationEnabledMessage()
      : base(Severity.Error)
    {
      // Code 21 takes no parameters, because either of its causes (no ECU selected or an invalid
      // license) leads to the same text.
      ModuleName = "SimulatorControl";
      MainModuleNumber = 98;
      SubModuleNumber = 1000;
      MessageCode = 21;
      DialogFormat = DialogFormat.Submit;
    }
  }
}
