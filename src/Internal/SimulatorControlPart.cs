using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using torneTec.Common.MessageHandler;
using torneTec.SystemDesk.Core;
using torneTec.SystemDesk.Components;
using torneTec.SystemDesk.Components.StimulationCodeGenerator;
using torneTec.SystemDesk.Components.SimulatorControl.Internal.VfbHandler;
using torneTec.SystemDesk.Components.SimulatorControl.Messages;
using torneTec.SystemDesk.Entities.Projects;
using torneTec.SystemDesk.Entities.Simulations;
using torneTec.SystemDesk.Entities.Simulations.Utilities;
using torneTec.SystemDesk.Entities.SoftwareSystems;
using torneTec.SystemDesk.Entities.SoftwareSystems.IdeConfiguration;
using torneTec.SystemDesk.Entities.Systems;
using torneTec.Veos.Common.Components.SystemBuilder;
using torneTec.Veos.Common.Components;
using VEOS = torneTec.Veos.Common.Libraries.VeosTypes;
using MessageForwarder = torneTec.SystemDesk.Core.MessageForwarder;

namespace torneTec.SystemDesk.Components.SimulatorControl.Internal
{
    internal class SimulatorControlPart : ISimulatorControl
    {
        /// <summary>
        /// Occurs when a simulation was started. Fires when calling the command <see cref="Start()"/>, <see cref="Step()"/>
        /// or <see cref="Download()"/>.
        /// </summary>
        public event SimulationStateEventHandler SimulationStarted;

        /// <summary>
        /// Occurs when a simulation was paused.
        /// </summary>
        public event SimulationStateEventHandler SimulationPaused;

        /// <summary>
        /// Occurs when a simulation is resumed from pause mode, for example after calling the command 
        /// <see cref="Step()"/> or when calling the command <see cref="Start()"/> while in pause mode.
        /// </summary>
        public event SimulationStateEventHandler SimulationResumeFromPause;

        /// <summary>
        /// Occurs when a simulation was runned to the end time or was stopped by calling
        /// the command <see cref="Stop()"/>.
        /// </summary>
        public event SimulationFinishedEventHandler SimulationCompleted;

        /// <summary>
        /// Occurs when the intervalltimer expires. The interval time refers
        /// to the cyclic time defined for periodic tasks.
        /// </summary>
        public event SimulationStateEventHandler CyclicNotification;

        /// <summary>
        /// Occurs when the simulation time has elapsed. There are operations that require
        /// an update or read of variables and measurements. Cyclic notification events of the event thread
        /// pause automatically the simulation until the event handling is finished.
        /// </summary>
        public event SimulationProgressEventHandler SimulationProgressChanged;

        /// <summary>
        /// The event fires when a build process has been finished.
        /// </summary>
        public event BuildFinishedEventHandler BuildCompleted;

        private IStimulationCodeGenerator rpStimulationCodeGenerator = null;
        private IBarKeeper rpBarKeeper = null;
        private int oldPercent = 0;
        private IList<Simulation> simulationsQueue;
        private BuildProcess buildProcess;
        private SimulationSystemAccess simulationSystemAccess;
        private IMessage buildRootMessageFromOffSim = null;
        private IMessage simulatorRootMessageFromOffSim = null;

        public SimulatorControlPart()
        {

        }

        /// <summary>
        /// Method used to initialize all simulator control related data
        /// </summary>
        internal void Initialize()
        {
            //Initialize Objects for the Simulator control part in the following order.
            SimulatorInitializer.SimulatorControlPart = this;
            SimulationAccess.SimulatorControlPart = this;
            SimulationSystemAccess.SimulatorControlPart = this;
            SimulatorControlUtilities.Initialize(this);
            VfbHandler.VfbSimulationHelper.Initialize(this);
            AttachEvents();
            SystemBuilderAccess.Initialize();
            simulationsQueue = new List<Simulation>();
            buildProcess = new BuildProcess(this);
            simulationSystemAccess = new SimulationSystemAccess();
            simulationSystemAccess.Initialize();
            // The project-closed guard is cleared so callbacks from a previous session's close do
            // not suppress the new session's events.
            ProjectClosedEventReceived = false;
        }

        /// <summary>
        /// Attach corresponding events
        /// </summary>
        private void AttachEvents()
        {
            //Attach the initialize experiment event
            Experiment.OnInitializeExperiment += new Experiment.InitializeExperiment(OnInitializeExperiment);
            //attach the submit veos messages event
            torneTec.Veos.Common.Libraries.VeosCore.OffSimMessageForwarder.SubmitMessageEvent += new torneTec.Veos.Common.Libraries.VeosTypes.SubmitMessageEventHandler(SubmitVeosMessage);
        }

        /// <summary>
        /// Detaches events.
        /// </summary>
        private void DetachEvents()
        {
            //detach the initialize experiment event
            Experiment.OnInitializeExperiment -= new Experiment.InitializeExperiment(OnInitializeExperiment);
            //detach the submit veos messages event
            torneTec.Veos.Common.Libraries.VeosCore.OffSimMessageForwarder.SubmitMessageEvent -= new torneTec.Veos.Common.Libraries.VeosTypes.SubmitMessageEventHandler(SubmitVeosMessage);
        }

        /// <summary>
        /// Method used to shut down the simulator control operations
        /// </summary>
        internal void ShutDown()
        {
            // Shutdown order: the build is stopped before the system builder and simulation are
            // shut down, events are detached before static objects are released, and the cursor is
            // restored even if a step throws.
            try
            {
                //Show the WaitCursor
                GuiCommandHelper.ShowWaitCursor();

                //Stop the build process
                if (buildProcess != null)
                {
                    buildProcess.StopBuild();
                    buildProcess.ShutDown();
                }
                SystemBuilderAccess.ShutDown();

                //checkin the license
                ExperimentationSupportAccess.ShutDown();
                //ShutDown the simulation
                SimulationAccess.ShutDown(true);
                //Detach the events
                DetachEvents();
                //Release the objects
                ReleaseObjects();
            }
            finally
            {
                //Restore the Cursor
                GuiCommandHelper.ShowDefaultCursor();
            }
        }

        /// <summary>
        /// Method is used to release all the static objects that are acquired
        /// </summary>
        internal void ReleaseObjects()
        {
            GuiCommandHelper.ReleaseObjects();
            LicenseHelper.ReleaseObjects();
            // buildProcess is dereferenced without a null check, so ReleaseObjects requires
            // Initialize to have run.
            buildProcess.ReleaseObjects();
            SimulatorInitializer.ReleaseObjects();
            SimulationSystemAccess.DeRegisterSession();
        }

        /// <summary>
        /// The import-export component to use.
        /// </summary>
        public IImportExportManager RpImportExportManager
        {
            get { return TargetBuilderFactory.RpImportExportManager; }
            set { TargetBuilderFactory.RpImportExportManager = value; }
        }

        /// <summary>
        /// The barkeeper component to use.
        /// </summary>
        public IBarKeeper RpBarKeeper
        {
            get
            {
                return rpBarKeeper;
            }
            set
            {
                rpBarKeeper = value;
            }
        }

        /// <summary>
        /// The output window component to use.
        /// </summary>
        public IOutputWindow RpOutputWindow
        {
            set
            {
                SimulationOutput.RpOutputWindow = value;
            }
        }

        /// <summary>
        /// The preference manager component to use.
        /// </summary>
        public IPreference RpPreferenceManager
        {
            get { return GuiCommandHelper.RpPreferenceManager; }
            set { GuiCommandHelper.RpPreferenceManager = value; }
        }

        /// <summary>
        /// The project manager component to use.
        /// </summary>
        public IProjectManager RpProjectManager { get; set; }

        /// <summary>
        /// The pool component to use.
        /// </summary>
        public torneTec.SystemDesk.Components.Pool.IPoolComponent RpPool { get; set; }

        /// <summary>
        /// The code validation component to use.
        /// </summary>
        public IValidationManager RpValidationManager { get; set; }

        /// <summary>
        /// The OS Generation component to use.
        /// </summary>
        public IOSBuilder RpOsBuilder { get; set; }

        /// <summary>
        /// The variable description component to use.
        /// </summary>
        public IVariableDescriptionServices RpVariableDescriptionServices { get; set; }

        /// <summary>
        /// The IDEAdapter component to use.
        /// </summary>
        public IIdeAdapter RpIdeAdapter { get; set; }

        /// <summary>
        /// The container management component to use.
        /// </summary>
        public IContainerManagement RpContainerManagement { get; set; }

        /// <summary>
        /// The stimulation code generator component to use.
        /// </summary>
        public IStimulationCodeGenerator RpStimulationCodeGenerator
        {
            get { return rpStimulationCodeGenerator; }
            set
            {
                rpStimulationCodeGenerator = value;
                TargetBuilderFactory.RpStimulationCodeGenerator = value;
            }
        }

        /// <summary>
        /// If the project is closed, sets flag to true
        /// </summary>
        public bool ProjectClosedEventReceived { get; private set; }

        /// <summary>
        /// The current target builder state. 
        /// </summary>
        public SystemBuildStateBuildStateEnum SystemBuildState
        {
            get
            {
                // Every BuildState maps one to one to the exported enum; a value not listed here
                // throws ArgumentOutOfRangeException.
                switch (buildProcess.TargetBuilderState)
                {
                    case BuildState.NotBuilt:
                        return SystemBuildStateBuildStateEnum.notBuilt;
                    case BuildState.Cancel:
                        return SystemBuildStateBuildStateEnum.cancel;
                    case BuildState.Success:
                        return SystemBuildStateBuildStateEnum.success;
                    case BuildState.Warning:
                        return SystemBuildStateBuildStateEnum.warning;
                    case BuildState.Failure:
                        return SystemBuildStateBuildStateEnum.failure;
                    case BuildState.Skipped:
                        return SystemBuildStateBuildStateEnum.skipped;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }
        }

        /// <summary>
        /// The simulator kernel's current state. 
        /// </summary>
        public SimulationState SimulatorKernelState
        {
            get
            {
                return SimulationAccess.SimulationState;
            }
        }

        /// <summary>
        /// The simulator kernel's current state.  
        /// </summary>
        public SimulationState State
        {
            get
            {
                return SimulationAccess.SimulationState;
            }
        }

        /// <summary>
        /// The simulation's current error state.
        /// </summary>
        public SimulationErrorState ErrorState
        {
            get
            {    
                return SimulationAccess.SimulationErrorState;
            }
        }

        /// <summary>
        /// The size of the internal data logging buffer in Bytes.
        /// </summary>
        public uint DataLoggerBufferSize
        {
            get
            {
                return SimulationPreferences.DataLoggerBufferSize;
            }
            set
            {
                SimulationPreferences.DataLoggerBufferSize = value;
            }
        }

        /// <summary>
        /// The default host PC compiler (without path and without version number).
        /// </summary>
        public string DefaultHostPcCompiler
        {
            get
            {
                return SimulationPreferences.DefaultHostPcCompiler;
            }
            set
            {
                SimulationPreferences.DefaultHostPcCompiler = value;
            }
        }

        /// <summary>
        /// Set this parameter to true if a bus message log should be generated. This is only 
        /// necessary if the FlexRay trigger edge content of the measurement data blocks of received PDUs
        /// should be investigated. In other cases this property should be set to false.
        /// </summary>
        public bool GenerateBusMessageLog
        {
            get
            {
                return SimulationPreferences.GenerateBusMessageLog;
            }
            set
            {
                SimulationPreferences.GenerateBusMessageLog = value;
            }
        }

        /// <summary>
        /// Set this parameter to true if log should be generated.
        /// </summary>
        public bool GenerateSimulationLog
        {
            get
            {
                return SimulationPreferences.EnableLogging;
            }
            set
            {
                SimulationPreferences.EnableLogging = value;
            }
        }

        /// <summary>
        /// If [true], keeps old simulation results.
        /// If [false], deletes results of former simulations.
        /// </summary>
        public bool KeepAllOldResults
        {
            get
            {
                return SimulationPreferences.KeepAllOldResults;
            }
            set
            {
                SimulationPreferences.KeepAllOldResults = value;
            }
        }

        /// <summary>
        /// If [true], keeps the defined number of old simulation results,
        /// otherwise this property produces no effect.
        /// </summary>
        public uint NumberOfOldSimulationResults
        {
            get
            {
                return SimulationPreferences.NumberOfOldSimulationResults;
            }
            set
            {
                SimulationPreferences.NumberOfOldSimulationResults = value;
            }
        }

        /// <summary>
        /// The time window (range of values on the x-axis) of the real-time plotter.
        /// </summary>
        public double RealTimePlotterWindow
        {
            get
            {
                return SimulationPreferences.RealTimePlotterWindow;
            }
            set
            {
                SimulationPreferences.RealTimePlotterWindow = value;
            }
        }
    
        /// <vdifile>
        /// <vdifileVisibleInManual>True</vdifileVisibleInManual>
        /// </vdifile>
        /// <summary>
        /// True if real-time simulation is enabled
        /// </summary>
        public bool RealTimeSimulation
        {
            get
            {
                return SimulationPreferences.RealTimeSimulation;
            }
            set
            {
                SimulationPreferences.RealTimeSimulation = value;
            }
        }

        /// <summary>
        /// Current simulation time.
        /// </summary>
        public double SimulationTime
        {
            get
            {
                return SimulationAccess.CurrentSimulationTime;
            }
        }

        /// <summary>
        /// Current cyclic event interval in milliseconds
        /// </summary>
        public int CyclicEventInterval
        {
            get
            {
                return (int)SimulationAccess.CyclicEventTimer.CyclicEventInterval.TotalMilliseconds;
            }
        }

        /// <summary>
        /// Provides access to object for experimentation support.
        /// </summary>
        public torneTec.Veos.Common.Components.IExperimentationSupport ExperimentationSupport
        {
            get {  return ExperimentationSupportAccess.ExperimentationSupportInstance; }
        }

        /// <summary>
        /// Do not show simulation startup infomation during simulatio progress
        /// </summary>
        public bool SuppressInfoMessages
        {
            get { return torneTec.SystemDesk.Components.SimulatorControl.Messages.OffSimTransferMessage.SuppressInfoMessages; }
            set { torneTec.SystemDesk.Components.SimulatorControl.Messages.OffSimTransferMessage.SuppressInfoMessages = value; }
        }
  
        /// <summary>
        /// Provides access to the Build Message Tree of the last Build process.
        /// </summary>
        public IMessageHelper BuildRootMessage
        {
            get
            {
                // The message tree is read lazily from OffSimTransferMessage.LastRootMessage only
                // while no root message was stored; once one is stored it is kept until the setter
                // replaces it.
                if (buildRootMessageFromOffSim == null)
                {
                    buildRootMessageFromOffSim = torneTec.SystemDesk.Components.SimulatorControl.Messages.OffSimTransferMessage.LastRootMessage;
                }
                return MessageForwarder.CreateMessageHelper(buildRootMessageFromOffSim);
            }
            // The setter stores only the wrapped message, and value must not be null.
            internal set { buildRootMessageFromOffSim = value.Message; }
        }

        /// <summary>
        /// Provides access to the Message Tree of the last Simulator operation initiated via the simulation control API or internal diagnostic measurements 
        /// created via IPS.
        /// </summary>
        public IMessageHelper SimulatorRootMessage
        {
            get
            {
                if (simulatorRootMessageFromOffSim == null)
                {
                    simulatorRootMessageFromOffSim = torneTec.SystemDesk.Components.SimulatorControl.Messages.OffSimTransferMessage.LastRootMessage;
                }
                return MessageForwarder.CreateMessageHelper(simulatorRootMessageFromOffSim);
            }
        }

        /// <summary>
        /// Starts the build process of the simulation system of the active experiment.
        /// </summary>
        public IMessageHelper Build()
        {
            return BuildInternal(null);
        }

        /// <summary>
        /// Starts the build process for virtual ECUs and VPUs. This means that byte codes and OS applications will be generated for each
        /// control unit included in the given simulation system.
        /// </summary>
        /// <param name="system">The simulation system to build.</param>
        public IMessageHelper Build(SimulationSystem system)
        {
            return BuildInternal(system);
        }

        /// <summary>
        /// Starts the build process for one single VPU. This means that byte codes and OS applications will be generated for the given  VPU.
        /// </summary>
        /// <param name="vpu">The VPU to build.</param>
        public IMessageHelper Build(Vpu vpu)
        {
            return BuildInternal(vpu);
        }

        /// <summary>
        /// Download simulation system of the active experiment to the simulation hardware.
        /// </summary>
        public IMessageHelper Download()
        {
            return DownloadInternal(null);
        }

        /// <summary>
        /// Downloads single simulation system to the simulation hardware.
        /// </summary>
        /// <param name="simulationSystem">The simulation system for downloading.</param>
        public IMessageHelper Download(SimulationSystem simulationSystem)
        {
            return DownloadInternal(simulationSystem);
        }

        /// <summary>
        /// Start simulation on the defined interface or, if no simulation interface is defined, start the simulation of
        /// the active experiment in the project open in the SystemDesk Desktop.
        /// </summary>
        public IMessageHelper Start()
        {
            return StartInternal(null, SimulationAction.Start);
        }

        /// <summary>
        /// Start simulation experiment.
        /// </summary>
        /// <param name="experiment">The experiment that will be started.</param>
        public IMessageHelper Start(Experiment experiment)
        {
            return StartInternal(experiment, SimulationAction.Start);
        }

        /// <summary>
        /// Start simulation of defined simulation group.
        /// </summary>
        /// <param name="simulationGroup">The simulation group to start.</param>
        public IMessageHelper Start(SimulationGroup simulationGroup)
        {
            return StartInternal(simulationGroup, SimulationAction.Start);
        }

        /// <summary>
        /// Start a defined simulation.
        /// </summary>
        /// <param name="simulation">The simulation to start.</param>
        public IMessageHelper Start(Simulation simulation)
        {
            return StartInternal(simulation, SimulationAction.Start);
        }

        /// <summary>
        /// Performs a single step (as defined in the preferences of the Simulator Control component).
        /// </summary>
        public IMessageHelper Step()
        {
            return StartInternal(null, SimulationAction.Step);
        }

        /// <summary>
        /// Performs a step on a single experiment.
        /// </summary>
        /// <param name="experiment">The experiment to step.</param>
        public IMessageHelper Step(Experiment experiment)
        {
            return StartInternal(experiment, SimulationAction.Step);
        }

        /// <summary>
        /// Performs a step (as defined in the preferences of the Simulator Control component) on a single simulation group.
        /// </summary>
        /// <param name="simulationGroup">The simulation group to step.</param>
        public IMessageHelper Step(SimulationGroup simulationGroup)
        {
            return StartInternal(simulationGroup, SimulationAction.Step);
        }

        /// <summary>
        /// Performs a step (as defined in the preferences of the Simulator Control component) on a single simulation.
        /// </summary>
        /// <param name="simulation">The simulation to step.</param>
        public IMessageHelper Step(Simulation simulation)
        {
            return StartInternal(simulation, SimulationAction.Step);
        }

        /// <summary>
        /// Stops the simulator kernel and updates the simulation results.
        /// </summary>
        public IMessageHelper Stop()
        {
            try
            {
                GuiCommandHelper.ShowWaitCursor();

                if (buildProcess != null)
                {
                    buildProcess.StopBuild();
                }

                return SimulationAccess.StopSimulation();
            }
            finally
            {
                GuiCommandHelper.ShowDefaultCursor();
            }
        }

        /// <summary>
        /// Pauses simulator kernel simulation.
        /// </summary>
        public IMessageHelper Pause()
        {
            try
            {
                GuiCommandHelper.ShowWaitCursor();
                return SimulationAccess.PauseSimulation();
            }
            finally
            {
                GuiCommandHelper.ShowDefaultCursor();
            }
        }

        /// <summary>
        /// Creates VfbSimulationSystem from software system.
        /// </summary>
        /// <param name="softwareSystem">The software system which is taken into account for creation of the VFB simulation system.</param>
        public IMessageHelper CreateVfbSimulationSystem(SoftwareSystem softwareSystem)
        {
            return VfbSimulationHelper.CreateVfbSimulationSystem(softwareSystem);
        }

        /// <summary>
        /// Creates VfbSimulationSystem on the basis of the specified composition type.
        /// </summary>
        /// <param name="compositionTypeForVfbSystem">The specified composition type.</param>
        public IMessageHelper CreateVfbSimulationSystem(torneTec.SystemDesk.Entities.SoftwareSystems.SoftwareComponent.CompositionType compositionTypeForVfbSystem)
        {
            return VfbSimulationHelper.CreateVfbSimulationSystem(compositionTypeForVfbSystem);
        }

        /// <summary>
        /// Creates VfbSimulationSystem on the basis of the specified atomic software component type.
        /// </summary>
        /// <param name="atomicComponentTypeForVfbSystem">The specified atomic software component type</param>
        public IMessageHelper CreateVfbSimulationSystem(torneTec.SystemDesk.Entities.SoftwareSystems.SoftwareComponent.AtomicSoftwareComponentType atomicComponentTypeForVfbSystem)
        {
            return VfbSimulationHelper.CreateVfbSimulationSystem(atomicComponentTypeForVfbSystem);
        }

        /// <summary>
        /// Creates VfbSimulationSystem from software system and ECU software composition.
        /// </summary>
        /// <param name="softwareSystem">software system which is taken into account for creation
        /// of the VFB simulation system</param>
        /// <param name="ecuSoftwareComposition">SW composition of the simulation task</param>
        [Obsolete("It is no longer necessary/possible to specify an ECU software composition separately." +
             " ECU software compositions are specified directly at an ECU.", true)]
        public IMessageHelper CreateVfbSimulationSystem(SoftwareSystem softwareSystem, SoftwareSystem ecuSoftwareComposition)
        {
            return VfbSimulationHelper.CreateVfbSimulationSystem(softwareSystem);
        }

        /// <summary>
        /// Returns the list of supported boards
        /// </summary>
        public IList<string> TsmBoardList()
        {
            return SimulationPreferences.BoardList();
        }

        /// <summary>
        /// Returns the list of compilers supported by the board
        /// </summary>
        /// <param name="board">For which the compiler list should be returned</param>
        public IList<string> TsmCompilerList(string board)
        {
            return SimulationPreferences.CompilerList(board);
        }

        /// <summary>
        /// Update the simulation system in simulator control interface. This method should be called after external modifications.
        /// </summary>
        /// <param name="simulationSystem">The changed simulation system.</param>
        public IMessageHelper RefreshSimulationSystem(SimulationSystem simulationSystem)
        {
            IMessageHelper response = null;
            // A refresh is refused while the simulation is running or paused and returns a
            // message; in every other state it runs on the main thread and returns null.
            if (SimulationAccess.SimulationState != SimulationState.Paused && SimulationAccess.SimulationState != SimulationState.Running)
            {
                MainThreadInvoker.Invoke(new VoidVoidDelegate(() => SimulationSystemAccess.RefreshSimulationSystem(simulationSystem)));
            }
            else
            {
                // The current message context is removed so the refusal message becomes its own
                // root instead of attaching to an unrelated operation's tree.
                MessageForwarder.RemoveContext();
                response = MessageForwarder.CreateMessageHelper(new VeosRefreshNotPossibleDuringRunningSimulation().Submit().SubmittedMessage);
            }
            return response;
        }

        /// <summary>
        /// Return the fully qualified OSA file name which belongs to the specified simulation system in simulation folder.
        /// Return empty if OSA file not exist for simulation system in simulation folder.
        /// </summary>
        /// <param name="simulationSystem">The simulation system which the OSA file belongs to.</param>
        public string GetFullyQualifiedOsaFileName(SimulationSystem simulationSystem)
        {
            // Null, not an empty string, is returned when no OSA file exists for the simulation
            // system.
            string result = null;
            if (SimulationSystemAccess.OsaFileExists(simulationSystem))
            {
                result = SimulationSystemAccess.GetFullyQualifiedOsaFileName(simulationSystem);
            }
            return result;
        }

        /// <summary>
        /// This method invokes the build process of active experiment.
        /// </summary>
        /// <returns></returns>
        private IMessageHelper BuildInternal(SimulationBase buildObject)
        {
            // The system builder is initialized on every build, not only at startup.
            SystemBuilderAccess.Initialize();
            IMessageHelper messageHelper = MessageForwarder.CreateMessageHelper(MessageForwarder.SetRootContextAndReturnMessage(new VpuBuildRootMessage()));
            ProjectClosedEventReceived = false;
            //Clear the validation list
            SimulatorControlUtilities.ClearValidationList();
            // A null result means the build was started; the build root message is then returned,
            // and otherwise the error message replaces it.
            IMessage errorMessage = buildProcess.StartBuild(buildObject);
            if (errorMessage != null)
            {
                messageHelper = MessageForwarder.CreateMessageHelper(errorMessage);
            }
            return messageHelper;
        }

        /// <summary>
        /// Method used to download the simulation data into SCALEXIO
        /// </summary>
        /// <returns></returns>
        private IMessageHelper DownloadInternal(SimulationSystem simulationSystem)
        {
            IMessageHelper messageHelper = null;
            ProjectClosedEventReceived = false;
            try
            {
                GuiCommandHelper.ShowWaitCursor();
                //Check for valid license
                if (LicenseHelper.CheckAndDisplayLicense())
                {
                    // A null argument means the active experiment's simulation system; when there
                    // is no active experiment, a NoExperimentFoundMessage is returned.
                    if (simulationSystem == null)
                    {
                        Experiment activeExperiment = RpProjectManager.Projects.Active.GetActiveExperiment();
                        simulationSystem = activeExperiment != null ? activeExperiment.SimulationSystem : null;
                    }

                    if (simulationSystem != null)
                    {
                        //Initlaize the current experiment when it is not initialized yet
                        if (SimulationAccess.IsInitialized == false)
                        {
                            messageHelper = SimulationAccess.Initialize(simulationSystem);
                        }
                        //Invoke the download of the Initlaize was successful
                        if (messageHelper == null)
                        {
                            //clear the messages of validation list.
                            SimulatorControlUtilities.ClearValidationList();
                            messageHelper = SimulationAccess.DownloadSimulation(simulationSystem);
                        }
                    }
                    else
                    {
                        MessageForwarder.RemoveContext();
                        var setRootContextAndReturnMessage = MessageForwarder.SetRootContextAndReturnMessage(new NoExperimentFoundMessage(RpProjectManager.Projects.Active.Name,
                                                MessageForwarder.EncodeParameterLinkInfo("entity", RpProjectManager.Projects.Active)));
                        messageHelper = MessageForwarder.CreateMessageHelper(setRootContextAndReturnMessage);
                        SimulationOutput.WriteLine(messageHelper.MessageText);
                    }
                }
            }
            finally
            {
                GuiCommandHelper.ShowDefaultCursor();
            }
            return messageHelper;
        }

        /// <summary>
        /// Method is used to execute step and start operation for any simulation.
        /// </summary>
        /// <param name="simulationObject">The experiment/Simulation group/simulation to start.</param>
        /// <param name="action">The simulation action (start or step) to be performed.</param>
        private IMessageHelper StartInternal(SimulationBase simulationObject, SimulationAction action)
        {
            IMessageHelper messageHelper = null;
            ProjectClosedEventReceived = false;
            try
            {
                GuiCommandHelper.ShowWaitCursor();
                //Clear the simulation queue first
                simulationsQueue.Clear();

                if (LicenseHelper.CheckAndDisplayLicense())
                {
                    if (simulationObject == null)
                    {
                        simulationObject = RpProjectManager.Projects.Active.GetActiveExperiment();
                    }
                    //prepare the simulation queue
                    if (simulationObject != null)
                    {
                        PrepareSimulationQueue(simulationObject);
                    }
                    else
                    {
                        MessageForwarder.RemoveContext();
                        var setRootContextAndReturnMessage = MessageForwarder.SetRootContextAndReturnMessage(new NoExperimentFoundMessage(RpProjectManager.Projects.Active.Name,
                                                MessageForwarder.EncodeParameterLinkInfo("entity", RpProjectManager.Projects.Active)));
                        messageHelper = MessageForwarder.CreateMessageHelper(setRootContextAndReturnMessage);
                        SimulationOutput.WriteLine(messageHelper.MessageText);
                    }

                // Still behind the licence check: an empty queue reports NoSimulationEnabledMessage.
                if (simulationObject != null)
                {
                    if (simulationsQueue.Count > 0)
                    {
                        // Pending window messages are processed before initialization so the wait
                        // cursor and toolbar updates are painted before the possibly long
                        // initialize and start calls block the UI thread.
                        Application.DoEvents();
                        //Initlaize the current experiment when it is not initialized yet
                        if (SimulationAccess.IsInitialized == false)
                        {
                            messageHelper = SimulationAccess.Initialize(simulationObject);
                        }
                        //Invoke the start of the corresponding simulation when the Initlaize was successful 
                        if (messageHelper == null)
                        {
                            //clear the messages of validation list.
                            SimulatorControlUtilities.ClearValidationList();
                            // Only the first queued simulation is started here; the rest are
                            // started one by one from HandleSimulationPostCompleted as each run
                            // completes.
                            messageHelper = SimulationAccess.StartSimulation(simulationsQueue[0], action);
                        }
                    }
                    else
                    {
                        MessageForwarder.RemoveContext();
                        var setRootContextAndReturnMessage = MessageForwarder.SetRootContextAndReturnMessage(new NoSimulationEnabledMessage());
                        messageHelper = MessageForwarder.CreateMessageHelper(setRootContextAndReturnMessage);
                        SimulationOutput.WriteLine(messageHelper.MessageText);
                    }
                }
                }
            }
            finally
            {
                GuiCommandHelper.ShowDefaultCursor();
            }
            return messageHelper;
        }

        /// <summary>
        /// Method is used to submit the veos messages from console
        /// </summary>
        /// <param name="message">The message raised from the SCALEXIO</param>
        /// <param name="messageType">Type of the message raised from the SCALEXIO</param>
        internal string SubmitVeosMessage(VEOS.IOffSimRawMessage message, VEOS.OffSimMessageType messageType)
        {
            string result = string.Empty;
            if (message == null)
            {
                // Both branches build and submit the transfer message on the main thread and hand
                // its result back to the off-sim forwarder; with a null raw message only the
                // message type is passed.
                MainThreadInvoker.Invoke(new VoidVoidDelegate(() => result = new OffSimTransferMessage().Submit(messageType)));
            }
            else
            {
                MainThreadInvoker.Invoke(new VoidVoidDelegate(() => result = new OffSimTransferMessage(message).Submit(messageType)));
            }
            return result;
        }

        /// <summary>
        /// The method used to Handle the SimulationSimulationStarted events
        /// </summary>
        internal void InvokeSimulationStarted(bool fireAutomationEvent)
        {
            try
            {
                GuiCommandHelper.ShowWaitCursor();
                // The cursor is restored before subscribers are notified, so slow
                // SimulationStarted handlers run with the default cursor.
                GuiCommandHelper.SetGuiCommandsForSimulationRun(false);              
                SimulatorInitializer.UpdatePoolAndResultCalibratables();
            }
            finally
            {
                GuiCommandHelper.ShowDefaultCursor();
            }
            
            //Raise the event to update the other components...
            if (fireAutomationEvent && SimulationStarted != null)
            {
                SimulationStarted();
            }
        }

        /// <summary>
        /// Simulation time is resumed after step or pause action was initiated.
        /// </summary>
        internal void InvokeSimulationResumeFromPause()
        {
            try
            {
                GuiCommandHelper.ShowWaitCursor();
                GuiCommandHelper.SetGuiCommandsForSimulationRun(true);
                SimulatorInitializer.UpdatePoolAndResultCalibratables();
                SimulatorInitializer.UpdateTargetCalibratablesAndStimulusVariables();
            }
            finally
            {
                GuiCommandHelper.ShowDefaultCursor();
            }

            //Raise the event to update the other components...
            if (SimulationResumeFromPause != null)
            {
                SimulationResumeFromPause();
            }   
        }

        /// <summary>
        /// Simulation is being paused. 
        /// </summary>
        internal void InvokeSimulationPaused(bool fireAutomationEvent)
        {
            // Once the project is closed the pause notification is ignored entirely, including the
            // automation event, because the entities it would update may already be torn down.
            if (ProjectClosedEventReceived)
            {
                return;
            }
            try
            {
                GuiCommandHelper.ShowWaitCursor();
                GuiCommandHelper.SetGuiCommandsForPauseSimulation();
                GuiCommandHelper.SetNewSimTimeProgressBarValAndMakeVisible(SimulationAccess.SimulationPauseTime, oldPercent);

                SimulatorInitializer.UpdateMeasurementEntities();
                SimulatorInitializer.UpdatePoolAndResultStimulusVariables();
            }
            finally
            {
                GuiCommandHelper.ShowDefaultCursor();
            }

            //Raise the event to update the other components...
            if (fireAutomationEvent && SimulationPaused != null)
            {
                SimulationPaused();
            }   
        }

        /// <summary>
        /// Downloading a new simulation system to the simulation device is finished.
        /// </summary>
        internal void InvokeSimulationDownloaded()
        {
            // Unlike the other notifications, there is no try/finally here, so an exception from
            // the command updates would leave the wait cursor showing.
            GuiCommandHelper.ShowWaitCursor();
            GuiCommandHelper.SetGuiCommandsForStartSimulation();
            GuiCommandHelper.SetGuiCommandsForStartBuild();            
            GuiCommandHelper.ShowDefaultCursor();
        }

        /// <summary>
        /// The method used to Handle the SimulationCompleted events
        /// </summary>
        internal void InvokeSimulationCompleted(bool fireAutomationEvent)
        {
            // Same guard as for pause: after a project close neither the GUI nor
            // SimulationCompleted subscribers are touched.
            if (ProjectClosedEventReceived)
            {
                return;
            }

            try
            {
                GuiCommandHelper.ShowWaitCursor();
                GuiCommandHelper.SetGuiCommandsForStartSimulation();
                GuiCommandHelper.SetGuiCommandsForStartBuild();

                // The root message of the finished run is captured here so SimulatorRootMessage
                // returns this run's message tree even if a later operation replaces
                // LastRootMessage.
                simulatorRootMessageFromOffSim = torneTec.SystemDesk.Components.SimulatorControl.Messages.OffSimTransferMessage.LastRootMessage;

                SimulatorInitializer.UpdateMeasurementEntities();
                SimulatorInitializer.UpdatePoolAndResultStimulusVariables();
                SimulatorInitializer.ResetMeasurements();
            }
            finally
            {
                GuiCommandHelper.ShowDefaultCursor();
            }

            // The error state is read after the GUI updates and measurement reset, so subscribers
            // see the state as it is once those steps have run.
            SimulationErrorState eState = SimulationAccess.SimulationErrorState;

            //Raise the event to update the other components...
            try
            {
                if (fireAutomationEvent && SimulationCompleted != null)
                {
                    SimulationCompleted(eState, "");
                }
            }
            catch (ArgumentException e)
            {
                throw new torneTec.SystemDesk.Components.SimulatorControl.Exceptions.SimulationCompletedArgumentException(eState.ToString(), e);
            }
        }

        /// <summary>
        /// The method used to Handle the cyclic notification evnets
        /// </summary>
        internal void InvokeCyclicNotification()
        {
            //Raise the event to update the other components...
            if (CyclicNotification != null)
            {
                CyclicNotification();
            }
        }

        /// <summary>
        /// The method used to Handle the SimulationProgress events
        /// </summary>
        internal void InvokeSimulationProgressChanged(double time, int percent)
        {
            GuiCommandHelper.SetNewSimulationTimeProgressBarValue(time, percent);

            // Subscribers are notified only when the integer percentage changes, so many progress
            // callbacks within the same percent cause one event, while the progress bar is still
            // updated every time. oldPercent is also reused when the simulation pauses.
            if ((oldPercent != percent))
            {
                oldPercent = percent;

                if (SimulationProgressChanged != null)
                {
                    SimulationProgressChanged(time, percent);
                }
            }
        }

        /// <summary>
        /// The method used to Handle the Simulation completed activities
        /// </summary>
        internal void HandleSimulationPostCompleted(torneTec.Veos.Common.Libraries.VeosTypes.SimulationCompletionReason completionReason)
        {
            // After the project is closed the queue and experiment entities may no longer be
            // valid, so no follow-up simulation is started and no toolbar state is changed.
            if (ProjectClosedEventReceived)
            {
                return;
            }
            try
            {
                GuiCommandHelper.ShowWaitCursor();

                //Remove the current executed simulation from the queue
                if (simulationsQueue.Count > 0)
                {
                    // The head of the queue is the simulation that just finished, because
                    // StartInternal and this method always start simulationsQueue[0]. The Count
                    // check covers a completion that arrives after the queue was cleared or never
                    // filled.
                    simulationsQueue.RemoveAt(0);
                }

                // After removing the finished head, deleted simulations at the front are skipped
                // so that simulationsQueue[0] is always a live simulation when the next run is
                // started; deleted entries further back stay until they reach the front.
                while ((simulationsQueue.Count > 0) && (simulationsQueue[0].IsDeleted))
                {
                    simulationsQueue.RemoveAt(0);
                }

                //start the next simulation when, the simulation was not aborted forcibly :(
                //In this case it is not allowed to queue the next simulation. Often this situation happens
                //when a simulation detect a run time error. E.g exception
                if ((completionReason != VEOS.SimulationCompletionReason.AbortCompletion) && (simulationsQueue.Count > 0))
                {
                    SimulationAccess.StartSimulation(simulationsQueue[0], SimulationAction.Start);
                }
                else
                {
                    GuiCommandHelper.SetGuiCommandsForStartBuild();
                    GuiCommandHelper.SetGuiCommandsForStartSimulation();
                }
            }
            finally
            {
                GuiCommandHelper.ShowDefaultCursor();
            }
        }

        /// <summary>
        /// The method used Initialize the all related various.
        /// </summary>
        internal void InvokeSimulationReset(Experiment experiment)
        {
            try
            {
                GuiCommandHelper.ShowWaitCursor();
           
                if (experiment == null)
                {
                    // A null experiment means the active experiment of the active project.
                    experiment = RpProjectManager.Projects.Active.GetActiveExperiment();                }

                GuiCommandHelper.SetGuiCommandsForDownloadSimulation(experiment);
            }
            finally
            {
                GuiCommandHelper.ShowDefaultCursor();
            }
        }

        /// <summary>
        /// The Method is called when ever the project is closed.
        /// </summary>
        private void OnProjectClosed(object sender, EventArgs args)
        {
            // The flag is set before anything else so completion, pause and post-completion
            // callbacks triggered by the shutdown below return early instead of updating a closed
            // project.
            ProjectClosedEventReceived = true;
            try
            {
                GuiCommandHelper.ShowWaitCursor();

                //Stop the build process
                if (buildProcess != null)
                {
                    buildProcess.StopBuild();
                }

                if (ExperimentationSupportAccess.DataLoggerInstance != null)
                {
                    ExperimentationSupportAccess.DataLoggerInstance.Reset();
                }

                if (ExperimentationSupportAccess.ExperimentationSupportInstance != null)
                {
                    ExperimentationSupportAccess.ExperimentationSupportInstance.Shutdown();
                }
                SimulationAccess.ShutDown(true);
            }
            finally
            {
                // Resetting the toolbar runs in finally and on the main thread, so the build
                // commands come back even if stopping the build or shutting down the simulation
                // throws.
                MainThreadInvoker.Invoke(new VoidVoidDelegate(GuiCommandHelper.SetGuiCommandsForStartBuild));
                GuiCommandHelper.ShowDefaultCursor();
            }
        }
        
        /// <summary>
        /// Callback method is used to initialize the Experiment.
        /// </summary>
        private void OnInitializeExperiment(Experiment experiment)
        {
            try
            {
                ProjectClosedEventReceived = false;
                GuiCommandHelper.ShowWaitCursor();

                //update related commands
                if (experiment.IsActiveExperiment)
                {
                    // IsChangedExternally is computed and written on the main thread. The check
                    // below reads it on the calling thread after Invoke returns, so the download
                    // commands are only enabled when the simulation system needs no refresh.
                    MainThreadInvoker.Invoke(new VoidVoidDelegate(() => experiment.SimulationSystem.IsChangedExternally = SimulationSystemAccess.CheckNeedRefreshSimulationSystem(experiment.SimulationSystem)));
                    if (!experiment.SimulationSystem.IsChangedExternally)
                    {
                        MainThreadInvoker.Invoke(new VoidVoidDelegate(() => GuiCommandHelper.SetGuiCommandsForDownloadSimulation(experiment)));
                    }
                }

                //attach the event handler method for value element's notify deleted event
                experiment.NotifyDeleted += new EventHandler(OnExperimentNotifyDeleted);

                //attach the event handler method for value changed event
                experiment.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(OnExperimentPropertyChanged);

                //attach the event handler method for system value's notify changed event
                experiment.SimulationSystem.OwnerSystemValue.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(OnSystemPropertyChanged);


                //attach the event handler method for simulation system value's notify changed event
                experiment.SimulationSystem.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(OnSimulationSystemPropertyChanged);

                // attach the event handler method for ideProjectConfigData changed event
                if (experiment.OwnerSystemValue.IdeProjectConfigData != null)
                {
                    experiment.OwnerSystemValue.IdeProjectConfigData.PropertyChanged += new PropertyChangedEventHandler(IdeProjectConfigData_PropertyChanged);
                }
            }
            finally
            {
                GuiCommandHelper.ShowDefaultCursor();
            }
        }

        /// <summary>
        /// The Method is called when the properties of the System are changed
        /// </summary>
        private void OnSystemPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            SystemValue systemValue = sender as SystemValue;          
            
            // When no system in the active project has any experiment left, most toolbar commands
            // are reset, whatever property changed and whichever system raised the event.
            bool anyExperimentFound = RpProjectManager.Projects.Active.SystemValues.Any(currenSystem => currenSystem.Experiments.Count != 0);
            if (!anyExperimentFound)
            {
                //Reset all commands to deactivate most of tool bar icons in Systemdesk.if there no experiments are found
                MainThreadInvoker.Invoke(new VoidVoidDelegate(() => GuiCommandHelper.ResetAllGuiCommands()));
            }

            // Only a change of IdeProjectConfigData on a system whose first experiment is active
            // matters here; the new config object gets the WorkingDirectory handler and the OSA
            // file is renamed to match.
            if (systemValue != null && e.PropertyName.Equals("IdeProjectConfigData") && systemValue.Experiments != null && systemValue.Experiments.Count > 0 && systemValue.Experiments[0] != null)
            {
                Experiment experiment = systemValue.Experiments[0];
                if (experiment.IsActiveExperiment && experiment.SimulationSystem != null)
                {
                    if (systemValue.IdeProjectConfigData != null)
                    {
                        // A replaced IdeProjectConfigData is a new object, so the handler has to
                        // be attached to it again to keep reacting to WorkingDirectory changes.
                        systemValue.IdeProjectConfigData.PropertyChanged += new PropertyChangedEventHandler(IdeProjectConfigData_PropertyChanged);
                    }

                    SimulationSystemAccess.RenameOsaFile(experiment.SimulationSystem);
                    MainThreadInvoker.Invoke(new VoidVoidDelegate(() => experiment.SimulationSystem.IsChangedExternally = SimulationSystemAccess.CheckNeedRefreshSimulationSystem(experiment.SimulationSystem)));
                }
            }
        }

        /// <summary>
        /// The Method is called when the properties of the simulation system are changed
        /// </summary>
        private void OnSimulationSystemPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            SimulationSystem simulationSystem = sender as SimulationSystem;
            if (simulationSystem != null)
            {
                //If simulation system is renamed or changed, osa file need to be rename as well.
                if (e.PropertyName.Equals("Name"))
                {
                    SimulationSystemAccess.RenameOsaFile(simulationSystem);
                    MainThreadInvoker.Invoke(new VoidVoidDelegate(() => simulationSystem.IsChangedExternally = SimulationSystemAccess.CheckNeedRefreshSimulationSystem(simulationSystem)));
                }
                //Answer the requests to update the SCALEXIO status.The simulator was repeated modified externally.
                else if (e.PropertyName.Equals("IsChangedExternally"))
                {
                    // An external change invalidates run and build state: the experiment is marked
                    // not built only when its OSA file is gone, and running flags are always
                    // cleared.
                    if (simulationSystem.IsChangedExternally)
                    {
                        MainThreadInvoker.Invoke(new VoidVoidDelegate(() =>
                        {
                            if (SimulationSystemAccess.OsaFileExists(simulationSystem) == false)
                            {
                                simulationSystem.Experiment().Built = false;
                            }

                            simulationSystem.Experiment().IsSimulationRunning = false;
                            simulationSystem.Experiment().IsBuildProcessRunning = false;
                            GuiCommandHelper.ResetAllGuiCommands();
                        }));
                    }
                    else
                    {
                        MainThreadInvoker.Invoke(new VoidVoidDelegate(() => GuiCommandHelper.SetGuiCommandsForDownloadSimulation(simulationSystem.Experiment())));
                    }
                }
            }
        }

        /// <summary>
        /// The Method is called when the properties of the Target configuration are changed
        /// </summary>
        private void IdeProjectConfigData_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only a WorkingDirectory change moves the OSA file location; other config properties
            // are ignored.
            if (e.PropertyName.Equals("WorkingDirectory"))
            {
                IdeProjectConfig ideProjectConfig = sender as IdeProjectConfig;
                if (ideProjectConfig == null)
                {
                    return;
                }
                SystemValue systemValue = ideProjectConfig.Owner as SystemValue;
                if (systemValue != null)
                {
                    // Only the first experiment of a system is considered, matching
                    // OnSystemPropertyChanged.
                    Experiment experiment = systemValue.Experiments.Count > 0 ? systemValue.Experiments[0] : null;
                    if (experiment != null && experiment.SimulationSystem != null && experiment.IsActiveExperiment)
                    {
                        SimulationSystemAccess.RenameOsaFile(experiment.SimulationSystem);
                        MainThreadInvoker.Invoke(new VoidVoidDelegate(() => experiment.SimulationSystem.IsChangedExternally = SimulationSystemAccess.CheckNeedRefreshSimulationSystem(experiment.SimulationSystem)));
                    }
                }
            }
        }

        /// <summary>
        /// The Method is called when ever any properties of the experiment like IsActiveExperiment etc are being modifies.
        /// </summary>
        private void OnExperimentPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName.Equals("IsActiveExperiment"))
            {
                Experiment experiment = RpProjectManager.Projects.Active.GetActiveExperiment();
                if (experiment != null)
                {
                    try
                    {
                        GuiCommandHelper.ShowWaitCursor();
                        // The session is moved to the newly active experiment: the old
                        // registration is dropped first so only one simulation system is
                        // registered at a time.
                        SimulationSystemAccess.DeRegisterSession();
                        SimulationSystemAccess.RegisterSession(experiment.SimulationSystem, false);
                        MainThreadInvoker.Invoke(new VoidVoidDelegate(() =>
                        {
                            GuiCommandHelper.ResetAllGuiCommands();
                            experiment.SimulationSystem.IsChangedExternally = SimulationSystemAccess.CheckNeedRefreshSimulationSystem(experiment.SimulationSystem);
                        }));
                        // IsChangedExternally was set synchronously by the Invoke above, so this
                        // read sees the refreshed value.
                        if (!experiment.SimulationSystem.IsChangedExternally)
                        {
                            MainThreadInvoker.Invoke(new VoidVoidDelegate(() => GuiCommandHelper.SetGuiCommandsForDownloadSimulation(experiment)));
                        }
                    }
                    finally
                    {
                        GuiCommandHelper.ShowDefaultCursor();
                    }
                }
            }
        }

        /// <summary>
        /// When ever any experiment is deleted, the below method is called on notify deleted.
        /// </summary>
        private void OnExperimentNotifyDeleted(object sender, System.EventArgs e)
        {
            Experiment experiment = sender as Experiment;

            if (experiment != null)
            {
                // Deleting the active experiment would leave no active one, so the first
                // non-deleted first experiment of any system in the project is activated instead.
                if ((experiment.IsActiveExperiment))
                {
                    ActivateDefaultExperiment();
                }
            }
        }

        /// <summary>
        /// The method identifies the other experiment and tries making it as the active experiment.
        /// </summary>
        private void ActivateDefaultExperiment()
        {
            Project prj = RpProjectManager.Projects.Active;
            if (prj != null)
            {
                // Systems are searched in GetAllSystemValues order and only each system's first
                // experiment is tried; if none qualifies, no experiment becomes active.
                foreach (SystemValue system in prj.GetAllSystemValues())
                {
                    if (system.Experiments.Count > 0)
                    {
                        if (!system.Experiments[0].IsDeleted)
                        {
                            system.Experiments[0].MakeExperimentActive();
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The method invokes the Initialization of GUI Commands after checking the required conditions.
        /// /// </summary>
        internal void PrepareToStartImpl()
        {
            // GUI commands are only initialized when a bar keeper was assigned before start, since
            // the toolbar commands depend on it.
            if (rpBarKeeper != null)
            {
                GuiCommandHelper.Initialize(this);
            }

            if (RpProjectManager != null)
            {
                // OnProjectClosed is attached only here, so the project-close guard flags work
                // only after PrepareToStartImpl has run with a project manager set.
                RpProjectManager.Projects.ProjectClosed += new EventHandler(OnProjectClosed);
            }

            // MainThreadInvoker is initialized here, after the property setters; the Invoke calls
            // in event handlers rely on this having run.
            MainThreadInvoker.Init();

        }

        /// <summary>
        /// Prepare the simulation queue when any simulation/experiment is tarted or stepped.
        /// </summary>
        /// <param name="simulationObject">The experiment/simulation/simulation group to be queued.</param>
        private void PrepareSimulationQueue(SimulationBase simulationObject)
        {
            // An experiment queues its direct simulations first, then each group's simulations in
            // group order; that is the order in which they run.
            if (simulationObject is Experiment)
            {
                Experiment experiment = simulationObject as Experiment;
                QueueSimulations(experiment.Simulations);
                foreach (SimulationGroup grp in experiment.SimulationGroups)
                {
                    QueueSimulations(grp.Simulations);
                }
                // all simulations in experiment are queued
            }
            else if (simulationObject is SimulationGroup)
            {
                QueueSimulations((simulationObject as SimulationGroup).Simulations);
                //This method will be executed only if user has selected the start/step operation on any simulation group
                //Hence all the simulations  within this  simulation group are loaded into the queue.
            }
            else if ((simulationObject is Simulation))
            {
                // A single simulation that is disabled leaves the queue empty, which StartInternal
                // reports as NoSimulationEnabledMessage.
                if ((simulationObject as Simulation).SimulationEnabled)
                {
                    simulationsQueue.Add(simulationObject as Simulation);
                    //This method will be executed only if user has selected the start/step operation on any simulation
                    //Hence only that simulation is loaded into the queue.
                }
            }
        }

        /// <summary>
        /// To load the simulation queue with only simulation that are selected to run.
        /// </summary>
        private void QueueSimulations(IEnumerable<Simulation> simulations)
        {
            // Disabled simulations are skipped; a list with none enabled adds nothing.
            foreach (Simulation simulation in simulations)
            {
                if (simulation.SimulationEnabled == true)
                {
                    simulationsQueue.Add(simulation);
                }
            } 
        }

        /// <summary>
        /// Invoke the SystemBuildStateChanged Event if it exists
        /// </summary>
        internal void SetBuildDone()
        {
            // The message context is removed before notifying, so BuildCompleted handlers start
            // without the build's message context.
            MessageForwarder.RemoveContext();
            if (BuildCompleted != null)
            {
                BuildCompleted(SystemBuildState);
            }
        }
    }
}
