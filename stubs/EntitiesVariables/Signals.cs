// Stand-in for the host's signal generator entities (outside this component).
using System.Collections.Generic;
using torneTec.SystemDesk.Entities.EntityFoundation.Core;

namespace torneTec.SystemDesk.Entities.Simulations.Signals
{
    public enum SDSignalForm
    {
        Constant,
        Sinusoidal,
        SquareWave,
        SawToothWave,
        RampWave,
        Step,
        SignalFromFile,
        UniformRandomNoise,
        GaussianWhiteNoise,
        Ramp
    }

    public enum SDSignalType
    {
        Double,
        Single,
        Int8,
        Int16,
        Int32,
        UInt8,
        UInt16,
        UInt32,
        Boolean
    }

    public class SignalGenerator : BaseElement
    {
        public double StartTime { get; set; }
        public double StopTime { get; set; }
        public double SampleTimeInterval { get; set; }
        public SDSignalType SignalType { get; set; }
        public SDSignalForm SignalForm { get; set; }
        public SignalParameterBase SignalParam { get; set; }
    }

    public abstract class SignalParameterBase
    {
    }

    public class ConstantSignal : SignalParameterBase
    {
        public double ConstantValue { get; set; }
    }

    public class WaveFormSignal : SignalParameterBase
    {
        public double Amplitude { get; set; }
        public double Period { get; set; }
        public double PhaseShift { get; set; }
        public double Bias { get; set; }
    }

    public class StepSignal : SignalParameterBase
    {
        public double FirstValue { get; set; }
        public double LastValue { get; set; }
        public double StepTime { get; set; }
    }

    public class RampSignal : SignalParameterBase
    {
        public double FirstValue { get; set; }
        public double LastValue { get; set; }
        public double Slope { get; set; }
    }

    public class ReplaySignal : SignalParameterBase
    {
        public IEnumerable<KeyValuePair<double, double>> LookupTable { get; set; }
        public bool DisableInterpolate { get; set; }
    }

    public class UniformRandomSignal : SignalParameterBase
    {
        public double Amplitude { get; set; }
        public double Bias { get; set; }
        public int Seed { get; set; }
    }

    public class WhiteNoiseSignal : SignalParameterBase
    {
        public double Mean { get; set; }
        public double StandardDeviation { get; set; }
        public int Seed { get; set; }
    }
}
