/*
 * Tests download, start, step, pause, stop and the simulation queue of the SimulatorControl part
 * through SimulationAccess, reaching the part's private queue members and GuiCommandHelper's
 * static commands by reflection. Run builds a TestHost, writes the OSA file, marks the experiment
 * built and sets stop and break times on every simulation. It records the part's events as strings
 * such as "started Simulation1" in a locked list, which WaitFor polls. Run.Start follows the real
 * start order: prepare the queue, initialize, then start the queue's first simulation. Static
 * preferences a test changes are restored in finally, and the shared kernel is reset after a
 * second client uses it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using torneTec.SystemDesk.Components;
using torneTec.SystemDesk.Components.SimulatorControl.Internal;
using torneTec.SystemDesk.Components.SimulatorControl.Messages;
using torneTec.SystemDesk.Core;
using torneTec.SystemDesk.Entities.Simulations;
using torneTec.SystemDesk.Entities.Simulations.Signals;
using torneTec.SystemDesk.Entities.Simulations.Utilities;
using torneTec.SystemDesk.Entities.SoftwareSystems.Datatype;
using torneTec.SystemDesk.Entities.SoftwareSystems.InterfaceElements;
using torneTec.SystemDesk.Entities.SoftwareSystems.Variables;
using torneTec.SystemDesk.HostStandIn;
using torneTec.Veos.Common.Components.ExperimentationSupport;
using torneTec.Veos.Common.Components.SystemBuilder;
using torneTec.Veos.Common.Components.VeosAccess;
using torneTec.Veos.Common.Libraries.VeosTypes;
using Xunit;

namespace SimulatorControl.Tests
{
    /// <summary>
    /// Download, start, step, pause, stop and the simulation queue, behind the licence check:
    /// StartInternal and DownloadInternal refuse every run at LicenseHelper.CheckAndDisplayLicense
    /// (the licence stand-in always refuses), so these tests take their steps after that check:
    /// the part's queue preparation, SimulationAccess and the simulator stand-in's events.
    /// </summary>
    public class SimulationRunTests
    {
        /// <summary>
        /// Private instance members of the part: the simulationsQueue field and the
        /// PrepareSimulationQueue method.
        /// </summary>
        private const BindingFlags Members = BindingFlags.Instance | BindingFlags.NonPublic;

        [Fact]
        public void RunsAnExperimentWithTwoEnabledSimulationsToCompletion()
        {
            using (var run = new Run())
            {
                // The experiment queues both enabled simulations of its group. When the first one
                // completes the part starts the next, so two completions are awaited.
                Assert.Null(run.Start(run.Experiment));

                run.WaitFor("completed Finished", 2);
                // Progress events are filtered out because how many arrive depends on timing.
                Assert.Equal(new[] { "started Simulation1", "completed Finished", "started Simulation2", "completed Finished" }, run.Events.Where(e => !e.StartsWith("progress")));
                run.WaitForOutput("Simulation finished.*: STOP TIME REACHED", 2);
                Assert.All(run.Group.Simulations, simulation => Assert.Single(simulation.Results));
                // The queue empties asynchronously after the last completion, so it is polled for
                // up to 10 s.
                Assert.True(SpinWait.SpinUntil(() => run.Queue.Count == 0, 10000));
                Assert.Equal(SimulationState.Downloaded, SimulationAccess.SimulationState);
                Assert.True(run.Enabled("Start"));
                Assert.False(run.Enabled("Stop"));
            }
        }

        [Fact]
        public void StepPauseResumeAndStopMoveTheCommandsAndStates()
        {
            // A stop time of 1000 keeps the simulation from finishing on its own while the test
            // steps, pauses and resumes it.
            using (var run = new Run(stopTime: 1000.0))
            {
                Simulation simulation = run.Group.Simulations[0];

                // Step runs and then pauses; the part reports this as "started Simulation1"
                // followed by "paused".
                Assert.Null(run.Start(simulation, SimulationAction.Step));
                run.WaitFor("paused");
                Assert.Equal(SimulationState.Paused, SimulationAccess.SimulationState);
                Assert.Equal("Start Step Stop", run.EnabledCommands);

                // Starting a paused simulation resumes it: the event is "resumed", the state is
                // Started, and only Pause and Stop are enabled.
                Assert.Null(SimulationAccess.StartSimulation(simulation, SimulationAction.Start));
                run.WaitFor("resumed");
                Assert.Equal(SimulationState.Started, SimulationAccess.SimulationState);
                Assert.Equal("Pause Stop", run.EnabledCommands);

                Assert.Null(SimulationAccess.PauseSimulation());
                run.WaitFor("paused", 2);
                Assert.Equal("Start Step Stop", run.EnabledCommands);

                Assert.Null(SimulationAccess.StopSimulation());
                run.WaitFor("completed Finished");
                // The pause after the resume also raises "started Simulation1" before its
                // "paused", as the expected sequence shows.
                Assert.Equal(new[] { "started Simulation1", "paused", "resumed", "started Simulation1", "paused", "completed Finished" }, run.Events.Where(e => !e.StartsWith("progress")));
                run.WaitForOutput("Simulation finished.*: MANUALLY STOPPED", 1);
                Assert.Single(simulation.Results);
                // After a manual stop, Build and Download are enabled again together with Start
                // and Step.
                Assert.Equal("Build Download Start Step", run.EnabledCommands);
            }
        }

        [Fact]
        public void TheQueueTakesTheEnabledSimulationsDirectOnesFirstThenEachGroupsInOrder()
        {
            using (var run = new Run())
            {
                run.Experiment.AddNewSimulation("Direct");
                run.Experiment.AddNewSimulationGroup("Group2").AddNewSimulation("Simulation3");
                // Disabling Simulation1 shows that disabled simulations are skipped, including
                // when one is prepared on its own.
                run.Group.Simulations[0].SimulationEnabled = false;

                // The experiment's direct simulations come first, then each group's enabled
                // simulations in group order.
                Assert.Equal("Direct Simulation2 Simulation3", Names(run.Prepare(run.Experiment)));
                Assert.Equal("Simulation2", Names(run.Prepare(run.Group)));
                Assert.Empty(run.Prepare(run.Group.Simulations[0]));
            }
        }

        [Theory]
        [InlineData(SimulationCompletionReason.StopTimeReached, false, "Simulation2")]
        [InlineData(SimulationCompletionReason.ManuallyStopped, true, "Simulation3")]
        [InlineData(SimulationCompletionReason.AbortCompletion, false, null)]
        public void AfterACompletionTheNextLiveSimulationOfTheQueueStartsUnlessAborted(SimulationCompletionReason reason, bool deleteSimulation2, string next)
        {
            // Rows: after StopTimeReached the next one is Simulation2. After ManuallyStopped with
            // Simulation2 deleted, the deleted one is skipped and Simulation3 starts. After
            // AbortCompletion nothing starts and the kernel stays Downloaded.
            using (var run = new Run(stopTime: 1000.0))
            {
                run.Group.AddNewSimulation("Simulation3");
                // The queue holds Simulation1 to 3 without starting any of them. Initialize and
                // Download prepare the kernel so the completion handler can start the next queued
                // simulation itself.
                run.Prepare(run.Group);
                Assert.Null(SimulationAccess.Initialize(run.Group));
                Assert.Null(SimulationAccess.DownloadSimulation(run.Experiment.SimulationSystem));
                if (deleteSimulation2)
                {
                    run.Group.Simulations[1].Delete();
                }

                run.Part.HandleSimulationPostCompleted(reason);

                if (next != null)
                {
                    run.WaitFor("started " + next);
                    Assert.Equal("Pause Stop", run.EnabledCommands);
                }
                else
                {
                    Assert.Equal(SimulatorState.Downloaded, SimulationAccess.SimulatorKernel.Simulation.State);
                    Assert.Equal("Build Download Start Step", run.EnabledCommands);
                }
            }
        }

        /// <summary>
        /// Rows with a break at 2.5: 2.5 of 4.0 is 62.5 %, cut to 62. A stop time of 2.5 completes
        /// at 100, and 0.0 also reports 100. An infinite stop time gives 0 and no progress event.
        /// </summary>
        [Theory]
        [InlineData(4.0, 62)]
        [InlineData(2.5, 100)]
        [InlineData(0.0, 100)]
        [InlineData(double.PositiveInfinity, 0)]
        public void ProgressIsTheSimulatedTimeInWholePercentOfTheStopTime(double stopTime, int percent)
        {
            using (var run = new Run(stopTime, breakAtTime: 2.5))
            {
                Assert.Null(run.Start(run.Group.Simulations[0]));
                run.WaitFor(stopTime == 2.5 ? "completed Finished" : "paused");
                int notifications = 0;
                run.Part.CyclicNotification += () => notifications++;

                // The notification handler is invoked directly by reflection instead of waiting
                // for the timer, so exactly one cyclic notification is counted.
                typeof(SimulationAccess).GetMethod("OnCyclicNotification", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, null);

                Assert.Equal(1, notifications);
                Assert.Equal(percent != 0, run.Events.Contains("progress " + percent));
                Assert.Equal(2.5, SimulationAccess.SimulationPauseTime);
                // The progress bar is read from GuiCommandHelper's private static field
                // simulatorProgressBar.
                Assert.Equal(percent, ((StatusProgressBar)typeof(GuiCommandHelper).GetField("simulatorProgressBar", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null)).ProgressValue);
            }
        }

        [Fact]
        public void DownloadInitializesTheKernelWithTheSerialPortsUnlessTheSameFileIsLoaded()
        {
            using (var run = new Run())
            {
                SimulationSystem system = run.Experiment.SimulationSystem;
                // VPU 0 keeps its default port, which the kernel reports as 1, and VPU 1 gets
                // Com3, reported as 3.
                system.Vpus[1].PilCommunicationPort = PilCommunicationPortEnum.Com3;
                Assert.Null(SimulationAccess.Initialize(system));

                Assert.Null(SimulationAccess.DownloadSimulation(system));
                Assert.Equal("1 3", Ports(system));
                Assert.True(SpinWait.SpinUntil(() => SimulationAccess.SimulationState == SimulationState.Downloaded, 10000));
                Assert.Equal("Build Download Start Step", run.EnabledCommands);

                // A second download with the same file and unchanged ports returns null and only
                // shows the already-initialized message.
                Assert.Null(SimulationAccess.DownloadSimulation(system));
                Assert.Contains(MessageForwarder.GetMessageText(new VeosSimulationSystemIsAlreadyInitializedMessage(system.Name, null)), run.Test.MessageTexts);

                // Changing a port makes the next download initialize the kernel again, now with
                // ports 2 and 3.
                system.Vpus[0].PilCommunicationPort = PilCommunicationPortEnum.Com2;
                Assert.Null(SimulationAccess.DownloadSimulation(system));
                Assert.Equal("2 3", Ports(system));
            }
        }

        [Fact]
        public void DownloadWithoutOsaFileReportsItAndShutsTheSimulatorDownOnce()
        {
            // Run is created outside the using so that the output window can still be read after
            // it is disposed.
            var run = new Run();
            using (run)
            {
                SimulationSystem system = run.Experiment.SimulationSystem;
                string osaFile = SimulationSystemAccess.GetFullyQualifiedOsaFileName(system);
                File.Delete(osaFile);
                Assert.Null(SimulationAccess.Initialize(system));

                IMessageHelper message = SimulationAccess.DownloadSimulation(system);

                // The expected text is produced by MessageForwarder from a new message built with
                // the same file name and system name.
                Assert.Equal(MessageForwarder.GetMessageText(new VeosOsaFileDoesNotExistsMessage(osaFile, system.Name, null)), message.MessageText);
                Assert.False(SimulationAccess.IsInitialized);
                Assert.Null(SimulationAccess.StartSimulation(run.Group.Simulations[0], SimulationAction.Start));
            }
            // After disposal each line appears exactly once, so disposing Run does not repeat the
            // shutdown.
            Assert.Equal(1, Regex(run.Test.Host.OutputWindow.Text, "Unable to initialize simulator"));
            Assert.Equal(1, Regex(run.Test.Host.OutputWindow.Text, "Simulator shut down"));
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void InitializeIsRefusedWhileAnotherClientControlsOrRunsTheSimulator(bool otherClientRuns)
        {
            using (var run = new Run())
            {
                // A second client connects to the same simulator kernel so that Initialize meets a
                // kernel it does not control.
                var other = new VeosAccess();
                other.Connect();
                try
                {
                    if (otherClientRuns)
                    {
                        VeosSimulation simulation = other.SimulatorKernel.Simulation;
                        // The other client initializes with the same OSA file and an empty port
                        // map, sets stop and pause time to 0, and starts.
                        simulation.Initialize(SimulationSystemAccess.GetFullyQualifiedOsaFileName(run.Experiment.SimulationSystem), new Dictionary<Guid, uint>());
                        simulation.StopTime = simulation.PauseTime = 0.0;
                        simulation.Start(false);
                    }
                    else
                    {
                        // Without a run, the other client instead takes Control access, which
                        // blocks this part's Initialize.
                        other.SimulatorKernel.RestrictAccess(AccessLevel.Control);
                    }

                    IMessageHelper message = SimulationAccess.Initialize(run.Experiment);

                    RawMessage expected = otherClientRuns ? (RawMessage)new VeosSimulatonAlreadyRunningMessage() : new VeosSimulatorAccessRestrictionMessage("Control", "Control");
                    Assert.Equal(MessageForwarder.GetMessageText(expected), message.MessageText);
                    Assert.False(SimulationAccess.IsInitialized);
                    // The refused Initialize leaves the other client's kernel state unchanged.
                    Assert.Equal(otherClientRuns ? SimulatorState.Started : SimulatorState.SimulatorNotInitialized, other.SimulatorKernel.Simulation.State);
                }
                finally
                {
                    // Stopping, resetting and disconnecting in finally returns the shared kernel
                    // to a clean state for the tests that follow, even when an assertion fails.
                    other.SimulatorKernel.Simulation.Stop();
                    other.SimulatorKernel.Simulation.Reset();
                    other.Disconnect();
                }
            }
        }

        [Fact]
        public void ThePoolsVariablesGoToTheTargetAndTheirValuesComeBackToPoolAndResult()
        {
            using (var run = new Run(stopTime: 1000.0))
            {
                Simulation simulation = run.Group.Simulations[0];
                Vpu vpu = run.Experiment.SimulationSystem.Vpus[0];
                var folder = new VariableFolder(run.Experiment) { Name = "Variables" };
                var type = new DataTypeValue { Name = "Double", BaseType = BaseTypeEnum.DOUBLE };
                // The measurement is raw and mapped to target symbol "speed"; the calibratable
                // starts at 3.0; the stimulus has physical value 1.0 and a constant signal of 7.0.
                var measurement = new Measurement(folder) { Name = "Speed", Vpu = vpu, SimulationVariableType = SimulationVariableType.RawMeasurement, LocalDataType = type, TargetSymbolName = "speed" };
                var calibratable = new Calibratable(folder) { Name = "Gain", Vpu = vpu, SimulationVariableType = SimulationVariableType.Local, LocalDataType = type };
                calibratable.PhysicalValues = new ConstantValue("Value", calibratable) { Constant = 3.0 };
                var stimulus = new StimulusVariable(folder) { Name = "Load", Vpu = vpu, SimulationVariableType = SimulationVariableType.ObservableVariable, TargetSymbolName = "load" };
                stimulus.SwaElement = new DataElementValue { Name = "load", DataType = type };
                stimulus.PhysicalValues = new ConstantValue("Value", stimulus) { Constant = 1.0 };
                stimulus.SignalGenerator = new SignalGenerator { Name = "Signal", StopTime = 1000.0, SignalParam = new ConstantSignal { ConstantValue = 7.0 } };

                Assert.Null(run.Start(simulation, SimulationAction.Step));
                run.WaitFor("paused");
                var support = ExperimentationSupportAccess.ExperimentationSupportInstance;
                // After the first step the target holds the calibratable's 3.0 and the stimulus
                // generator's current value 7.0.
                var target = (IScalarCalibratable)support.GetCalibratable(vpu.Id, calibratable.Id);
                Assert.Equal(3.0, target.PhysicalValue);
                Assert.Equal(7.0, support.StimulusGenerator.GetCurrentTargetValue(vpu.Id, stimulus.Id));
                // The result holds copies of the pool's measurements and stimuli. The measurement
                // copy shares the LogVariableId, and its Vpu is the result's own system copy.
                var copies = VariableFolder.GetFolders(simulation.Results.Single()).SelectMany(f => f.Measurements.Concat<MeasCalStimVariableBase>(f.StimulusVariables)).ToList();
                Measurement measurementCopy = copies.OfType<Measurement>().Single();
                Assert.Equal(measurement.LogVariableId, measurementCopy.LogVariableId);
                Assert.Same(simulation.Results.Single().SimulationSystem.Vpus[0], measurementCopy.Vpu);

                // A value changed while paused reaches the target when the simulation resumes.
                calibratable.PhysicalValues.Constant = 5.0;
                Assert.Null(SimulationAccess.StartSimulation(simulation, SimulationAction.Start));
                run.WaitFor("resumed");
                Assert.Equal(5.0, target.PhysicalValue);

                // Adds one logged sample of 42. On stop it is written back to both the pool
                // measurement and its copy, and the pool's LogVariableId is cleared.
                support.DataLogger.LogVariables[measurement.LogVariableId].ValueStore.Add(42.0);
                Assert.Null(SimulationAccess.StopSimulation());
                run.WaitFor("completed Finished");
                Assert.Equal(42.0, measurement.PhysicalValues.Constant);
                Assert.Equal(42.0, measurementCopy.PhysicalValues.Constant);
                Assert.Equal(Guid.Empty, measurement.LogVariableId);
                // The stimulus's internal value takes the generated 7.0, while the copy in the
                // result keeps the physical 1.0.
                Assert.Equal(7.0, stimulus.InternalValues.Constant);
                Assert.Equal(1.0, copies.OfType<StimulusVariable>().Single().PhysicalValues.Constant);
            }
        }

        /// <summary>
        /// Rows: keeping all results leaves both; keeping one old result leaves both; keeping zero
        /// deletes the first when the second completes.
        /// </summary>
        [Theory]
        [InlineData(true, 0u, 2)]
        [InlineData(false, 1u, 2)]
        [InlineData(false, 0u, 1)]
        public void OldResultsOfASimulationAreDeletedUnlessAllAreKept(bool keepAllOldResults, uint numberOfOldResults, int liveResults)
        {
            // The preferences are static, so they are saved here and restored in finally to keep
            // other tests unaffected.
            bool keep = SimulationPreferences.KeepAllOldResults;
            uint number = SimulationPreferences.NumberOfOldSimulationResults;
            SimulationPreferences.KeepAllOldResults = keepAllOldResults;
            SimulationPreferences.NumberOfOldSimulationResults = numberOfOldResults;
            try
            {
                using (var run = new Run())
                {
                    Simulation simulation = run.Group.Simulations[0];
                    Assert.Null(run.Start(simulation));
                    run.WaitFor("completed Finished");
                    Result first = simulation.Results.Single();
                    // Waiting for the empty queue keeps the second start from meeting the first
                    // run's queue handling.
                    Assert.True(SpinWait.SpinUntil(() => run.Queue.Count == 0, 10000));

                    Assert.Null(SimulationAccess.StartSimulation(simulation, SimulationAction.Start));
                    run.WaitFor("completed Finished", 2);

                    Assert.Equal(liveResults, simulation.Results.Count(result => !result.IsDeleted));
                    Assert.Equal(liveResults == 1, first.IsDeleted);
                }
            }
            finally
            {
                SimulationPreferences.KeepAllOldResults = keep;
                SimulationPreferences.NumberOfOldSimulationResults = number;
            }
        }

        /// <summary>
        /// Rows: each reason gives its output text, error state and final state. FatalError leaves
        /// Virgin and raises no completed event.
        /// </summary>
        [Theory]
        [InlineData(SimulationCompletionReason.StopTimeReached, "STOP TIME REACHED", SimulationErrorState.Finished, SimulationState.Downloaded)]
        [InlineData(SimulationCompletionReason.ManuallyStopped, "MANUALLY STOPPED", SimulationErrorState.Finished, SimulationState.Downloaded)]
        [InlineData(SimulationCompletionReason.AbortCompletion, "UNDEFINED", SimulationErrorState.NonAvailable, SimulationState.Downloaded)]
        [InlineData(SimulationCompletionReason.FatalError, "FATAL ERROR", SimulationErrorState.Error, SimulationState.Virgin)]
        public void ACompletionReportsItsReasonAndErrorState(SimulationCompletionReason reason, string output, SimulationErrorState errorState, SimulationState state)
        {
            using (var run = new Run(stopTime: 1000.0))
            {
                Assert.Null(run.Start(run.Group.Simulations[0]));
                run.WaitFor("started Simulation1");

                // The completion handler is invoked directly by reflection with the chosen reason
                // while the simulation is still running.
                typeof(SimulationAccess).GetMethod("OnSimulationCompleted", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, new object[] { reason });

                Assert.Equal(1, Regex(run.Test.Host.OutputWindow.Text, "Simulation finished.*: " + output));
                Assert.Equal(errorState, SimulationAccess.SimulationErrorState);
                Assert.Equal(state, SimulationAccess.SimulationState);
                Assert.Equal(state == SimulationState.Virgin ? 0 : 1, run.Events.Count(e => e == "completed " + errorState));
            }
        }

        // Pause right after a notification, then resume, while the timer thread still sleeps: only the new thread notifies after the old one's last wake.
        [Fact]
        public void AResumedCyclicTimerNotifiesFromOneThreadOnly()
        {
            var threads = new List<int>();
            using (var notified = new ManualResetEventSlim())
            using (var timer = new CyclicEventTimer { CyclicEventInterval = TimeSpan.FromMilliseconds(700) })
            {
                // Records the managed thread id of every notification under a lock, because
                // notifications come from the timer's thread.
                timer.CyclicNotificationMethod = () => { lock (threads) { threads.Add(Thread.CurrentThread.ManagedThreadId); } notified.Set(); };
                timer.Start();
                Assert.True(notified.Wait(5000));
                // StopSync and an immediate Start while the old thread may still be inside its 700
                // ms sleep.
                timer.StopSync();
                timer.Start();
                // After 800 ms any wake of the old thread has passed, so the ids are cleared and
                // only later notifications count.
                Thread.Sleep(800);
                lock (threads)
                {
                    threads.Clear();
                }
                // 1400 ms covers about two intervals, and every notification in it must come from
                // the same thread.
                Thread.Sleep(1400);
                timer.StopSync();
            }
            lock (threads)
            {
                Assert.Single(threads.Distinct());
            }
        }

        private static string Names(IEnumerable<Simulation> simulations)
        {
            return string.Join(" ", simulations.Select(simulation => simulation.Name));
        }

        /// <summary>
        /// Reads each VPU's serial port from the kernel's own simulation system by VPU id, in model
        /// order, e.g. "1 3".
        /// </summary>
        private static string Ports(SimulationSystem system)
        {
            var vpus = SimulationAccess.SimulatorKernel.Simulation.SimulationSystem.Vpus;
            return string.Join(" ", system.Vpus.Select(vpu => vpus[vpu.Id].SerialComPortId));
        }

        /// <summary>
        /// The pattern is a regular expression, so ".*" in "Simulation finished.*:" matches any
        /// text up to the colon.
        /// </summary>
        private static int Regex(string text, string pattern)
        {
            return System.Text.RegularExpressions.Regex.Matches(text, pattern).Count;
        }

        /// <summary>
        /// The component loaded by the host stand-in, the example's simulation system written to
        /// its OSA file, and the part's simulation events recorded.
        /// </summary>
        private sealed class Run : IDisposable
        {
            private readonly List<string> events = new List<string>();

            /// <summary>
            /// The defaults finish a simulation after 1.0 with no break. Both times are set on the
            /// experiment's direct simulations and on the first group's.
            /// </summary>
            public Run(double stopTime = 1.0, double breakAtTime = 0.0)
            {
                Test = new TestHost();
                Part = (SimulatorControlPart)Test.SimulatorControl;
                BuildOsaFile(Experiment.SimulationSystem);
                Experiment.Built = true;
                foreach (var simulation in Experiment.Simulations.Concat(Group.Simulations))
                {
                    FindEntities.FindSimulationConfiguration(simulation).StopTime = stopTime;
                    FindEntities.FindSimulationConfiguration(simulation).BreakAtTime = breakAtTime;
                }

                // Handlers may run on simulator threads, which is why Add locks. "started" takes
                // the name of the kernel's current simulation.
                Part.SimulationStarted += () => Add("started " + SimulationAccess.SimulatorKernel.Simulation.SimulationName);
                Part.SimulationPaused += () => Add("paused");
                Part.SimulationResumeFromPause += () => Add("resumed");
                Part.SimulationCompleted += (state, text) => Add("completed " + state);
                Part.SimulationProgressChanged += (time, percent) => Add("progress " + percent);
            }

            public TestHost Test { get; private set; }

            public SimulatorControlPart Part { get; private set; }

            public Experiment Experiment
            {
                get { return Test.Experiment; }
            }

            public SimulationGroup Group
            {
                get { return Experiment.SimulationGroups[0]; }
            }

            public IList<string> Events
            {
                // Returns a copy taken under the lock, so callers can count entries while new
                // events arrive.
                get { lock (events) { return events.ToList(); } }
            }

            public IList<Simulation> Queue
            {
                // This is the part's live list, not a copy, so clearing it clears the part's
                // queue.
                get { return (IList<Simulation>)typeof(SimulatorControlPart).GetField("simulationsQueue", Members).GetValue(Part); }
            }

            /// <summary>
            /// StartInternal's steps after the licence check: the queue, the simulator's
            /// initialization and the start of the queue's first simulation.
            /// </summary>
            public IMessageHelper Start(SimulationBase simulationObject, SimulationAction action = SimulationAction.Start)
            {
                Prepare(simulationObject);
                Assert.Null(SimulationAccess.Initialize(simulationObject));
                // Queue[0] throws if preparation queued nothing, for example when only a disabled
                // simulation is passed.
                return SimulationAccess.StartSimulation(Queue[0], action);
            }

            public IList<Simulation> Prepare(SimulationBase simulationObject)
            {
                Queue.Clear();
                typeof(SimulatorControlPart).GetMethod("PrepareSimulationQueue", Members).Invoke(Part, new object[] { simulationObject });
                return Queue;
            }

            public void WaitFor(string simulationEvent, int count = 1)
            {
                // Polls up to 1000 times at 10 ms, then asserts the exact count, so extra events
                // fail as well.
                for (int i = 0; i < 1000 && Events.Count(e => e == simulationEvent) < count; i++)
                {
                    Thread.Sleep(10);
                }
                Assert.Equal(count, Events.Count(e => e == simulationEvent));
            }

            /// <summary>
            /// The completion output is written after the completion event.
            /// </summary>
            public void WaitForOutput(string pattern, int count)
            {
                SpinWait.SpinUntil(() => Regex(Test.Host.OutputWindow.Text, pattern) >= count, 10000);
                Assert.Equal(count, Regex(Test.Host.OutputWindow.Text, pattern));
            }

            /// <summary>
            /// The Simulate commands are created once per process, with the first host's bar
            /// keeper, so they are read where the component keeps them.
            /// </summary>
            public bool Enabled(string command)
            {
                // The field name is derived from the command, e.g. "Start" becomes "startCommand".
                var field = typeof(GuiCommandHelper).GetField(command.ToLowerInvariant() + "Command", BindingFlags.Static | BindingFlags.NonPublic);
                return ((IGuiCommand)field.GetValue(null)).Enabled;
            }

            /// <summary>
            /// The Simulate commands that are enabled, e.g. "Start Step Stop".
            /// </summary>
            public string EnabledCommands
            {
                get
                {
                    var names = new[] { "Build", "Download", "Start", "Pause", "Step", "Stop" };
                    // Names are listed in this fixed order, so the expected strings must follow
                    // it.
                    return string.Join(" ", names.Where(Enabled));
                }
            }

            public void Dispose()
            {
                Test.Dispose();
            }

            private void Add(string simulationEvent)
            {
                lock (events)
                {
                    events.Add(simulationEvent);
                }
            }

            /// <summary>
            /// Writes the simulation system's OSA file through the simulator stand-in's builder.
            /// </summary>
            private static void BuildOsaFile(SimulationSystem system)
            {
                string osaFile = SimulationSystemAccess.GetFullyQualifiedOsaFileName(system);
                Directory.CreateDirectory(Path.GetDirectoryName(osaFile));
                var builder = new SimulationSystemBuilder(osaFile, (source, state) => { }) { Name = system.Name };
                foreach (var vpu in system.Vpus)
                {
                    // Each container is named after the VPU and holds a single "Out" port.
                    string container = Path.Combine(Path.GetDirectoryName(osaFile), vpu.Name + ".xml");
                    File.WriteAllText(container, "<Container><Port Name=\"Out\"/></Container>");
                    builder.AddNewVpuBuilder(container, vpu.Id).Name = vpu.Name;
                }
                using (var built = new ManualResetEventSlim())
                {
                    // The build callback sets the event, and a build that does not finish within
                    // 10 s fails the setup.
                    builder.Build((result, state) => built.Set());
                    Assert.True(built.Wait(10000));
                }
            }
        }
    }
}
