/*
 * Parameterless void delegate, same signature as CyclicNotificationDelegate but a separate type.
 */
namespace torneTec.SystemDesk.Components.SimulatorControl.Internal {
  #region delegates

  public delegate void VoidVoidDelegate();

  #endregion // delegates
} // namespace torneTec.SystemDesk.Components.SimulatorControl.Internal
