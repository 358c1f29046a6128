// Stand-in for the simulator's data logger (outside this component).
using System;
using System.Collections.Generic;
using System.Linq;
using torneTec.Veos.Common.Components.DataLogger;
using torneTec.Veos.Common.Libraries.ExperimentationSupportTypes;

namespace torneTec.Veos.Common.Components
{
    public interface IDataLogger
    {
        int DataLoggerBufferSize { set; }
        uint MaximumNumberOfOldResults { set; }
        bool AutomaticCleanUp { set; }
        double SignalHistory { set; }
        double SampleTime { set; }
        double VpuTimerDrift { set; }
        IDictionary<Guid, IExperimentStore> ExperimentStores { get; }
        IExperimentStore ActiveExperimentStore { get; }
        IDictionary<Guid, ILogVariable> LogVariables { get; }
        event Action<Guid> OnResultStoreDeleted;
        void CreateExperimentStore(Guid experimentId);
        void ActivateExperimentStore(Guid experimentId);
        void PrepareSimulation(Guid simulationId);
        void MarkLogVariableForRemoval(Guid logVariableId);
        void Reset();
    }
}

namespace torneTec.Veos.Common.Components.DataLogger
{
    public interface IExperimentStore
    {
        DataLoggerService.ResultStoreCollection ResultStores { get; }
        IResultStore ActiveResultStore { get; }
    }

    public interface IResultStore
    {
        Guid Id { get; }
        StoreCollection<Guid, IVpuDataStore> VpuDataStores { get; }
    }

    public interface IVpuDataStore
    {
        StoreCollection<string, IMeasurementRaster> MeasurementRasters { get; }
    }

    public interface IMeasurementRaster
    {
        LogVariableCollection LogVariables { get; }
        LogValueStore TimeAxisValueStore { get; }
        void Initialize(IExtendedVariableDescriptor timeAxisDescriptor);
    }

    public interface ILogVariable
    {
        Guid Id { get; }
        IMeasurementRaster MeasurementRaster { get; }
        LogValueStore ValueStore { get; }
    }

    public class DataLoggerService : IDataLogger
    {
        // Result stores in creation order: (owning collection, simulation id, store).
        private readonly List<Tuple<ResultStoreCollection, Guid, IResultStore>> results = new List<Tuple<ResultStoreCollection, Guid, IResultStore>>();
        private readonly Dictionary<Guid, Guid> resultOfLogVariable = new Dictionary<Guid, Guid>();
        private readonly HashSet<Guid> markedForRemoval = new HashSet<Guid>();

        public int DataLoggerBufferSize { get; set; }
        public uint MaximumNumberOfOldResults { get; set; }
        public bool AutomaticCleanUp { get; set; }
        public double SignalHistory { get; set; }
        public double SampleTime { get; set; }
        public double VpuTimerDrift { get; set; }
        public IDictionary<Guid, IExperimentStore> ExperimentStores { get; } = new Dictionary<Guid, IExperimentStore>();
        public IExperimentStore ActiveExperimentStore { get; private set; }
        public IDictionary<Guid, ILogVariable> LogVariables { get; } = new Dictionary<Guid, ILogVariable>();
        public event Action<Guid> OnResultStoreDeleted;

        public void CreateExperimentStore(Guid experimentId)
        {
            var store = new ExperimentStore(this);
            ExperimentStores.Add(experimentId, store);
            ActiveExperimentStore = store;
        }

        public void ActivateExperimentStore(Guid experimentId)
        {
            ActiveExperimentStore = ExperimentStores[experimentId];
        }

        public void PrepareSimulation(Guid simulationId)
        {
            RemoveLogVariables(markedForRemoval.ToList());
            markedForRemoval.Clear();
            if (!AutomaticCleanUp)
            {
                return;
            }
            var old = results.Where(r => r.Item2 == simulationId).ToList();
            for (int i = 0; i < old.Count - MaximumNumberOfOldResults; i++)
            {
                RemoveResult(old[i].Item1, old[i].Item3.Id);
            }
        }

        public void MarkLogVariableForRemoval(Guid logVariableId)
        {
            markedForRemoval.Add(logVariableId);
        }

        public void Reset()
        {
            ExperimentStores.Clear();
            ActiveExperimentStore = null;
            LogVariables.Clear();
            results.Clear();
            resultOfLogVariable.Clear();
            markedForRemoval.Clear();
        }

        private bool RemoveResult(ResultStoreCollection owner, Guid resultId)
        {
            if (results.RemoveAll(r => r.Item1 == owner && r.Item3.Id == resultId) == 0)
            {
                return false;
            }
            RemoveLogVariables(resultOfLogVariable.Where(p => p.Value == resultId).Select(p => p.Key).ToList());
            OnResultStoreDeleted?.Invoke(resultId);
            return true;
        }

        private void RemoveLogVariables(IEnumerable<Guid> logVariableIds)
        {
            foreach (var id in logVariableIds)
            {
                LogVariables.Remove(id);
                resultOfLogVariable.Remove(id);
            }
        }

        public class ExperimentStore : IExperimentStore
        {
            private readonly DataLoggerService logger;

            public ExperimentStore(DataLoggerService logger)
            {
                this.logger = logger;
                ResultStores = new ResultStoreCollection(logger);
            }

            public ResultStoreCollection ResultStores { get; }
            public IResultStore ActiveResultStore => logger.results.LastOrDefault(r => r.Item1 == ResultStores)?.Item3;
        }

        public class ResultStoreCollection
        {
            private readonly DataLoggerService logger;

            public ResultStoreCollection(DataLoggerService logger)
            {
                this.logger = logger;
            }

            public IResultStore AddNew(Guid resultId, Guid simulationId)
            {
                var store = new ResultStore(resultId, v =>
                {
                    logger.LogVariables.Add(v.Id, v);
                    logger.resultOfLogVariable[v.Id] = resultId;
                });
                logger.results.Add(Tuple.Create(this, simulationId, (IResultStore)store));
                return store;
            }

            public bool Remove(Guid resultStoreId)
            {
                return logger.RemoveResult(this, resultStoreId);
            }
        }
    }

    public class StoreCollection<TKey, T>
    {
        private readonly Dictionary<TKey, T> items = new Dictionary<TKey, T>();
        private readonly Func<T> create;

        public StoreCollection(Func<T> create)
        {
            this.create = create;
        }

        public T AddNewOrGetExisting(TKey key)
        {
            T item;
            if (!items.TryGetValue(key, out item))
            {
                items.Add(key, item = create());
            }
            return item;
        }
    }

    public class ResultStore : IResultStore
    {
        public ResultStore(Guid id, Action<ILogVariable> register)
        {
            Id = id;
            VpuDataStores = new StoreCollection<Guid, IVpuDataStore>(() => new VpuDataStore(register));
        }

        public Guid Id { get; }
        public StoreCollection<Guid, IVpuDataStore> VpuDataStores { get; }
    }

    public class VpuDataStore : IVpuDataStore
    {
        public VpuDataStore(Action<ILogVariable> register)
        {
            MeasurementRasters = new StoreCollection<string, IMeasurementRaster>(() => new MeasurementRaster(register));
        }

        public StoreCollection<string, IMeasurementRaster> MeasurementRasters { get; }
    }

    public class MeasurementRaster : IMeasurementRaster
    {
        public MeasurementRaster(Action<ILogVariable> register)
        {
            LogVariables = new LogVariableCollection(this, register);
        }

        public LogVariableCollection LogVariables { get; }
        public LogValueStore TimeAxisValueStore { get; private set; }

        public void Initialize(IExtendedVariableDescriptor timeAxisDescriptor)
        {
            TimeAxisValueStore = new LogValueStore();
        }
    }

    public class LogVariableCollection
    {
        private readonly IMeasurementRaster raster;
        private readonly Action<ILogVariable> register;

        public LogVariableCollection(IMeasurementRaster raster, Action<ILogVariable> register)
        {
            this.raster = raster;
            this.register = register;
        }

        public ILogVariable AddNew(IExtendedVariableDescriptor descriptor)
        {
            var variable = new LogVariable(raster);
            register(variable);
            return variable;
        }
    }

    public class LogVariable : ILogVariable
    {
        public LogVariable(IMeasurementRaster measurementRaster)
        {
            MeasurementRaster = measurementRaster;
        }

        public Guid Id { get; } = Guid.NewGuid();
        public IMeasurementRaster MeasurementRaster { get; }
        public LogValueStore ValueStore { get; } = new LogValueStore();
    }

    // Holds recorded samples; the host (e.g. a test standing in for the running target) records them with Add.
    public class LogValueStore
    {
        private readonly List<double> values = new List<double>();

        public int NumberOfItems => values.Count;

        public double GetPhysicalValue(int index)
        {
            return values[index];
        }

        public void Add(double physicalValue)
        {
            values.Add(physicalValue);
        }
    }
}
