/*
 * Declares a public void delegate taking a double time and an int percent.
 */
namespace torneTec.SystemDesk.Components.SimulatorControl.Internal {
  #region delegates

  public delegate void SimulationProgressChangedEventHandler(double time, int percent);

  #endregion // delegates
} // namespace torneTec.SystemDesk.Components.SimulatorControl.Internal
