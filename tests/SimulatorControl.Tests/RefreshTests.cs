/*
 * Tests that a refresh reads a simulation system's OSA file back into the model. VPUs in the file
 * update the matching VPUs or are added as external VPUs, and VPUs missing from the file lose
 * their built state and ports. The stored consistency hash and the externally-changed flag are set
 * to match the file. The Osa helper builds a complete file beside the real one and copies it over.
 * It reads the file's consistency hash through the persistence facade and can start a simulation
 * for the refusal test. Each test owns a TestHost and disposes it at the end.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Linq;
using torneTec.SystemDesk.Components;
using torneTec.SystemDesk.Components.SimulatorControl.Internal;
using torneTec.SystemDesk.Components.SimulatorControl.Properties;
using torneTec.SystemDesk.Entities.Simulations;
using torneTec.SystemDesk.Entities.Simulations.Utilities;
using torneTec.SystemDesk.Entities.SoftwareSystems.IdeConfiguration;
using torneTec.Veos.Common.Components.PersistenceManagerFacade;
using torneTec.Veos.Common.Components.SystemBuilder;
using Xunit;

namespace SimulatorControl.Tests
{
    /// <summary>
    /// Refresh of a simulation system from its OSA file (no licence needed).
    /// </summary>
    public class RefreshTests
    {
        [Fact]
        public void RefreshTakesTheOsaFileIntoTheModel()
        {
            using (var test = new TestHost())
            {
                var system = test.Experiment.SimulationSystem;
                // Only vpuA is marked as synchronous to the OSA file, so the test expects it to
                // take the file's runtime settings (drift 0.25, offset 0.5, COM4). vpuB takes its
                // ports from the file but keeps drift 0.0.
                Vpu vpuA = system.Vpus[0], vpuB = system.Vpus[1];
                vpuA.StoAreSynchronToOsaFile = true;
                // These two ids exist only in the file, so the refresh adds them as external VPUs
                // in file order, with OriginId set to the id.
                Guid kept = Guid.NewGuid(), gone = Guid.NewGuid();
                Osa.Write(system, Osa.Vpu(vpuA.Id, "VpuA", "P1", "P2"), Osa.Vpu(vpuB.Id, "VpuB", "P3"), Osa.Vpu(kept, "Kept", "Q"), Osa.Vpu(gone, "Gone", "R"));

                // The first refresh goes through the "Refresh Experiment" command on the system,
                // and the second calls RefreshSimulationSystem directly.
                test.Click(system, "Refresh Experiment");

                Assert.Equal(new[] { "P1", "P2" }, vpuA.VpuPorts.Select(port => port.Name));
                Assert.Equal(0.25, vpuA.Drift);
                Assert.Equal(0.5, vpuA.Offset);
                Assert.Equal(PilCommunicationPortEnum.Com4, vpuA.PilCommunicationPort);
                Assert.True(vpuB.Built);
                Assert.Equal(0.0, vpuB.Drift);
                Assert.Equal(new[] { kept, gone }, system.ExternalVpus.Select(vpu => vpu.OriginId));
                Assert.Equal("Q", system.ExternalVpus[0].VpuPorts.Single().Name);
                // The hash stored after a refresh is the file's own hash, which is the value
                // CheckNeedRefreshSimulationSystem compares against later.
                Assert.Equal(Osa.Hash(system), system.ConsistencyHash);
                Assert.False(system.IsChangedExternally);

                // With its sync flag cleared, the external VPU should keep the local drift 0.75 on
                // the next refresh instead of the file's 0.25. Its ports still follow the file and
                // become Q2.
                system.ExternalVpus[0].StoAreSynchronToOsaFile = false;
                system.ExternalVpus[0].TrySetDrift(0.75);
                // The rewritten file drops VpuB and Gone and leaves VpuA with only P1.
                Osa.Write(system, Osa.Vpu(vpuA.Id, "VpuA", "P1"), Osa.Vpu(kept, "Kept", "Q2"));
                // The externally-changed flag is raised asynchronously after the file changes, so
                // the test polls for it before refreshing.
                Osa.WaitFor(() => system.IsChangedExternally);
                // Null means the refresh was accepted; a refused refresh returns a message, as in
                // the running-simulation test.
                Assert.Null(test.SimulatorControl.RefreshSimulationSystem(system));

                Assert.True(vpuA.Built);
                Assert.Equal("P1", vpuA.VpuPorts.Single().Name);
                // vpuB is missing from the file, so it stays in the model but is no longer built
                // and has no ports. Gone disappears from the external VPUs.
                Assert.False(vpuB.Built);
                Assert.Empty(vpuB.VpuPorts);
                Assert.Equal("Q2", system.ExternalVpus.Single().VpuPorts.Single().Name);
                Assert.Equal(0.75, system.ExternalVpus.Single().Drift);
                Assert.False(system.IsChangedExternally);
            }
        }

        [Fact]
        public void RefreshReportsAVpuOnlyInTheFileWhoseNameIsTaken()
        {
            using (var test = new TestHost())
            {
                var system = test.Experiment.SimulationSystem;
                // The id is new but the name VpuB already belongs to a VPU of the system.
                Osa.Write(system, Osa.Vpu(Guid.NewGuid(), "VpuB", "P1"));

                test.SimulatorControl.RefreshSimulationSystem(system);

                // The clashing VPU is not added; instead a message with code 98.1000.145 that
                // names VpuB is shown.
                Assert.Empty(system.ExternalVpus);
                Assert.Contains(test.MessageTexts, text => text.Contains("98.1000.145") && text.Contains("VpuB"));
            }
        }

        [Theory]
        [InlineData(null)]
        [InlineData("not a simulation system")]
        public void RefreshWithoutAReadableFileResetsTheSystem(string corruptContent)
        {
            using (var test = new TestHost())
            {
                var system = test.Experiment.SimulationSystem;
                system.Vpus[0].Built = true;
                system.IsChangedExternally = true;
                // For the null row no file is written at all; otherwise the folder is created and
                // the text is written where the OSA file is expected.
                if (corruptContent != null)
                {
                    Directory.CreateDirectory(System.IO.Path.GetDirectoryName(Osa.Path(system)));
                    File.WriteAllText(Osa.Path(system), corruptContent);
                }

                test.SimulatorControl.RefreshSimulationSystem(system);

                // In both cases the refresh resets the built flag and the external flag. Only the
                // unreadable file produces message 98.1000.148 with the file's path.
                Assert.False(system.Vpus[0].Built);
                Assert.False(system.IsChangedExternally);
                Assert.Equal(corruptContent != null, test.MessageTexts.Any(text => text.Contains("98.1000.148") && text.Contains(Osa.Path(system))));
            }
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void RefreshIsRefusedWhileASimulationRunsOrIsPaused(bool paused)
        {
            using (var test = new TestHost())
            {
                var system = test.Experiment.SimulationSystem;
                // Start leaves the simulation running, while Step leaves it paused after one step.
                Osa.Run(test, paused ? SimulationAction.Step : SimulationAction.Start);

                var refusal = test.SimulatorControl.RefreshSimulationSystem(system);

                // The refusal carries code 98.1000.151, and the VPU stays unbuilt even though Run
                // wrote a file for it.
                Assert.Contains("98.1000.151", refusal.MessageText);
                Assert.False(system.Vpus[0].Built);
            }
        }

        /// <summary>
        /// Rows: an external change always needs a refresh. Without one, no file and no built VPU
        /// needs none, while a file without a built VPU, or a built VPU without a file, needs one.
        /// A built VPU with a file needs none only when ConsistencyHash equals the file's hash.
        /// </summary>
        [Theory]
        [InlineData(false, false, false, null, false)]
        [InlineData(false, false, true, null, true)]
        [InlineData(true, false, false, null, true)]
        [InlineData(false, true, false, null, true)]
        [InlineData(false, true, true, null, true)]
        [InlineData(false, true, true, "other", true)]
        [InlineData(false, true, true, "file", false)]
        public void CheckNeedRefreshComparesTheModelWithTheFile(bool changedExternally, bool built, bool file, string hash, bool expected)
        {
            using (var test = new TestHost())
            {
                var system = test.Experiment.SimulationSystem;
                system.Vpus[0].Built = built;
                system.IsChangedExternally = changedExternally;
                if (file)
                {
                    Osa.Write(system, Osa.Vpu(system.Vpus[0].Id, "VpuA", "P1"));
                }
                // "file" means the file's real hash; any other value, null included, is stored as
                // given.
                system.ConsistencyHash = hash == "file" ? Osa.Hash(system) : hash;

                Assert.Equal(expected, SimulationSystemAccess.CheckNeedRefreshSimulationSystem(system));
            }
        }

        /// <summary>
        /// Rows: no IDE config and a whitespace working directory both resolve to the project root.
        /// A relative directory is placed under the root, and Path.Combine drops the root for a
        /// rooted directory, so "/outside/work" is used as it stands.
        /// </summary>
        [Theory]
        [InlineData(null, "")]
        [InlineData(" ", "")]
        [InlineData("work", "work")]
        [InlineData("/outside/work", "/outside/work")]
        public void TheOsaFileLiesInTheTargetFolderUnderTheWorkingDirectory(string workingDirectory, string expectedFolder)
        {
            using (var test = new TestHost())
            {
                var system = test.Experiment.SimulationSystem;
                var systemValue = system.OwnerSystemValue;
                systemValue.IdeProjectConfigData = workingDirectory == null ? null : new IdeProjectConfig(systemValue) { WorkingDirectory = workingDirectory };

                string expected = System.IO.Path.Combine(test.Project.RootFolder, expectedFolder, Resources.SimulationAppTargetFolder);
                Assert.Equal(expected, SimulationSystemAccess.GetPathToOsaFile(systemValue));
                // The file name is the system's name, "Experiment", followed by the OsaFileFormat
                // resource.
                Assert.Equal(System.IO.Path.Combine(expected, "Experiment" + Resources.OsaFileFormat), SimulationSystemAccess.GetFullyQualifiedOsaFileName(system));
                // A null system value gives an empty path rather than an exception.
                Assert.Equal(string.Empty, SimulationSystemAccess.GetPathToOsaFile(null));
            }
        }
    }

    /// <summary>
    /// OSA files written through the simulator stand-in's system builder, as the simulator writes them.
    /// </summary>
    internal static class Osa
    {
        /// <summary>
        /// Packs id, name and port names into the tuple shape that Write takes.
        /// </summary>
        internal static Tuple<Guid, string, string[]> Vpu(Guid id, string name, params string[] ports)
        {
            return Tuple.Create(id, name, ports);
        }

        internal static string Path(SimulationSystem system)
        {
            return SimulationSystemAccess.GetFullyQualifiedOsaFileName(system);
        }

        internal static string Hash(SimulationSystem system)
        {
            // Reads the hash from the file as it is on disk now, so it changes each time Write
            // replaces the file.
            using (var session = PersistenceManagerFacade.Default.OpenApplicationFile(Path(system)))
            {
                return session.GetFileConsistencyHash();
            }
        }

        /// <summary>
        /// Overwrites the system's OSA file in place by one holding these VPUs (drift 0.25, offset 0.5, COM4).
        /// </summary>
        internal static string Write(SimulationSystem system, params Tuple<Guid, string, string[]>[] vpus)
        {
            // The build goes to path + ".new", and a leftover .new file is deleted first. The real
            // path therefore only ever receives a finished build, copied over it with overwrite.
            string path = Path(system), folder = System.IO.Path.GetDirectoryName(path), built = path + ".new";
            Directory.CreateDirectory(folder);
            File.Delete(built);
            var builder = new SimulationSystemBuilder(built, (source, finished) => { }) { Name = system.Name };
            foreach (var vpu in vpus)
            {
                // Each VPU gets its own container XML named after its id, with one Port element
                // per port name. These ports are the ones the refresh reads back.
                string container = System.IO.Path.Combine(folder, vpu.Item1 + ".xml");
                new XElement("Container", vpu.Item3.Select(port => new XElement("Port", new XAttribute("Name", port)))).Save(container);
                var vpuBuilder = builder.AddNewVpuBuilder(container, vpu.Item1);
                vpuBuilder.Name = vpu.Item2;
                vpuBuilder.RuntimeSettings.TimerDrift = 0.25;
                vpuBuilder.RuntimeSettings.TimerOffSet = 0.5;
                // Port id 4 is read back as PilCommunicationPortEnum.Com4 in the first test.
                vpuBuilder.RuntimeSettings.SerialCommunicationPortId = 4;
            }
            var state = BuildState.Undefined;
            // The state is checked right after Build and Abort return, so this relies on the
            // result callback having run by then. Any result other than Passed fails before the
            // real file is touched.
            builder.Build((result, resultState) => state = resultState);
            builder.Abort(0);
            Assert.Equal(BuildState.Passed, state);
            File.Copy(built, path, true);
            return path;
        }

        internal static void WaitFor(Func<bool> condition)
        {
            // Polls up to 200 times at 25 ms, about 5 s, then asserts once more, so a timeout
            // fails the test.
            for (int i = 0; i < 200 && !condition(); i++)
            {
                Thread.Sleep(25);
            }
            Assert.True(condition());
        }

        /// <summary>
        /// Runs the first simulation of the active experiment, built and written to its OSA file, past the
        /// licence check, until it runs or pauses.
        /// </summary>
        internal static void Run(TestHost test, SimulationAction action)
        {
            var system = test.Experiment.SimulationSystem;
            // Every VPU gets one "Out" port, and the stop time of 1000 keeps the simulation from
            // finishing while the test runs.
            Write(system, system.Vpus.Select(vpu => Vpu(vpu.Id, vpu.Name, "Out")).ToArray());
            test.Experiment.Built = true;
            var simulation = test.Experiment.SimulationGroups[0].Simulations[0];
            FindEntities.FindSimulationConfiguration(simulation).StopTime = 1000.0;
            Assert.Null(SimulationAccess.Initialize(simulation));
            Assert.Null(SimulationAccess.StartSimulation(simulation, action));
            // Step is expected to end in Paused and Start in Running. A null from Initialize and
            // StartSimulation means each was accepted.
            WaitFor(() => SimulationAccess.SimulationState == (action == SimulationAction.Step ? SimulationState.Paused : SimulationState.Running));
        }
    }
}
