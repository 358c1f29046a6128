/*
 * Drives builds of a whole simulation system, of one VPU, or of one VPU builder, by reaching into
 * the private BuildProcess held by SimulatorControlPart through reflection. Build repeats the
 * setup steps in order, then calls the system builder's Build with the process's own completion
 * handler, and blocks on a ManualResetEventSlim until the part raises BuildCompleted.
 * AddVpuBuilder instead creates a fresh system builder and calls InitVpuBuilderWithVpu, so a test
 * can read back the settings one VPU hands to its builder. Each test owns a TestHost whose
 * experiment has two VPUs. Anything a test changes on the VPUs or their IDE configurations must be
 * set before these helpers run, because the helpers read it when called. Process, Get, Set and
 * Call look members up by name, so a renamed field or method in BuildProcess fails only at run
 * time.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using torneTec.Common.MessageHandler;
using torneTec.SystemDesk.Components;
using torneTec.SystemDesk.Components.SimulatorControl.Exceptions;
using torneTec.SystemDesk.Components.SimulatorControl.Internal;
using torneTec.SystemDesk.Components.SimulatorControl.Messages;
using torneTec.SystemDesk.Components.SimulatorControl.Properties;
using torneTec.SystemDesk.Core;
using torneTec.SystemDesk.Entities.EcuConfigurations;
using torneTec.SystemDesk.Entities.Simulations;
using torneTec.SystemDesk.Entities.Simulations.EntityWrapper.Utilities;
using torneTec.SystemDesk.Entities.Simulations.Utilities;
using torneTec.SystemDesk.Entities.SoftwareSystems.IdeConfiguration;
using torneTec.SystemDesk.Entities.SoftwareSystems.Implementation;
using torneTec.Veos.Common.Components.PersistenceManagerFacade;
using torneTec.Veos.Common.Components.SystemBuilder;
using torneTec.Veos.Common.Components.SystemBuilder.Delegates;
using torneTec.Veos.Common.Libraries.BuilderTypes.Build;
using Xunit;

namespace SimulatorControl.Tests
{
    /// <summary>
    /// Builds behind the licence check: BuildProcess.StartBuild refuses every build at
    /// CheckIfBuildAllowed (the licence stand-in always refuses), so these tests take the steps
    /// that BuildInternal and StartBuild take after that check, through BuildProcess's own members.
    /// </summary>
    public class BuildTests
    {
        /// <summary>
        /// Only non-public members match. If a name is not found, GetField or GetMethod returns
        /// null, and the following GetValue, SetValue or Invoke throws NullReferenceException.
        /// </summary>
        private const BindingFlags Members = BindingFlags.Instance | BindingFlags.Static | BindingFlags.NonPublic;

        /// <summary>
        /// Runs once with the experiment and once with its simulation system as the object to
        /// build; both must succeed with the same results.
        /// </summary>
        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void BuildsTheSimulationSystemWithTwoVpus(bool ofTheActiveExperiment)
        {
            using (var test = new TestHost())
            {
                SimulationSystem system = test.Experiment.SimulationSystem;
                // The Author is set so it can be found again in the written OSA file. Description
                // is left unset and is expected back as Resources.DefaultTextNone.
                system.Author = "Author";

                // The cast gives the conditional expression a single type, SimulationBase.
                Assert.Equal(SystemBuildStateBuildStateEnum.success, Build(test, ofTheActiveExperiment ? (SimulationBase)test.Experiment : system));

                Assert.True(test.Experiment.Built);
                Assert.False(test.Experiment.IsBuildProcessRunning);
                // Reopens the written OSA file through the persistence manager to check the
                // properties that SetSimulationSystemProperties put into the builder.
                using (var osa = PersistenceManagerFacade.Default.OpenApplicationFile(SimulationSystemAccess.GetFullyQualifiedOsaFileName(system)))
                {
                    Assert.Equal(new[] { system.Name, "Author", Resources.DefaultTextNone }, new[] { osa.SimulationSystem.Name, osa.SimulationSystem.Author, osa.SimulationSystem.Description });
                }
                Assert.All(system.Vpus, vpu => Assert.True(vpu.Built));
                // Ports of both VPUs are flattened in VPU order, so VpuA's output port must come
                // before VpuB's.
                Assert.Equal(new[] { "VpuAOut", "VpuBOut" }, system.Vpus.SelectMany(vpu => vpu.VpuPorts).Select(port => port.Name));
                // BuildState.Passed is upper-cased to "PASSED", so the expected line is "Build
                // finished with state PASSED".
                Assert.Contains("Build finished with state " + BuildState.Passed.ToString().ToUpper(), test.Host.OutputWindow.Text);
                Assert.True(Command(test, SimulatorControlGuiCommands.DownloadGuiCommand).Enabled);
                Assert.True(Command(test, SimulatorControlGuiCommands.BuildGuiCommand).Enabled);
            }
        }

        [Fact]
        public void BuildsASingleVpu()
        {
            using (var test = new TestHost())
            {
                // Only the first VPU is built. The second VPU and the experiment stay unbuilt,
                // which keeps Download disabled while Build stays enabled.
                Vpu vpuA = test.Experiment.SimulationSystem.Vpus[0];

                Assert.Equal(SystemBuildStateBuildStateEnum.success, Build(test, vpuA));

                Assert.True(vpuA.Built);
                Assert.Equal("VpuAOut", vpuA.VpuPorts.Single().Name);
                Assert.False(test.Experiment.SimulationSystem.Vpus[1].Built);
                Assert.False(test.Experiment.Built);
                Assert.False(Command(test, SimulatorControlGuiCommands.DownloadGuiCommand).Enabled);
                Assert.True(Command(test, SimulatorControlGuiCommands.BuildGuiCommand).Enabled);
            }
        }

        [Fact]
        public void TheVpuBuilderGetsTheVpusSettings()
        {
            using (var test = new TestHost())
            {
                Vpu vpuB = test.Experiment.SimulationSystem.Vpus[1];
                // An empty Tsm makes the builder fall back to
                // TsmInformationHelper.DefaultTargetModule for board and compiler, and report that
                // with the warning checked below.
                vpuB.Tsm = string.Empty;
                // One buffer size on the VPU is expected on both the internal and the external XCP
                // service instance.
                vpuB.XcpTargetBufferSize = 512;
                // Com3 is expected to arrive as serial port id 3.
                vpuB.PilCommunicationPort = PilCommunicationPortEnum.Com3;
                vpuB.PilSerialBaudRate = PilSerialBaudRateEnum.Baud57600;
                // Expected to switch on code size analysis in CodeAnalysisSettings.
                vpuB.GenerateCodesizeInformation = true;

                VpuBuilder builder = AddVpuBuilder(test, vpuB);

                Assert.Equal(512, builder.BuildSettings.InternalXcpServiceInstance.BufferSize);
                Assert.Equal(512, builder.BuildSettings.ExternalXcpServiceInstance.BufferSize);
                Assert.Equal(3, builder.RuntimeSettings.SerialCommunicationPortId);
                Assert.Equal(PilCommunicationBaudRate.Baud57600, builder.BuildSettings.SerialCommunicationBaudRate);
                TsmInformation defaultTsm = TsmInformationHelper.DefaultTargetModule;
                Assert.Equal(defaultTsm.TargetBoard, builder.BuildSettings.TargetBoardName);
                Assert.Equal(defaultTsm.CompilerName, builder.BuildSettings.CompilerName);
                // The default module's version string is parsed into a Version before comparing.
                Assert.Equal(new Version(defaultTsm.CompilerVersion), builder.BuildSettings.CompilerVersion);
                // The warning text is rebuilt from the same parameters and must match exactly:
                // "CompilerName (CompilerVersion)", the VPU name "VpuB", and an entity link to
                // vpuB.
                Assert.Contains(MessageForwarder.GetMessageText(new NoCompilerSpecifiedWarningMessage(defaultTsm.CompilerName + " (" + defaultTsm.CompilerVersion + ")", "VpuB", MessageForwarder.EncodeParameterLinkInfo("entity", vpuB))), test.MessageTexts);
                Assert.Contains(test.MessageTexts, text => text.StartsWith("Warning SimulatorControl 98.1000.87", StringComparison.Ordinal));
                // These two values are not set by the test, yet are expected whatever the VPU
                // holds.
                Assert.Equal(255, builder.BuildSettings.MessageBufferSize);
                Assert.True(builder.BuildSettings.EnableMessageService);
                Assert.True(builder.CodeAnalysisSettings.EnableCodeSizeAnalysis);
                // The target directory is the absolute form of the VPU's working directory.
                Assert.Equal(Path.GetFullPath(vpuB.WorkingDirectory), builder.TargetDirectory);
                // The VPU's system has no author set, so Resources.DefaultTextUnknown is expected.
                Assert.Equal(Resources.DefaultTextUnknown, builder.Author);
            }
        }

        /// <summary>
        /// Ports below 1024 are replaced, while 1024 and above pass through. For example, (0, 0)
        /// and (1023, 80) both give 30002/30003 for VpuB, and (1024, 40000) stays 1024/40000.
        /// </summary>
        [Theory]
        [InlineData(0, 0, 30002, 30003)]
        [InlineData(1023, 80, 30002, 30003)]
        [InlineData(1024, 40000, 1024, 40000)]
        public void XcpPortsBelow1024FollowTheVpusPlace(int port1, int port2, int internalPort, int externalPort)
        {
            using (var test = new TestHost())
            {
                Vpu vpuB = test.Experiment.SimulationSystem.Vpus[1];
                // Every row's values fit in ushort, so the casts keep them unchanged.
                vpuB.XcpPort1 = (ushort)port1;
                vpuB.XcpPort2 = (ushort)port2;

                VpuBuilder builder = AddVpuBuilder(test, vpuB);

                Assert.Equal(internalPort, builder.BuildSettings.InternalXcpServiceInstance.TcpPort);
                Assert.Equal(externalPort, builder.BuildSettings.ExternalXcpServiceInstance.TcpPort);
            }
        }

        /// <summary>
        /// Rows: no working directories give the project root; only a system directory gives that
        /// directory under the root; both relative give them joined; a rooted configuration
        /// directory replaces everything.
        /// </summary>
        [Theory]
        [InlineData(null, null, "")]
        [InlineData("SystemDir", null, "SystemDir")]
        [InlineData("SystemDir", "ConfigurationDir", "SystemDir/ConfigurationDir")]
        [InlineData("SystemDir", "<rooted>", "<rooted>")]
        public void TheContainerIsExportedIntoTheConfigurationsWorkingDirectory(string systemDirectory, string configurationDirectory, string expected)
        {
            using (var test = new TestHost())
            {
                // "<rooted>" is a marker replaced by this absolute path, both in the
                // configuration's working directory and in the expected location.
                string rooted = Path.Combine(test.Project.RootFolder, "Rooted");
                Vpu vpuB = test.Experiment.SimulationSystem.Vpus[1];
                EcuConfiguration configuration = vpuB.EcuConfiguration;
                configuration.OwnerSystemValue.IdeProjectConfigData = new IdeProjectConfig(configuration.OwnerSystemValue) { WorkingDirectory = systemDirectory };
                // The null-conditional keeps null when no configuration directory is given, so the
                // configuration then has no working directory of its own.
                configuration.IdeProjectConfigData = new IdeProjectConfig(configuration) { WorkingDirectory = configurationDirectory?.Replace("<rooted>", rooted) };

                AddVpuBuilder(test, vpuB);

                // Path.Combine returns its second argument when that argument is rooted, so in the
                // "<rooted>" row the project root drops out.
                string directory = Path.Combine(test.Project.RootFolder, expected.Replace("<rooted>", rooted));
                Assert.True(File.Exists(Path.Combine(directory, configuration.Name + Resources.VEcuImplementationContainerFileFormat)));
            }
        }

        [Fact]
        public void TheVpuIsBuiltWithItsStimulationCodeSourceFilesAndBusConfiguration()
        {
            using (var test = new TestHost())
            {
                Vpu vpuA = test.Experiment.SimulationSystem.Vpus[0];
                // The source files are empty; the test only checks which of them the build output
                // says it compiled.
                string sources = Path.Combine(test.Project.RootFolder, "Sources");
                Directory.CreateDirectory(sources);
                var descriptor = new CodeDescriptor();
                // A .c and a .h file are both listed, but only the .c file is expected in the
                // compile lines.
                foreach (string file in new[] { "App.c", "Std_Types.h" })
                {
                    File.WriteAllText(Path.Combine(sources, file), string.Empty);
                    descriptor.CodeFileURIs.Add(new CodeFileUri(new Uri(Path.Combine(sources, file))));
                }
                vpuA.CodeDescriptors.Add(descriptor);
                var rte = vpuA.EcuConfiguration.AddNewModuleConfiguration("/torneTec/Rte");
                // RTE simulation logging is set to include stimulation. Together with the stimulus
                // variable below, this is expected to produce StimVars_VpuA.c in the VPU's working
                // directory and exactly one generated stimulus variable.
                rte.AddNewContainer("RteGeneration").AddNewParameterValue("/torneTec/Rte/RteGeneration/RteSimulationLogging", "SIMULATION_AND_STIMULATION");
                // The bus interface module is expected to give the "importing configuration
                // AUTOSAR" line.
                var busInterface = vpuA.EcuConfiguration.AddNewModuleConfiguration(Resources.VeosDsIdBusIfModuleDefinitionReference);
                busInterface.DefinitionFilename = TargetSwPluginHelper.DefinitionFileNameSimulationBswRelative;
                var folder = new VariableFolder(test.Experiment.SimulationGroups[0].Simulations[0]);
                new StimulusVariable(folder) { Name = "Speed", Vpu = vpuA, SwaElement = rte };

                Assert.Equal(SystemBuildStateBuildStateEnum.success, Build(test, vpuA));

                string output = test.Host.OutputWindow.Text;
                Assert.Contains("[VpuA] compiling " + Path.Combine(sources, "App.c"), output);
                Assert.DoesNotContain("Std_Types.h", output);
                Assert.Contains("[VpuA] compiling " + Path.Combine(Path.GetFullPath(vpuA.WorkingDirectory), "StimVars_VpuA.c"), output);
                // The surrounding newlines pin the order: the import line stands directly before
                // the linking line.
                Assert.Contains(Environment.NewLine + "[VpuA] importing configuration AUTOSAR" + Environment.NewLine + "[VpuA] linking into ", output);
                Assert.Single(test.Experiment.GeneratedStimulusVariables);
            }
        }

        /// <summary>
        /// Each failure inside InitVpuBuilderWithVpu must surface as its own exception type. Call
        /// unwraps the reflection wrapper so that Assert.Throws sees that type.
        /// </summary>
        [Theory]
        [InlineData("unknown TSM")]
        [InlineData("no default compiler")]
        [InlineData("container export failed")]
        public void AVpuThatCannotBeSetUpStopsTheBuild(string failure)
        {
            using (var test = new TestHost())
            {
                Vpu vpuB = test.Experiment.SimulationSystem.Vpus[1];
                TsmInformation defaultTsm = TsmInformationHelper.DefaultTargetModule;
                // DefaultTargetModule is static and shared by every test in the assembly, so it is
                // restored even when an assertion fails.
                try
                {
                    switch (failure)
                    {
                        case "unknown TSM":
                            // A Tsm string naming an unknown board and compiler is expected to
                            // give UnknownTsmException carrying the string unchanged.
                            vpuB.Tsm = "NoBoard|NoCompiler|1.0";
                            Assert.Equal("NoBoard|NoCompiler|1.0", Assert.Throws<UnknownTsmException>(() => AddVpuBuilder(test, vpuB)).TsmString);
                            break;
                        case "no default compiler":
                            vpuB.Tsm = string.Empty;
                            // With an empty Tsm and no default module, no compiler can be chosen,
                            // and the exception must name this VPU.
                            TsmInformationHelper.DefaultTargetModule = null;
                            Assert.Same(vpuB, Assert.Throws<NoDefaultCompilerSpecifiedException>(() => AddVpuBuilder(test, vpuB)).Vpu);
                            break;
                        default:
                            // A plain file sits where the configuration's working directory should
                            // be, so exporting the container into it fails. CreateDirectory first
                            // makes sure the project root exists.
                            string file = Path.Combine(Directory.CreateDirectory(test.Project.RootFolder).FullName, "NotADirectory");
                            File.WriteAllText(file, string.Empty);
                            vpuB.EcuConfiguration.IdeProjectConfigData = new IdeProjectConfig(vpuB.EcuConfiguration) { WorkingDirectory = file };
                            Assert.Throws<ContainerExportFailedException>(() => AddVpuBuilder(test, vpuB));
                            break;
                    }
                }
                finally
                {
                    TsmInformationHelper.DefaultTargetModule = defaultTsm;
                }
            }
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void AGenerationErrorEndsTheBuild(bool singleVpu)
        {
            using (var test = new TestHost())
            {
                SimulationSystem system = test.Experiment.SimulationSystem;
                // With no IDE working directories set, VpuA's container is exported straight into
                // the project root (see the directory theory above).
                string container = Path.Combine(test.Project.RootFolder, system.Vpus[0].EcuConfiguration.Name + Resources.VEcuImplementationContainerFileFormat);

                // The hook runs after the setup steps have exported the container and just before
                // builder.Build, so deleting the container makes generation fail, both for the
                // whole system and for the single VPU.
                Assert.Equal(SystemBuildStateBuildStateEnum.failure, Build(test, singleVpu ? (SimulationBase)system.Vpus[0] : system, () => File.Delete(container)));

                Assert.Contains("Build finished with Error", test.Host.OutputWindow.Text);
                // The message only has to begin with the UnableToBuildMessage text; further detail
                // may follow.
                Assert.Contains(test.MessageTexts, text => text.StartsWith(MessageForwarder.GetMessageText(new UnableToBuildMessage()), StringComparison.Ordinal));
                Assert.False(test.Experiment.IsBuildProcessRunning);
                Assert.False(system.Vpus[0].Built);
                // After a failed build, Build is enabled again, but Download stays disabled.
                Assert.True(Command(test, SimulatorControlGuiCommands.BuildGuiCommand).Enabled);
                Assert.False(Command(test, SimulatorControlGuiCommands.DownloadGuiCommand).Enabled);
            }
        }

        /// <summary>
        /// BuildInternal's and StartBuild's steps after CheckIfBuildAllowed, in their order; waits for BuildCompleted.
        /// </summary>
        private static SystemBuildStateBuildStateEnum Build(TestHost test, SimulationBase buildObject, Action beforeBuild = null)
        {
            var part = (SimulatorControlPart)test.SimulatorControl;
            BuildProcess process = Process(test);
            // The nullable stays null until the completion handler runs. If the wait assertion
            // passes, it has always been set before the return below.
            var state = (SystemBuildStateBuildStateEnum?)null;
            using (var done = new ManualResetEventSlim())
            {
                // The state is stored before Set, so the waiting thread reads it once Wait
                // returns.
                BuildFinishedEventHandler completed = s => { state = s; done.Set(); };
                // Subscribed before anything starts, so a completion raised early is not missed.
                part.BuildCompleted += completed;
                try
                {
                    // Mirrors the start of a build: message root context, cleared validation list,
                    // build reset, then the commands put into their building state.
                    MessageForwarder.SetRootContextAndReturnMessage(new VpuBuildRootMessage());
                    SimulatorControlUtilities.ClearValidationList();
                    process.ResetBuild();
                    GuiCommandHelper.InitializeGuiCommandsForStartBuild();
                    Experiment experiment = buildObject.Experiment();
                    // These fields are read by the Init and Set calls that follow, so they must be
                    // assigned first.
                    Set(process, "entityToBuild", buildObject);
                    Set(process, "experimentBuild", experiment);
                    ISimulationSystemBuilder builder = SystemBuilderAccess.SystemBuilderInstance.CreateSimulationSystemBuilder(SimulationSystemAccess.GetFullyQualifiedOsaFileName(experiment.SimulationSystem));
                    Set(process, "simulationSystemBuilder", builder);
                    // Cleared so that stimulus variables generated by an earlier build are not
                    // counted again.
                    experiment.GeneratedStimulusVariables.Clear();
                    Call(process, "InitSimulationSystemBuilderWithBuildObject", buildObject);
                    Call(process, "SetSimulationSystemProperties", experiment.SimulationSystem, SimulationSystemAccess.GetPathToOsaFile(experiment.OwnerSystemValue));
                    OffSimTransferMessage.ExpectRootMessage = true;
                    // The handler is created once and kept in the field. When it is still null, it
                    // is bound to the private OnBuildCompleted, which later raises the part's
                    // BuildCompleted.
                    if (Get(process, "buildCompletedHandler") == null)
                    {
                        Set(process, "buildCompletedHandler", Delegate.CreateDelegate(typeof(BuildCompletedHandler), process, typeof(BuildProcess).GetMethod("OnBuildCompleted", Members)));
                    }
                    // Set before building; the tests expect the completion path to clear it again.
                    experiment.IsBuildProcessRunning = true;
                    // The OSA folder must exist, the session must be deregistered, and the
                    // builder's events must be connected before Build is called.
                    SimulationSystemAccess.CreatePathToOsaFile(experiment.OwnerSystemValue);
                    SimulationSystemAccess.DeRegisterSession();
                    SystemBuilderAccess.ConnectEvents();
                    beforeBuild?.Invoke();
                    // Build is given the process's own handler, so completion goes through the
                    // same path as in the product.
                    builder.Build((BuildCompletedHandler)Get(process, "buildCompletedHandler"));
                    // Waits at most ten seconds; on timeout the assertion fails, and the finally
                    // block still unsubscribes.
                    Assert.True(done.Wait(TimeSpan.FromSeconds(10)), "The build did not complete.");
                }
                finally
                {
                    // Without this, a later BuildCompleted would call Set on the
                    // ManualResetEventSlim that has already been disposed.
                    part.BuildCompleted -= completed;
                }
            }

            return state.Value;
        }

        /// <summary>
        /// InitVpuBuilderWithVpu on a fresh system builder, as StartBuild reaches it for each VPU.
        /// </summary>
        private static VpuBuilder AddVpuBuilder(TestHost test, Vpu vpu)
        {
            BuildProcess process = Process(test);
            // A new system builder is created for every call, so no VPU builder from an earlier
            // call is still attached.
            Set(process, "simulationSystemBuilder", SystemBuilderAccess.SystemBuilderInstance.CreateSimulationSystemBuilder(SimulationSystemAccess.GetFullyQualifiedOsaFileName(vpu.Experiment().SimulationSystem)));
            return (VpuBuilder)Call(process, "InitVpuBuilderWithVpu", vpu);
        }

        private static BuildProcess Process(TestHost test)
        {
            // Reads the private buildProcess field of the SimulatorControlPart behind
            // test.SimulatorControl.
            return (BuildProcess)typeof(SimulatorControlPart).GetField("buildProcess", Members).GetValue(test.SimulatorControl);
        }

        private static object Get(BuildProcess process, string field)
        {
            return typeof(BuildProcess).GetField(field, Members).GetValue(process);
        }

        private static void Set(BuildProcess process, string field, object value)
        {
            typeof(BuildProcess).GetField(field, Members).SetValue(process, value);
        }

        private static object Call(BuildProcess process, string method, params object[] arguments)
        {
            try
            {
                // Reflection wraps anything the method throws in TargetInvocationException.
                return typeof(BuildProcess).GetMethod(method, Members).Invoke(process, arguments);
            }
            catch (TargetInvocationException e)
            {
                // Rethrows the inner exception so that assertions match its exact type. Its
                // original stack trace is lost here.
                throw e.InnerException;
            }
        }

        private static torneTec.SystemDesk.HostStandIn.GuiCommand Command(TestHost test, string name)
        {
            return test.Host.BarKeeper.GuiCommands[name];
        }
    }
}
