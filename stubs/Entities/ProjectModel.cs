// Stand-in for the host's project, system, topology and ECU configuration entities (outside this component).
using System.Collections.Generic;
using System.IO;
using System.Linq;
using torneTec.SystemDesk.Entities.EcuConfigurations;
using torneTec.SystemDesk.Entities.EcuConfigurations.Core;
using torneTec.SystemDesk.Entities.EntityFoundation.Collections;
using torneTec.SystemDesk.Entities.EntityFoundation.Core;
using torneTec.SystemDesk.Entities.EntityFoundation.TypedElements;
using torneTec.SystemDesk.Entities.Simulations;
using torneTec.SystemDesk.Entities.SoftwareSystems;
using torneTec.SystemDesk.Entities.SoftwareSystems.IdeConfiguration;
using torneTec.SystemDesk.Entities.SoftwareSystems.Implementation;
using torneTec.SystemDesk.Entities.SoftwareSystems.SoftwareComponent;
using torneTec.SystemDesk.Entities.Systems;
using torneTec.SystemDesk.Entities.Topology;

namespace torneTec.SystemDesk.Entities.Projects
{
    public class Project : BaseElement
    {
        private string rootFolder;

        public Project(string name)
        {
            Name = name;
            SystemValues = new OrderedEntityList<SystemValue>();
            ComponentTypes = new OrderedEntityList<BaseElement>();
        }

        public OrderedEntityList<SystemValue> SystemValues { get; private set; }
        public OrderedEntityList<BaseElement> ComponentTypes { get; private set; }

        public string RootFolder
        {
            get { return rootFolder ?? Path.Combine(Path.GetTempPath(), Name); }
            set { rootFolder = value; }
        }

        public IEnumerable<SystemValue> GetAllSystemValues()
        {
            return SystemValues;
        }

        public Experiment GetActiveExperiment()
        {
            return SystemValues.SelectMany(s => s.Experiments).FirstOrDefault(e => e.IsActiveExperiment && !e.IsDeleted);
        }

        public IEnumerable<Result> GetAllSimulationResults()
        {
            return SystemValues.SelectMany(s => s.Experiments)
                .SelectMany(e => e.Simulations.Concat(e.SimulationGroups.SelectMany(g => g.Simulations)))
                .SelectMany(s => s.Results).ToList();
        }

        public SystemValue AddNewSystemValue()
        {
            SystemValue system = new SystemValue(this);
            SystemValues.Add(system);
            return system;
        }

        public CompositionType AddNewCompositionType(string name)
        {
            CompositionType type = new CompositionType(this) { Name = name };
            ComponentTypes.Add(type);
            return type;
        }

        public AtomicSoftwareComponentType AddNewAtomicSoftwareComponentType(string name)
        {
            AtomicSoftwareComponentType type = new AtomicSoftwareComponentType(this) { Name = name };
            ComponentTypes.Add(type);
            return type;
        }

        public void Open()
        {
            foreach (Experiment experiment in SystemValues.SelectMany(s => s.Experiments).ToList())
            {
                Experiment.RaiseInitializeExperiment(experiment);
            }
        }
    }
}

namespace torneTec.SystemDesk.Entities.Systems
{
    public class SystemValue : ValueElement
    {
        private IdeProjectConfig ideProjectConfigData;
        private SoftwareSystem softwareArchitecture;

        public SystemValue(BaseElement owner) : base(owner)
        {
            Experiments = new OrderedEntityList<Experiment>();
            HardwareTopology = new HardwareTopology(this);
            SoftwareArchitecture = new SoftwareSystem(this);
        }

        public OrderedEntityList<Experiment> Experiments { get; private set; }
        public HardwareTopology HardwareTopology { get; private set; }

        public SoftwareSystem SoftwareArchitecture
        {
            get { return softwareArchitecture; }
            set
            {
                softwareArchitecture = value;
                if (value != null)
                {
                    value.Owner = this;
                }
            }
        }

        public IdeProjectConfig IdeProjectConfigData
        {
            get { return ideProjectConfigData; }
            set
            {
                ideProjectConfigData = value;
                OnPropertyChanged("IdeProjectConfigData");
            }
        }

        public Experiment AddNewExperiment(string name)
        {
            Experiment experiment = new Experiment(this) { Name = name };
            experiment.SimulationSystem.Name = name;
            Experiments.Add(experiment);
            return experiment;
        }
    }
}

namespace torneTec.SystemDesk.Entities.Topology
{
    public class HardwareTopology : BaseElement
    {
        public HardwareTopology(BaseElement owner) : base(owner)
        {
            Ecus = new OrderedEntityList<EcuInstanceValue>();
        }

        public OrderedEntityList<EcuInstanceValue> Ecus { get; private set; }

        public EcuInstanceValue AddNewEcu()
        {
            EcuInstanceValue ecu = new EcuInstanceValue(this);
            Ecus.Add(ecu);
            return ecu;
        }
    }

    public class EcuPlatform
    {
        public string SelectedPlatform { get; private set; }

        public void SelectPlatform(string platform)
        {
            SelectedPlatform = platform;
        }
    }

    public class EcuInstanceValue : ValueElement
    {
        public EcuInstanceValue(BaseElement owner) : base(owner)
        {
            Platform = new EcuPlatform();
            EcuConfigurations = new OrderedEntityList<EcuConfiguration>();
            MappedSoftwareComponentValues = new List<CompositionValue>();
        }

        public EcuPlatform Platform { get; private set; }
        public OrderedEntityList<EcuConfiguration> EcuConfigurations { get; private set; }
        public List<CompositionValue> MappedSoftwareComponentValues { get; private set; }

        public void AddMappedSoftwareComponentValue(CompositionValue component)
        {
            MappedSoftwareComponentValues.Add(component);
        }

        public EcuConfiguration AddNewEcuConfiguration()
        {
            EcuConfiguration configuration = new EcuConfiguration(this);
            EcuConfigurations.Add(configuration);
            return configuration;
        }
    }
}

namespace torneTec.SystemDesk.Entities.EcuConfigurations.Core
{
    public interface IDefinitionReference
    {
        string DefinitionReference { get; }
    }
}

namespace torneTec.SystemDesk.Entities.EcuConfigurations
{
    public class EcuConfiguration : BaseElement
    {
        private IdeProjectConfig ideProjectConfigData;

        public EcuConfiguration(BaseElement owner) : base(owner)
        {
            Modules = new OrderedEntityList<ModuleConfiguration>();
            Ports = new List<string>();
            SelectedImplementations = new Dictionary<BaseElement, ImplementationValue>();
        }

        public OrderedEntityList<ModuleConfiguration> Modules { get; private set; }
        public List<string> Ports { get; private set; }
        public Dictionary<BaseElement, ImplementationValue> SelectedImplementations { get; private set; }
        public string DependencyDescriptionFilename { get; set; }

        public IdeProjectConfig IdeProjectConfigData
        {
            get { return ideProjectConfigData; }
            set
            {
                ideProjectConfigData = value;
                OnPropertyChanged("IdeProjectConfigData");
            }
        }

        public ModuleConfiguration AddNewModuleConfiguration(string definitionReference)
        {
            ModuleConfiguration module = new ModuleConfiguration(this, definitionReference);
            Modules.Add(module);
            return module;
        }

        public ModuleConfiguration GetModuleConfiguration(string name)
        {
            return Modules.FirstOrDefault(m => m.Name == name);
        }

        public ImplementationValue GetSelectedImplementation(BaseElement softwareComponent)
        {
            ImplementationValue implementation;
            SelectedImplementations.TryGetValue(softwareComponent, out implementation);
            return implementation;
        }
    }

    public class ModuleConfiguration : BaseElement, IDefinitionReference
    {
        public ModuleConfiguration(BaseElement owner, string definitionReference) : base(owner)
        {
            DefinitionReference = definitionReference;
            Name = definitionReference.Substring(definitionReference.LastIndexOf('/') + 1);
            Containers = new OrderedEntityList<ContainerValue>();
        }

        public string DefinitionReference { get; private set; }
        public string DefinitionFilename { get; set; }
        public string RefinedModuleDef { get; set; }
        public OrderedEntityList<ContainerValue> Containers { get; private set; }

        public IList<ContainerValue> GetContainers(string name)
        {
            return Containers.Where(c => c.Name == name).ToList();
        }

        public ContainerValue AddNewContainer(string name)
        {
            ContainerValue container = new ContainerValue(this) { Name = name };
            Containers.Add(container);
            return container;
        }
    }

    public class ContainerValue : BaseElement
    {
        public ContainerValue(BaseElement owner) : base(owner)
        {
            ParameterValues = new OrderedEntityList<ParameterValue>();
        }

        public OrderedEntityList<ParameterValue> ParameterValues { get; private set; }

        public ParameterValue AddNewParameterValue(string definitionReference, string valueString)
        {
            ParameterValue parameter = new ParameterValue(this) { DefinitionReference = definitionReference, ValueString = valueString };
            ParameterValues.Add(parameter);
            return parameter;
        }
    }

    public class ParameterValue : BaseElement, IDefinitionReference
    {
        public ParameterValue(BaseElement owner) : base(owner)
        {
        }

        public string DefinitionReference { get; set; }
        public string ValueString { get; set; }
    }
}
