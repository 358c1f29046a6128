/*
 * Reads the Simulate menu through EnabledCommands, which joins the captions of enabled entries in
 * menu order with '|'. It drives GuiCommandHelper's static methods directly to step the menu,
 * toolbar and status bar through build and simulation phases. Project states are prepared, then
 * the project is closed and reopened, so the commands are worked out again on opening. Clicked
 * commands are expected to stop at the licence check and leave the built state's commands
 * unchanged.
 */
using System;
using System.IO;
using System.Linq;
using torneTec.SystemDesk.Components.SimulatorControl.Internal;
using torneTec.SystemDesk.Core;
using torneTec.SystemDesk.HostStandIn;
using Xunit;

namespace SimulatorControl.Tests
{
    /// <summary>
    /// The Simulate menu, its toolbar and the status bar as the host shows them.
    /// </summary>
    public class MenuCommandTests
    {
        [Theory]
        [InlineData("", "Build")]
        [InlineData("novpus", "")]
        [InlineData("built", "Build|Download|Start|Step")]
        [InlineData("unbuilt", "Build")]
        [InlineData("nofile", "")]
        public void CommandsStandAsTheOpenedProjectGives(string project, string enabled)
        {
            using (var test = new TestHost())
            {
                var system = test.Experiment.SimulationSystem;
                string osaFile = SimulationSystemAccess.GetFullyQualifiedOsaFileName(system);
                // "built" and "unbuilt" both contain "built", so they and "nofile" start from a
                // built experiment; "unbuilt" then clears Built.
                if (project.Contains("built") || project == "nofile")
                {
                    ContextMenuTests.MakeBuilt(test);
                    test.Experiment.Built = project != "unbuilt";
                }
                // Closed first so that the changes below are only seen when the project is opened
                // again.
                test.Host.CloseProject();
                if (project == "novpus")
                {
                    // With no VPUs, nothing is enabled, not even Build.
                    system.Vpus.Clear();
                }
                if (project == "nofile")
                {
                    // Without the OSA file, nothing is enabled, even though the experiment is
                    // built.
                    File.Delete(osaFile);
                }
                test.Host.OpenProject(test.Project);

                Assert.Equal(enabled, EnabledCommands(test));
                // The toolbar must hold the menu's commands, without the first entry, in the same
                // order.
                Assert.Equal(test.Host.BarKeeper.Menu.Values.Select(entry => entry.Command).Skip(1), test.Host.BarKeeper.Toolbars.Values.Single().Values.Select(button => button.Command));
                // After opening, both the progress bar and the time strip are hidden.
                Assert.False(test.Host.BarKeeper.Statusbar.ProgressBars.Values.Single().Visible || test.Host.BarKeeper.Statusbar.TextStrips.Values.Single().Visible);
            }
        }

        [Theory]
        [InlineData("Build", "Information SimulatorControl 98.1000.89|Error SimulatorControl 98.1000.46: RTE_BASE")]
        [InlineData("Download", "Error SimulatorControl 98.1000.95: RTE_BASE")]
        [InlineData("Start", "Error SimulatorControl 98.1000.95: RTE_BASE")]
        [InlineData("Step", "Error SimulatorControl 98.1000.95: RTE_BASE")]
        public void ClickedCommandsMeetTheLicence(string caption, string messages)
        {
            using (var test = new TestHost())
            {
                ContextMenuTests.MakeBuilt(test);
                MessageForwarder.Clear();
                Command(test, caption).Click();
                Assert.Equal(messages, string.Join("|", test.MessageTexts));
                Assert.Equal("Build|Download|Start|Step", EnabledCommands(test));
                Assert.False(test.Experiment.IsBuildProcessRunning || test.Experiment.IsSimulationRunning);
            }
        }

        [Fact]
        public void PauseAndStopWithoutASimulationLeaveTheStates()
        {
            using (var test = new TestHost())
            {
                ContextMenuTests.MakeBuilt(test);
                MessageForwarder.Clear();
                // The handlers are called directly while no simulation runs. Pause and Stop are
                // not among the enabled commands in the built state.
                GuiCommandHelper.ClickHandler(Command(test, "Pause"), EventArgs.Empty);
                GuiCommandHelper.ClickHandler(Command(test, "Stop"), EventArgs.Empty);
                Assert.Equal("Build|Download|Start|Step", EnabledCommands(test));
                Assert.Empty(test.MessageTexts);
            }
        }

        /// <summary>
        /// Progress is reset to 0 when a build starts, a run starts, or a simulation completes. It
        /// keeps 40 after pause, resume and reset. The time text stays "Time: 1.5 s" in every row.
        /// </summary>
        [Theory]
        [InlineData("build", "Stop", true, false, 0)]
        [InlineData("run", "Pause|Stop", true, true, 0)]
        [InlineData("pause", "Start|Step|Stop", true, true, 40)]
        [InlineData("resume", "Pause|Stop", true, true, 40)]
        [InlineData("completed", "Build|Download|Start|Step", false, false, 0)]
        [InlineData("reset", "", false, false, 40)]
        public void CommandsAndStatusBarFollowTheSimulationPhases(string phase, string enabled, bool progressVisible, bool timeVisible, int progress)
        {
            using (var test = new TestHost())
            {
                ContextMenuTests.MakeBuilt(test);
                // Sets 1.5 s and 40 without making them visible. Only the pause path below makes
                // them visible again.
                GuiCommandHelper.SetNewSimulationTimeProgressBarValue(1.5, 40);
                if (phase == "build")
                {
                    GuiCommandHelper.InitializeGuiCommandsForStartBuild();
                }
                else if (phase == "reset")
                {
                    GuiCommandHelper.ResetAllGuiCommands();
                }
                else
                {
                    // false starts a run; true, below, resumes a paused one.
                    GuiCommandHelper.SetGuiCommandsForSimulationRun(false);
                }
                if (phase == "pause" || phase == "resume")
                {
                    GuiCommandHelper.SetGuiCommandsForPauseSimulation();
                    GuiCommandHelper.SetNewSimTimeProgressBarValAndMakeVisible(1.5, 40);
                }
                if (phase == "resume")
                {
                    GuiCommandHelper.SetGuiCommandsForSimulationRun(true);
                }
                if (phase == "completed")
                {
                    // Completion is simulated by both Set calls, leaving the built state's
                    // commands.
                    GuiCommandHelper.SetGuiCommandsForStartSimulation();
                    GuiCommandHelper.SetGuiCommandsForStartBuild();
                }

                var bar = test.Host.BarKeeper.Statusbar.ProgressBars["SimulatorProgressBar"];
                var time = test.Host.BarKeeper.Statusbar.TextStrips["SimulationTimeTextStrip"];
                Assert.Equal(enabled, EnabledCommands(test));
                Assert.Equal(new object[] { progressVisible, timeVisible, progress, "Time: 1.5 s" }, new object[] { bar.Visible, time.Visible, bar.ProgressValue, time.Text });
            }
        }

        internal static string EnabledCommands(TestHost test)
        {
            // Entries without a command are skipped. A built experiment, for example, gives
            // "Build|Download|Start|Step".
            return string.Join("|", test.Host.BarKeeper.Menu.Values.Where(entry => entry.Command != null && entry.Command.Enabled).Select(entry => entry.Command.Caption));
        }

        private static GuiCommand Command(TestHost test, string caption)
        {
            // Single throws unless exactly one entry has this caption.
            return test.Host.BarKeeper.Menu.Values.Single(entry => entry.Command != null && entry.Command.Caption == caption).Command;
        }
    }
}
