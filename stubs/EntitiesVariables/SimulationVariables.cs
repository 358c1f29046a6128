// Stand-in for the host's measurement, calibration, stimulus and result entities (outside this component).
using System;
using System.Collections.Generic;
using System.Linq;
using torneTec.SystemDesk.Entities.EntityFoundation.Core;
using torneTec.SystemDesk.Entities.Simulations.Signals;
using torneTec.SystemDesk.Entities.Simulations.Utilities;
using torneTec.SystemDesk.Entities.SoftwareSystems.Datatype;
using torneTec.SystemDesk.Entities.SoftwareSystems.InterfaceElements;
using torneTec.SystemDesk.Entities.SoftwareSystems.Variables;

namespace torneTec.SystemDesk.Entities.Simulations
{
    public enum SimulationVariableType
    {
        MODEL_DATA_ACCESS,
        STIMULUS_VARIABLE,
        ObservableVariable,
        SlipControlMode,
        RawMeasurement,
        RemoteRawMeasurement,
        ScalarMeasurement,
        InterRunnableVariableMeasurement,
        OperationArgumentMeasurement,
        Referenced,
        Local
    }

    public abstract class MeasCalStimVariableBase : BaseElement
    {
        private string complexTypeMemberName = string.Empty;

        protected MeasCalStimVariableBase(BaseElement owner) : base(owner)
        {
            (owner as VariableFolder)?.Variables.Add(this);
        }

        public Vpu Vpu { get; set; }
        public BaseElement SwaElement { get; set; }
        public string TargetSymbolName { get; set; }
        public SimulationVariableType SimulationVariableType { get; set; }
        public DataTypeValue LocalDataType { get; set; }
        public ConstantValueBase PhysicalValues { get; set; }

        public string ComplexTypeMemberName
        {
            get { return complexTypeMemberName; }
            set { complexTypeMemberName = value ?? string.Empty; }
        }

        public bool TryGetDataType(out DataTypeValue dataType)
        {
            OperationValue operation = SwaElement as OperationValue;
            DataPrototypeValue prototype = operation != null && operation.Arguments.Count == 1 ? operation.Arguments[0] : SwaElement as DataPrototypeValue;
            dataType = prototype?.DataType ?? LocalDataType;
            return dataType != null;
        }

        public bool TryGetDataTypeOfComplexTypeMember(out DataTypeValue dataType)
        {
            DataTypeValue wholeType;
            dataType = ComplexTypeMemberName.Length > 0 && TryGetDataType(out wholeType) ? DataTypeHelpers.DetermineDataTypeForComplexMember(wholeType, ComplexTypeMemberName) : null;
            return dataType != null;
        }

        public override BaseElement DeepCopy()
        {
            var copy = (MeasCalStimVariableBase)base.DeepCopy();
            copy.PhysicalValues = CopyOwned(PhysicalValues, copy);
            return copy;
        }

        internal static T CopyOwned<T>(T element, BaseElement owner) where T : BaseElement
        {
            if (element == null)
            {
                return null;
            }
            var copy = (T)element.DeepCopy();
            copy.Owner = owner;
            return copy;
        }
    }

    public class Measurement : MeasCalStimVariableBase
    {
        public Measurement(BaseElement owner) : base(owner)
        {
        }

        public Guid LogVariableId { get; set; }
        public OsTask OsTask { get; set; }

        public void SetNewPhysicalValues()
        {
            PhysicalValues = new ConstantValue("PhysicalValues", this);
        }
    }

    public class OsTask : BaseElement
    {
        private readonly double sampleTime;

        public OsTask(string name, double sampleTime)
        {
            Name = name;
            this.sampleTime = sampleTime;
        }

        public double SampleTime()
        {
            return sampleTime;
        }
    }

    public class Calibratable : MeasCalStimVariableBase
    {
        public Calibratable(BaseElement owner) : base(owner)
        {
        }
    }

    public class StimulusVariable : MeasCalStimVariableBase
    {
        public StimulusVariable(BaseElement owner) : base(owner)
        {
        }

        public string FactorVariableSymbolName { get; set; }
        public SignalGenerator SignalGenerator { get; set; }
        public ConstantValueBase InternalValues { get; set; }

        public override BaseElement DeepCopy()
        {
            var copy = (StimulusVariable)base.DeepCopy();
            copy.InternalValues = CopyOwned(InternalValues, copy);
            copy.SignalGenerator = CopyOwned(SignalGenerator, copy);
            return copy;
        }
    }

    public class VariableFolder : BaseElement
    {
        private static readonly List<VariableFolder> folders = new List<VariableFolder>();

        public VariableFolder(BaseElement owner) : base(owner)
        {
            Variables = new List<MeasCalStimVariableBase>();
            folders.Add(this);
        }

        public IEnumerable<Measurement> Measurements
        {
            get { return Variables.OfType<Measurement>(); }
        }

        public IEnumerable<Calibratable> Calibratables
        {
            get { return Variables.OfType<Calibratable>(); }
        }

        public IEnumerable<StimulusVariable> StimulusVariables
        {
            get { return Variables.OfType<StimulusVariable>(); }
        }

        internal List<MeasCalStimVariableBase> Variables { get; private set; }

        public static List<VariableFolder> GetFolders(BaseElement owner)
        {
            return folders.Where(folder => !folder.IsDeleted && folder.Owner == owner).ToList();
        }

        public override BaseElement DeepCopy()
        {
            var copy = (VariableFolder)base.DeepCopy();
            copy.Variables = new List<MeasCalStimVariableBase>();
            foreach (MeasCalStimVariableBase variable in Variables.Where(variable => !variable.IsDeleted))
            {
                copy.Variables.Add(MeasCalStimVariableBase.CopyOwned(variable, copy));
            }
            folders.Add(copy);
            return copy;
        }

        public override void Delete()
        {
            foreach (MeasCalStimVariableBase variable in Variables.Where(variable => !variable.IsDeleted).ToList())
            {
                variable.Delete();
            }
            base.Delete();
        }
    }

    public class Configuration : BaseElement
    {
        public double StopTime { get; set; }
        public double BreakAtTime { get; set; }
        public double SignalHistory { get; set; }
    }

    public class Result : BaseElement
    {
        private Configuration configuration;
        private SimulationSystem simulationSystem;

        public Result(BaseElement owner) : base(owner)
        {
        }

        public DateTime DateTime { get; set; }

        public Configuration Configuration
        {
            get { return configuration; }
            set { configuration = Adopt(value); }
        }

        public SimulationSystem SimulationSystem
        {
            get { return simulationSystem; }
            set { simulationSystem = Adopt(value); }
        }

        public void AddVariablesFolder(VariableFolder folder)
        {
            Adopt(folder);
        }

        public override void Delete()
        {
            foreach (VariableFolder folder in VariableFolder.GetFolders(this))
            {
                folder.Delete();
            }
            base.Delete();
        }

        private T Adopt<T>(T element) where T : BaseElement
        {
            if (element != null)
            {
                element.Owner = this;
            }
            return element;
        }
    }
}
