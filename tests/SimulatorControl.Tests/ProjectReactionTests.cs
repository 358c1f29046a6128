/*
 * Checks how the simulator component reacts to host project events: opening a project, renaming or
 * moving the simulation system, changes to its OSA file made outside, switching or deleting
 * experiments, closing and shutting down. Tests write OSA files with Osa and click "Refresh
 * Experiment" so the component starts watching a file. They then observe the GUI commands' Enabled
 * flags, IsChangedExternally, Built and the watched file. That file is read by reflection from
 * SimulationSystemAccess's private static session field, so there is one session per process.
 */
using System;
using System.IO;
using System.Reflection;
using torneTec.SystemDesk.Components;
using torneTec.SystemDesk.Components.SimulatorControl.Internal;
using torneTec.SystemDesk.Entities.SoftwareSystems.IdeConfiguration;
using torneTec.Veos.Common.Components.PersistenceManagerFacade;
using Xunit;

namespace SimulatorControl.Tests
{
    /// <summary>
    /// The component's reactions to the host's project events (no licence needed).
    /// </summary>
    public class ProjectReactionTests
    {
        private static bool Enabled(TestHost test, string command)
        {
            // Command keys carry the "SimulatorControl." prefix, so callers pass only the bare
            // name such as "Download".
            return test.Host.BarKeeper.GuiCommands["SimulatorControl." + command].Enabled;
        }

        /// <summary>
        /// The OSA file the component's one session watches, or null.
        /// </summary>
        private static string SessionFile()
        {
            // If the field is missing, GetField returns null and GetValue then throws
            // NullReferenceException.
            var session = (ISession)typeof(SimulationSystemAccess).GetField("session", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            return session == null ? null : session.FilePath;
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void OpeningAProjectComputesTheRefreshNeedAndSetsTheDownloadCommands(bool changed)
        {
            using (var test = new TestHost())
            {
                // The TestHost's own project is closed first so OpenProject below runs the full
                // open path on a fresh project.
                test.Host.CloseProject();
                var project = global::Host.SampleProject.Create(Path.Combine(Path.GetTempPath(), "SimulatorControlTests", Guid.NewGuid().ToString("N")));
                var experiment = project.GetActiveExperiment();
                var system = experiment.SimulationSystem;
                test.Host.ProjectManager.Active = project;
                Osa.Write(system, Osa.Vpu(system.Vpus[0].Id, "VpuA", "P1"));
                // Marking the VPU and experiment built makes Download depend only on the
                // consistency check.
                system.Vpus[0].Built = experiment.Built = true;
                // The stored hash either matches the written file or is "stale". Opening compares
                // them: a mismatch marks the system changed externally and leaves Download
                // disabled.
                system.ConsistencyHash = changed ? "stale" : Osa.Hash(system);

                test.Host.OpenProject(project);

                Assert.Equal(changed, system.IsChangedExternally);
                Assert.Equal(!changed, Enabled(test, "Download"));
            }
        }

        [Theory]
        [InlineData("Name")]
        [InlineData("IdeProjectConfigData")]
        [InlineData("WorkingDirectory")]
        public void RenamingOrMovingTheSimulationSystemCopiesItsOsaFile(string change)
        {
            using (var test = new TestHost())
            {
                var system = test.Experiment.SimulationSystem;
                var systemValue = system.OwnerSystemValue;
                // Only the WorkingDirectory case needs an existing configuration to edit. The
                // other two start without one.
                systemValue.IdeProjectConfigData = change == "WorkingDirectory" ? new IdeProjectConfig(systemValue) : null;
                Osa.Write(system, Osa.Vpu(system.Vpus[0].Id, "VpuA", "P1"));
                test.Click(system, "Refresh Experiment");
                // The old path is taken after Refresh has started the session on it and before the
                // change moves it.
                string oldFile = Osa.Path(system);

                if (change == "Name")
                {
                    system.Name = "Renamed";
                }
                else if (change == "IdeProjectConfigData")
                {
                    systemValue.IdeProjectConfigData = new IdeProjectConfig(systemValue) { WorkingDirectory = "work" };
                }
                else
                {
                    systemValue.IdeProjectConfigData.WorkingDirectory = Path.Combine(Path.GetTempPath(), "SimulatorControlTests", Guid.NewGuid().ToString("N"));
                }

                // Each change moves the OSA path. The file is copied with identical contents, the
                // session follows the new path, and the copy is not taken as an outside change.
                Assert.NotEqual(oldFile, Osa.Path(system));
                Assert.Equal(File.ReadAllText(oldFile), File.ReadAllText(Osa.Path(system)));
                Assert.Equal(Osa.Path(system), SessionFile());
                Assert.False(system.IsChangedExternally);
            }
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void AnOsaFileChangedOrDeletedOutsideMarksTheSystemAndResetsTheCommands(bool delete)
        {
            using (var test = new TestHost())
            {
                var system = test.Experiment.SimulationSystem;
                Osa.Write(system, Osa.Vpu(system.Vpus[0].Id, "VpuA", "P1"));
                test.Experiment.Built = true;
                test.Click(system, "Refresh Experiment");
                Assert.True(Enabled(test, "Download"));

                if (delete)
                {
                    File.Delete(Osa.Path(system));
                }
                else
                {
                    File.AppendAllText(Osa.Path(system), " ");
                }

                // The file change is noticed asynchronously, so the test waits for Download to
                // turn off before asserting.
                Osa.WaitFor(() => !Enabled(test, "Download"));
                Assert.True(system.IsChangedExternally);
                // An edited file keeps the experiment built while a deleted one clears it. The
                // session stays on an edited file and is dropped for a deleted one.
                Assert.Equal(!delete, test.Experiment.Built);
                Assert.Equal(delete ? null : Osa.Path(system), SessionFile());
            }
        }

        [Fact]
        public void ActivatingAnotherExperimentMovesTheSession()
        {
            using (var test = new TestHost())
            {
                var first = test.Experiment;
                var second = test.Host.AddExperiment(first.OwnerSystemValue, "Second");
                Osa.Write(first.SimulationSystem, Osa.Vpu(first.SimulationSystem.Vpus[0].Id, "VpuA", "P1"));
                test.Click(first.SimulationSystem, "Refresh Experiment");
                // The second system's file is written with a fresh VPU id before activation, and
                // activation finds it marked changed with Download off.
                Osa.Write(second.SimulationSystem, Osa.Vpu(Guid.NewGuid(), "External", "P1"));

                second.MakeExperimentActive();

                Assert.Equal(Osa.Path(second.SimulationSystem), SessionFile());
                Assert.True(second.SimulationSystem.IsChangedExternally);
                Assert.False(Enabled(test, "Download"));
            }
        }

        [Fact]
        public void DeletingTheActiveExperimentActivatesTheFirstOther()
        {
            using (var test = new TestHost())
            {
                var first = test.Experiment;
                var second = test.Host.AddExperiment(first.OwnerSystemValue, "Second");
                Osa.Write(second.SimulationSystem, Osa.Vpu(Guid.NewGuid(), "External", "P1"));

                first.Delete();

                Assert.True(second.IsActiveExperiment);
                Assert.Equal(Osa.Path(second.SimulationSystem), SessionFile());
            }
        }

        [Fact]
        public void ClosingTheProjectStopsTheSimulationAndResetsTheToolbar()
        {
            using (var test = new TestHost())
            {
                // A single step leaves the simulation running past its virgin state, so closing
                // has something to stop.
                Osa.Run(test, SimulationAction.Step);

                test.Host.CloseProject();

                Assert.Equal(SimulationState.Virgin, SimulationAccess.SimulationState);
                // All six simulation commands are off once no project is open.
                Assert.All(new[] { "Build", "Download", "Start", "Pause", "Step", "Stop" }, command => Assert.False(Enabled(test, command)));
            }
        }

        [Fact]
        public void ShutdownReleasesTheSessionAndTheExperimentEvents()
        {
            using (var test = new TestHost())
            {
                var system = test.Experiment.SimulationSystem;
                Osa.Write(system, Osa.Vpu(system.Vpus[0].Id, "VpuA", "P1"));
                test.Click(system, "Refresh Experiment");
                Assert.NotNull(SessionFile());

                test.Host.Shutdown();

                Assert.Null(SessionFile());
                // Built is changed only after Shutdown. Reopening must then not mark the system
                // changed, which is what the test name calls released experiment events.
                system.Vpus[0].Built = false;
                test.Host.OpenProject(test.Project);
                Assert.False(system.IsChangedExternally);
            }
        }
    }
}
