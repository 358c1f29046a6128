/*
 * Builds the simulator's menu entries, toolbar buttons and status bar items for build, download,
 * start, pause, step and stop, and routes their clicks to the simulator control part. Initialize
 * must run first. It stores the part, which every other member uses to reach the bar keeper,
 * creates the commands once, and then disables them all. The Set and Reset methods switch the
 * enabled flags and status bar visibility to fit one phase: building, ready to run, running or
 * paused. All state sits in static fields, so every caller shares one set of commands. The state
 * setters do nothing when RpBarKeeper is null, while the cursor helpers and the click handler
 * assume it exists.
 */
using System;
using System.Threading;
using System.Windows.Forms;
using torneTec.SystemDesk.Components.SimulatorControl.Properties;
using torneTec.SystemDesk.Entities.Simulations;

namespace torneTec.SystemDesk.Components.SimulatorControl.Internal
{
    /// <summary>
    /// Static holder for the command objects and status bar items. The fields stay null until an
    /// Initialize call finds a bar keeper, and every later setter reuses them.
    /// </summary>
    internal static class GuiCommandHelper
    {
        /// <summary>Indicates whether the gui commands are initialized.</summary>
        private static bool guiCommandsInitialized;
        /// <summary>The simulator control part.</summary>
        private static SimulatorControlPart simulatorControlPart;
        /// <summary>The preference manager.</summary>
        private static IPreference rpPreferenceManager;
        /// <summary>The build command.</summary>
        private static IGuiCommand buildCommand;
        /// <summary>The download command.</summary>
        private static IGuiCommand downloadCommand;
        /// <summary>The start command.</summary>
        private static IGuiCommand startCommand;
        /// <summary>The pause command.</summary>
        private static IGuiCommand pauseCommand;
        /// <summary>The step command.</summary>
        private static IGuiCommand stepCommand;
        /// <summary>The stop command.</summary>
        private static IGuiCommand stopCommand;
        /// <summary>The status bar text strip for the simulation time.</summary>
        private static ITextStrip simulationTime;
        /// <summary>The status bar progress bar of the simulator.</summary>
        private static IProgressBar simulatorProgressBar;
        /// <summary>The simulation preferences control.</summary>
        private static SimulationPreferencesControl simulationPreferencesControl;

        /// <summary>
        /// Initializes the simulator part.
        /// </summary>
        /// <param name="rpSimulatorControlPart">The simulator part.</param>
        internal static void Initialize(SimulatorControlPart rpSimulatorControlPart)
        {
            // Stored before anything else because RpBarKeeper reads through this part, and
            // InitializeGuiCommands and ResetAllGuiCommands both depend on it.
            simulatorControlPart = rpSimulatorControlPart;

            // Creation runs only while the flag is false, so repeated Initialize calls reuse the
            // existing commands and do not subscribe ClickHandler a second time.
            if (!guiCommandsInitialized)
            {
                InitializeGuiCommands();
            }
            // Runs on every Initialize, even when the commands already exist, so each
            // initialization starts with all six commands disabled and the status items hidden.
            ResetAllGuiCommands();
        }
        
        /// <summary>
        /// Releases the objects.
        /// </summary>
        internal static void ReleaseObjects()
        {
            // Disables all six commands but leaves the status items, the handlers and
            // guiCommandsInitialized unchanged. A later Initialize therefore reuses these same
            // command objects instead of creating them again.
            ResetGuiCommandsForStartBuild();
            ResetGuiCommandsForStartSimulation();
        }

        /// <summary>
        /// Gets the telerik BarKeeper.
        /// </summary>
        public static IBarKeeper RpBarKeeper
        {
            // Reads through the stored part, so any access before the first Initialize throws a
            // NullReferenceException.
            get { return simulatorControlPart.RpBarKeeper; }
        }

        /// <summary>
        /// Gets or sets the preference manager.
        /// </summary>
        /// <value>The preference manager.</value>
        public static IPreference RpPreferenceManager
        {
            get { return rpPreferenceManager; }
            // Must be set before the first successful Initialize for the preferences page to be
            // registered, because registration happens only inside InitializeGuiCommands.
            set { rpPreferenceManager = value; }
        }


        /// <summary>
        /// Gets the build command status.
        /// </summary>
        public static bool BuildCommandStatus
        {
            get
            {
                // Throws if the commands were never created, which happens when no bar keeper was
                // available during Initialize.
                return buildCommand.Enabled;
            }
        }

        /// <summary>
        /// Gets the start command status.
        /// </summary>
        public static bool StartCommandStatus
        {
            get
            {
                return startCommand.Enabled;
            }
        }
        #region private Helper Methods

        /// <summary>
        /// Unnamed mutex that is local to this process. Mutex ownership belongs to one thread,
        /// which can acquire it again. It therefore serializes click handling across threads but
        /// does not block a nested call on the thread that already owns it.
        /// </summary>
        private static readonly Mutex mutex = new Mutex();
        
        /// <summary>
        /// Initializes the gui commands.
        /// </summary>
        private static void InitializeGuiCommands()
        {
            // Set to true up front and reset at the null check below. When no bar keeper exists,
            // the next Initialize call tries the whole setup again.
            guiCommandsInitialized = true;

            if (RpBarKeeper == null)
            {
                guiCommandsInitialized = false;
            }
            else
            {
                //GUI-Commands for build and simulate
                buildCommand = RpBarKeeper.GuiCommands.CreateOrGet(SimulatorControlGuiCommands.BuildGuiCommand,
                                                Resources.BuildCaption, Resources.BuildTooltip, Resources.BuildDescription,
                                                400000, Resources.BuildIcon, Keys.Control | Keys.B);
                // Only the build command gets a keyboard shortcut (Ctrl+B). The other five are
                // reachable only through the menu and the toolbar.
                downloadCommand = RpBarKeeper.GuiCommands.CreateOrGet(SimulatorControlGuiCommands.DownloadGuiCommand,
                                              Resources.DownloadCaption, Resources.DownloadTooltip, Resources.DownloadDescription,
                                              400000, Resources.DownloadIcon);
                startCommand = RpBarKeeper.GuiCommands.CreateOrGet(SimulatorControlGuiCommands.StartGuiCommand,
                                              Resources.StartCaption, Resources.StartTooltip, Resources.StartDescription,
                                              400000, Resources.StartIcon);
                pauseCommand = RpBarKeeper.GuiCommands.CreateOrGet(SimulatorControlGuiCommands.PauseGuiCommand,
                                              Resources.PauseCaption, Resources.PauseTooltip, Resources.PauseDescription,
                                              400000, Resources.PauseIcon);
                stepCommand = RpBarKeeper.GuiCommands.CreateOrGet(SimulatorControlGuiCommands.StepGuiCommand,
                                              Resources.StepCaption, Resources.StepTooltip, Resources.StepDescription,
                                              400000, Resources.StepIcon);
                stopCommand = RpBarKeeper.GuiCommands.CreateOrGet(SimulatorControlGuiCommands.StopGuiCommand,
                                              Resources.StopCaption, Resources.StopTooltip, Resources.StopDescription,
                                              400000, Resources.StopIcon);

                // All six commands share one handler, which tells them apart by comparing the
                // sender reference with these stored fields.
                buildCommand.PrimaryEventHandler += ClickHandler;
                downloadCommand.PrimaryEventHandler += ClickHandler;
                startCommand.PrimaryEventHandler += ClickHandler;
                pauseCommand.PrimaryEventHandler += ClickHandler;
                stepCommand.PrimaryEventHandler += ClickHandler;
                stopCommand.PrimaryEventHandler += ClickHandler;

                //Statusbar
                simulationTime = RpBarKeeper.Statusbar.StatusBarItems.CreateOrGetTextStrip("SimulationTimeTextStrip", 200, 100);
                // The range is fixed at 0 to 100, so the percent values later passed to the
                // progress setters are read as percentages of this range.
                simulatorProgressBar = RpBarKeeper.Statusbar.StatusBarItems.CreateOrGetProgressBar("SimulatorProgressBar", 180, 200);
                simulatorProgressBar.Minimum = 0;
                simulatorProgressBar.Maximum = 100;
                simulatorProgressBar.ProgressValue = 0;

                // The time strip starts hidden with the "Time:" placeholder. Its text is replaced
                // by the first simulation time update.
                simulationTime.Visible = false;
                simulationTime.Text = "Time:";

                // Menu
                RpBarKeeper.Menu.MenuItems.CreateOrGetMainMenuItem("SimulatorMenuItem",
                                                  Resources.SimulatorCaption, 400000);
                RpBarKeeper.Menu.MenuItems.CreateOrGetStandardMenuItem("SimulatorBuildMenuItem",
                                                        401000, buildCommand);
                RpBarKeeper.Menu.MenuItems.CreateOrGetStandardMenuItem("SimulatorDownloadMenuItem",
                                                        401500, downloadCommand);
                RpBarKeeper.Menu.MenuItems.CreateOrGetStandardMenuItem("SimulatorStartMenuItem",
                                                        402000, startCommand);
                RpBarKeeper.Menu.MenuItems.CreateOrGetStandardMenuItem("SimulatorPauseMenuItem",
                                                        402500, pauseCommand);
                RpBarKeeper.Menu.MenuItems.CreateOrGetStandardMenuItem("SimulatorStepMenuItem",
                                                        403000, stepCommand);
                RpBarKeeper.Menu.MenuItems.CreateOrGetStandardMenuItem("SimulatorStopMenuItem",
                                                        403500, stopCommand);

                // Toolbar
                IToolbar toolbar = RpBarKeeper.Toolbars.CreateOrGet("SimulatorToobar",
                                                  Resources.ToolbarCaption, true, true);
                toolbar.Buttons.CreateOrGetStandardButton("SimulatorBuildToolbarItem", buildCommand,false);
                toolbar.Buttons.CreateOrGetStandardButton("SimulatorDownloadToolbarItem", downloadCommand, false);
                toolbar.Buttons.CreateOrGetStandardButton("SimulatorStartToolbarItem", startCommand, false);
                toolbar.Buttons.CreateOrGetStandardButton("SimulatorPauseToolbarItem", pauseCommand,false);
                toolbar.Buttons.CreateOrGetStandardButton("SimulatorStepToolbarItem", stepCommand, false);
                toolbar.Buttons.CreateOrGetStandardButton("SimulatorStopToolbarItem", stopCommand, false);
            }
            
            //SimulationPreferences
            if (rpPreferenceManager != null)
            {
                // Preferences are registered whether or not a bar keeper exists, as long as a
                // preference manager was set. The same control instance is handed to
                // SimulatorInitializer so both sides use one object.
                simulationPreferencesControl = new SimulationPreferencesControl(Resources.PreferencesControlTitle, rpPreferenceManager);
                IPreferenceTreeNode node = rpPreferenceManager.TreeNodeList.CreateTreeNode(Resources.PreferencesTreeNodeName,
                                                                    Resources.PreferencesTreeNodeToolTip,
                                                                    simulationPreferencesControl);
                ((System.Collections.Generic.ICollection<IPreferenceTreeNode>) rpPreferenceManager.TreeNodeList).Add(node);
                SimulatorInitializer.SimulationPreferencesControl = simulationPreferencesControl;
            }
 
        }

        /// <summary>
        /// Resets all gui commands.
        /// </summary>
        internal static void ResetAllGuiCommands()
        {
            // This guard, like the others below, relies on the command fields having been created
            // during an Initialize call that found a bar keeper.
            if (RpBarKeeper != null)
            {
                ResetGuiCommandsForStartBuild();
                downloadCommand.Enabled = false;
                startCommand.Enabled = false;
                stepCommand.Enabled = false;
                stopCommand.Enabled = false;
                pauseCommand.Enabled = false;
                simulatorProgressBar.Visible = false;
                simulationTime.Visible = false;
            }
        }
        
        /// <summary>
        /// Initializes the GUI commands for start build.
        /// </summary>
        internal static void InitializeGuiCommandsForStartBuild()
        {
            // Prepares the build phase. Every command is disabled first, then only stop is
            // enabled, and the progress bar is shown at 0 while the time strip stays hidden.
            if (RpBarKeeper != null)
            {
                ResetGuiCommandsForStartBuild();
                ResetGuiCommandsForStartSimulation();
                stopCommand.Enabled = true;
                pauseCommand.Enabled = false;
                simulatorProgressBar.ProgressValue = 0;
                simulatorProgressBar.Visible = true;
                simulationTime.Visible = false;
            }
        }

        /// <summary>
        /// Set the gui commands for build.
        /// </summary>
        internal static void SetGuiCommandsForStartBuild()
        {
            if (RpBarKeeper != null)
            {
                // When no project manager exists, the build command keeps whatever state it had,
                // and only the stop command and the status items are updated.
                if(simulatorControlPart.RpProjectManager != null)
                {
                    // Build stays disabled after a project-closed event or when there is no active
                    // project. For example, once the active project is closed, the menu entry and
                    // the Ctrl+B shortcut both stay off.
                    if (simulatorControlPart.ProjectClosedEventReceived || simulatorControlPart.RpProjectManager.Projects.Active == null)
                    {
                        buildCommand.Enabled = false;
                    }
                    else
                    {
                        buildCommand.Enabled = true;
                    }
                }
                // Leaves download, start, step and pause as they were. Callers that need a
                // specific run state must set it themselves, as
                // SetGuiCommandsForDownloadSimulation does.
                stopCommand.Enabled = false;
                simulatorProgressBar.Visible = false;
                simulatorProgressBar.ProgressValue = 0;
                simulationTime.Visible = false;
            }
        }

        /// <summary>
        /// Resets the gui commands for build.
        /// </summary>
        internal static void ResetGuiCommandsForStartBuild()
        {
                if (RpBarKeeper != null)
                {
                    buildCommand.Enabled = false;
                }
        }

        /// <summary>
        /// Sets the gui commands for simulation run.
        /// </summary>
        /// <param name="resumeFromPause">Set the commands from the pause mode.</param>
        internal static void SetGuiCommandsForSimulationRun(bool resumeFromPause)
        {
            if (RpBarKeeper != null)
            {
                // The two branches set identical flags and differ only in the progress reset.
                // Resuming at 40% keeps the bar at 40, while a fresh start returns it to 0.
                if (resumeFromPause)
                {
                    buildCommand.Enabled = false;
                    downloadCommand.Enabled = false;
                    stopCommand.Enabled = true;
                    pauseCommand.Enabled = true;
                    stepCommand.Enabled = false;
                    startCommand.Enabled = false;
                }
                else
                {
                    buildCommand.Enabled = false;
                    downloadCommand.Enabled = false;
                    stopCommand.Enabled = true;
                    pauseCommand.Enabled = true;
                    stepCommand.Enabled = false;
                    startCommand.Enabled = false;
                    simulatorProgressBar.ProgressValue = 0;
                }
                // Both status items become visible in either case, so the time and the progress of
                // the run are shown while it executes.
                simulatorProgressBar.Visible = true;
                simulationTime.Visible = true;
            }
        }

        /// <summary>
        /// Sets the gui commands for start simulation.
        /// </summary>
        internal static void SetGuiCommandsForStartSimulation()
        {
            if (RpBarKeeper != null)
            {
                // Ready-to-run state: download, start and step are enabled, and pause and stop are
                // disabled. The build command is not touched here.
                downloadCommand.Enabled = true;
                startCommand.Enabled = true;
                stepCommand.Enabled = true;
                pauseCommand.Enabled = false;
                stopCommand.Enabled = false;
                simulationTime.Visible = false;
                simulatorProgressBar.Visible = false;
                simulatorProgressBar.ProgressValue = 0;
            }
        }

        /// <summary>
        /// Resets the gui commands for start simulation.
        /// </summary>
        internal static void ResetGuiCommandsForStartSimulation()
        {
            if (RpBarKeeper != null)
            {
                // Disables the five run commands but leaves build enabled or disabled as it was,
                // and leaves the status items as they were.
                downloadCommand.Enabled = false;
                startCommand.Enabled = false;
                stepCommand.Enabled = false;
                pauseCommand.Enabled = false;
                stopCommand.Enabled = false;

            }
        }

        /// <summary>
        /// Sets the gui commands for pause simulation.
        /// </summary>
        internal static void SetGuiCommandsForPauseSimulation()
        {
            if (RpBarKeeper != null)
            {
                // In the paused state, start works as resume, step stays available, and stop can
                // end the run. Download and the status items keep their previous state, so the
                // last shown time remains visible.
                buildCommand.Enabled = false;
                startCommand.Enabled = true;
                pauseCommand.Enabled = false;
                stepCommand.Enabled = true;
                stopCommand.Enabled = true;
            }
        }

        /// <summary>
        /// Sets the gui commands for download simulation.
        /// </summary>
        /// <param name="experiment">The experiment.</param>
        internal static void SetGuiCommandsForDownloadSimulation(Experiment experiment)
        {
            // A null experiment changes nothing.
            if (experiment != null)
            {
                // With at least one VPU, build availability is set first, because the branch below
                // never touches the build command.
                if (experiment.SimulationSystem.Vpus.Count > 0)
                {
                    SetGuiCommandsForStartBuild();
                }
                // The run commands are enabled only when the experiment reports it is built and
                // its OSA file exists. For example, a built experiment whose file is missing ends
                // with all five run commands disabled.
                if (experiment.Built && SimulationSystemAccess.OsaFileExists(experiment.SimulationSystem))
                {
                    //Createt GUI
                    if (RpBarKeeper != null)
                    {
                        // Same flags and status settings as SetGuiCommandsForStartSimulation,
                        // written out inline.
                        downloadCommand.Enabled = true;
                        startCommand.Enabled = true;
                        stepCommand.Enabled = true;
                        pauseCommand.Enabled = false;
                        stopCommand.Enabled = false;
                        simulationTime.Visible = false;
                        simulatorProgressBar.Visible = false;
                        simulatorProgressBar.ProgressValue = 0;
                    }
                } else
                {
                    ResetGuiCommandsForStartSimulation();
                }
            }
        }

        /// <summary>
        /// Sets the new simulation time progress bar value.
        /// </summary>
        /// <param name="time">The simulation time.</param>
        /// <param name="percent">The percent.</param>
        internal static void SetNewSimulationTimeProgressBarValue(double time, int percent)
        {
            if (RpBarKeeper != null)
            {
                // The format keeps up to four decimals and drops trailing zeros, using the current
                // culture: 1.23456 becomes "Time: 1.2346 s" and 2.0 becomes "Time: 2 s".
                simulationTime.Text = "Time: " + String.Format("{0:0.####}",time) + " s";
                // The value is passed to the bar without clamping, so callers are expected to
                // supply 0 to 100.
                simulatorProgressBar.ProgressValue = percent;
            }
        }
        /// <summary>
        /// Sets the new sim time progress bar val and make visible.
        /// </summary>
        /// <param name="time">The seconds.</param>
        /// <param name="percent">The percent.</param>
        internal static void SetNewSimTimeProgressBarValAndMakeVisible(double time, int percent)
        {
            if (RpBarKeeper != null)
            {
                // The values are written before the items are shown, so the items never appear
                // with stale text.
                SetNewSimulationTimeProgressBarValue(time, percent);
                simulatorProgressBar.Visible = true;
                simulationTime.Visible = true;
            }
        }

        /// <summary>
        /// Sets the new build progress bar value.
        /// </summary>
        /// <param name="percent">The percent.</param>
        internal static void SetNewBuildProgressBarValue(uint percent)
        {
            if (RpBarKeeper != null)
            {
                // The cast keeps percentages in the 0 to 100 range unchanged, for example 75u
                // becomes 75.
                simulatorProgressBar.ProgressValue = (int)percent;
            }
        }

        /// <summary>
        /// Shows the default cursor.
        /// </summary>
        internal static void ShowDefaultCursor()
        {
            // Application.DoEvents processes pending window messages, so the cursor change is
            // painted before the caller continues with synchronous work.
            RpBarKeeper.ApplicationWindow.Cursor = Cursors.Default;
            System.Windows.Forms.Application.DoEvents();
        }

        /// <summary>
        /// Shows the wait cursor.
        /// </summary>
        internal static void ShowWaitCursor()
        {
            RpBarKeeper.ApplicationWindow.Cursor = Cursors.WaitCursor;
            System.Windows.Forms.Application.DoEvents();
        }

        /// <summary>
        /// Handles the Click event of the Command control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        internal static void ClickHandler(object sender, EventArgs e)
        {
            try
            {
                // The wait cursor is shown before the mutex is taken, so the user sees feedback
                // even while waiting for another click to finish.
                ShowWaitCursor();
                GuiCommandHelper.mutex.WaitOne();
                // Reference comparison against the stored commands. A sender that matches none of
                // them passes through without calling the part.
                if (sender == buildCommand)
                {
                    simulatorControlPart.Build();
                }
                else if (sender == downloadCommand)
                {
                    simulatorControlPart.Download();
                }
                else if (sender == startCommand)
                {
                    simulatorControlPart.Start();
                } else if (sender == stepCommand)
                {
                    simulatorControlPart.Step();
                }
                else if (sender == pauseCommand)
                {
                    simulatorControlPart.Pause();
                }
                else if (sender == stopCommand)
                {
                    simulatorControlPart.Stop();
                }
            }
            finally
            {
                // Runs even when the part's operation throws, so the cursor is restored and the
                // mutex is released after every handled click.
                ShowDefaultCursor();
                GuiCommandHelper.mutex.ReleaseMutex();
            }

        }

        #endregion
    }
}
