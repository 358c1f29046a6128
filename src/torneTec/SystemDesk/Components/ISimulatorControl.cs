/*
 * Defines the contract that other components and automation scripts use to drive simulation: the
 * event delegates, the state enums, the command identifiers and the ISimulatorControl service
 * itself. The actions Build, Download, Start, Step, Stop, Pause and CreateVfbSimulationSystem
 * return an IMessageHelper, while progress and outcomes arrive through the events and the
 * read-only state properties. Start and Step have overloads for an experiment, a simulation group
 * or a single simulation. Build has overloads for a simulation system or a single VPU, and each of
 * these actions also has a parameterless form.
 */
using System.Collections.Generic;
using torneTec.SystemDesk.Core;
using torneTec.SystemDesk.Entities.Simulations;
using torneTec.SystemDesk.Entities.SoftwareSystems;

namespace torneTec.SystemDesk.Components
{
    /// <summary>
    /// Occurs on a change of the simulation state.
    /// </summary>
    public delegate void SimulationStateEventHandler();

    /// <summary>
    /// Occurs when a simulation is finished.
    /// </summary>
    public delegate void SimulationFinishedEventHandler(SimulationErrorState state, string text);

    /// <summary>
    /// Occurs when the simulation time has advanced.
    /// </summary>
    public delegate void SimulationProgressEventHandler(double time, int percent);

    /// <summary>
    /// Occurs when a build process is finished.
    /// </summary>
    public delegate void BuildFinishedEventHandler(SystemBuildStateBuildStateEnum state);

    /// <summary>
    /// State of the simulator kernel.
    /// </summary>
    public enum SimulationState
    {
        Virgin,
        Downloaded,
        Started,
        /// <summary>
        /// Running is another name for Started, not a state of its own. Both equal 2, Paused
        /// follows at 3, and Virgin and Downloaded are 0 and 1. Because two names share the value
        /// 2, ToString on it may return either name, so compare values rather than names.
        /// </summary>
        Running = Started,
        Paused
    }

    /// <summary>
    /// Error state of the last simulation.
    /// </summary>
    public enum SimulationErrorState
    {
        /// <summary>
        /// NonAvailable is 0, so a default SimulationErrorState reads as NonAvailable.
        /// </summary>
        NonAvailable,
        Finished,
        Error
    }

    /// <summary>
    /// Result of the last build.
    /// </summary>
    public enum SystemBuildStateBuildStateEnum
    {
        /// <summary>
        /// notBuilt is 0 and therefore the default value of this enum. The lower-case member names
        /// appear exactly as written when a value is printed.
        /// </summary>
        notBuilt,
        cancel,
        success,
        warning,
        failure,
        skipped
    }

    /// <summary>
    /// Names of the commands of the Simulate menu and toolbar.
    /// </summary>
    public static class SimulatorControlGuiCommands
    {
        /// <summary>
        /// These are identifiers with a SimulatorControl prefix; the example host finds menu
        /// entries by their caption instead.
        /// </summary>
        public const string BuildGuiCommand = "SimulatorControl.Build";
        public const string DownloadGuiCommand = "SimulatorControl.Download";
        public const string StartGuiCommand = "SimulatorControl.Start";
        public const string PauseGuiCommand = "SimulatorControl.Pause";
        public const string StepGuiCommand = "SimulatorControl.Step";
        public const string StopGuiCommand = "SimulatorControl.Stop";
    }

    /// <summary>
    /// The service that the simulator control component publishes for other components and
    /// automation scripts.
    /// </summary>
    public interface ISimulatorControl
    {
        event SimulationStateEventHandler SimulationStarted;
        event SimulationStateEventHandler SimulationPaused;
        event SimulationStateEventHandler SimulationResumeFromPause;
        event SimulationFinishedEventHandler SimulationCompleted;
        event SimulationStateEventHandler CyclicNotification;
        event SimulationProgressEventHandler SimulationProgressChanged;
        event BuildFinishedEventHandler BuildCompleted;

        SystemBuildStateBuildStateEnum SystemBuildState { get; }
        SimulationState SimulatorKernelState { get; }
        SimulationState State { get; }
        SimulationErrorState ErrorState { get; }
        /// <summary>
        /// The property is unsigned, so a negative buffer size cannot be stored through it.
        /// </summary>
        uint DataLoggerBufferSize { get; set; }
        string DefaultHostPcCompiler { get; set; }
        bool GenerateBusMessageLog { get; set; }
        bool GenerateSimulationLog { get; set; }
        bool KeepAllOldResults { get; set; }
        uint NumberOfOldSimulationResults { get; set; }
        double RealTimePlotterWindow { get; set; }
        bool RealTimeSimulation { get; set; }
        double SimulationTime { get; }
        int CyclicEventInterval { get; }
        torneTec.Veos.Common.Components.IExperimentationSupport ExperimentationSupport { get; }
        bool SuppressInfoMessages { get; set; }
        IMessageHelper BuildRootMessage { get; }
        IMessageHelper SimulatorRootMessage { get; }

        IMessageHelper Build();
        IMessageHelper Build(SimulationSystem system);
        IMessageHelper Build(Vpu vpu);
        IMessageHelper Download();
        IMessageHelper Download(SimulationSystem simulationSystem);
        IMessageHelper Start();
        IMessageHelper Start(Experiment experiment);
        IMessageHelper Start(SimulationGroup simulationGroup);
        IMessageHelper Start(Simulation simulation);
        IMessageHelper Step();
        IMessageHelper Step(Experiment experiment);
        IMessageHelper Step(SimulationGroup simulationGroup);
        IMessageHelper Step(Simulation simulation);
        IMessageHelper Stop();
        IMessageHelper Pause();
        IMessageHelper CreateVfbSimulationSystem(SoftwareSystem softwareSystem);
        IMessageHelper CreateVfbSimulationSystem(torneTec.SystemDesk.Entities.SoftwareSystems.SoftwareComponent.CompositionType compositionTypeForVfbSystem);
        IMessageHelper CreateVfbSimulationSystem(torneTec.SystemDesk.Entities.SoftwareSystems.SoftwareComponent.AtomicSoftwareComponentType atomicComponentTypeForVfbSystem);
        /// <summary>
        /// The attribute's error flag is true, so any call to this overload fails to compile. The
        /// overload is still part of the interface, and every implementation must still provide it.
        /// </summary>
        [System.Obsolete("It is no longer necessary/possible to specify an ECU software composition separately." +
             " ECU software compositions are specified directly at an ECU.", true)]
        IMessageHelper CreateVfbSimulationSystem(SoftwareSystem softwareSystem, SoftwareSystem ecuSoftwareComposition);
        IList<string> TsmBoardList();
        /// <summary>
        /// Takes a board name such as one returned by TsmBoardList. The example host passes the
        /// first board, or null when the list is empty.
        /// </summary>
        IList<string> TsmCompilerList(string board);
        IMessageHelper RefreshSimulationSystem(SimulationSystem simulationSystem);
        string GetFullyQualifiedOsaFileName(SimulationSystem simulationSystem);
    }
}
