// Stand-in for the host's simulation entities: experiments, simulation systems, VPUs (outside this component).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using torneTec.SystemDesk.Core;
using torneTec.SystemDesk.Core.Messages;
using torneTec.SystemDesk.Entities.EcuConfigurations;
using torneTec.SystemDesk.Entities.EntityFoundation.Collections;
using torneTec.SystemDesk.Entities.EntityFoundation.Core;
using torneTec.SystemDesk.Entities.EntityFoundation.TypedElements;
using torneTec.SystemDesk.Entities.Projects;
using torneTec.SystemDesk.Entities.SoftwareSystems.Implementation;

namespace torneTec.SystemDesk.Entities.Simulations
{
    public enum SDVpuKind
    {
        None,
        Ecu,
        PluginEcu
    }

    public enum SDVpuPortDirection
    {
        InputPort,
        OutputPort,
        VirtualPort
    }

    public enum SDVpuPortKind
    {
        OutputCyclic,
        OutputEventDriven,
        OutputVirtual
    }

    public enum PilCommunicationPortEnum
    {
        Com1,
        Com2,
        Com3,
        Com4,
        Com5,
        Com6,
        Com7,
        Com8
    }

    public enum PilSerialBaudRateEnum
    {
        Baud9600,
        Baud19200,
        Baud38400,
        Baud57600,
        Baud115200
    }

    public class CheckResult
    {
        public CheckResult(RawMessage message)
        {
            Message = message;
        }

        public RawMessage Message { get; private set; }

        public static implicit operator bool(CheckResult result)
        {
            return result.Message == null;
        }
    }

    public abstract class SimulationBase : ValueElement
    {
        protected SimulationBase(BaseElement owner) : base(owner)
        {
        }
    }

    public class Experiment : SimulationBase
    {
        public delegate void InitializeExperiment(Experiment experiment);

        public static event InitializeExperiment OnInitializeExperiment;

        public Experiment(BaseElement owner) : base(owner)
        {
            SimulationSystem = new SimulationSystem(this);
            SimulationGroups = new OrderedEntityList<SimulationGroup>();
            Simulations = new OrderedEntityList<Simulation>();
            GeneratedStimulusVariables = new Dictionary<string, Guid>();
        }

        public SimulationSystem SimulationSystem { get; private set; }
        public OrderedEntityList<SimulationGroup> SimulationGroups { get; private set; }
        public OrderedEntityList<Simulation> Simulations { get; private set; }
        public IDictionary<string, Guid> GeneratedStimulusVariables { get; private set; }
        public bool IsActiveExperiment { get; private set; }
        public bool IsBuildProcessRunning { get; set; }
        public bool IsSimulationRunning { get; set; }
        public bool Built { get; set; }

        public void MakeExperimentActive()
        {
            Project project = GetProject();
            IEnumerable<Experiment> all = project != null ? project.SystemValues.SelectMany(s => s.Experiments) : new Experiment[0];
            foreach (Experiment other in all.Where(e => e != this && e.IsActiveExperiment).ToList())
            {
                other.IsActiveExperiment = false;
                other.OnPropertyChanged("IsActiveExperiment");
            }
            if (!IsActiveExperiment)
            {
                IsActiveExperiment = true;
                OnPropertyChanged("IsActiveExperiment");
            }
        }

        public SimulationGroup AddNewSimulationGroup(string name)
        {
            SimulationGroup group = new SimulationGroup(this) { Name = name };
            SimulationGroups.Add(group);
            return group;
        }

        public Simulation AddNewSimulation(string name)
        {
            Simulation simulation = new Simulation(this) { Name = name };
            Simulations.Add(simulation);
            return simulation;
        }

        internal static void RaiseInitializeExperiment(Experiment experiment)
        {
            OnInitializeExperiment?.Invoke(experiment);
        }
    }

    public class SimulationGroup : SimulationBase
    {
        public SimulationGroup(BaseElement owner) : base(owner)
        {
            Simulations = new OrderedEntityList<Simulation>();
        }

        public OrderedEntityList<Simulation> Simulations { get; private set; }

        public Simulation AddNewSimulation(string name)
        {
            Simulation simulation = new Simulation(this) { Name = name };
            Simulations.Add(simulation);
            return simulation;
        }
    }

    public class Simulation : SimulationBase
    {
        public Simulation(BaseElement owner) : base(owner)
        {
            SimulationEnabled = true;
            Results = new ResultList(this);
        }

        public bool SimulationEnabled { get; set; }
        public ResultList Results { get; private set; }
    }

    public class ResultList : OrderedEntityList<Result>
    {
        private readonly Simulation owner;

        public ResultList(Simulation owner)
        {
            this.owner = owner;
        }

        public Result AddNewTransientResult()
        {
            Result result = new Result(owner);
            Add(result);
            return result;
        }
    }

    public class SimulationSystem : SimulationBase
    {
        private bool isChangedExternally;

        public SimulationSystem(BaseElement owner) : base(owner)
        {
            Vpus = new OrderedEntityList<Vpu>();
            ExternalVpus = new OrderedEntityList<ExternalVpu>();
        }

        public OrderedEntityList<Vpu> Vpus { get; private set; }
        public OrderedEntityList<ExternalVpu> ExternalVpus { get; private set; }
        public string Author { get; set; }
        public string Description { get; set; }
        public string ConsistencyHash { get; set; }

        public bool IsChangedExternally
        {
            get { return isChangedExternally; }
            set
            {
                isChangedExternally = value;
                OnPropertyChanged("IsChangedExternally");
            }
        }

        public Vpu AddNewVpu(string name, EcuConfiguration ecuConfiguration)
        {
            Vpu vpu = new Vpu(this) { Name = name, EcuConfiguration = ecuConfiguration };
            Vpus.Add(vpu);
            return vpu;
        }

        public void RemoveVpu(Vpu vpu)
        {
            Vpus.Remove(vpu);
        }

        public void RefreshVpus()
        {
            foreach (Vpu vpu in Vpus)
            {
                vpu.IsMarkedForDeletion = vpu.EcuConfiguration != null && vpu.EcuConfiguration.IsDeleted;
            }
        }

        public CheckResult CheckAddExternalVpu(ExternalVpu externalVpu)
        {
            if (Vpus.Any(v => v.Name == externalVpu.Name) || ExternalVpus.Any(v => v != externalVpu && v.Name == externalVpu.Name))
            {
                return new CheckResult(new InfoMessage("A VPU named '" + externalVpu.Name + "' already exists in simulation system '" + Name + "'."));
            }
            return new CheckResult(null);
        }

        public void AddExternalVpu(ExternalVpu externalVpu)
        {
            externalVpu.Owner = this;
            ExternalVpus.Add(externalVpu);
        }

        public void RemoveExternalVpu(ExternalVpu externalVpu)
        {
            ExternalVpus.Remove(externalVpu);
        }

        public void ClearExternalVpus()
        {
            foreach (ExternalVpu externalVpu in ExternalVpus.ToList())
            {
                externalVpu.Delete();
            }
            ExternalVpus.Clear();
        }

        public override BaseElement DeepCopy()
        {
            SimulationSystem copy = (SimulationSystem)base.DeepCopy();
            copy.Vpus = Vpus.CopyFor(copy);
            copy.ExternalVpus = ExternalVpus.CopyFor(copy);
            return copy;
        }
    }

    public class Vpu : SimulationBase
    {
        private string workingDirectory;

        public Vpu(BaseElement owner) : base(owner)
        {
            Tsm = DefaultTsmString ?? string.Empty;
            VpuPorts = new OrderedEntityList<VpuPort>();
            CodeDescriptors = new List<CodeDescriptor>();
        }

        public static string DefaultTsmString { get; set; }

        public EcuConfiguration EcuConfiguration { get; set; }
        public bool IsMarkedForDeletion { get; internal set; }
        public string Author { get; set; }
        public string Description { get; set; }
        public bool Built { get; set; }
        public bool StoAreSynchronToOsaFile { get; set; }
        public double Drift { get; private set; }
        public double Offset { get; private set; }
        public PilCommunicationPortEnum PilCommunicationPort { get; set; }
        public PilSerialBaudRateEnum PilSerialBaudRate { get; set; }
        public ushort XcpPort1 { get; set; }
        public ushort XcpPort2 { get; set; }
        public uint XcpTargetBufferSize { get; set; }
        public string Tsm { get; set; }
        public bool GenerateCodesizeInformation { get; set; }
        public bool EnableCodeCoverage { get; set; }
        public string CodeCoveragePath { get; set; }
        public string CompilerOptions { get; set; }
        public List<CodeDescriptor> CodeDescriptors { get; private set; }
        public OrderedEntityList<VpuPort> VpuPorts { get; private set; }

        public string WorkingDirectory
        {
            get
            {
                Project project = GetProject();
                return workingDirectory ?? Path.Combine(project != null ? project.RootFolder : Path.GetTempPath(), "Vpus", Name ?? Id.ToString());
            }
            set { workingDirectory = value; }
        }

        public bool TrySetDrift(double drift)
        {
            if (double.IsNaN(drift) || double.IsInfinity(drift))
            {
                return false;
            }
            Drift = drift;
            return true;
        }

        public bool TrySetOffset(double offset)
        {
            if (double.IsNaN(offset) || double.IsInfinity(offset))
            {
                return false;
            }
            Offset = offset;
            return true;
        }

        public void AddVpuPort(VpuPort port)
        {
            port.Owner = this;
            VpuPorts.Add(port);
        }

        public void ClearVpuPorts()
        {
            foreach (VpuPort port in VpuPorts.ToList())
            {
                port.Delete();
            }
            VpuPorts.Clear();
        }

        public override BaseElement DeepCopy()
        {
            Vpu copy = (Vpu)base.DeepCopy();
            copy.VpuPorts = VpuPorts.CopyFor(copy);
            copy.CodeDescriptors = new List<CodeDescriptor>(CodeDescriptors);
            return copy;
        }
    }

    public class ExternalVpu : BaseElement
    {
        private ExternalVpu(BaseElement owner) : base(owner)
        {
            StoAreSynchronToOsaFile = true;
            VpuPorts = new OrderedEntityList<ExternalVpuPort>();
        }

        public Guid OriginId { get; set; }
        public string Description { get; private set; }
        public bool StoAreSynchronToOsaFile { get; set; }
        public double Drift { get; private set; }
        public double Offset { get; private set; }
        public PilCommunicationPortEnum PilCommunicationPort { get; set; }
        public ushort XcpPort1 { get; private set; }
        public ushort XcpPort2 { get; private set; }
        public SDVpuKind VpuKind { get; set; }
        public OrderedEntityList<ExternalVpuPort> VpuPorts { get; private set; }

        public static ExternalVpu CreateNew(SimulationSystem simulationSystem)
        {
            return new ExternalVpu(simulationSystem);
        }

        public bool TrySetNameInternal(string name)
        {
            Name = name;
            return true;
        }

        public bool TrySetDescriptionInternal(string description)
        {
            Description = description;
            return true;
        }

        public bool TrySetXcpPort1(ushort port)
        {
            XcpPort1 = port;
            return true;
        }

        public bool TrySetXcpPort2(ushort port)
        {
            XcpPort2 = port;
            return true;
        }

        public bool TrySetDrift(double drift)
        {
            if (double.IsNaN(drift) || double.IsInfinity(drift))
            {
                return false;
            }
            Drift = drift;
            return true;
        }

        public bool TrySetOffset(double offset)
        {
            if (double.IsNaN(offset) || double.IsInfinity(offset))
            {
                return false;
            }
            Offset = offset;
            return true;
        }

        public void AddVpuPort(ExternalVpuPort port)
        {
            port.Owner = this;
            VpuPorts.Add(port);
        }

        public void ClearVpuPorts()
        {
            foreach (ExternalVpuPort port in VpuPorts.ToList())
            {
                port.Delete();
            }
            VpuPorts.Clear();
        }

        public override BaseElement DeepCopy()
        {
            ExternalVpu copy = (ExternalVpu)base.DeepCopy();
            copy.VpuPorts = VpuPorts.CopyFor(copy);
            return copy;
        }
    }

    public abstract class VpuPortBase : BaseElement
    {
        protected VpuPortBase(BaseElement owner) : base(owner)
        {
            InitialValues = new List<double>();
        }

        public string Description { get; private set; }
        public IList<double> InitialValues { get; private set; }
        public MathQuantity MathQuantity { get; set; }
        public SDVpuPortDirection VpuPortDirection { get; set; }
        public SDVpuPortKind VpuPortKind { get; set; }

        public bool TrySetNameInternal(string name)
        {
            Name = name;
            return true;
        }

        public bool TrySetDescriptionInternal(string description)
        {
            Description = description;
            return true;
        }

        public override BaseElement DeepCopy()
        {
            VpuPortBase copy = (VpuPortBase)base.DeepCopy();
            copy.InitialValues = new List<double>(InitialValues);
            return copy;
        }
    }

    public class VpuPort : VpuPortBase
    {
        private VpuPort(BaseElement owner) : base(owner)
        {
        }

        public static VpuPort CreateNew(Vpu vpu)
        {
            return new VpuPort(vpu);
        }
    }

    public class ExternalVpuPort : VpuPortBase
    {
        private ExternalVpuPort(BaseElement owner) : base(owner)
        {
        }

        public static ExternalVpuPort CreateNew(ExternalVpu externalVpu)
        {
            return new ExternalVpuPort(externalVpu);
        }
    }
}
