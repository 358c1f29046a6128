// Stand-in for the simulator access and its simulator kernel (outside this component); the simulation runs in-process.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using torneTec.Veos.Common.Libraries.VeosObjectModel;
using torneTec.Veos.Common.Libraries.VeosTypes;

namespace torneTec.Veos.Common.Components.VeosAccess
{
    public class VeosAccessException : OffSimBaseException
    {
        public VeosAccessException(string message) : base(message)
        {
        }
    }

    public class VeosAccessRestrictionException : OffSimBaseException
    {
        public VeosAccessRestrictionException(string message) : base(message)
        {
        }
    }

    public interface ISimulatorKernel
    {
        VeosSimulation Simulation { get; }
        string PathToMsgResFiles { get; }
        event SubmitMessageEventHandler MessageOccurred;
        bool RestrictAccess(AccessLevel accessLevel);
        void UnrestrictAccess();
        AccessLevel GetCurrentAccessLevel();
    }

    public class VeosAccess
    {
        public event Action ConnectionLost;

        public bool IsConnected
        {
            get { return SimulatorKernel != null; }
        }

        public ISimulatorKernel SimulatorKernel { get; private set; }

        public void Connect()
        {
            if (SimulatorKernel == null)
            {
                SimulatorKernel = new VeosKernel();
            }
        }

        public void Disconnect()
        {
            if (SimulatorKernel != null)
            {
                SimulatorKernel.UnrestrictAccess();
                SimulatorKernel = null;
            }
        }

        // The editor is an outside program; it is not started here.
        public void StartEditor(string osaFilePath)
        {
            if (!File.Exists(osaFilePath))
            {
                throw new VeosAccessException("The simulation system file '" + osaFilePath + "' does not exist.");
            }

            Console.WriteLine("Simulation system editor opened '" + osaFilePath + "'.");
        }
    }

    // One connection to the simulator; all connections share the one simulation and its access restriction.
    public class VeosKernel : ISimulatorKernel
    {
        private static readonly object accessSync = new object();
        private static VeosKernel accessHolder;
        private static AccessLevel accessLevel;

        public event SubmitMessageEventHandler MessageOccurred
        {
            add { Simulation.MessageOccurred += value; }
            remove { Simulation.MessageOccurred -= value; }
        }

        public VeosSimulation Simulation
        {
            get { return VeosSimulation.Instance; }
        }

        public string PathToMsgResFiles
        {
            get { return Path.GetDirectoryName(typeof(VeosKernel).Assembly.Location); }
        }

        public bool RestrictAccess(AccessLevel level)
        {
            lock (accessSync)
            {
                if (accessHolder != null && accessHolder != this)
                {
                    return false;
                }

                accessHolder = this;
                accessLevel = level;
                return true;
            }
        }

        public void UnrestrictAccess()
        {
            lock (accessSync)
            {
                if (accessHolder == this)
                {
                    accessHolder = null;
                    accessLevel = AccessLevel.None;
                }
            }
        }

        public AccessLevel GetCurrentAccessLevel()
        {
            return accessLevel;
        }
    }

    public class VpuProperties : IVpuProperties
    {
        public Guid Id { get; set; }
        public uint SerialComPortId { get; set; }
        public double Drift { get; set; }
        public double Offset { get; set; }
    }

    public class VpuPropertiesList : List<IVpuProperties>
    {
        public IVpuProperties this[Guid id]
        {
            get { return Find(vpu => vpu.Id == id); }
        }
    }

    public class VeosSimulationSystem
    {
        public VpuPropertiesList Vpus { get; } = new VpuPropertiesList();
    }

    // Simulated time advances on a worker thread; events are raised in order on an event thread, after the call returns.
    public class VeosSimulation
    {
        internal static readonly VeosSimulation Instance = new VeosSimulation();
        private const double DefaultStepTime = 0.001;
        private const int StepsPerTick = 100;
        private readonly object sync = new object();
        private readonly BlockingCollection<Action> events = new BlockingCollection<Action>();
        private string osaFilePath;
        private string osaFileHash;
        private string systemName;
        private long steps;
        private int run;

        private VeosSimulation()
        {
            SimulationSystem = new VeosSimulationSystem();
            new Thread(() =>
            {
                foreach (Action raise in events.GetConsumingEnumerable())
                {
                    try
                    {
                        raise();
                    }
                    catch (Exception e)
                    {
                        Console.Error.WriteLine("Simulator event handler failed: " + e);
                    }
                }
            }) { IsBackground = true, Name = "Simulator events" }.Start();
        }

        public event Action SimulationDownloaded;
        public event Action SimulationStarted;
        public event Action SimulationResumedFromPause;
        public event Action SimulationPaused;
        public event Action<SimulationCompletionReason> SimulationCompleted;
        internal event SubmitMessageEventHandler MessageOccurred;

        public SimulatorState State { get; private set; }
        public double CurrentTime { get; private set; }
        public double StopTime { get; set; }
        public double PauseTime { get; set; }
        public double StepTime { get; set; }
        public string SimulationName { get; set; }
        public Guid SimulationId { get; set; }
        public bool EnableLogging { get; set; }
        public bool EnableBusLogging { get; set; }
        public bool EnableRealTimeSimulation { get; set; }
        public double RealTimeAccelerationFactor { get; set; }
        public VeosSimulationSystem SimulationSystem { get; private set; }

        private double StepSize
        {
            get { return StepTime > 0 ? StepTime : DefaultStepTime; }
        }

        public void Initialize(string osaFilePath, IDictionary<Guid, uint> serialComPortPerVpuId)
        {
            OsaSimulationSystem system;
            try
            {
                system = OsaSimulationSystem.Load(osaFilePath, true);
            }
            catch (Exception e)
            {
                throw new VeosAccessException("Unable to download '" + osaFilePath + "': " + e.Message);
            }

            lock (sync)
            {
                run++;
                SimulationSystem = new VeosSimulationSystem();
                foreach (IVpu vpu in system.Vpus)
                {
                    uint port;
                    SimulationSystem.Vpus.Add(new VpuProperties
                    {
                        Id = vpu.Id,
                        SerialComPortId = serialComPortPerVpuId.TryGetValue(vpu.Id, out port) ? port : (uint)vpu.Configuration.ComPort,
                        Drift = vpu.Configuration.Drift,
                        Offset = vpu.Configuration.Offset
                    });
                }

                this.osaFilePath = Path.GetFullPath(osaFilePath);
                osaFileHash = OsaSimulationSystem.Hash(osaFilePath);
                systemName = system.Name;
                steps = 0;
                CurrentTime = 0;
                State = SimulatorState.Downloaded;
                Raise(() => SimulationDownloaded?.Invoke());
                Report(1, "Simulation system '" + systemName + "' with " + system.Vpus.Count + " VPU(s) downloaded.");
            }
        }

        public bool IsOsaFileInitialized(string osaFilePath)
        {
            lock (sync)
            {
                return State != SimulatorState.SimulatorNotInitialized && Path.GetFullPath(osaFilePath) == this.osaFilePath
                    && File.Exists(osaFilePath) && OsaSimulationSystem.Hash(osaFilePath) == osaFileHash;
            }
        }

        public void Start(bool attachDebugger)
        {
            lock (sync)
            {
                if (State == SimulatorState.Downloaded)
                {
                    Begin();
                }
                else if (State == SimulatorState.Paused)
                {
                    State = SimulatorState.Started;
                    Raise(() => SimulationResumedFromPause?.Invoke());
                }
                else if (State == SimulatorState.SimulatorNotInitialized)
                {
                    throw new VeosAccessException("No simulation system is downloaded.");
                }
            }
        }

        public void Step(bool attachDebugger)
        {
            lock (sync)
            {
                if (State == SimulatorState.Downloaded)
                {
                    Begin();
                }
                else if (State == SimulatorState.Paused)
                {
                    Raise(() => SimulationResumedFromPause?.Invoke());
                }
                else if (State == SimulatorState.SimulatorNotInitialized)
                {
                    throw new VeosAccessException("No simulation system is downloaded.");
                }

                State = SimulatorState.Paused;
                if (!Advance(1))
                {
                    Raise(() => SimulationPaused?.Invoke());
                }
            }
        }

        public void Pause()
        {
            lock (sync)
            {
                if (State == SimulatorState.Started)
                {
                    State = SimulatorState.Paused;
                    Raise(() => SimulationPaused?.Invoke());
                }
            }
        }

        public void Stop()
        {
            lock (sync)
            {
                if (State == SimulatorState.Started || State == SimulatorState.Paused)
                {
                    Complete(SimulationCompletionReason.ManuallyStopped);
                }
            }
        }

        public void Reset()
        {
            lock (sync)
            {
                run++;
                State = SimulatorState.SimulatorNotInitialized;
                SimulationSystem = new VeosSimulationSystem();
                osaFilePath = null;
                steps = 0;
                CurrentTime = 0;
            }
        }

        private void Begin()
        {
            steps = 0;
            CurrentTime = 0;
            State = SimulatorState.Started;
            int id = ++run;
            new Thread(() => Run(id)) { IsBackground = true, Name = "Simulation" }.Start();
            Raise(() => SimulationStarted?.Invoke());
            Report(2, "Simulation '" + SimulationName + "' of '" + systemName + "' started.");
        }

        private void Run(int id)
        {
            double pendingSteps = 0;
            Stopwatch watch = Stopwatch.StartNew();
            while (true)
            {
                Thread.Sleep(10);
                lock (sync)
                {
                    double elapsed = watch.Elapsed.TotalSeconds;
                    watch.Restart();
                    if (run != id)
                    {
                        return;
                    }

                    if (State != SimulatorState.Started)
                    {
                        continue;
                    }

                    double factor = RealTimeAccelerationFactor > 0 ? RealTimeAccelerationFactor : 1;
                    pendingSteps += EnableRealTimeSimulation ? elapsed * factor / StepSize : StepsPerTick;
                    long n = (long)pendingSteps;
                    pendingSteps -= n;
                    Advance(n);
                }
            }
        }

        // Returns true when the advance ended the run or paused it at the pause time.
        private bool Advance(long n)
        {
            double step = StepSize;
            double next = (steps + n) * step;
            bool stop = StopTime > 0 && next >= StopTime;
            bool pause = PauseTime > CurrentTime && next >= PauseTime && (!stop || PauseTime < StopTime);
            steps += n;
            CurrentTime = next;
            if (pause)
            {
                CurrentTime = PauseTime;
                steps = (long)Math.Round(PauseTime / step);
                State = SimulatorState.Paused;
                Raise(() => SimulationPaused?.Invoke());
            }
            else if (stop)
            {
                CurrentTime = StopTime;
                Complete(SimulationCompletionReason.StopTimeReached);
            }

            return pause || stop;
        }

        private void Complete(SimulationCompletionReason reason)
        {
            run++;
            State = SimulatorState.Downloaded;
            Raise(() => SimulationCompleted?.Invoke(reason));
            Report(3, "Simulation '" + SimulationName + "' completed at " + CurrentTime + " s (" + reason + ").");
        }

        private void Raise(Action raise)
        {
            events.Add(raise);
        }

        private void Report(int code, string text)
        {
            var message = new OffSimRawMessage(OffSimSeverity.Info, "SimulatorKernel", 1, code, text);
            string logFile = EnableLogging && osaFilePath != null ? Path.ChangeExtension(osaFilePath, ".log") : null;
            Raise(() =>
            {
                MessageOccurred?.Invoke(message, OffSimMessageType.Private);
                if (logFile != null)
                {
                    File.AppendAllText(logFile, DateTime.Now.ToString("s") + " " + text + Environment.NewLine);
                }
            });
        }
    }
}
