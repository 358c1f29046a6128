/*
 * Drives the "Simulation" preferences page through its WinForms controls. Show builds a fresh
 * host, opens the page's dialog, hands dialog and preferences to a test body and disposes both
 * afterwards. Field finds a control by name anywhere in the page's control tree. The tests check
 * that Apply writes through SimulationPreferences into saved settings, that edits set the modified
 * flag and switch dependent boxes, and that the default button fills in values without storing
 * them. Stored preferences a test changes are put back in finally.
 */
using System;
using System.Windows.Forms;
using torneTec.SystemDesk.Components.SimulatorControl.Internal;
using torneTec.SystemDesk.Components.SimulatorControl.Properties;
using torneTec.SystemDesk.HostStandIn;
using Xunit;

namespace SimulatorControl.Tests
{
    /// <summary>
    /// The "Simulation" preferences page, shown in the host stand-in's preferences dialog.
    /// </summary>
    public class PreferencesTests
    {
        [Fact]
        public void AppliedEditsReachThePreferencesAndTheSavedSettings()
        {
            // Originals are captured before the dialog opens so finally can restore them and save,
            // leaving saved settings as they were.
            uint bufferSize = SimulationPreferences.DataLoggerBufferSize;
            bool realTime = SimulationPreferences.RealTimeSimulation, keepAll = SimulationPreferences.KeepAllOldResults;
            try
            {
                Show((dialog, preferences) =>
                {
                    // Before any edit, the box shows the stored buffer size as its decimal string.
                    Assert.Equal(bufferSize.ToString(), Field<TextBox>(dialog, "buffersizeTextBox").Text);
                    Field<TextBox>(dialog, "buffersizeTextBox").Text = (bufferSize + 1).ToString();
                    Field<CheckBox>(dialog, "realTimeSimulationCheckBox").Checked = !realTime;
                    Field<CheckBox>(dialog, "keepAllOldResultsCheckbox").Checked = !keepAll;
                    // Apply is what moves the edited control values into SimulationPreferences.
                    dialog.Apply();
                    Assert.Equal(bufferSize + 1, SimulationPreferences.DataLoggerBufferSize);
                    Assert.Equal(!realTime, SimulationPreferences.RealTimeSimulation);
                    Assert.Equal(!keepAll, SimulationPreferences.KeepAllOldResults);
                    // Reloading rereads the saved settings, so matching values prove Apply also
                    // saved them. The settings' name for keep-all is KeepAllResults, not
                    // KeepAllOldResults.
                    Settings.Default.Reload();
                    Assert.Equal(bufferSize + 1, Settings.Default.DataLoggerBufferSize);
                    Assert.Equal(!realTime, Settings.Default.RealTimeSimulation);
                    Assert.Equal(!keepAll, Settings.Default.KeepAllResults);
                });
            }
            finally
            {
                SimulationPreferences.DataLoggerBufferSize = bufferSize;
                SimulationPreferences.RealTimeSimulation = realTime;
                SimulationPreferences.KeepAllOldResults = keepAll;
                SimulationPreferences.SaveSettings();
            }
        }

        // The flag is set only when all five number boxes parse ("0x10" binds as hexadecimal, but uint.TryParse refuses it).
        [Theory]
        [InlineData("numericTextBoxSingleStepTime", "0.5", true)]
        [InlineData("numberOfOldResultsTextbox", "0x10", false)]
        public void AnEditedNumberSetsTheModifiedFlagOnlyWhenAllBoxesParse(string box, string text, bool modified)
        {
            Show((dialog, preferences) =>
            {
                // The flag starts at the opposite of the expected value, so the test fails if the
                // edit leaves it untouched. For "0x10" the handler must actually reset it to
                // false.
                preferences.PreferencesModified = !modified;
                Field<TextBox>(dialog, box).Text = text;
                Assert.Equal(modified, preferences.PreferencesModified);
            });
        }

        [Theory]
        [InlineData("realTimeSimulationCheckBox", true, "numericTextBoxRealTimePlotterWindow", "numericTextBoxRealTimeAccelerationFactor")]
        [InlineData("keepAllOldResultsCheckbox", false, "numberOfOldResultsTextbox")]
        public void ACheckBoxEnablesItsBoxesAndSetsTheModifiedFlag(string checkBox, bool enabledWhenChecked, params string[] boxes)
        {
            Show((dialog, preferences) =>
            {
                // Toggling twice covers both the checked and unchecked state, whatever the page
                // opened with. The real-time box enables its two boxes when checked, while
                // keep-all disables the old-results box when checked.
                for (int toggle = 0; toggle < 2; toggle++)
                {
                    bool check = !Field<CheckBox>(dialog, checkBox).Checked;
                    // The flag is cleared before each toggle so each assertion sees only that
                    // toggle's effect.
                    preferences.PreferencesModified = false;
                    Field<CheckBox>(dialog, checkBox).Checked = check;
                    Assert.All(boxes, box => Assert.Equal(check == enabledWhenChecked, Field<TextBox>(dialog, box).Enabled));
                    Assert.True(preferences.PreferencesModified);
                }
            });
        }

        [Fact]
        public void DefaultValuesAreShownButNotStored()
        {
            uint bufferSize = SimulationPreferences.DataLoggerBufferSize;
            Show((dialog, preferences) =>
            {
                Field<TextBox>(dialog, "buffersizeTextBox").Text = "7";
                Field<CheckBox>(dialog, "keepAllOldResultsCheckbox").Checked = false;
                // Edits first move the page away from the defaults, then the flag is cleared so
                // the click alone must set it.
                preferences.PreferencesModified = false;
                Field<Button>(dialog, "DefaultValuesButton").PerformClick();
                Assert.Equal(SimulationPreferences.DataLoggerBufferSizeDefault.ToString(), Field<TextBox>(dialog, "buffersizeTextBox").Text);
                Assert.True(Field<CheckBox>(dialog, "keepAllOldResultsCheckbox").Checked);
                // Defaults check keep-all, so its dependent box turns disabled as it would after a
                // manual click.
                Assert.False(Field<TextBox>(dialog, "numberOfOldResultsTextbox").Enabled);
                Assert.True(preferences.PreferencesModified);
                // The stored value is unchanged because the button only fills the controls.
                // Nothing is applied, so this test needs no restore.
                Assert.Equal(bufferSize, SimulationPreferences.DataLoggerBufferSize);
            });
        }

        // The page is registered once per process with the GUI commands, so the host is made as for those.
        private static void Show(Action<PreferencesDialog, Preferences> act)
        {
            // Host and dialog are disposed when the body returns or throws. Close runs only when
            // act returns normally.
            using (var test = new TestHost())
            using (var dialog = test.Host.Preferences.CreateDialog("Simulation"))
            {
                dialog.Show();
                act(dialog, test.Host.Preferences);
                dialog.Close();
            }
        }

        private static T Field<T>(PreferencesDialog dialog, string name) where T : Control
        {
            // Find with searchAllChildren set looks through nested containers. Indexing [0] throws
            // when no control has the name, and the cast throws when the control has another type.
            return (T)dialog.Page.Controls.Find(name, true)[0];
        }
    }
}
