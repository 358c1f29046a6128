// Stand-in for the simulator's system builder, which turns V-ECU containers into a simulation system (OSA) file (outside this component).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml;
using torneTec.Common.MessageHandler;
using torneTec.Common.MessageHandler.MessageService.Types;
using torneTec.SystemDesk.Entities.Simulations.EntityWrapper.Utilities;
using torneTec.Veos.Common.Components.SystemBuilder.Delegates;
using torneTec.Veos.Common.Libraries.BuilderCore;
using torneTec.Veos.Common.Libraries.BuilderCore.IO;
using torneTec.Veos.Common.Libraries.BuilderTypes.Build;
using torneTec.Veos.Common.Libraries.BuilderTypes.Build.LifeCycle;
using torneTec.Veos.Common.Libraries.BuilderTypes.IO;
using torneTec.Veos.Common.Libraries.BuilderTypes.Messages;
using torneTec.Veos.Common.Libraries.VeosCore;
using torneTec.Veos.Common.Libraries.VeosObjectModel;
using torneTec.Veos.Common.Libraries.VeosTypes;

namespace torneTec.Veos.Common.Components.SystemBuilder
{
    // One enum for the builder's states and those the component publishes (SystemBuildState): a state of
    // the builder shares its value with the published one it means, so the component can map both.
    public enum BuildState
    {
        NotBuilt,
        Cancel,
        Success,
        Warning,
        Failure,
        Skipped,
        Running,
        Undefined = NotBuilt,
        Ready = NotBuilt,
        Aborted = Cancel,
        Passed = Success
    }

    public interface ITargetSimulationModule
    {
        string CompilerUserName { get; }
        string CompilerName { get; }
        string CompilerVersion { get; }
        string TargetBoard { get; }
    }

    public interface ISimulationSystemBuildResult
    {
    }

    public interface ITargetBuilderBase
    {
        string Name { set; }
        string Author { set; }
        string Description { set; }
        string TargetDirectory { get; set; }
        BuildState State { get; }
        event Action<uint> BuildProgressChanged;
        event Action<object, Exception> GenerationError;
        void Stop();
    }

    public interface ISimulationSystemBuilder : ITargetBuilderBase
    {
        bool EnableLogging { set; }
        IVpuBuilder AddNewVpuBuilder(string containerFilePath, Guid vpuId);
        void Build(BuildCompletedHandler onCompleted);
        void Abort(uint millisecondsTimeout);
    }

    public interface IVpuBuilder : ITargetBuilderBase
    {
        bool PreserveIdentificationData { set; }
        VpuBuildSettings BuildSettings { get; }
        VpuRuntimeSettings RuntimeSettings { get; }
        CodeAnalysisSettings CodeAnalysisSettings { get; }
        T CreateNewMakePackage<T>() where T : IMakePackage;
        void AddAdditionalImport(ILifecycleMakePackage makePackage);
        void AddAdditionalImport(XmlDocument configuration);
    }

    public interface ISystemBuilder
    {
        event Action<ITargetBuilderBase, BuildState> OnTargetBuildFinished;
        IEnumerable<ITargetSimulationModule> AvailableTsmList { get; }
        ITargetSimulationModule DefaultTsm { get; }
        ISimulationSystemBuilder CreateSimulationSystemBuilder(string osaFilePath);
    }

    public class VpuBuildSettings
    {
        public XcpServiceInstance ExternalXcpServiceInstance { get; } = new XcpServiceInstance();
        public XcpServiceInstance InternalXcpServiceInstance { get; } = new XcpServiceInstance();
        public string TargetBoardName { get; set; }
        public string CompilerName { get; set; }
        public Version CompilerVersion { get; set; }
        public PilCommunicationBaudRate SerialCommunicationBaudRate { get; set; }
        public bool EnableMessageService { get; set; }
        public int MessageBufferSize { get; set; }
        public bool EnableDebugMessages { get; set; }
    }

    public class VpuRuntimeSettings
    {
        public byte SerialCommunicationPortId { get; set; }
        public double TimerDrift { get; set; }
        public double TimerOffSet { get; set; }
    }

    public class CodeAnalysisSettings
    {
        public bool EnableCodeSizeAnalysis { get; set; }
        public bool EnableCodeCoverageAnalysis { get; set; }
        public string CodeCoverageOutputDirectory { get; set; }
    }

    // The target simulation modules come from a text file, one "board;compiler;version;user name" per line, the first being the default.
    public class SystemBuilderService : ISystemBuilder
    {
        public SystemBuilderService()
        {
            string path = Environment.GetEnvironmentVariable("VEOS_TSM_LIST");
            if (string.IsNullOrEmpty(path))
            {
                path = Path.Combine(Path.GetDirectoryName(typeof(SystemBuilderService).Assembly.Location), "VeosTsmList.txt");
            }

            AvailableTsmList = File.ReadAllLines(path).Select(line => line.Trim()).Where(line => line.Length > 0 && !line.StartsWith("#"))
                .Select(line => line.Split(';')).Select(f => (ITargetSimulationModule)new TsmInformation(f[3].Trim(), f[1].Trim(), f[2].Trim(), f[0].Trim())).ToList();
            DefaultTsm = AvailableTsmList.FirstOrDefault();
        }

        public event Action<ITargetBuilderBase, BuildState> OnTargetBuildFinished;

        public IEnumerable<ITargetSimulationModule> AvailableTsmList { get; private set; }
        public ITargetSimulationModule DefaultTsm { get; private set; }

        public ISimulationSystemBuilder CreateSimulationSystemBuilder(string osaFilePath)
        {
            return new SimulationSystemBuilder(osaFilePath, (source, state) => OnTargetBuildFinished?.Invoke(source, state));
        }
    }

    public class SimulationSystemBuilder : ISimulationSystemBuilder, ISimulationSystemBuildResult
    {
        private readonly string osaFilePath;
        private readonly Action<ITargetBuilderBase, BuildState> finished;
        private readonly List<VpuBuilder> vpuBuilders = new List<VpuBuilder>();
        private Thread worker;

        public SimulationSystemBuilder(string osaFilePath, Action<ITargetBuilderBase, BuildState> finished)
        {
            this.osaFilePath = osaFilePath;
            this.finished = finished;
        }

        public event Action<uint> BuildProgressChanged;
        public event Action<object, Exception> GenerationError;

        public string Name { get; set; }
        public string Author { get; set; }
        public string Description { get; set; }
        public string TargetDirectory { get; set; }
        public bool EnableLogging { get; set; }
        public BuildState State { get; internal set; }
        internal bool StopRequested { get; private set; }

        public IVpuBuilder AddNewVpuBuilder(string containerFilePath, Guid vpuId)
        {
            var builder = new VpuBuilder(this, containerFilePath, vpuId);
            vpuBuilders.Add(builder);
            return builder;
        }

        public void Build(BuildCompletedHandler onCompleted)
        {
            State = BuildState.Running;
            StopRequested = false;
            worker = new Thread(() => Run(onCompleted)) { IsBackground = true, Name = "System build" };
            worker.Start();
        }

        public void Stop()
        {
            StopRequested = State == BuildState.Running;
        }

        // Waits up to the timeout for the build to end, then stops it; zero waits for the build to complete.
        public void Abort(uint millisecondsTimeout)
        {
            if (worker != null && (millisecondsTimeout == 0 ? !worker.Join(Timeout.Infinite) : !worker.Join((int)millisecondsTimeout)))
            {
                Stop();
                worker.Join();
            }
        }

        // The builder hands its output over as text, each line with its line end.
        internal static void Output(string line)
        {
            BuilderCore.Default.OutputMethod?.Invoke(line + Environment.NewLine);
        }

        internal void Submit(OffSimSeverity severity, int code, string text, MessageContextKind context = MessageContextKind.Plain)
        {
            ((BuildMessageForwarder)BuilderCore.Default.MessageForwarder).Submit(this, new OffSimRawMessage(severity, "SystemBuilder", 2, code, text, context));
        }

        private void Run(BuildCompletedHandler onCompleted)
        {
            ((BuildMessageForwarder)BuilderCore.Default.MessageForwarder).RemoveContext(this);
            Submit(OffSimSeverity.Info, 1, "Building simulation system '" + Name + "' into '" + osaFilePath + "'.", MessageContextKind.Root);
            BuildProgressChanged?.Invoke(0);
            try
            {
                OsaSimulationSystem system = File.Exists(osaFilePath) ? OsaSimulationSystem.Load(osaFilePath, false) : new OsaSimulationSystem();
                system.Name = Name;
                system.Author = Author;
                system.Description = Description;
                for (int i = 0; i < vpuBuilders.Count && !StopRequested; i++)
                {
                    IVpu vpu = vpuBuilders[i].Build();
                    system.Vpus.RemoveAll(v => v.Id == vpu.Id);
                    system.Vpus.Add(vpu);
                    BuildProgressChanged?.Invoke((uint)((i + 1) * 100 / (vpuBuilders.Count + 1)));
                }

                if (!StopRequested)
                {
                    system.Save(osaFilePath);
                    BuildProgressChanged?.Invoke(100);
                }
            }
            catch (Exception e)
            {
                State = BuildState.Failure;
                Submit(OffSimSeverity.Error, 2, e.Message);
                GenerationError?.Invoke(this, e);
                finished(this, State);
                return;
            }

            State = StopRequested ? BuildState.Aborted : BuildState.Passed;
            Submit(OffSimSeverity.Info, 3, "Build of simulation system '" + Name + "' finished: " + State + ".");
            onCompleted(this, State);
            finished(this, State);
        }
    }

    public class VpuBuilder : IVpuBuilder
    {
        private readonly SimulationSystemBuilder owner;
        private readonly string containerFilePath;
        private readonly Guid vpuId;
        private readonly List<ILifecycleMakePackage> makePackages = new List<ILifecycleMakePackage>();
        private readonly List<XmlDocument> configurations = new List<XmlDocument>();

        public VpuBuilder(SimulationSystemBuilder owner, string containerFilePath, Guid vpuId)
        {
            this.owner = owner;
            this.containerFilePath = containerFilePath;
            this.vpuId = vpuId;
        }

        public event Action<uint> BuildProgressChanged;
        public event Action<object, Exception> GenerationError;

        public string Name { get; set; }
        public string Author { get; set; }
        public string Description { get; set; }
        public string TargetDirectory { get; set; }
        public bool PreserveIdentificationData { get; set; }
        public BuildState State { get; private set; }
        public VpuBuildSettings BuildSettings { get; } = new VpuBuildSettings();
        public VpuRuntimeSettings RuntimeSettings { get; } = new VpuRuntimeSettings();
        public CodeAnalysisSettings CodeAnalysisSettings { get; } = new CodeAnalysisSettings();

        public T CreateNewMakePackage<T>() where T : IMakePackage
        {
            return (T)(object)new LifecycleMakePackage();
        }

        public void AddAdditionalImport(ILifecycleMakePackage makePackage)
        {
            makePackages.Add(makePackage);
        }

        public void AddAdditionalImport(XmlDocument configuration)
        {
            configurations.Add(configuration);
        }

        public void Stop()
        {
            owner.Stop();
        }

        // Compiles nothing: reports the make steps, then describes the VPU with the ports named in its container file.
        internal IVpu Build()
        {
            State = BuildState.Running;
            BuildProgressChanged?.Invoke(0);
            try
            {
                if (!File.Exists(containerFilePath))
                {
                    throw new OffSimBaseException("The V-ECU container file '" + containerFilePath + "' does not exist.");
                }

                var container = new XmlDocument();
                container.Load(containerFilePath);
                owner.Submit(OffSimSeverity.Info, 4, "Building VPU '" + Name + "' for " + BuildSettings.TargetBoardName + " with " + BuildSettings.CompilerName + " " + BuildSettings.CompilerVersion + ".");
                List<CodeFileDescriptor> files = makePackages.SelectMany(p => p.ApplicationFiles.Concat(p.FrameFiles)).OfType<CodeFileDescriptor>().ToList();
                for (int i = 0; i < files.Count && !owner.StopRequested; i++)
                {
                    SimulationSystemBuilder.Output("[" + Name + "] compiling " + Path.Combine(files[i].BaseDirectory, files[i].FileName) + " " + string.Join(" ", makePackages.Select(p => p.CompilerOptions)).Trim());
                    BuildProgressChanged?.Invoke((uint)((i + 1) * 100 / (files.Count + 1)));
                }

                foreach (XmlDocument configuration in configurations)
                {
                    SimulationSystemBuilder.Output("[" + Name + "] importing configuration " + configuration.DocumentElement.Name);
                }

                SimulationSystemBuilder.Output("[" + Name + "] linking into " + TargetDirectory);
                State = owner.StopRequested ? BuildState.Aborted : BuildState.Passed;
                BuildProgressChanged?.Invoke(100);
                return new OsaVpu
                {
                    Id = vpuId,
                    Name = Name,
                    VpuKind = VpuKind.ECU,
                    MetaData = new VpuMetaData { Description = Description },
                    Configuration = new VpuConfiguration { Drift = RuntimeSettings.TimerDrift, Offset = RuntimeSettings.TimerOffSet, ComPort = (SerialPortEnum)RuntimeSettings.SerialCommunicationPortId },
                    TargetSoftware = new TargetSoftware { InternalXcpService = BuildSettings.InternalXcpServiceInstance, ExternalXcpService = BuildSettings.ExternalXcpServiceInstance },
                    VpuPorts = container.DocumentElement.SelectNodes("Port").Cast<XmlElement>().Select(port => (IVpuPortBase)new ScalarVpuPort
                    {
                        Name = port.GetAttribute("Name"),
                        Direction = VpuPortDirection.Outport,
                        TransmissionFunction = VpuPortTransmissionFunction.Cyclic,
                        Element = new VpuPortElement()
                    }).ToList()
                };
            }
            catch (Exception e)
            {
                // A failed VPU fails the system build it belongs to.
                State = owner.State = BuildState.Failure;
                GenerationError?.Invoke(this, e);
                throw;
            }
        }
    }
}

namespace torneTec.Veos.Common.Components.SystemBuilder.Delegates
{
    public delegate void BuildCompletedHandler(ISimulationSystemBuildResult result, BuildState resultState);
}

namespace torneTec.Veos.Common.Libraries.BuilderCore
{
    public class BuilderCore
    {
        public static BuilderCore Default { get; } = new BuilderCore();

        public IMessageForwarder MessageForwarder { get; } = new BuildMessageForwarder();

        public Action<string> OutputMethod { get; set; }
    }
}

namespace torneTec.Veos.Common.Libraries.BuilderCore.IO
{
    public class CodeFileDescriptor : ICodeFileDescriptor
    {
        public CodeFileDescriptor(string fileName, string baseDirectory)
        {
            FileName = fileName;
            BaseDirectory = baseDirectory;
        }

        public string FileName { get; private set; }
        public string BaseDirectory { get; private set; }
    }
}

namespace torneTec.Veos.Common.Libraries.BuilderTypes.IO
{
    public interface ICodeFileDescriptor
    {
    }
}

namespace torneTec.Veos.Common.Libraries.BuilderTypes.Build
{
    public enum PilCommunicationBaudRate
    {
        Baud9600,
        Baud19200,
        Baud38400,
        Baud57600,
        Baud115200
    }

    public interface IMakePackage
    {
        ICollection<ICodeFileDescriptor> ApplicationFiles { get; }
        ICollection<ICodeFileDescriptor> FrameFiles { get; }
    }
}

namespace torneTec.Veos.Common.Libraries.BuilderTypes.Build.LifeCycle
{
    public enum StartupPhase
    {
        Init
    }

    public interface ILifecycleMakePackage : IMakePackage
    {
        string CompilerOptions { get; set; }
        IDictionary<StartupPhase, IList<string>> StartupFunctions { get; }
        IList<string> TerminateFunction { get; }
    }

    public class LifecycleMakePackage : ILifecycleMakePackage
    {
        public ICollection<ICodeFileDescriptor> ApplicationFiles { get; } = new List<ICodeFileDescriptor>();
        public ICollection<ICodeFileDescriptor> FrameFiles { get; } = new List<ICodeFileDescriptor>();
        public string CompilerOptions { get; set; }
        public IDictionary<StartupPhase, IList<string>> StartupFunctions { get; } = new Dictionary<StartupPhase, IList<string>> { { StartupPhase.Init, new List<string>() } };
        public IList<string> TerminateFunction { get; } = new List<string>();
    }
}

namespace torneTec.Veos.Common.Libraries.BuilderTypes.Messages
{
    public interface IMessageForwarder
    {
        event Action<object, ISubmittedMessage> MessageSubmitted;
        event Action<object> ContextRemoved;
        bool SuppressMessageForwarding { set; }
        bool InterceptRegularMessages { set; }
    }

    // Builder messages go to the subscribers and, unless suppressed, also the regular way through the simulator's message forwarder.
    public class BuildMessageForwarder : IMessageForwarder
    {
        public event Action<object, ISubmittedMessage> MessageSubmitted;
        public event Action<object> ContextRemoved;

        public bool SuppressMessageForwarding { get; set; }
        public bool InterceptRegularMessages { get; set; }

        public void Submit(object sender, OffSimRawMessage message)
        {
            MessageSubmitted?.Invoke(sender, message);
            if (!SuppressMessageForwarding)
            {
                OffSimMessageForwarder.Submit(message, message.MessageContext == MessageContextKind.Root ? OffSimMessageType.Root : OffSimMessageType.Private);
            }
        }

        public void RemoveContext(object sender)
        {
            ContextRemoved?.Invoke(sender);
        }
    }
}
