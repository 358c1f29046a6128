// Stand-in for the simulator's stimulus generator (outside this component).
using System;
using System.Collections.Generic;
using System.Linq;
using torneTec.Veos.Common.Components.StimulusGenerator;
using torneTec.Veos.Common.Libraries.ExperimentationSupportTypes;

namespace torneTec.Veos.Common.Components
{
    public interface IStimulusGenerator
    {
        bool IsAvailable(Guid vpuId, Guid variableId);
        double GetCurrentTargetValue(Guid vpuId, Guid variableId);
        void SynchronizeStimulusVariablesWithSimulatorKernel(Guid vpuId);
        ISignal CreateSignal(SignalForm form);
        void UpdateSignal(Guid vpuId, Guid variableId, ISignal signal, IScaling scaling);
        void AddNewStimulusVariable(Guid vpuId, Guid variableId, IExtendedVariableDescriptor descriptor, ISignal signal);
    }
}

namespace torneTec.Veos.Common.Components.StimulusGenerator
{
    public enum SignalForm
    {
        Constant,
        GaussianWhiteNoise,
        Ramp,
        NonInterpolatedLookupTable,
        InterpolatedLookUpTable,
        SawTooth,
        Sine,
        Square,
        Step,
        Triangle,
        UniformNoise
    }

    public enum SignalType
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

    public interface ISignal
    {
        double StartTime { set; }
        double StopTime { set; }
        double SampleTimeInterval { set; }
        SignalType SignalType { set; }
        bool Enabled { set; }
    }

    public interface IConstantSignal : ISignal
    {
        double Value { set; }
    }

    public interface IWaveSignal : ISignal
    {
        double Amplitude { set; }
        double Period { set; }
        double PhaseShift { set; }
        double Bias { set; }
    }

    public interface ISawtoothWaveSignal : ISignal
    {
        bool IncreasingRamp { set; }
    }

    public interface IStepSignal : ISignal
    {
        double FirstValue { set; }
        double LastValue { set; }
        double StepTime { set; }
    }

    public interface IReplaySignal : ISignal
    {
        double[][] LookupTable { set; }
    }

    public interface IReplayNonInterpolatedSignal : ISignal
    {
        double[][] LookupTable { set; }
    }

    public interface IUniformRandomSignal : ISignal
    {
        double Amplitude { set; }
        double Bias { set; }
        int Seed { set; }
    }

    public interface IGaussianWhiteNoiseSignal : ISignal
    {
        double Mean { set; }
        double StandardDeviation { set; }
        int Seed { set; }
    }

    public interface IRampSignal : ISignal
    {
        double FirstValue { set; }
        double LastValue { set; }
        double Slope { set; }
        bool FiniteRamp { set; }
    }

    public abstract class StimulusSignal : ISignal
    {
        public double StartTime { get; set; }
        public double StopTime { get; set; }
        public double SampleTimeInterval { get; set; }
        public SignalType SignalType { get; set; }
        public bool Enabled { get; set; }
    }

    public class ConstantStimulus : StimulusSignal, IConstantSignal
    {
        public double Value { get; set; }
    }

    public class WaveStimulus : StimulusSignal, IWaveSignal
    {
        public WaveStimulus(SignalForm form)
        {
            Form = form;
        }

        public SignalForm Form { get; }
        public double Amplitude { get; set; }
        public double Period { get; set; }
        public double PhaseShift { get; set; }
        public double Bias { get; set; }
    }

    public class SawtoothStimulus : WaveStimulus, ISawtoothWaveSignal
    {
        public SawtoothStimulus() : base(SignalForm.SawTooth)
        {
        }

        public bool IncreasingRamp { get; set; }
    }

    public class StepStimulus : StimulusSignal, IStepSignal
    {
        public double FirstValue { get; set; }
        public double LastValue { get; set; }
        public double StepTime { get; set; }
    }

    public abstract class TableStimulus : StimulusSignal
    {
        public double[][] LookupTable { get; set; }
    }

    public class InterpolatedTableStimulus : TableStimulus, IReplaySignal
    {
    }

    public class HoldTableStimulus : TableStimulus, IReplayNonInterpolatedSignal
    {
    }

    public class UniformNoiseStimulus : StimulusSignal, IUniformRandomSignal
    {
        public double Amplitude { get; set; }
        public double Bias { get; set; }
        public int Seed { get; set; }
    }

    public class GaussianNoiseStimulus : StimulusSignal, IGaussianWhiteNoiseSignal
    {
        public double Mean { get; set; }
        public double StandardDeviation { get; set; }
        public int Seed { get; set; }
    }

    public class RampStimulus : StimulusSignal, IRampSignal
    {
        public double FirstValue { get; set; }
        public double LastValue { get; set; }
        public double Slope { get; set; }
        public bool FiniteRamp { get; set; }
    }

    public class StimulusGeneratorService : IStimulusGenerator
    {
        private readonly Dictionary<Tuple<Guid, Guid>, ISignal> signals = new Dictionary<Tuple<Guid, Guid>, ISignal>();
        private readonly Dictionary<Tuple<Guid, Guid>, IExtendedVariableDescriptor> descriptors = new Dictionary<Tuple<Guid, Guid>, IExtendedVariableDescriptor>();
        private readonly Func<Guid, bool> vpuKnownToKernel;
        private readonly Func<double> kernelTime;

        public StimulusGeneratorService(Func<Guid, bool> vpuKnownToKernel, Func<double> kernelTime)
        {
            this.vpuKnownToKernel = vpuKnownToKernel;
            this.kernelTime = kernelTime;
        }

        public bool IsAvailable(Guid vpuId, Guid variableId)
        {
            return signals.ContainsKey(Tuple.Create(vpuId, variableId));
        }

        public double GetCurrentTargetValue(Guid vpuId, Guid variableId)
        {
            return ValueAt((StimulusSignal)signals[Tuple.Create(vpuId, variableId)], kernelTime());
        }

        public void SynchronizeStimulusVariablesWithSimulatorKernel(Guid vpuId)
        {
            if (vpuKnownToKernel(vpuId))
            {
                return;
            }
            foreach (var key in signals.Keys.Where(k => k.Item1 == vpuId).ToList())
            {
                signals.Remove(key);
                descriptors.Remove(key);
            }
        }

        public ISignal CreateSignal(SignalForm form)
        {
            switch (form)
            {
                case SignalForm.Constant: return new ConstantStimulus();
                case SignalForm.SawTooth: return new SawtoothStimulus();
                case SignalForm.Step: return new StepStimulus();
                case SignalForm.Ramp: return new RampStimulus();
                case SignalForm.InterpolatedLookUpTable: return new InterpolatedTableStimulus();
                case SignalForm.NonInterpolatedLookupTable: return new HoldTableStimulus();
                case SignalForm.UniformNoise: return new UniformNoiseStimulus();
                case SignalForm.GaussianWhiteNoise: return new GaussianNoiseStimulus();
                default: return new WaveStimulus(form);
            }
        }

        public void UpdateSignal(Guid vpuId, Guid variableId, ISignal signal, IScaling scaling)
        {
            var key = Tuple.Create(vpuId, variableId);
            descriptors[key].Scaling = scaling;
            signals[key] = signal;
        }

        public void AddNewStimulusVariable(Guid vpuId, Guid variableId, IExtendedVariableDescriptor descriptor, ISignal signal)
        {
            var key = Tuple.Create(vpuId, variableId);
            descriptors.Add(key, descriptor);
            signals.Add(key, signal);
        }

        // Value of the signal at the given simulation time, held at its start and stop times.
        private static double ValueAt(StimulusSignal signal, double time)
        {
            if (signal.StopTime > signal.StartTime)
            {
                time = Math.Min(time, signal.StopTime);
            }
            time = Math.Max(time, signal.StartTime);
            double local = time - signal.StartTime;
            switch (signal)
            {
                case ConstantStimulus c:
                    return c.Value;
                case StepStimulus s:
                    return time < s.StepTime ? s.FirstValue : s.LastValue;
                case RampStimulus r:
                    double ramp = r.FirstValue + r.Slope * local;
                    return !r.FiniteRamp ? ramp : r.Slope >= 0 ? Math.Min(ramp, r.LastValue) : Math.Max(ramp, r.LastValue);
                case WaveStimulus w:
                    return w.Bias + w.Amplitude * WaveShape(w, local);
                case TableStimulus t:
                    return TableValue(t.LookupTable, time, t is InterpolatedTableStimulus);
                case UniformNoiseStimulus u:
                    return u.Bias + u.Amplitude * (2 * Draw(u.Seed, SampleIndex(signal, local), 1)[0] - 1);
                case GaussianNoiseStimulus g:
                    double[] d = Draw(g.Seed, SampleIndex(signal, local), 2);
                    return g.Mean + g.StandardDeviation * Math.Sqrt(-2 * Math.Log(1 - d[0])) * Math.Cos(2 * Math.PI * d[1]);
                default:
                    throw new ArgumentException("Unknown signal.", "signal");
            }
        }

        private static double WaveShape(WaveStimulus wave, double local)
        {
            if (wave.Period <= 0)
            {
                return 0;
            }
            double phase = (local + wave.PhaseShift) / wave.Period;
            phase -= Math.Floor(phase);
            switch (wave.Form)
            {
                case SignalForm.Sine: return Math.Sin(2 * Math.PI * phase);
                case SignalForm.Square: return phase < 0.5 ? 1 : -1;
                case SignalForm.Triangle: return phase < 0.5 ? 4 * phase - 1 : 3 - 4 * phase;
                default: return (((SawtoothStimulus)wave).IncreasingRamp ? 1 : -1) * (2 * phase - 1);
            }
        }

        private static double TableValue(double[][] table, double time, bool interpolate)
        {
            if (table == null || table[0].Length == 0)
            {
                return 0;
            }
            double[] x = table[0], y = table[1];
            int i = 0;
            while (i + 1 < x.Length && x[i + 1] <= time)
            {
                i++;
            }
            if (time <= x[0] || !interpolate || i + 1 == x.Length)
            {
                return y[i];
            }
            return y[i] + (y[i + 1] - y[i]) * (time - x[i]) / (x[i + 1] - x[i]);
        }

        private static long SampleIndex(StimulusSignal signal, double local)
        {
            return signal.SampleTimeInterval > 0 ? (long)(local / signal.SampleTimeInterval) : 0;
        }

        // The numbers the seeded generator yields for the given sample.
        private static double[] Draw(int seed, long sample, int count)
        {
            var random = new Random(seed);
            for (long i = 0; i < sample * count; i++)
            {
                random.NextDouble();
            }
            return Enumerable.Range(0, count).Select(i => random.NextDouble()).ToArray();
        }
    }
}
