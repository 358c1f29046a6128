/*
 * Tests the creation of a VFB simulation system by calling the non-public static CreateVfbSystem
 * of VfbSimulationHelper through reflection. Each call receives a software architecture, the
 * composition to map and an OS builder. Each test builds a project inside a TestHost, prepares a
 * SystemValue, calls the helper, then hands the returned message and the system to
 * AssertVfbSystem. That method checks the name, the working directories, the single ECU with its
 * mapping and the four configuration modules, using Parameter to read single values.
 * FailingOsBuilder replaces the host's OS builder so that the schedule step fails, either by
 * returning false or by throwing.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using torneTec.CmnEcuConfigBaseServices;
using torneTec.SystemDesk.Components;
using torneTec.SystemDesk.Components.OSBuilder.Os.torneTec_3_2_1;
using torneTec.SystemDesk.Components.SimulatorControl.Internal;
using torneTec.SystemDesk.Components.SimulatorControl.Internal.VfbHandler;
using torneTec.SystemDesk.Core;
using torneTec.SystemDesk.Entities.EcuConfigurations;
using torneTec.SystemDesk.Entities.SoftwareSystems;
using torneTec.SystemDesk.Entities.SoftwareSystems.InternalBehaviour;
using torneTec.SystemDesk.Entities.SoftwareSystems.SoftwareComponent;
using torneTec.SystemDesk.Entities.Systems;
using Xunit;

namespace SimulatorControl.Tests
{
    /// <summary>
    /// Creating a VFB simulation system. The licence stand-in refuses, so the tests begin behind the
    /// check: they take the steps the public methods take after it and call CreateVfbSystem.
    /// </summary>
    public class VfbTests
    {
        [Fact]
        public void SoftwareSystemIsCopiedIntoANewVfbSystem()
        {
            using (var test = new TestHost())
            {
                // Uses the architecture of the project's first system; the public
                // CreateVfbSimulationSystem must answer with message 98.1000.96 and add no system,
                // so the count stays at one.
                var original = test.Project.SystemValues[0].SoftwareArchitecture;
                original.Name = "Swa";
                var behaviour = new InternalBehaviourValue();
                behaviour.Runnables.Add(new RunnableEntityValue { Name = "Step" });
                // The component's behaviour holds one runnable named Step, which must later appear
                // as the OsTaskRunnables value of the OS task.
                original.AddNewSoftwareComponentValueInstance(test.Project.AddNewAtomicSoftwareComponentType("Ctrl")).DefaultInternalBehaviour = behaviour;
                Assert.Contains("98.1000.96", test.SimulatorControl.CreateVfbSimulationSystem(original).MessageText);
                Assert.Single(test.Project.SystemValues);

                var system = test.Project.AddNewSystemValue();
                // The new system gets a deep copy of the architecture, and that copy is passed
                // both as the architecture and as the composition to map, so the whole
                // architecture becomes the mapped component.
                system.SoftwareArchitecture = original.DeepCopy() as SoftwareSystem;
                var result = CreateVfbSystem(test, system.SoftwareArchitecture, system.SoftwareArchitecture);

                // The success message ends with the architecture's name, here Swa.
                Assert.Equal("Information SimulatorControl 98.1000.73: Swa", result.MessageText);
                var configuration = AssertVfbSystem(test, result, system, system.SoftwareArchitecture, "VfbEcuConfigurationSystem");
                Assert.Equal("Step", Parameter(configuration, "/torneTec_Sim/Os", "OsTask", "OsTaskRunnables"));
                Assert.Equal("simulationMasterTrigger", Parameter(configuration, "/TornetecRTEDefinition", "RteGeneration", "RteCalibrationSupport"));
            }
        }

        [Fact]
        public void CompositionTypeIsInstantiatedInNumberedVfbSystems()
        {
            using (var test = new TestHost())
            {
                // Relies on the host project already holding exactly one component type named
                // Composition; Single throws if there is none or more than one.
                var type = (CompositionType)test.Project.ComponentTypes.Single(t => t.Name == "Composition");
                // All three systems are created in the same project, so each call is expected to
                // take the next name: first the plain one, then the suffixes 1 and 2.
                foreach (var name in new[] { "VfbEcuConfigurationSystem", "VfbEcuConfigurationSystem1", "VfbEcuConfigurationSystem2" })
                {
                    var system = test.Project.AddNewSystemValue();
                    var composition = system.SoftwareArchitecture.AddNewCompositionValueInstance(type);
                    AssertVfbSystem(test, CreateVfbSystem(test, system.SoftwareArchitecture, composition), system, composition, name);
                }
            }
        }

        // Run from another working directory: the definition files are found beside the application.
        [Fact]
        public void AtomicComponentTypeIsWrappedInANewComposition()
        {
            // Environment.CurrentDirectory is process-wide, so the value is kept here and restored
            // in the finally block even when an assertion fails.
            string workingDirectory = Environment.CurrentDirectory;
            using (var test = new TestHost())
            {
                var type = test.Project.AddNewAtomicSoftwareComponentType("Ctrl");
                var system = test.Project.AddNewSystemValue();
                var composition = system.SoftwareArchitecture.AddNewCompositionValue();
                composition.AddNewSoftwareComponentValueInstance(type);
                try
                {
                    // From the temp folder, the module definition files must still resolve to the
                    // relative ./BswPlugins names that AssertVfbSystem checks.
                    Environment.CurrentDirectory = Path.GetTempPath();
                    AssertVfbSystem(test, CreateVfbSystem(test, system.SoftwareArchitecture, composition), system, composition, "VfbEcuConfigurationSystem");
                }
                finally
                {
                    Environment.CurrentDirectory = workingDirectory;
                }
            }
        }

        /// <summary>
        /// With null the OS builder returns false, and only error 98.1000.69 is reported; with a
        /// text it throws, and that text follows the error as exception 98.1000.70.
        /// </summary>
        [Theory]
        [InlineData(null, new[] { "Error SimulatorControl 98.1000.69: VfbEcuConfiguration" })]
        [InlineData("schedule broken", new[] { "Error SimulatorControl 98.1000.69: VfbEcuConfiguration", "Exception SimulatorControl 98.1000.70: schedule broken" })]
        public void FailingScheduleAbortsTheVfbSystem(string exceptionText, string[] messages)
        {
            using (var test = new TestHost())
            {
                var system = test.Project.AddNewSystemValue();
                // MessageForwarder is static, so messages from earlier work are cleared to leave
                // MessageTexts holding only those from this call.
                MessageForwarder.Clear();
                // A failed schedule makes CreateVfbSystem return null instead of a message.
                Assert.Null(CreateVfbSystem(test, system.SoftwareArchitecture, system.SoftwareArchitecture, new FailingOsBuilder(exceptionText)));
                Assert.Equal(messages, test.MessageTexts);
            }
        }

        private static IMessageHelper CreateVfbSystem(TestHost test, SoftwareSystem architecture, CompositionValue composition, IOSBuilder osBuilder = null)
        {
            // The lookup needs a non-public static method of exactly this name; otherwise
            // GetMethod returns null and the Invoke below throws NullReferenceException.
            var method = typeof(VfbSimulationHelper).GetMethod("CreateVfbSystem", BindingFlags.NonPublic | BindingFlags.Static);
            // Without an explicit builder, the OS builder of the host's SimulatorControlPart is
            // used; the null target suits a static method.
            return (IMessageHelper)method.Invoke(null, new object[] { architecture, composition, osBuilder ?? ((SimulatorControlPart)test.SimulatorControl).RpOsBuilder });
        }

        // The finished message, the system, its ECU with the mapping, and the ECU configuration with its four modules; returns the configuration.
        private static EcuConfiguration AssertVfbSystem(TestHost test, IMessageHelper result, SystemValue system, CompositionValue mapped, string name)
        {
            Assert.StartsWith("Information SimulatorControl 98.1000.73", result.MessageText);
            Assert.Equal(name, system.Name);
            // The system's working directory is the project root joined with the system name,
            // while the ECU configuration below must use VfbEcuConfiguration whatever the system
            // is called.
            Assert.Equal(Path.Combine(test.Project.RootFolder, name), system.IdeProjectConfigData.WorkingDirectory);
            var ecu = system.HardwareTopology.Ecus.Single();
            Assert.Equal(new object[] { "VfbEcu", "VFBDevice" }, new object[] { ecu.Name, ecu.Platform.SelectedPlatform });
            Assert.Same(mapped, ecu.MappedSoftwareComponentValues.Single());
            var configuration = ecu.EcuConfigurations.Single();
            Assert.Equal(Path.Combine(test.Project.RootFolder, "VfbEcuConfiguration"), configuration.IdeProjectConfigData.WorkingDirectory);
            var sim = Path.Combine(".", "BswPlugins", "torneTec_Sim_EcuCParamDef_VET_1.0.arxml");
            // Order matters: the RTE module comes first, then Os, EcuM and Sab, and these three
            // share the same Sim definition file.
            Assert.Equal(
                new[] { "/TornetecRTEDefinition " + Path.Combine(".", "BswPlugins", "torneTec_Rte_3.2.arxml"), "/torneTec_Sim/Os " + sim, "/torneTec_Sim/EcuM " + sim, "/torneTec_Sim/Sab " + sim },
                configuration.Modules.Select(m => m.DefinitionReference + " " + m.DefinitionFilename));
            Assert.Equal("SC1", Parameter(configuration, "/torneTec_Sim/Os", "OsOS", "OsScalabilityClass"));
            return configuration;
        }

        private static string Parameter(EcuConfiguration configuration, string module, string container, string parameter)
        {
            // Single at each step makes the lookup fail if the module, the container or the
            // parameter is missing or repeated; the parameter is matched by the last segment of
            // its definition reference.
            return configuration.Modules.Single(m => m.DefinitionReference == module).GetContainers(container).Single()
                .ParameterValues.Single(p => p.DefinitionReference.EndsWith("/" + parameter)).ValueString;
        }

        private class FailingOsBuilder : IOSBuilder
        {
            private readonly string exceptionText;

            public FailingOsBuilder(string exceptionText)
            {
                this.exceptionText = exceptionText;
            }

            /// <summary>
            /// Returning false and throwing both make CreateVfbSystem abort, as the theory above
            /// checks for each case.
            /// </summary>
            public bool GenerateRunnableSchedule(EcuConfiguration ecuConfiguration, bool interactive)
            {
                if (exceptionText != null)
                {
                    throw new InvalidOperationException(exceptionText);
                }
                return false;
            }

            /// <summary>
            /// This step always succeeds, so only the schedule step can fail.
            /// </summary>
            public bool InitializeOsConfigurationForVet(IOs os, EcuConfiguration ecuConfiguration, PluginMessageMode messageMode)
            {
                return true;
            }
        }
    }
}
