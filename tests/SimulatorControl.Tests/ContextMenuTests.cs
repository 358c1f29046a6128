/*
 * Opens the host's context menu for an element, renders its entries as "Caption Enabled" joined by
 * '|', and clicks entries by caption through TestHost. What enables an entry is set on the
 * TestHost's experiment before the menu is opened: an OSA file, the Built flag, the ECU
 * configuration, an external change, a running build or simulation, and whether the experiment is
 * active. Clicks that would build, start, or create a VFB are expected to stop at the licence
 * check. The only traces they leave are message texts and running flags that stay false. MakeBuilt
 * is shared with MenuCommandTests to give them a built experiment.
 */
using System;
using System.IO;
using System.Linq;
using torneTec.SystemDesk.Components.SimulatorControl.Internal;
using torneTec.SystemDesk.Core;
using torneTec.SystemDesk.Entities.EntityFoundation.Core;
using torneTec.SystemDesk.Entities.Simulations;
using Xunit;

namespace SimulatorControl.Tests
{
    /// <summary>
    /// The context-menu entries as the host shows them: menu opened for an element, entry clicked, result read back.
    /// </summary>
    public class ContextMenuTests
    {
        [Fact]
        public void VpuMenuLocatesTheEcuAndBuildsBehindTheLicence()
        {
            using (var test = new TestHost())
            {
                var vpu = test.Experiment.SimulationSystem.Vpus[0];
                Assert.Equal("Build VPU True|Locate ECU True", Entries(test, vpu));

                // Locating the ECU selects the owner of the VPU's ECU configuration in the project
                // manager.
                test.Click(vpu, "Locate ECU");
                Assert.Same(vpu.EcuConfiguration.Owner, test.Host.ProjectManager.Selected);

                // Cleared so that only the messages from this click are compared.
                MessageForwarder.Clear();
                test.Click(vpu, "Build VPU");
                Assert.Equal(new[] { "Information SimulatorControl 98.1000.89", "Error SimulatorControl 98.1000.46: RTE_BASE" }, test.MessageTexts);
                // The build never started, so the running flag stays false.
                Assert.False(test.Experiment.IsBuildProcessRunning);
            }
        }

        /// <summary>
        /// The row with an empty rule is the baseline. Every other row changes one condition and
        /// shows which entries it disables.
        /// </summary>
        [Theory]
        [InlineData("", "Build VPU True|Locate ECU True", "Simulation True|Build System True|Refresh Experiment True")]
        [InlineData("ecu", "Build VPU False|Locate ECU False", "Simulation True|Build System False|Refresh Experiment True")]
        [InlineData("deleted", "Build VPU False|Locate ECU True", "Simulation True|Build System False|Refresh Experiment True")]
        [InlineData("changed", "Build VPU False|Locate ECU True", "Simulation True|Build System False|Refresh Experiment True")]
        [InlineData("building", "Build VPU False|Locate ECU True", "Simulation False|Build System False|Refresh Experiment False")]
        [InlineData("running", "Build VPU False|Locate ECU True", "Simulation False|Build System False|Refresh Experiment False")]
        [InlineData("inactive", "Build VPU False|Locate ECU True", "Simulation False|Build System False|Refresh Experiment False")]
        public void VpuAndSimulationSystemEntriesFollowTheirRules(string rule, string vpuEntries, string systemEntries)
        {
            using (var test = new TestHost())
            {
                var system = test.Experiment.SimulationSystem;
                // The OSA file is written first, so that only the rule decides the result.
                Osa.Write(system);
                foreach (var vpu in system.Vpus)
                {
                    if (rule == "ecu")
                    {
                        // Without an ECU configuration, Locate ECU is disabled as well. A deleted
                        // configuration below still leaves Locate ECU enabled.
                        vpu.EcuConfiguration = null;
                    }
                    else if (rule == "deleted")
                    {
                        vpu.EcuConfiguration.Delete();
                    }
                }
                // The VPUs are refreshed after their ECU configurations change, before the menu is
                // read.
                system.RefreshVpus();
                system.IsChangedExternally = rule == "changed";
                test.Experiment.IsBuildProcessRunning = rule == "building";
                test.Experiment.IsSimulationRunning = rule == "running";
                if (rule == "inactive")
                {
                    // Making another experiment active leaves this one inactive, which disables
                    // every entry, Refresh included.
                    test.Project.SystemValues[0].AddNewExperiment("Other").MakeExperimentActive();
                }

                Assert.Equal(vpuEntries, Entries(test, system.Vpus[0]));
                Assert.Equal(systemEntries, Entries(test, system));
            }
        }

        [Fact]
        public void ResultCopiesGetNoEntries()
        {
            using (var test = new TestHost())
            {
                var result = test.Experiment.SimulationGroups[0].Simulations[0].Results.AddNewTransientResult();
                // A deep copy held by a transient result must give an empty menu, both for the
                // system and for its VPUs.
                result.SimulationSystem = (SimulationSystem)test.Experiment.SimulationSystem.DeepCopy();
                Assert.Equal("", Entries(test, result.SimulationSystem));
                Assert.Equal("", Entries(test, result.SimulationSystem.Vpus[0]));
            }
        }

        [Fact]
        public void SimulationEntryOpensTheOsaFileInTheEditorAndBuildSystemMeetsTheLicence()
        {
            using (var test = new TestHost())
            {
                var system = test.Experiment.SimulationSystem;
                string path = Osa.Write(system);
                // Opening the editor reports to Console, so the output is captured here and
                // restored in the finally block.
                var output = new StringWriter();
                var console = Console.Out;
                Console.SetOut(output);
                try
                {
                    test.Click(system, "Simulation");
                    // With the OSA file deleted, starting the editor directly is expected to
                    // produce an error as the first message.
                    File.Delete(path);
                    MessageForwarder.Clear();
                    SimulationSystemAccess.StartSimulationSystemEditor(system);
                }
                finally
                {
                    Console.SetOut(console);
                }
                Assert.Contains("Simulation system editor opened '" + path + "'.", output.ToString());
                Assert.Equal("Error SimulatorControl 98.1000.146", test.MessageTexts[0]);

                MessageForwarder.Clear();
                test.Click(system, "Build System");
                Assert.Equal(new[] { "Information SimulatorControl 98.1000.89", "Error SimulatorControl 98.1000.46: RTE_BASE" }, test.MessageTexts);
                Assert.False(test.Experiment.IsBuildProcessRunning);
            }
        }

        [Fact]
        public void StartEntriesMeetTheLicence()
        {
            using (var test = new TestHost())
            {
                // The start entries need a built experiment with its OSA file.
                MakeBuilt(test);
                // Captions match the order of StartElements: experiment, simulation group,
                // simulation.
                var captions = new[] { "Start Experiment Simulation", "Start Simulation", "Start Simulation" };
                foreach (var entry in StartElements(test).Zip(captions, Tuple.Create))
                {
                    Assert.Equal(entry.Item2 + " True", Entries(test, entry.Item1));
                    MessageForwarder.Clear();
                    test.Click(entry.Item1, entry.Item2);
                    // Every start click ends with the same single error, and nothing starts.
                    Assert.Equal(new[] { "Error SimulatorControl 98.1000.95: RTE_BASE" }, test.MessageTexts);
                }
                Assert.False(test.Experiment.IsSimulationRunning);
                // After the refused starts, the menu still shows the built state.
                Assert.Equal("Build|Download|Start|Step", MenuCommandTests.EnabledCommands(test));
            }
        }

        [Theory]
        [InlineData("")]
        [InlineData("disabled")]
        [InlineData("unbuilt")]
        [InlineData("nofile")]
        [InlineData("building")]
        [InlineData("inactive")]
        public void StartEntriesFollowTheirRules(string rule)
        {
            using (var test = new TestHost())
            {
                // In the "nofile" row, the OSA file is never written.
                if (rule != "nofile")
                {
                    Osa.Write(test.Experiment.SimulationSystem);
                }
                test.Experiment.Built = rule != "unbuilt";
                foreach (var simulation in test.Experiment.SimulationGroups[0].Simulations)
                {
                    simulation.SimulationEnabled = rule != "disabled";
                }
                if (rule == "inactive")
                {
                    test.Project.SystemValues[0].AddNewExperiment("Other").MakeExperimentActive();
                }
                // Puts the commands into their state after a build and after a simulation have
                // finished. The "building" row then switches them back to building.
                GuiCommandHelper.SetGuiCommandsForStartBuild();
                GuiCommandHelper.SetGuiCommandsForStartSimulation();
                if (rule == "building")
                {
                    GuiCommandHelper.InitializeGuiCommandsForStartBuild();
                }

                // Only the baseline row enables the start entries on all three elements.
                string enabled = rule == "" ? " True" : " False";
                Assert.Equal(new[] { "Start Experiment Simulation" + enabled, "Start Simulation" + enabled, "Start Simulation" + enabled }, StartElements(test).Select(e => Entries(test, e)));
            }
        }

        [Fact]
        public void CreateVfbMeetsTheLicenceForEachSource()
        {
            using (var test = new TestHost())
            {
                // Three kinds of source: an existing component type, a new atomic component type,
                // and the system's software architecture.
                var sources = new object[] { test.Project.ComponentTypes[0], test.Project.AddNewAtomicSoftwareComponentType("Atomic"), test.Project.SystemValues[0].SoftwareArchitecture };
                MessageForwarder.Clear();
                foreach (var source in sources)
                {
                    Assert.Equal("Create VFB True", Entries(test, source));
                    test.Click(source, "Create VFB");
                }
                // One identical licence error per click, so three in all.
                Assert.Equal(Enumerable.Repeat("Error SimulatorControl 98.1000.96: ECUCODEGENERATION_BUILD_DESIGNER", 3), test.MessageTexts);
                // No new system is created by any of the clicks.
                Assert.Single(test.Project.SystemValues);
            }
        }

        /// <summary>
        /// A built experiment: its OSA file written for both VPUs, Built set, and the system refreshed from the file.
        /// </summary>
        internal static void MakeBuilt(TestHost test)
        {
            var system = test.Experiment.SimulationSystem;
            // One VPU entry per system VPU, with matching id and name, so the refresh can pair
            // them.
            Osa.Write(system, system.Vpus.Select(vpu => Osa.Vpu(vpu.Id, vpu.Name)).ToArray());
            test.Experiment.Built = true;
            // The refresh is done through the menu click, which reads the file back into the
            // system.
            test.Click(system, "Refresh Experiment");
        }

        /// <summary>
        /// Takes the first system's first experiment, its first group and that group's first
        /// simulation, in the order the start captions expect.
        /// </summary>
        private static BaseElement[] StartElements(TestHost test)
        {
            var experiment = test.Project.SystemValues[0].Experiments[0];
            return new BaseElement[] { experiment, experiment.SimulationGroups[0], experiment.SimulationGroups[0].Simulations[0] };
        }

        private static string Entries(TestHost test, object element)
        {
            // For example, "Build VPU True|Locate ECU True". An element with no entries gives an
            // empty string.
            return string.Join("|", test.Host.BarKeeper.ContextMenuHelper.OpenContextMenu(element).Values.Select(item => item.Command.Caption + " " + item.Command.Enabled));
        }
    }
}
