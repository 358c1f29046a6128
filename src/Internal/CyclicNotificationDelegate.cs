/*
 * Declares a public delegate type for parameterless methods that return nothing.
 */
namespace torneTec.SystemDesk.Components.SimulatorControl.Internal {
  #region delegates

  public delegate void CyclicNotificationDelegate();

  #endregion // delegates
} // namespace torneTec.SystemDesk.Components.SimulatorControl.Internal
