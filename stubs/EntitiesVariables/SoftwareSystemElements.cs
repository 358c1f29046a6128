// Stand-in for the host's software-architecture element and constant-value entities (outside this component).
using System.Collections.Generic;
using torneTec.SystemDesk.Entities.EntityFoundation.Core;
using torneTec.SystemDesk.Entities.SoftwareSystems.Datatype;
using torneTec.SystemDesk.Entities.SoftwareSystems.InterfaceElements;

namespace torneTec.SystemDesk.Entities.SoftwareSystems.Variables
{
    public abstract class ConstantValueBase : BaseElement
    {
        protected ConstantValueBase(string name, BaseElement owner) : base(owner)
        {
            Name = name;
        }

        public double Constant { get; set; }
    }

    public class ConstantValue : ConstantValueBase
    {
        public ConstantValue(string name, BaseElement owner) : base(name, owner)
        {
        }
    }

    public class ArrayConstantValue : ConstantValueBase
    {
        public ArrayConstantValue(string name, BaseElement owner) : base(name, owner)
        {
            Portions = new List<ArrayConstantValuePortion>();
        }

        public IList<ArrayConstantValuePortion> Portions { get; private set; }

        public ArrayConstantValuePortion AddNewArrayConstantValuePortion()
        {
            var portion = new ArrayConstantValuePortion(this);
            Portions.Add(portion);
            return portion;
        }

        public override BaseElement DeepCopy()
        {
            var copy = (ArrayConstantValue)base.DeepCopy();
            copy.Portions = new List<ArrayConstantValuePortion>();
            foreach (ArrayConstantValuePortion portion in Portions)
            {
                ArrayConstantValuePortion portionCopy = copy.AddNewArrayConstantValuePortion();
                portionCopy.PortionValue = portion.PortionValue == null ? null : new ConstantValue(portion.PortionValue.Name, portionCopy) { Constant = portion.PortionValue.Constant };
            }
            return copy;
        }
    }

    public class ArrayConstantValuePortion : BaseElement
    {
        public ArrayConstantValuePortion(BaseElement owner) : base(owner)
        {
        }

        public ConstantValue PortionValue { get; set; }
    }
}

namespace torneTec.SystemDesk.Entities.SoftwareSystems.InterfaceElements
{
    public abstract class DataPrototypeValue : BaseElement
    {
        public DataTypeValue DataType { get; set; }
        public int? ArrayWidth { get; set; }
        public ScalingValue Scaling { get; set; }

        public bool CheckGetArrayWidth()
        {
            return ArrayWidth.HasValue;
        }

        public bool CheckGetScaling()
        {
            return Scaling != null;
        }
    }

    public class DataElementValue : DataPrototypeValue
    {
    }

    public class CalibrationElementValue : DataPrototypeValue
    {
    }

    public class OperationArgumentValue : DataPrototypeValue
    {
    }

    public class OperationValue : BaseElement
    {
        public OperationValue()
        {
            Arguments = new List<OperationArgumentValue>();
        }

        public IList<OperationArgumentValue> Arguments { get; private set; }
    }
}

namespace torneTec.SystemDesk.Entities.SoftwareSystems.InternalBehaviour
{
    public class InterRunnableVariableValue : DataPrototypeValue
    {
    }

    public class InternalBehaviourValue : BaseElement
    {
        public InternalBehaviourValue()
        {
            Runnables = new List<RunnableEntityValue>();
        }

        public List<RunnableEntityValue> Runnables { get; private set; }
    }

    public class RunnableEntityValue : BaseElement
    {
        public RunnableEntityValue()
        {
            OperationAccess = new List<OperationAccessValue>();
            DataAccess = new List<DataAccessValue>();
        }

        public List<OperationAccessValue> OperationAccess { get; private set; }
        public List<DataAccessValue> DataAccess { get; private set; }
    }

    public class OperationAccessValue : BaseElement
    {
        public OperationValue AssociatedOperation { get; set; }
    }

    public class DataAccessValue : BaseElement
    {
        public BaseElement AssociatedInterfaceElement { get; set; }
    }
}

namespace torneTec.SystemDesk.Entities.SoftwareSystems.SoftwareComponent
{
    using torneTec.SystemDesk.Entities.SoftwareSystems.InternalBehaviour;

    public class SoftwareComponentValue : BaseElement
    {
        public SoftwareComponentValue(BaseElement owner) : base(owner)
        {
        }
    }

    public class AtomicSoftwareComponentValue : SoftwareComponentValue
    {
        public AtomicSoftwareComponentValue(BaseElement owner) : base(owner)
        {
        }

        public InternalBehaviourValue DefaultInternalBehaviour { get; set; }
    }
}
