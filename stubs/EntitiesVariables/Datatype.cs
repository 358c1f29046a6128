// Stand-in for the host's data type entities (outside this component).
using System.Collections.Generic;
using torneTec.SystemDesk.Entities.EntityFoundation.Core;

namespace torneTec.SystemDesk.Entities.SoftwareSystems.Datatype
{
    public enum BaseTypeEnum
    {
        RECORD,
        INT,
        INTEGER,
        LONG,
        UINT,
        UINT8,
        ULONG,
        BOOL,
        DOUBLE,
        VOID,
        CHAR,
        structType = RECORD
    }

    public class DataTypeValue : BaseElement
    {
        public DataTypeValue()
        {
            DataTypeStructElements = new List<DataTypeStructElementValue>();
        }

        public BaseTypeEnum BaseType { get; set; }
        public List<DataTypeStructElementValue> DataTypeStructElements { get; private set; }
        public int? ArrayWidth { get; set; }
        public int NumberOfBits { get; set; }
        public ScalingValue Scaling { get; set; }

        public bool CheckGetName()
        {
            return Name != null;
        }

        public bool CheckGetArrayWidth()
        {
            return ArrayWidth.HasValue;
        }

        public bool CheckGetScaling()
        {
            return Scaling != null;
        }
    }

    public class DataTypeStructElementValue : BaseElement
    {
        public DataTypeValue DataType { get; set; }
    }

    public class ScalingValue
    {
        public Conversion PhysToInternalConversion { get; set; }
        public Conversion InternalToPhysConversion { get; set; }
        public Unit Unit { get; set; }
    }

    public class Unit
    {
        public string Name { get; set; }
    }

    public abstract class Conversion
    {
    }

    public class LinearConversion : Conversion
    {
        public double Lsb { get; set; }
        public double Offset { get; set; }
    }

    public class RationalConversion : Conversion
    {
        public double[] Numerator { get; set; }
        public double[] Denominator { get; set; }
    }

    public class SymbolicConversion : Conversion
    {
    }

    public class LinearAndSymbolicConversion : Conversion
    {
        public LinearConversion LinearScale { get; set; }
    }

    public class RationalAndSymbolicConversion : Conversion
    {
        public RationalConversion RationalScale { get; set; }
    }
}
