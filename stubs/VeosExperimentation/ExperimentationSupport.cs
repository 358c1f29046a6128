// Stand-in for the simulator's experimentation support component and its calibratables (outside this component).
using System;
using System.Collections.Generic;
using System.Linq;
using torneTec.Veos.Common.Components.DataLogger;
using torneTec.Veos.Common.Components.ExperimentationSupport;
using torneTec.Veos.Common.Components.StimulusGenerator;
using torneTec.Veos.Common.Components.VeosAccess;
using torneTec.Veos.Common.Libraries.ExperimentationSupportTypes;
using torneTec.Veos.Common.Libraries.VeosTypes;

namespace torneTec.Veos.Common.Components
{
    public interface IExperimentationSupport
    {
        ISimulatorKernel SimulatorKernel { set; }
        IDataLogger DataLogger { get; }
        IStimulusGenerator StimulusGenerator { get; }
        ScalingFactory Scalings { get; }
        event SubmitMessageEventHandler SubmitMessageEvent;
        void Initialize(string osaFilePath);
        void Shutdown();
        IExtendedVariableDescriptor CreateExtendedVariableDescriptor();
        IArrayCalibratable AddNewCalibratable(Guid vpuId, string name, IExtendedVariableDescriptor descriptor, uint arrayWidth, Guid id);
        IScalarCalibratable AddNewCalibratable(Guid vpuId, string name, IExtendedVariableDescriptor descriptor, Guid id);
        ICalibratable GetCalibratable(Guid vpuId, Guid id);
        IEnumerable<ICalibratable> GetCalibratables(Guid vpuId);
    }
}

namespace torneTec.Veos.Common.Components.ExperimentationSupport
{
    public interface ICalibratable
    {
        Guid Id { get; }
        bool Online { get; }
        bool AutoDownload { set; }
        bool AutoUpload { set; }
        void Download();
    }

    public interface IScalarCalibratable : ICalibratable
    {
        double PhysicalValue { get; set; }
    }

    public interface IArrayCalibratable : ICalibratable
    {
        double[] PhysicalValues { get; }
    }

    public abstract class PortCalibratable : ICalibratable
    {
        private readonly Func<bool> online;

        protected PortCalibratable(Guid id, int width, Func<bool> online)
        {
            Id = id;
            Values = new double[width];
            this.online = online;
        }

        public Guid Id { get; }
        public bool Online => online();
        public bool AutoDownload { get; set; }
        public bool AutoUpload { get; set; }
        protected double[] Values { get; }

        // The in-process kernel runs no target code, so downloaded values reach nothing.
        public void Download()
        {
        }
    }

    public class ScalarCalibratable : PortCalibratable, IScalarCalibratable
    {
        public ScalarCalibratable(Guid id, Func<bool> online)
            : base(id, 1, online)
        {
        }

        public double PhysicalValue
        {
            get { return Values[0]; }
            set { Values[0] = value; }
        }
    }

    public class ArrayCalibratable : PortCalibratable, IArrayCalibratable
    {
        public ArrayCalibratable(Guid id, uint arrayWidth, Func<bool> online)
            : base(id, (int)arrayWidth, online)
        {
        }

        public double[] PhysicalValues => Values;
    }

    public class ExperimentationSupportService : IExperimentationSupport
    {
        private readonly Dictionary<Tuple<Guid, Guid>, PortCalibratable> calibratables = new Dictionary<Tuple<Guid, Guid>, PortCalibratable>();
        private string osaFilePath;

        public ExperimentationSupportService()
        {
            StimulusGenerator = NewStimulusGenerator();
        }

        public ISimulatorKernel SimulatorKernel { get; set; }
        public IDataLogger DataLogger { get; } = new DataLoggerService();
        public IStimulusGenerator StimulusGenerator { get; private set; }
        public ScalingFactory Scalings { get; } = new ScalingFactory();
        public event SubmitMessageEventHandler SubmitMessageEvent;

        // Raises a message of the experimentation support; the subscriber's reply is returned.
        public string Submit(IOffSimRawMessage message, OffSimMessageType messageType)
        {
            var handler = SubmitMessageEvent;
            return handler == null ? string.Empty : handler(message, messageType);
        }

        // A new application drops the calibratables and stimulus variables of the previous one.
        public void Initialize(string osaFilePath)
        {
            if (osaFilePath != this.osaFilePath)
            {
                calibratables.Clear();
                StimulusGenerator = NewStimulusGenerator();
            }
            this.osaFilePath = osaFilePath;
        }

        public void Shutdown()
        {
            calibratables.Clear();
            StimulusGenerator = NewStimulusGenerator();
            SimulatorKernel = null;
            osaFilePath = null;
        }

        public IExtendedVariableDescriptor CreateExtendedVariableDescriptor()
        {
            return new ExtendedVariableDescriptor();
        }

        public IArrayCalibratable AddNewCalibratable(Guid vpuId, string name, IExtendedVariableDescriptor descriptor, uint arrayWidth, Guid id)
        {
            var calibratable = new ArrayCalibratable(id, arrayWidth, () => IsVpuInKernel(vpuId));
            calibratables[Tuple.Create(vpuId, id)] = calibratable;
            return calibratable;
        }

        public IScalarCalibratable AddNewCalibratable(Guid vpuId, string name, IExtendedVariableDescriptor descriptor, Guid id)
        {
            var calibratable = new ScalarCalibratable(id, () => IsVpuInKernel(vpuId));
            calibratables[Tuple.Create(vpuId, id)] = calibratable;
            return calibratable;
        }

        public ICalibratable GetCalibratable(Guid vpuId, Guid id)
        {
            PortCalibratable calibratable;
            calibratables.TryGetValue(Tuple.Create(vpuId, id), out calibratable);
            return calibratable;
        }

        public IEnumerable<ICalibratable> GetCalibratables(Guid vpuId)
        {
            return calibratables.Where(p => p.Key.Item1 == vpuId).Select(p => (ICalibratable)p.Value).ToList();
        }

        private StimulusGeneratorService NewStimulusGenerator()
        {
            return new StimulusGeneratorService(IsVpuInKernel, () => SimulatorKernel?.Simulation?.CurrentTime ?? 0);
        }

        private bool IsVpuInKernel(Guid vpuId)
        {
            var vpus = SimulatorKernel?.Simulation?.SimulationSystem?.Vpus;
            return vpus != null && vpus[vpuId] != null;
        }
    }
}
