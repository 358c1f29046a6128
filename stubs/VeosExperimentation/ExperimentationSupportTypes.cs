// Stand-in for the simulator's experimentation support types and WCF types (outside this component).
using System;
using System.Collections.Generic;
using torneTec.Veos.Common.Libraries.ExperimentationSupportTypes;

namespace torneTec.Veos.Common.Libraries.ExperimentationSupportTypes
{
    public enum BaseType
    {
        BT_UNKNOWN,
        BT_SINT8,
        BT_SINT16,
        BT_SINT32,
        BT_UINT8,
        BT_UINT16,
        BT_UINT32,
        BT_BOOLEAN,
        BT_DOUBLE,
        T_F_DOUBLE = BT_DOUBLE
    }

    public interface IScaling
    {
    }

    public interface IDataTypeDescriptor
    {
        string Name { set; }
        uint ArrayWidth { set; }
    }

    public interface IRecordDataTypeDescriptor : IDataTypeDescriptor
    {
        IList<IDataTypeDescriptor> RecordElements { get; }
    }

    public class PrimitiveDataTypeDescriptor : IDataTypeDescriptor
    {
        public string Name { get; set; }
        public uint ArrayWidth { get; set; }
        public BaseType BaseType { get; set; }
    }

    public class RecordDataTypeDescriptor : IRecordDataTypeDescriptor
    {
        public string Name { get; set; }
        public uint ArrayWidth { get; set; }
        public IList<IDataTypeDescriptor> RecordElements { get; } = new List<IDataTypeDescriptor>();
    }

    public interface IExtendedVariableDescriptor
    {
        string TargetSymbolName { set; }
        string DisplayName { set; }
        string ElementPath { set; }
        string UnitString { set; }
        IDataTypeDescriptor DataType { set; }
        IScaling Scaling { get; set; }
        BaseType BaseType { set; }
    }

    public class ExtendedVariableDescriptor : IExtendedVariableDescriptor
    {
        public string TargetSymbolName { get; set; }
        public string DisplayName { get; set; }
        public string ElementPath { get; set; }
        public string UnitString { get; set; }
        public IDataTypeDescriptor DataType { get; set; }
        public IScaling Scaling { get; set; }
        public BaseType BaseType { get; set; }
    }

    public interface IStimulusVariable
    {
        string Name { set; }
        Guid Id { get; }
    }

    public class ScalingFactory
    {
        public IScaling CreateLinearScaling(double factor, double offset)
        {
            return new LinearScaling(factor, offset);
        }

        public IScaling CreateRationalScaling(RationalFunction function)
        {
            return new RationalScaling(function);
        }

        public RationalFunction CreateRationalFunction(Polynomial numerator, Polynomial denominator)
        {
            return new RationalFunction(numerator, denominator);
        }

        public Polynomial CreatePolynomial(double[] coefficients)
        {
            return new Polynomial(coefficients);
        }
    }

    public class LinearScaling : IScaling
    {
        public LinearScaling(double factor, double offset)
        {
            Factor = factor;
            Offset = offset;
        }

        public double Factor { get; }
        public double Offset { get; }
    }

    public class RationalScaling : IScaling
    {
        public RationalScaling(RationalFunction function)
        {
            Function = function;
        }

        public RationalFunction Function { get; }
    }

    public class RationalFunction
    {
        public RationalFunction(Polynomial numerator, Polynomial denominator)
        {
            Numerator = numerator;
            Denominator = denominator;
        }

        public Polynomial Numerator { get; }
        public Polynomial Denominator { get; }
    }

    public class Polynomial
    {
        public Polynomial(double[] coefficients)
        {
            Coefficients = coefficients;
        }

        public double[] Coefficients { get; }
    }
}

namespace torneTec.Veos.Common.Libraries.WcfTypes
{
    public class StimulusVariable : IStimulusVariable
    {
        public Guid Id { get; } = Guid.NewGuid();
        public string Name { get; set; }
    }
}
