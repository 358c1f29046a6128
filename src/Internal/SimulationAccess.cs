/*
 * Keeps one static connection to the simulator server and drives its simulation from the UI.
 * Initialize connects, takes Control access, registers the simulator's message resource directory,
 * creates the cyclic timer and subscribes to simulator events. StartSimulation,
 * DownloadSimulation, PauseSimulation and StopSimulation then act on the shared kernel, and
 * ShutDown detaches, stops and disconnects. Simulator callbacks update the locally cached state
 * and pass UI work through MainThreadInvoker to the experiment flag, the application state manager
 * and the control part's events. Failures go through HandleException, which reports the first one
 * only, replaces the root message context and shuts the connection down.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows.Forms;

using torneTec.SystemDesk.Core;
using torneTec.SystemDesk.Components.SimulatorControl.Messages;
using torneTec.SystemDesk.Entities.Simulations.Utilities;
using torneTec.Veos.Common.Components.VeosAccess;
using torneTec.Veos.Common.Libraries.VeosTypes;


namespace torneTec.SystemDesk.Components.SimulatorControl.Internal
{
    /// <summary>
    /// All members are static, so there is a single simulator session per process. Its fields are
    /// shared by UI callers, the simulator event handlers and the timer callback, and the handlers
    /// pass any UI work through MainThreadInvoker.
    /// </summary>
    internal static class SimulationAccess
    {
        #region Private Static Fields

        // Contains the currently locally cached simulation state.
        private static torneTec.Veos.Common.Libraries.VeosTypes.SimulatorState locallyCachedSimulationState =
            SimulatorState.SimulatorNotInitialized;

        // Contains the currently locally cached simulation error state.
        private static SimulationErrorState locallyCachedsimulationErrorState =
            SimulationErrorState.NonAvailable;

        /// <summary>
        /// Created in Initialize with OnCyclicNotification as its callback. It is started on
        /// simulation start and resume, stopped synchronously on pause, completion and shutdown,
        /// and disposed and set to null in ShutDown. The start and resume handlers call Start on it
        /// directly, so those events are expected only after Initialize has created it.
        /// </summary>
        private static CyclicEventTimer cyclicEventTimer;

        /// <summary>
        /// Set to false by Initialize and to true at the end of ShutDown. While it is true, a
        /// further ShutDown does no teardown and HandleException reports nothing.
        /// </summary>
        private static bool isShutDown;
        /// <summary>
        /// Lets AttachEvents subscribe only once and DetachEvents unsubscribe only after a
        /// subscription. The flag is flipped before the handlers are added or removed, so a failure
        /// partway through still leaves it changed.
        /// </summary>
        private static bool eventsAttached;

        /// <summary>
        /// NaN means no timer tick has sampled the simulation time yet. Each tick of
        /// OnCyclicNotification overwrites it with the kernel's current time, so after a pause it
        /// holds the last sampled time.
        /// </summary>
        private static double simulationPauseStateTime = Double.NaN;

        // Veos simulator access.
        private static VeosAccess veosAccess;
        /// <summary>
        /// Assigned in Initialize only after Control access is granted, and cleared in ShutDown.
        /// The rest of the class reads it through the SimulatorKernel property, which returns null
        /// outside a session.
        /// </summary>
        private static ISimulatorKernel simulatorKernel;

        /// <summary>
        /// Guards only reads and writes of exceptionHandled, which can happen on the UI thread, in
        /// event handlers and in the timer callback.
        /// </summary>
        private static readonly object syncObject = new object();
        /// <summary>
        /// Serializes ShutDown between threads. Every path through ShutDown, including the
        /// already-shut-down branch, releases it on the same thread that took it, because a Mutex
        /// is owned by the acquiring thread.
        /// </summary>
        private static readonly System.Threading.Mutex shutDownMutex = new System.Threading.Mutex();

        /// <summary>
        /// Once HandleException has claimed this flag, later calls return null without writing
        /// output or shutting down. ShutDown clears it at its end on both branches, so the next
        /// failure in a new session is reported again.
        /// </summary>
        private static bool exceptionHandled = false;

        /// <summary>
        /// Taken from the simulation object in Initialize. The UI delegates read it to toggle
        /// IsSimulationRunning, and it is not cleared in ShutDown, so the final UI reset there can
        /// still reach it.
        /// </summary>
        private static torneTec.SystemDesk.Entities.Simulations.Experiment experiment = null;

        #endregion


        #region Static Methods

        /// <summary>
        /// Returns null on success or when already initialized. On failure it returns a message
        /// helper built from the reported message. Steps run in this order: reset the message
        /// context, disable the GUI commands, connect, take Control access, refuse a simulation
        /// that is already Started, pass the kernel to experimentation support, register the
        /// message resource directory, then create the timer and attach events. Every failure goes
        /// through HandleException, which also shuts the connection down.
        /// </summary>
        public static torneTec.SystemDesk.Core.IMessageHelper Initialize(
            torneTec.SystemDesk.Entities.Simulations.SimulationBase simulationObject)
        {
            // Return "message".
            torneTec.SystemDesk.Core.IMessageHelper returnMessage = null;

            // Stays null unless a branch passes a failure to HandleException. HandleException
            // itself returns null when a failure was already reported, and in that case no helper
            // is returned.
            torneTec.Common.MessageHandler.IMessage message = null;

            // Check if simulation engine is initialized.
            if (!IsInitialized)
            {
                try
                {
                    // Drops the previous root context before setting the initialization root, so
                    // the messages that follow are grouped under it.
                    RemoveMessageContext();

                    torneTec.SystemDesk.Core.MessageForwarder.SetRootContext(
                        new SimulationRootMessage());

                    // Create output "headline".
                    SimulationOutput.WriteLine();
                    SimulationOutput.WriteLine("Initializing simulator ... ");

                    // Re-arms ShutDown. Without this, a ShutDown from an earlier session would
                    // turn the next teardown into a no-op.
                    isShutDown = false;

                    // Stored before the UI delegate below runs, because that delegate reads the
                    // field.
                    experiment = simulationObject.Experiment();

                    // Reset all buttons of the toolbar.
                    MainThreadInvoker.Invoke(
                        new VoidVoidDelegate(
                        delegate
                        {
                            // All buttons shall be inactive.
                            GuiCommandHelper.ResetAllGuiCommands();

                            // We are in running simulation mode.
                            experiment.IsSimulationRunning = true;
                        }));

                    // Create new VEOS access instance.
                    veosAccess = new VeosAccess();

                    // Connect to VEOS server.
                    veosAccess.Connect();

                    // Gets simulator access
                    if (veosAccess.SimulatorKernel.RestrictAccess(AccessLevel.Control))
                    {
                        // The kernel is kept only once Control access has been granted. On the
                        // denied branch it stays null, so SimulatorKernel stays null as well.
                        simulatorKernel = veosAccess.SimulatorKernel;

                        // Is simulation already running?
                        if (simulatorKernel.Simulation.State == SimulatorState.Started)
                        {
                            // Passing false means the shutdown triggered by HandleException
                            // releases access and disconnects but does not stop or reset the
                            // simulation that is already running.
                            message = HandleException(null, new VeosSimulatonAlreadyRunningMessage(),
                                false);
                        }
                        else
                        {
                            // Experimentation support is optional; when it is present it receives
                            // the kernel so it can work against the same session.
                            if (ExperimentationSupportAccess.ExperimentationSupportInstance != null)
                            {
                                ExperimentationSupportAccess.ExperimentationSupportInstance.SimulatorKernel =
                                    simulatorKernel;
                            }

                            // Fails when the kernel's resource path is empty, whitespace or not an
                            // existing directory. Initialization is then reported as failed and
                            // shut down with a stop requested.
                            if (RegisterVeosMsgresDirectory())
                            {
                                // Create output "footline".
                                SimulationOutput.WriteLine("... done");

                                // The timer is created here but only started by the start and
                                // resume handlers.
                                cyclicEventTimer = new CyclicEventTimer();

                                cyclicEventTimer.CyclicNotificationMethod = OnCyclicNotification;

                                // Set only on this branch, so every other outcome leaves the later
                                // operations ignoring the session. It is set before AttachEvents,
                                // so a failure while attaching still finds the session marked
                                // initialized when HandleException calls ShutDown.
                                IsInitialized = true;

                                AttachEvents();
                            }
                            else
                            {
                                message = HandleException(null, new VeosInvalidResourcePathMessage(), true);
                            }
                        }
                    }
                    else
                    {
                        // The message carries both the required level and the level the kernel
                        // currently holds, read back from the kernel.
                        message = HandleException(null, 
                            new VeosSimulatorAccessRestrictionMessage(
                                AccessLevel.Control.ToString(), 
                                veosAccess.SimulatorKernel.GetCurrentAccessLevel().ToString()), true);
                    }
                }
                catch (Exception exception)
                {
                    // Catches any failure from connecting onward, including Connect itself. The
                    // exception text goes into the message, and HandleException decides whether it
                    // is reported.
                    message = HandleException(exception,
                        new VeosSimulatorInitializationFailedMessage(exception.Message), true);
                }
                finally
                {
                    if (message != null)
                    {
                        // Runs on every branch, so the message helper is built in one place
                        // whether the failure came from a branch or from the catch.
                        returnMessage = torneTec.SystemDesk.Core.MessageForwarder.CreateMessageHelper(message);
                    }
                }
            }

            return returnMessage;
        }

        /// <summary>
        /// Disconnects and frees the VEOS server.
        /// </summary>
        internal static void ShutDown(bool stopRunningSimulation)
        {
            // Blocks until a shutdown running on another thread has finished.
            shutDownMutex.WaitOne();
            
            // A second call skips all teardown and only clears exceptionHandled and releases the
            // mutex.
            if (!isShutDown)
            {
                try
                {
                    if (IsInitialized)
                    {
                        SimulationOutput.WriteLine("Simulator shut down.");
                    }

                    // Pumps pending Windows Forms messages before the simulator handlers are
                    // removed.
                    Application.DoEvents();
                    // Events are detached before the stop below, so stopping the simulation does
                    // not run this class's completion handler during shutdown.
                    DetachEvents();

                    if (cyclicEventTimer != null)
                    {
                        // Stops the timer through StopSync before disposing it. Setting the field
                        // to null afterwards turns later StopTimerSynchronously calls into no-ops.
                        StopTimerSynchronously();
                        cyclicEventTimer.Dispose();
                        cyclicEventTimer = null;
                    }

                    if (veosAccess != null && veosAccess.IsConnected)
                    {
                        if (SimulatorKernel != null)
                        {
                            // The simulation is stopped and reset only when the caller asks for it
                            // and the kernel grants SimulationManipulation. Otherwise access is
                            // released and the simulation is left as it is.
                            if (stopRunningSimulation &&
                                SimulatorKernel.RestrictAccess(AccessLevel.SimulationManipulation))
                            {
                                SimulatorKernel.Simulation.Stop();
                                SimulatorKernel.Simulation.Reset();
                            }

                            // Releases whatever access level this session holds, whether or not
                            // the stop ran.
                            SimulatorKernel.UnrestrictAccess();
                        }

                        veosAccess.Disconnect();
                    }
                }
                finally
                {
                    // These resets run even if teardown threw, so the class always ends up
                    // uninitialized, without a kernel and marked as shut down.
                    IsInitialized = false;
                    simulatorKernel = null;
                    isShutDown = true;

                    // With this cached value, the SimulationState property reports Virgin until
                    // the next prepare or event changes it.
                    locallyCachedSimulationState = SimulatorState.SimulatorNotInitialized;
                    
                    // Reset all buttons of the toolbar.
                    MainThreadInvoker.Invoke(
                        new VoidVoidDelegate(
                        delegate
                        {
                            // Runs on the UI thread, because it touches the application state and
                            // the toolbar commands.
                            torneTec.SystemDesk.ComponentFoundation.ApplicationStateManager.GetInstance()
                                .RequestSimulatorState(torneTec.SystemDesk.ComponentFoundation.SimulatorStateEnum.SimulatorNotRunning);

                            // The experiment may be null here; the check below guards only the
                            // running flag.
                            GuiCommandHelper.SetGuiCommandsForDownloadSimulation(experiment);

                            if (experiment != null)
                            {
                                experiment.IsSimulationRunning = false;
                            }
                        }));

                    // Clearing the flag at the end re-arms reporting. When HandleException
                    // triggered this shutdown, the flag it set is released only after teardown.
                    lock (syncObject)
                    {
                        exceptionHandled = false;
                    }
                    
                    // Released in the finally block, so an exception in teardown still frees the
                    // mutex before it propagates.
                    shutDownMutex.ReleaseMutex();                    
                }
            }
            else
            {
                // Even when the session is already shut down, a pending exceptionHandled claim is
                // released here.
                lock (syncObject)
                {
                    exceptionHandled = false;
                }
                
                shutDownMutex.ReleaseMutex();
            }
        }

        /// <summary>
        /// Attaches all VEOS related events. 
        /// </summary>
        private static void AttachEvents()
        {
            // The flag is set first, so a second call is a no-op even if subscription then fails.
            if (!eventsAttached)
            {
                eventsAttached = true;

                try
                {
                    // Replaces the current context with the attached root, which the messages that
                    // follow are grouped under.
                    RemoveMessageContext();

                    torneTec.SystemDesk.Core.MessageForwarder.SetRootContext(
                        new VeosSimulatorAttachedMessage());

                    Application.DoEvents();

                    // Subscribes to download, start, resume, pause and completion, and to kernel
                    // messages, which OnMessagesOccurred forwards to the message system.
                    if (SimulatorKernel != null)
                    {
                        SimulatorKernel.Simulation.SimulationDownloaded += OnSimulationDownloaded;
                        SimulatorKernel.Simulation.SimulationStarted += OnSimulationStarted;
                        SimulatorKernel.Simulation.SimulationResumedFromPause += OnSimulationResumeFromPause;
                        SimulatorKernel.Simulation.SimulationPaused += OnSimulationPaused;
                        SimulatorKernel.Simulation.SimulationCompleted += OnSimulationCompleted;
                        SimulatorKernel.MessageOccurred += OnMessagesOccurred;
                    }

                    // A lost connection is routed to OnVeosConnectionLost, which reports a
                    // communication error and shuts down.
                    if (veosAccess != null)
                    {
                        veosAccess.ConnectionLost += OnVeosConnectionLost;
                    }
                }
                catch (Exception exception)
                {
                    // The returned message is discarded here; reporting and shutdown happen inside
                    // HandleException.
                    HandleException(
                        exception,
                        new VeosCommunicationErrorMessage(),
                        true);
                }
            }
        }

        /// <summary>
        /// Detaches all VEOS related events. 
        /// </summary>
        private static void DetachEvents()
        {
            // Cleared first, mirroring AttachEvents, so a later attach can subscribe again even if
            // this removal throws.
            if (eventsAttached)
            {
                eventsAttached = false;

                try
                {
                    if (SimulatorKernel != null)
                    {
                        SimulatorKernel.Simulation.SimulationDownloaded -= OnSimulationDownloaded;
                        SimulatorKernel.Simulation.SimulationStarted -= OnSimulationStarted;
                        SimulatorKernel.Simulation.SimulationResumedFromPause -=
                            OnSimulationResumeFromPause;
                        SimulatorKernel.Simulation.SimulationPaused -= OnSimulationPaused;
                        SimulatorKernel.Simulation.SimulationCompleted -= OnSimulationCompleted;
                        SimulatorKernel.MessageOccurred -= OnMessagesOccurred;
                    }

                    if (veosAccess != null)
                    {
                        veosAccess.ConnectionLost -= OnVeosConnectionLost;
                    }

                    // The context is swapped only after the handlers are gone, so simulator
                    // messages arriving during shutdown no longer reach the new detached root.
                    RemoveMessageContext();
                    Application.DoEvents();

                    torneTec.SystemDesk.Core.MessageForwarder.SetRootContext(
                        new VeosSimulatorDetachedMessage());
                }
                catch (Exception exception)
                {
                    HandleException(
                        exception,
                        new VeosCommunicationErrorMessage(),
                        true);
                }
            }
        }


        /// <summary>
        /// Returns true whenever the class is not initialized. Otherwise it returns true if a local
        /// VPU's port no longer matches the simulator's, and if not, true when the kernel reports
        /// that the OSA file at the fully qualified path is not yet initialized.
        /// </summary>
        internal static bool IsSimulationInitializationRequired(
            torneTec.SystemDesk.Entities.Simulations.SimulationSystem simulationSystem)
        {
            bool isInitializationRequired = true;

            // A VPU counts as changed when its Id matches a simulator VPU whose SerialComPortId is
            // neither 0 nor the local PilCommunicationPort + 1. For example, a local port value of
            // 2 expects 3: a simulator value of 3 or 0 is accepted, while 5 forces
            // reinitialization.
            if (IsInitialized)
            {
                // Check whether VPU information has changed
                bool vpuInformationChanged = simulationSystem.Vpus.Any(systemDeskVpu => SimulatorKernel.Simulation.SimulationSystem.Vpus.Cast<IVpuProperties>().Where(veosVpu => systemDeskVpu.Id.Equals(veosVpu.Id))
                    .Any(veosVpu => (int)systemDeskVpu.PilCommunicationPort + 1 != (int)SimulatorKernel.Simulation.SimulationSystem.Vpus[veosVpu.Id].SerialComPortId && SimulatorKernel.Simulation.SimulationSystem.Vpus[veosVpu.Id].SerialComPortId != 0u));
                // A port mismatch forces reinitialization without asking the kernel about the OSA
                // file.
                if (vpuInformationChanged)
                {
                    return true;
                }

                isInitializationRequired =
                    !SimulatorKernel.Simulation.IsOsaFileInitialized(
                        SimulationSystemAccess.GetFullyQualifiedOsaFileName(
                        simulationSystem)
                        );
            }

            return isInitializationRequired;
        }

        #endregion


        #region Static Properties

        /// <summary>
        /// Null before Initialize grants Control access and after ShutDown.
        /// </summary>
        internal static ISimulatorKernel SimulatorKernel
        {
            get { return simulatorKernel; }
        }

        /// <summary>
        /// Set only by Initialize after full success and cleared by ShutDown. The public operations
        /// return null without acting while it is false.
        /// </summary>
        internal static bool IsInitialized { get; private set; }

        /// <summary>
        /// Write-only from outside. The event and timer handlers call it without a null check, so
        /// it must be set before simulator events arrive.
        /// </summary>
        internal static SimulatorControlPart SimulatorControlPart { private get; set; }

        // Returns the currently locally cached simulation state.
        internal static SimulationState SimulationState
        {
            // Converts the cached kernel state, which is written by the prepare step and the event
            // handlers, not read live from the kernel.
            get { return ConvertSimulatorState(locallyCachedSimulationState); }
        }

        /// <summary>
        /// Set only by OnSimulationCompleted. It starts as NonAvailable and is not reset by
        /// ShutDown.
        /// </summary>
        internal static SimulationErrorState SimulationErrorState
        {
            get { return locallyCachedsimulationErrorState; }
        }

        internal static CyclicEventTimer CyclicEventTimer
        {
            get { return cyclicEventTimer; }
        }

        /// <summary>
        /// Queries the kernel live on each read. It returns 0 when uninitialized, and a failed
        /// query is reported and shuts the session down.
        /// </summary>
        internal static double CurrentSimulationTime
        {
            get { return TryGetCurrentSimulationTime(); }
        }

        /// <summary>
        /// The time sampled by the last timer tick, or NaN if no tick has run yet.
        /// </summary>
        internal static double SimulationPauseTime
        {
            get { return simulationPauseStateTime; }
        }

        #endregion


        #region Methods

        /// <summary>
        /// Returns null on success or when uninitialized. It takes Control access, checks that the
        /// OSA file exists, downloads if needed, prepares, then issues Start or Step with the
        /// debugger option. An action other than Start or Step gets the download and preparation
        /// but no run command.
        /// </summary>
        internal static torneTec.SystemDesk.Core.IMessageHelper StartSimulation(
            torneTec.SystemDesk.Entities.Simulations.Simulation simulation,
            SimulationAction action)
        {
            // Return "message".
            torneTec.SystemDesk.Core.IMessageHelper returnMessage = null;

            // Check if simulation access has been initialized yet.
            if (IsInitialized)
            {
                torneTec.Common.MessageHandler.IMessage message = null;

                try
                {
                    // Control access is requested again on each start rather than relying on the
                    // grant from Initialize.
                    if (SimulatorKernel.RestrictAccess(AccessLevel.Control))
                    {
                        torneTec.SystemDesk.Entities.Simulations.SimulationSystem simulationSystem =
                            simulation.Experiment().SimulationSystem;

                        // Check whether OSA file exists.
                        if (SimulationSystemAccess.OsaFileExists(simulationSystem))
                        {
                            InitializeAndDownloadSimulation(simulationSystem);
                        }
                        else
                        {
                            // A missing OSA file is reported with its full path and a link to the
                            // simulation system. HandleException shuts the session down with a
                            // stop requested.
                            message = HandleException(null, new VeosOsaFileDoesNotExistsMessage(
                                SimulationSystemAccess.GetFullyQualifiedOsaFileName(simulationSystem),
                                simulationSystem.Name,
                                torneTec.SystemDesk.Core.MessageForwarder.EncodeParameterLinkInfo(
                                "entity", simulationSystem)), 
                                true);

                            if (message != null)
                            {
                                returnMessage = torneTec.SystemDesk.Core.MessageForwarder.CreateMessageHelper(
                                    message);
                            }

                            // Returning here skips preparation and the run command.
                            return returnMessage;
                        }

                        // PrepareSimulationForStart returns null on success. A non-null helper
                        // means preparation failed and was already reported, so no run command is
                        // issued.
                        returnMessage = PrepareSimulationForStart(simulation, action);

                        if (returnMessage == null)
                        {
                            // The debugger is attached only when the preference is on and the
                            // application is not in batch mode.
                            bool isDebuggerAttachAtSimulationStartRequired = 
                                SimulationPreferences.AttachDebuggerAtSimulationStart
                                && !torneTec.SystemDesk.Core.CommandLineManager.BatchMode;

                            // Start or step simulation.
                            if (action == SimulationAction.Start)
                            {
                                SimulatorKernel.Simulation.Start(isDebuggerAttachAtSimulationStartRequired);
                            }
                            else if (action == SimulationAction.Step)
                            {
                                SimulatorKernel.Simulation.Step(isDebuggerAttachAtSimulationStartRequired);
                            }
                        }
                    }
                    else
                    {
                        message = HandleException(null, 
                            new VeosSimulatorAccessRestrictionMessage(
                                AccessLevel.Control.ToString(),
                                veosAccess.SimulatorKernel.GetCurrentAccessLevel().ToString()), true);
                    }
                }
                catch (VeosAccessRestrictionException)
                {
                }
                catch (VeosAccessException exception)
                {
                    // Simulator access exceptions put their own text into the message. Access
                    // restriction exceptions, caught just above, produce no message and no
                    // shutdown.
                    message = HandleException(
                        exception,
                        new VeosExceptionMessage(exception.Message),
                        true);
                }
                catch (Exception exception)
                {
                    // Any other exception is reported as a generic communication error and shuts
                    // the session down with a stop requested.
                    message = HandleException(exception,
                        new VeosCommunicationErrorMessage(),
                        true);
                }
                finally
                {
                    if (message != null)
                    {
                        returnMessage = torneTec.SystemDesk.Core.MessageForwarder.CreateMessageHelper(message);
                    }
                }
            }

            return returnMessage;
        }

        /// <summary>
        /// Downloads simulation.
        /// </summary>
        /// <param name="simulationSystem"></param>
        /// <returns></returns>
        internal static torneTec.SystemDesk.Core.IMessageHelper DownloadSimulation(
            torneTec.SystemDesk.Entities.Simulations.SimulationSystem simulationSystem)
        {
            // Return "message".
            torneTec.SystemDesk.Core.IMessageHelper returnMessage = null;

            // This method requests no Control access of its own. After the download it clears the
            // running flag and tells the control part directly.
            torneTec.Common.MessageHandler.IMessage message = null;

            // Check if simulation engine has been initialized yet.
            if (IsInitialized)
            {
                try
                {
                    // Check whether OSA file exists.
                    if (SimulationSystemAccess.OsaFileExists(simulationSystem))
                    {
                        // This call sets the running flag to true; the UI delegate below sets it
                        // back to false once the download is done.
                        InitializeAndDownloadSimulation(simulationSystem);

                        MainThreadInvoker.Invoke(
                            new VoidVoidDelegate(
                            delegate
                            {
                                experiment.IsSimulationRunning = false;
                                // The downloaded event is raised here on the UI thread, after the
                                // initialization call has returned.
                                SimulatorControlPart.InvokeSimulationDownloaded();
                            }));
                    }
                    else
                    {
                        message = HandleException(null, new VeosOsaFileDoesNotExistsMessage(
                            SimulationSystemAccess.GetFullyQualifiedOsaFileName(simulationSystem),
                            simulationSystem.Name,
                            torneTec.SystemDesk.Core.MessageForwarder.EncodeParameterLinkInfo(
                            "entity", simulationSystem)), true);
                    }
                }
                catch (VeosAccessRestrictionException)
                {
                }
                catch (VeosAccessException exception)
                {
                    message = HandleException(
                        exception,
                        new VeosExceptionMessage(exception.Message),
                        true);
                }
                catch (Exception exception)
                {
                    message = HandleException(exception,
                        new VeosCommunicationErrorMessage(),
                        true);
                }
                finally
                {
                    if (message != null)
                    {
                        returnMessage = torneTec.SystemDesk.Core.MessageForwarder.CreateMessageHelper(message);
                    }
                }
            }

            return returnMessage;
        }

        /// <summary>
        /// Only forwards the request. The cached state changes only when the kernel raises its
        /// paused event, which is handled in OnSimulationPaused.
        /// </summary>
        internal static torneTec.SystemDesk.Core.IMessageHelper PauseSimulation()
        {
            // Return "message".
            torneTec.SystemDesk.Core.IMessageHelper returnMessage = null;

            torneTec.Common.MessageHandler.IMessage message = null;

            // Check if simulation engine has been initialized yet.
            if (IsInitialized)
            {
                try
                {
                    // Access restriction failures are ignored without a message; other failures
                    // are reported and shut the session down.
                    SimulatorKernel.Simulation.Pause();
                }
                catch (VeosAccessRestrictionException)
                {
                }
                catch (VeosAccessException exception)
                {
                    message = HandleException(
                        exception,
                        new VeosExceptionMessage(exception.Message),
                        true);
                }
                catch (Exception exception)
                {
                    message = HandleException(exception,
                        new VeosCommunicationErrorMessage(),
                        true);
                }
                finally
                {
                    if (message != null)
                    {
                        returnMessage = torneTec.SystemDesk.Core.MessageForwarder.CreateMessageHelper(message);
                    }
                }
            }

            return returnMessage;
        }

        /// <summary>
        /// Only forwards the request. Completion, the error state and the state caching are handled
        /// in OnSimulationCompleted.
        /// </summary>
        internal static torneTec.SystemDesk.Core.IMessageHelper StopSimulation()
        {
            // Return "message".
            torneTec.SystemDesk.Core.IMessageHelper returnMessage = null;

            torneTec.Common.MessageHandler.IMessage message = null;

            // Check if simulation engine has been initialized yet.
            if (IsInitialized)
            {
                try
                {
                    // Errors are handled as in PauseSimulation: restriction failures are ignored,
                    // and the rest are reported and shut the session down.
                    SimulatorKernel.Simulation.Stop();
                }
                catch (VeosAccessRestrictionException)
                {
                }
                catch (VeosAccessException exception)
                {
                    message = HandleException(
                        exception,
                        new VeosExceptionMessage(exception.Message),
                        true);
                }
                catch (Exception exception)
                {
                    message = HandleException(exception,
                        new VeosCommunicationErrorMessage(),
                        true);
                }
                finally
                {
                    if (message != null)
                    {
                        returnMessage = torneTec.SystemDesk.Core.MessageForwarder.CreateMessageHelper(message);
                    }
                }
            }

            return returnMessage;
        }

        /// <summary>
        /// Converts the given VEOS simulation state to a SystemDesk simulation state value.
        /// </summary>
        /// <param name="simulatorState">The VEOS simulation state that shall be converted.</param>
        /// <returns>The corresponding simulation state value of the SystemDesk.SimulationControl
        /// infrastructure.</returns>
        internal static SimulationState ConvertSimulatorState(SimulatorState simulatorState)
        {
            // Any kernel state without a case below, as well as SimulatorNotInitialized, maps to
            // Virgin.
            SimulationState simulationState = SimulationState.Virgin;

            switch (simulatorState)
            {
                case SimulatorState.SimulatorNotInitialized:
                    {
                        simulationState = SimulationState.Virgin;
                        break;
                    }

                case SimulatorState.Paused:
                    {
                        simulationState = SimulationState.Paused;
                        break;
                    }

                case SimulatorState.Downloaded:
                    {
                        simulationState = SimulationState.Downloaded;
                        break;
                    }

                case SimulatorState.Started:
                    {
                        simulationState = SimulationState.Started;
                        break;
                    }
            }

            return simulationState;
        }

        #endregion


        #region Event Handlers

        /// <summary>
        /// Returns null on success. It sets a starting root context, caches the kernel's current
        /// state and, unless the simulation is already Started, applies preferences and VPU setup.
        /// Only from Downloaded with Start or Step does it call PrepareToStart. On failure it
        /// reports through HandleException, deletes any result entity created so far and returns
        /// the helper, or null if the failure was already reported.
        /// </summary>
        private static torneTec.SystemDesk.Core.IMessageHelper PrepareSimulationForStart(
            torneTec.SystemDesk.Entities.Simulations.Simulation simulation, 
            SimulationAction action)
        {
            // Return "message".
            torneTec.SystemDesk.Core.IMessageHelper returnMessage = null;

            // Non-null only after PrepareToStart has produced a result. The catch block deletes it
            // so a failed preparation leaves no result behind.
            torneTec.SystemDesk.Entities.Simulations.Result result = null;

            try
            {
                RemoveMessageContext();

                torneTec.SystemDesk.Core.MessageForwarder.SetRootContext(
                    new VeosStartingSimulationMessage(
                    simulation.Name,
                    torneTec.SystemDesk.Core.MessageForwarder.EncodeParameterLinkInfo(
                    "entity", simulation)));

                SimulationOutput.WriteLine("Preparing simulation system for start ... ");

                // Save current simulation state for further handling.
                locallyCachedSimulationState = SimulatorKernel.Simulation.State;

                // For example, from Paused the preferences and VPUs are reapplied but
                // PrepareToStart is skipped. From Downloaded with Start all three calls run, and
                // from Started nothing runs.
                if (locallyCachedSimulationState != SimulatorState.Started)
                {
                    Internal.SimulatorInitializer.SetSimulationPreferences(simulation);
                    Internal.SimulatorInitializer.InitializeVpus(
                        simulation.Experiment().SimulationSystem);

                    if (action == SimulationAction.Start || action == SimulationAction.Step)
                    {
                        if (locallyCachedSimulationState == SimulatorState.Downloaded)
                        {
                            Internal.SimulatorInitializer.PrepareToStart(simulation, out result);
                        }
                    }
                }

                SimulationOutput.WriteLine("... done");
            }
            catch (Exception exception)
            {
                torneTec.Common.MessageHandler.IMessage errorMessage =
                    HandleException(
                    exception,
                    new VeosUnableToPrepareSimulationForStartMessage(exception.Message),
                    true);

                if (errorMessage != null)
                {
                    returnMessage =
                        torneTec.SystemDesk.Core.MessageForwarder.CreateMessageHelper(errorMessage);
                }

                // The result is deleted only if it still exists, so a result already removed by
                // the failing call is left alone.
                if (result != null && !((torneTec.SystemDesk.Entities.EntityFoundation.Core.BaseElement)result).IsDeleted)
                {
                    ((torneTec.SystemDesk.Entities.EntityFoundation.Core.BaseElement)result).Delete();
                }

                return returnMessage;
            }

            return null;
        }

        /// <summary>
        /// Delegates (asynchronously) the "name-based" events of the control part.
        /// </summary>
        /// <param name="simulationState">New state of the simulation engine.</param>
        private static void DelegateSimulationStateChangedEvent(
            SimulatorState simulationState, bool fireAutomationEvent)
        {
            VoidVoidDelegate invokeResumeMethod = null;
            VoidVoidDelegate invokePauseMethod = null;
            VoidVoidDelegate invokeSimulationCompletedMethod = null;

            // Maps a kernel state to UI work on the main thread. Started and Paused update the
            // cache, the running flag and the application state, then raise started or paused.
            // SimulatorNotInitialized clears the flag and raises reset. Downloaded raises either
            // completion or download-completed. Any other state does nothing.
            switch (simulationState)
            {
                case SimulatorState.Started:
                    {
                        if (invokeResumeMethod == null)
                        {
                            invokeResumeMethod = () =>
                            {
                                // The cache is written inside the UI delegate, so it changes when
                                // the main thread runs it, not at the moment the event arrives.
                                locallyCachedSimulationState = SimulatorState.Started;

                                // The flag stays true while a simulation runs, which the
                                // Downloaded case later uses to recognize a completed run.
                                experiment.IsSimulationRunning = true;
                                torneTec.SystemDesk.ComponentFoundation.ApplicationStateManager
                                    .GetInstance().RequestSimulatorState(torneTec.SystemDesk.ComponentFoundation
                                    .SimulatorStateEnum.SimulationRunning);

                                SimulatorControlPart.InvokeSimulationStarted(fireAutomationEvent);
                            };
                        }

                        MainThreadInvoker.Invoke(invokeResumeMethod);
                        break;
                    }
                case SimulatorState.SimulatorNotInitialized:
                    {
                        MainThreadInvoker.Invoke(
                            new VoidVoidDelegate(
                            delegate
                            {
                                experiment.IsSimulationRunning = false;
                                torneTec.SystemDesk.ComponentFoundation.ApplicationStateManager
                                    .GetInstance().RequestSimulatorState(torneTec.SystemDesk.ComponentFoundation
                                    .SimulatorStateEnum.SimulatorNotRunning);

                                // The reset is raised with a null argument.
                                SimulatorControlPart.InvokeSimulationReset(null);
                            }));
                        break;
                    }
                case SimulatorState.Paused:
                    {
                        if (invokePauseMethod == null)
                        {
                            invokePauseMethod = () =>
                            {
                                locallyCachedSimulationState = SimulatorState.Paused;

                                // The flag stays true in the paused state, so a later completion
                                // is still seen as the end of a run.
                                experiment.IsSimulationRunning = true;
                                torneTec.SystemDesk.ComponentFoundation.ApplicationStateManager
                                    .GetInstance().RequestSimulatorState(torneTec.SystemDesk.ComponentFoundation
                                    .SimulatorStateEnum.SimulationPaused);

                                SimulatorControlPart.InvokeSimulationPaused(fireAutomationEvent);
                            };
                        }

                        MainThreadInvoker.Invoke(invokePauseMethod);
                        break;
                    }
                case SimulatorState.Downloaded:
                    {
                        if (invokeSimulationCompletedMethod == null)
                        {
                            invokeSimulationCompletedMethod = () =>
                            {
                                // The running flag decides the path. For example, a run that ends
                                // with StopTimeReached arrives here through OnSimulationCompleted
                                // with the flag still true, so the completion events fire. With
                                // the flag already false, the download-completed message and the
                                // downloaded event are raised instead.
                                if (experiment.IsSimulationRunning)
                                {
                                    // Invokes events for client.
                                    torneTec.SystemDesk.ComponentFoundation.ApplicationStateManager
                                        .GetInstance().RequestSimulatorState(torneTec.SystemDesk.ComponentFoundation
                                        .SimulatorStateEnum.SimulatorNotRunning);
                                    SimulatorControlPart.InvokeSimulationCompleted(fireAutomationEvent);
                                }
                                else
                                {
                                    Application.DoEvents();

                                    // Starts a fresh root context for the download-completed
                                    // message, after pending UI messages have been pumped.
                                    RemoveMessageContext();

                                    torneTec.SystemDesk.Core.MessageForwarder.SetRootContext(
                                        new VeosDownloadCompletedSuccessfullyMessage(
                                        experiment.SimulationSystem.Name,
                                        torneTec.SystemDesk.Core.MessageForwarder.EncodeParameterLinkInfo(
                                        "entity", experiment.SimulationSystem)));

                                    SimulatorControlPart.InvokeSimulationDownloaded();
                                }

                                // Cleared on both paths, so the next Downloaded transition is
                                // treated as a download unless a run sets the flag again.
                                experiment.IsSimulationRunning = false;
                            };
                        }

                        MainThreadInvoker.Invoke(invokeSimulationCompletedMethod);
                        break;
                    }
                default:
                    break;
            }
        }
        
        /// <summary>
        /// Disables the GUI commands, flags the experiment as running and passes the OSA path to
        /// experimentation support. When initialization is required, it resets the kernel and
        /// initializes it with the OSA file and a port map. Otherwise it only reports that the
        /// system is already initialized. Errors propagate to the caller's catch blocks.
        /// </summary>
        private static void InitializeAndDownloadSimulation(
            torneTec.SystemDesk.Entities.Simulations.SimulationSystem simulationSystem)
        {
            // All buttons shall be inactive.
            MainThreadInvoker.Invoke(
                new VoidVoidDelegate(
                delegate
                {
                    // We are in running simulation mode.
                    simulationSystem.Experiment().IsSimulationRunning = true;
                    // All toolbar commands are disabled while the download runs. The later state
                    // handlers and ShutDown set them again.
                    GuiCommandHelper.ResetAllGuiCommands();
                }));

            string fullQualifiedOsaFileName =
                SimulationSystemAccess.GetFullyQualifiedOsaFileName(simulationSystem);

            if (ExperimentationSupportAccess.ExperimentationSupportInstance != null)
            {
                ExperimentationSupportAccess.ExperimentationSupportInstance.Initialize(
                    fullQualifiedOsaFileName);
            }

            // Reuses the same check as callers, so an unchanged OSA file with matching VPU ports
            // skips the reset and download.
            if (IsSimulationInitializationRequired(
                simulationSystem))
            {
                RemoveMessageContext();

                torneTec.SystemDesk.Core.MessageForwarder.SetRootContext(
                    new VeosStartingDownloadSimulationMessage(
                    simulationSystem.Name,
                    torneTec.SystemDesk.Core.MessageForwarder.EncodeParameterLinkInfo(
                    "entity", simulationSystem)));

                // The kernel is reset before it is initialized, so a previously loaded system is
                // replaced rather than merged.
                SimulatorKernel.Simulation.Reset();

                IDictionary<Guid, uint> serialComPortInformation = new Dictionary<Guid, uint>();

                foreach (var systemDeskVpu in simulationSystem.Vpus)
                {
                    // The +1 offset matches the comparison in IsSimulationInitializationRequired;
                    // for example, a port value of 0 is sent as 1. Dictionary.Add throws on a
                    // duplicate VPU Id, which aborts the download.
                    serialComPortInformation.Add(systemDeskVpu.Id, (uint)systemDeskVpu.PilCommunicationPort + 1);
                }

                SimulatorKernel.Simulation.Initialize(
                    fullQualifiedOsaFileName,
                    serialComPortInformation);
            }
            else
            {
                RemoveMessageContext();

                torneTec.SystemDesk.Core.MessageForwarder.SetRootContext(
                    new VeosSimulationSystemIsAlreadyInitializedMessage(
                    simulationSystem.Name,
                    torneTec.SystemDesk.Core.MessageForwarder.EncodeParameterLinkInfo(
                    "entity", simulationSystem)));
            }
        }

        /// <summary>
        /// Only updates the cache and the output pane; the UI state events for a download are
        /// raised by DownloadSimulation.
        /// </summary>
        private static void OnSimulationDownloaded()
        {
            locallyCachedSimulationState = SimulatorState.Downloaded;

            MainThreadInvoker.Invoke(
                new VoidVoidDelegate(
                delegate
                {
                    SimulationOutput.WriteLine("Simulation downloaded.");
                }));
        }

        /// <summary>
        /// The cached state is not set here; the Started delegate sets it on the UI thread.
        /// </summary>
        private static void OnSimulationStarted()
        {
            MainThreadInvoker.Invoke(
                new VoidVoidDelegate(
                delegate
                {
                    SimulationOutput.WriteLine("Simulation started.");
                }));

            // Starting the timer begins the periodic progress updates in OnCyclicNotification.
            cyclicEventTimer.Start();

            DelegateSimulationStateChangedEvent(SimulatorState.Started, true);
        }

        /// <summary>
        /// Unlike start, resume sets the cache at once and then raises both the resume event and
        /// the started transition, so the control part receives two notifications.
        /// </summary>
        private static void OnSimulationResumeFromPause()
        {
            locallyCachedSimulationState = SimulatorState.Started;

            MainThreadInvoker.Invoke(
                new VoidVoidDelegate(
                delegate
                {
                    SimulationOutput.WriteLine("Simulation resumed from pause.");
                }));

            cyclicEventTimer.Start();

            MainThreadInvoker.Invoke(
                new VoidVoidDelegate(
                delegate
                {
                    SimulatorControlPart.InvokeSimulationResumeFromPause();
                }));

            DelegateSimulationStateChangedEvent(SimulatorState.Started, true);
        }

        /// <summary>
        /// The timer is stopped before the pause is passed on, so no progress update follows the
        /// pause.
        /// </summary>
        private static void OnSimulationPaused()
        {
            StopTimerSynchronously();

            MainThreadInvoker.Invoke(
                new VoidVoidDelegate(
                delegate
                {
                    SimulationOutput.WriteLine("Simulation paused.");
                }));

            DelegateSimulationStateChangedEvent(SimulatorState.Paused, true);
        }

        /// <summary>
        /// Stops progress updates, records the error state and caches Downloaded for a non-fatal
        /// end or SimulatorNotInitialized for a fatal one. For example, FatalError gives Error, a
        /// Virgin SimulationState and the reset path, while ManuallyStopped gives Finished and the
        /// completion path.
        /// </summary>
        private static void OnSimulationCompleted(SimulationCompletionReason reason)
        {
            StopTimerSynchronously();

            locallyCachedsimulationErrorState = ConvertSimulationCompletionReason(reason);

            locallyCachedSimulationState = 
                (reason != SimulationCompletionReason.FatalError) ?
                    SimulatorState.Downloaded : SimulatorState.SimulatorNotInitialized;

            DelegateSimulationStateChangedEvent(locallyCachedSimulationState, true);

            MainThreadInvoker.Invoke(
                new VoidVoidDelegate(
                delegate
                {
                    // The completion banner is written synchronously on the UI thread, after the
                    // state transition has been passed on.
                    WriteSimulationCompletionOutput(reason);
                }));

            // Perform subsequent post actions asynchronously
            MainThreadInvoker.BeginInvoke(
                new VoidVoidDelegate(
                delegate
                {
                    // BeginInvoke queues the post-completion handling without waiting, so this
                    // handler returns before that work runs.
                    SimulatorControlPart.HandleSimulationPostCompleted(reason);
                }));
        }

        /// <summary>
        /// On each timer tick it notifies the control part, samples the stop time and current time,
        /// stores the current time as the pause time and reports progress. Exceptions other than
        /// thread aborts are reported as communication errors, which also shut the session down.
        /// </summary>
        private static void OnCyclicNotification()
        {
            double stopTime;

            try
            {
                // Save time variables.
                int progressInPercent;

                // Call cyclic notification.
                MainThreadInvoker.Invoke(
                    new VoidVoidDelegate(
                    delegate
                    {
                        SimulatorControlPart.InvokeCyclicNotification();
                    }));

                stopTime = SimulatorKernel.Simulation.StopTime;

                double currentSimulationTime = SimulatorKernel.Simulation.CurrentTime;
                simulationPauseStateTime = currentSimulationTime;

                // For example, with a stop time of 10, a current time of 12 gives 100, as does any
                // stop time of 0 or less. With an infinite stop time the first test is false and
                // the next branch gives 0.
                if (currentSimulationTime >= stopTime || stopTime <= 0.0)
                {
                    progressInPercent = 100;
                }
                else if (Double.IsInfinity(stopTime))
                {
                    progressInPercent = 0;
                }
                else
                {
                    // Integer truncation applies, so a current time of 3.33 with a stop time of 10
                    // gives 33.
                    progressInPercent =
                        (int)((currentSimulationTime * 100.0) / stopTime);
                }

                MainThreadInvoker.Invoke(
                    new VoidVoidDelegate(
                    delegate
                    {
                        SimulatorControlPart.InvokeSimulationProgressChanged(currentSimulationTime,
                        progressInPercent);
                    }));
            }
            catch (System.Threading.ThreadAbortException)
            {
                // We can ignore thread abort exceptions.
            }
            catch (Exception exception)
            {
                // Set root context.
                HandleException(
                    exception,
                    new VeosCommunicationErrorMessage(),
                    true);
            }
        }

        /// <summary>
        /// A lost connection has no exception object. It is reported as a communication error, and
        /// ShutDown then disconnects only if the access object still reports a connection.
        /// </summary>
        private static void OnVeosConnectionLost()
        {
            HandleException(
                null,
                new VeosCommunicationErrorMessage(),
                true);
        }

        /// <summary>
        /// Maps the reason to an output label, with UNDEFINED for any reason that has no case. If
        /// the control part has received a project-closed event, the label is ABORTED whatever the
        /// reason.
        /// </summary>
        private static void WriteSimulationCompletionOutput(SimulationCompletionReason completionReason)
        {
            string dsVeosstopReason = "UNDEFINED";

            switch (completionReason)
            {
                case SimulationCompletionReason.StopTimeReached:
                    {
                        dsVeosstopReason = "STOP TIME REACHED";
                        break;
                    }
                case SimulationCompletionReason.ManuallyStopped:
                    {
                        dsVeosstopReason = "MANUALLY STOPPED";
                        break;
                    }
                case SimulationCompletionReason.FatalError:
                    {
                        dsVeosstopReason = "FATAL ERROR";
                        break;
                    }
            }

            if (SimulatorControlPart.ProjectClosedEventReceived)
            {
                dsVeosstopReason = "ABORTED";
            }

            // The result line is framed by separator lines in the simulation output.
            SimulationOutput.WriteLine("================================================================");
            SimulationOutput.WriteLine(
                torneTec.SystemDesk.Components.SimulatorControl.Properties.Resources.SimulationFinishedOutput +
                ": " + dsVeosstopReason);
            SimulationOutput.WriteLine("================================================================");
        }


        /// <summary>
        /// FatalError maps to Error, StopTimeReached and ManuallyStopped map to Finished, and any
        /// other reason maps to NonAvailable.
        /// </summary>
        private static SimulationErrorState ConvertSimulationCompletionReason(SimulationCompletionReason reason)
        {
            switch (reason)
            {
                case SimulationCompletionReason.FatalError:
                    {
                        return SimulationErrorState.Error;
                    }
                case SimulationCompletionReason.StopTimeReached:
                case SimulationCompletionReason.ManuallyStopped:
                    {
                        return SimulationErrorState.Finished;
                    }
                default:
                    {
                        return SimulationErrorState.NonAvailable;
                    }
            }
        }

        /// <summary>
        /// Passes a kernel message to the UI thread and returns the response text. A CloseContext
        /// message only removes the current context and returns an empty string. Any other message
        /// is wrapped and submitted, and its response is captured and returned after Invoke.
        /// </summary>
        private static string OnMessagesOccurred(IOffSimRawMessage message,
            OffSimMessageType messageType)
        {
            string response = string.Empty;

            // Mark next message as root message
            OffSimTransferMessage.ExpectRootMessage = true;

            MainThreadInvoker.Invoke(new VoidVoidDelegate(
                delegate
                {
                    // Close message context
                    if (messageType == OffSimMessageType.CloseContext)
                    {
                        torneTec.SystemDesk.Core.MessageForwarder.RemoveContext();
                        return;
                    }

                    OffSimTransferMessage currentMessage = new OffSimTransferMessage(message);
                    response = currentMessage.Submit(messageType);
                }));

            return response;
        }

        #endregion

        /// <summary>
        /// Returns true and adds the kernel's message resource path only when that path is
        /// non-blank and names an existing directory. Otherwise it returns false without adding
        /// anything.
        /// </summary>
        private static bool RegisterVeosMsgresDirectory()
        {
            bool success = false;

            string veosMsgresDirectory = SimulatorKernel.PathToMsgResFiles;

            if (!string.IsNullOrWhiteSpace(veosMsgresDirectory) &&
                System.IO.Directory.Exists(veosMsgresDirectory))
            {
                torneTec.SystemDesk.Core.MessageForwarder.AddResourcePath(veosMsgresDirectory);
                success = true;
            }

            return success;
        }

        /// <summary>
        /// Only the first caller is reported; later calls return null until ShutDown clears the
        /// flag. While not shut down, it writes a short output line for known message types,
        /// replaces the root context with the raw message and shuts down. For exceptions other than
        /// simulator access or control exceptions, it also submits an ExceptionMessage and returns
        /// that message instead.
        /// </summary>
        private static torneTec.Common.MessageHandler.IMessage HandleException(
            Exception exception, torneTec.SystemDesk.Core.RawMessage rawMessage, bool stopRunningSimulation)
        {
            lock (syncObject)
            {
                if (exceptionHandled)
                {
                    return null;
                }

                exceptionHandled = true;
            }

            torneTec.Common.MessageHandler.IMessage message = null;

            try
            {
                // After shutdown the claimed flag stays set and null is returned, so late failures
                // from a torn-down session are not reported.
                if (!isShutDown)
                {
                    Application.DoEvents();

                    // Inform user writing a small message to simulation output pane.
                    if (rawMessage is VeosCommunicationErrorMessage)
                    {
                        SimulationOutput.WriteLine(
                            "An error occurred during communication with the simulator. " +
                            "See message browser or SystemDesk log-file for further details.");
                    }
                    else if (rawMessage is VeosSimulatorInitializationFailedMessage ||
                        rawMessage is VeosOsaFileDoesNotExistsMessage)
                    {
                        SimulationOutput.WriteLine(
                            "Unable to initialize simulator. " +
                            "See message browser or SystemDesk log-file for further details.");
                    }
                    else if (rawMessage is VeosSimulatorAccessRestrictionMessage)
                    {
                        SimulationOutput.WriteLine(
                            "Access to the simulator is denied due to access restrictions. " +
                            "See message browser or SystemDesk log-file for further details.");
                    }
                    else if (rawMessage is VeosUnableToPrepareSimulationForStartMessage)
                    {
                        SimulationOutput.WriteLine(
                            "An error occurred during the preparation of the simulation system. " +
                            "See message browser or SystemDesk log-file for further details.");
                    }
                    else if (rawMessage is VeosExceptionMessage)
                    {
                        SimulationOutput.WriteLine(torneTec.SystemDesk.Core.MessageForwarder
                            .GetMessageText(rawMessage) +
                            " See message browser or SystemDesk log-file for further details.");
                    }

                    // Remove "old" message context.
                    RemoveMessageContext();

                    // Set root context.
                    message = torneTec.SystemDesk.Core.MessageForwarder
                        .SetRootContextAndReturnMessage(rawMessage);

                    // Is it a .NET exception?
                    if (exception != null &&
                        !(exception is VeosAccessException) &&
                        !(exception is Exceptions.SimulatorControlBaseException))
                    {
                        // The returned message is replaced, so callers receive the exception's
                        // message rather than the root context message.
                        message = torneTec.SystemDesk.Core.MessageForwarder
                            .SubmitAndReturnMessage(new ExceptionMessage(exception.Message));
                    }

                    // Shutdown simulator.
                    ShutDown(stopRunningSimulation);
                }
            }
            catch (Exception)
            {
                // If reporting or shutdown throws, the claim is released so a later failure can be
                // reported. The message is then returned as far as it was built.
                lock (syncObject)
                {
                    exceptionHandled = false;
                }
            }

            return message;
        }

        /// <summary>
        /// Removes the last root message created by the message transfer class when there is one,
        /// and the current context otherwise.
        /// </summary>
        private static void RemoveMessageContext()
        {
            if (OffSimTransferMessage.LastRootMessage != null)
            {
                torneTec.SystemDesk.Core.MessageForwarder.RemoveContext(
                    OffSimTransferMessage.LastRootMessage);
            }
            else
            {
                torneTec.SystemDesk.Core.MessageForwarder.RemoveContext();
            }
        }

        /// <summary>
        /// A no-op once ShutDown has disposed the timer and set it to null.
        /// </summary>
        private static void StopTimerSynchronously()
        {
            if (cyclicEventTimer != null)
            {
                cyclicEventTimer.StopSync();
            }
        }

        /// <summary>
        /// Returns 0 when the class is uninitialized and also when the query fails. A failure is
        /// reported and shuts the session down, so callers cannot tell a real time of 0 from a
        /// failure.
        /// </summary>
        private static double TryGetCurrentSimulationTime()
        {
            double currentTime = 0.0;

            try
            {
                if (IsInitialized)
                {
                    currentTime = SimulatorKernel.Simulation.CurrentTime;
                }

                return currentTime;
            }
            catch (Exception exception)
            {
                HandleException(
                exception,
                new VeosCommunicationErrorMessage(),
                true);

                return currentTime;
            }
        }
    }
}
