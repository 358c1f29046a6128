// Stand-in for the host's simulation variable helpers (outside this component).
using System;
using System.Collections.Generic;
using System.Linq;
using torneTec.SystemDesk.Entities.EntityFoundation.Core;
using torneTec.SystemDesk.Entities.SoftwareSystems.Datatype;
using torneTec.SystemDesk.Entities.SoftwareSystems.SoftwareComponent;

namespace torneTec.SystemDesk.Entities.Simulations.Utilities
{
    public static class EntityListHelpers
    {
        public static List<Measurement> MeasurementsList(Simulation simulation, bool forRun)
        {
            return MeasurementsList(PoolFolders(simulation));
        }

        public static List<Measurement> MeasurementsList(List<VariableFolder> folders)
        {
            return Collect<Measurement>(folders);
        }

        public static List<Calibratable> CalibratablesList(Simulation simulation)
        {
            return CalibratablesList(PoolFolders(simulation));
        }

        public static List<Calibratable> CalibratablesList(List<VariableFolder> folders)
        {
            return Collect<Calibratable>(folders);
        }

        public static List<StimulusVariable> StimulusVariablesList(Simulation simulation, bool forRun)
        {
            return StimulusVariablesList(PoolFolders(simulation));
        }

        public static List<StimulusVariable> StimulusVariablesList(List<VariableFolder> folders)
        {
            return Collect<StimulusVariable>(folders);
        }

        public static List<VariableFolder> CopyAllFoldersForTheSimulation(Simulation simulation, out IDictionary<Guid, VariableFolder> copyToOriginFolderMap)
        {
            copyToOriginFolderMap = new Dictionary<Guid, VariableFolder>();
            var copies = new List<VariableFolder>();
            foreach (VariableFolder folder in PoolFolders(simulation))
            {
                var copy = (VariableFolder)folder.DeepCopy();
                copy.Owner = null;
                copyToOriginFolderMap[copy.Id] = folder;
                copies.Add(copy);
            }
            return copies;
        }

        private static List<VariableFolder> PoolFolders(Simulation simulation)
        {
            var folders = new List<VariableFolder>();
            for (BaseElement element = simulation; element != null; element = element.Owner)
            {
                folders.InsertRange(0, VariableFolder.GetFolders(element));
            }
            return folders;
        }

        private static List<T> Collect<T>(IEnumerable<VariableFolder> folders) where T : MeasCalStimVariableBase
        {
            return folders.SelectMany(folder => folder.Variables).OfType<T>().Where(variable => !variable.IsDeleted).ToList();
        }
    }

    public static class EntityCopyHelpers
    {
        public static SimulationSystem SimulationSystemDeepCopy(Result owner, SimulationSystem source, List<Measurement> measurements, List<Calibratable> calibratables, List<StimulusVariable> stimulusVariables)
        {
            var copy = (SimulationSystem)source.DeepCopy();
            copy.Owner = owner;
            foreach (MeasCalStimVariableBase variable in measurements.Concat<MeasCalStimVariableBase>(calibratables).Concat(stimulusVariables))
            {
                int index = source.Vpus.IndexOf(variable.Vpu);
                if (index >= 0)
                {
                    variable.Vpu = copy.Vpus[index];
                }
            }
            return copy;
        }
    }

    public static class DataTypeHelpers
    {
        public static DataTypeValue DetermineDataTypeForComplexMember(DataTypeValue dataType, string complexTypeMemberName)
        {
            foreach (string segment in (complexTypeMemberName ?? string.Empty).Split('.'))
            {
                string memberName = segment.Split('[')[0];
                if (dataType != null && memberName.Length > 0)
                {
                    dataType = dataType.DataTypeStructElements.Where(element => element.Name == memberName).Select(element => element.DataType).FirstOrDefault();
                }
            }
            return dataType;
        }
    }

    public static partial class FindEntities
    {
        private static readonly Dictionary<Simulation, Configuration> configurations = new Dictionary<Simulation, Configuration>();

        public static SoftwareComponentValue FindSoftwareComponentValue(BaseElement element)
        {
            for (BaseElement current = element; current != null; current = current.Owner)
            {
                if (current is SoftwareComponentValue)
                {
                    return (SoftwareComponentValue)current;
                }
            }
            return null;
        }

        public static Configuration FindSimulationConfiguration(Simulation simulation)
        {
            Configuration configuration;
            if (!configurations.TryGetValue(simulation, out configuration) || configuration.IsDeleted)
            {
                configuration = new Configuration { Owner = simulation, Name = "Configuration" };
                configurations[simulation] = configuration;
            }
            return configuration;
        }
    }
}
