namespace torneTec.SystemDesk.Components.SimulatorControl.Messages
{
  using torneTec.SystemDesk.Components.SimulatorControl.Properties;
  using torneTec.SystemDesk.Core;

  /// <summary>
  /// Message informing that more than one target symbol name is available for a variable with array elements or structure members
  /// </summary>
  public class MoreThanOneSymbolNameForElementAvailableMessage : RawMessage
  {
    /// <summary>
    /// The constructor of the MoreThanOneSymbolNameForElementAvailableMessage class
    /// </summary>
    /// <param name="sdVariable">SystemDesk variable to which the symbol name is bound</param>
    /// <param name="linkInfo">Link to the SystemDesk variable</param>
    /// <param name="targetSymbolName">Target symbol name that is bound to more than one SystemDesk variable</param>
    public MoreThanOneSymbolNameForElementAvailableMessage(
    string sdVariable,
    string linkInfo,
    string targetSymbolName)
      : base(Severity.Warning)
    {
      // Ignore is the dialog format, so this warning is not shown as a dialog; the symbol name is
      // a plain parameter without a link.
      ModuleName = "SimulatorControl";
      MainModuleNumber = 98;
      SubModuleNumber = 1000;
      MessageCode = 82;
      DialogFormat = DialogFormat.Ignore;
      AddParameter(sdVariable, linkInfo);
      AddParameter(targetSymbolName);
    }
  }
}
