/*
 * Declares an internal enum with two values: Start (0) and Step (1).
 */
namespace torneTec.SystemDesk.Components.SimulatorControl.Internal {
    #region enums

  internal enum SimulationAction { Start, Step }

  #endregion // enums
} // namespace torneTec.SystemDesk.Components.SimulatorControl.Internal
