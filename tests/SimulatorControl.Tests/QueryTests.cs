/*
 * Checks the simulator component's query API: target simulation module boards and compilers read
 * from the file named by VEOS_TSM_LIST, preference properties written through to
 * SimulationPreferences and on to the data logger, simulation states and the cyclic event
 * interval, and the OSA file name lookup. Each test that touches the environment, preferences or
 * simulator puts it back in finally.
 */
using System;
using System.IO;
using torneTec.SystemDesk.Components;
using torneTec.SystemDesk.Components.SimulatorControl.Internal;
using torneTec.Veos.Common.Components.DataLogger;
using torneTec.Veos.Common.Components.ExperimentationSupport;
using Xunit;

namespace SimulatorControl.Tests
{
    public class QueryTests
    {
        /// <summary>
        /// Lines hold four ";"-separated fields. Boards come in file order with duplicates: BoardX,
        /// BoardY, BoardX. BoardX's compiler list is the fourth field of its two lines, UserA and
        /// UserC. The default compiler is the first line's second and third fields as "CompA
        /// (1.2)". A lone "#" line yields nothing at all.
        /// </summary>
        [Theory]
        [InlineData("BoardX;CompA;1.2;UserA|BoardY;CompB;3.4;UserB|BoardX;CompC;5.6;UserC", "BoardX,BoardY,BoardX", "UserA,UserC", "CompA (1.2)")]
        [InlineData("# no target simulation module", "", "", "")]
        public void TsmQueriesAnswerFromTheSimulatorsTsmList(string lines, string boards, string compilersOfBoardX, string defaultCompiler)
        {
            string file = Path.GetTempFileName();
            File.WriteAllLines(file, lines.Split('|'));
            // The variable is set before the TestHost is built and cleared in finally with the
            // temporary file, so later tests don't see this list.
            Environment.SetEnvironmentVariable("VEOS_TSM_LIST", file);
            // Clearing the saved default makes DefaultHostPcCompiler come from the list rather
            // than from an earlier test's value.
            SimulationPreferences.DefaultHostPcCompiler = null;
            try
            {
                using (var test = new TestHost())
                {
                    Assert.Equal(boards, string.Join(",", test.SimulatorControl.TsmBoardList()));
                    Assert.Equal(compilersOfBoardX, string.Join(",", test.SimulatorControl.TsmCompilerList("BoardX")));
                    // Board names match case-sensitively, so "boardx" finds no compilers.
                    Assert.Empty(test.SimulatorControl.TsmCompilerList("boardx"));
                    Assert.Equal(defaultCompiler, test.SimulatorControl.DefaultHostPcCompiler);
                    test.SimulatorControl.DefaultHostPcCompiler = "Other (1.0)";
                    Assert.Equal("Other (1.0)", test.SimulatorControl.DefaultHostPcCompiler);
                }
            }
            finally
            {
                Environment.SetEnvironmentVariable("VEOS_TSM_LIST", null);
                SimulationPreferences.DefaultHostPcCompiler = null;
                File.Delete(file);
            }
        }

        [Fact]
        public void PreferencePropertiesAreReadAndWrittenThroughSimulationPreferences()
        {
            using (var test = new TestHost())
            {
                ISimulatorControl api = test.SimulatorControl;
                // Originals are boxed here and unboxed in finally with their exact types. uint,
                // bool and double casts would throw if a property had another type.
                var old = new object[] { api.DataLoggerBufferSize, api.GenerateSimulationLog, api.GenerateBusMessageLog, api.KeepAllOldResults, api.NumberOfOldSimulationResults, api.RealTimePlotterWindow, api.RealTimeSimulation };
                try
                {
                    api.DataLoggerBufferSize = 4711;
                    api.GenerateSimulationLog = true;
                    api.GenerateBusMessageLog = false;
                    api.KeepAllOldResults = false;
                    api.NumberOfOldSimulationResults = 7;
                    api.RealTimePlotterWindow = 3.5;
                    api.RealTimeSimulation = true;
                    // GenerateSimulationLog is stored as SimulationPreferences.EnableLogging. The
                    // numbers keep their types, 4711u and 3.5.
                    Assert.Equal(new object[] { 4711u, true, false, false, 7u, 3.5, true },
                        new object[] { SimulationPreferences.DataLoggerBufferSize, SimulationPreferences.EnableLogging, SimulationPreferences.GenerateBusMessageLog, SimulationPreferences.KeepAllOldResults, SimulationPreferences.NumberOfOldSimulationResults, SimulationPreferences.RealTimePlotterWindow, SimulationPreferences.RealTimeSimulation });
                    // Flipping both log flags the other way shows they are stored independently.
                    api.GenerateSimulationLog = false;
                    api.GenerateBusMessageLog = true;
                    Assert.Equal(new[] { false, true }, new[] { SimulationPreferences.EnableLogging, SimulationPreferences.GenerateBusMessageLog });

                    // The experimentation support's data logger takes the preferences written through the API.
                    var dataLogger = (DataLoggerService)api.ExperimentationSupport.DataLogger;
                    ExperimentationSupportAccess.SetSimulationPreferencesToDataLogger();
                    // The logger sees the buffer size as an int. AutomaticCleanUp is true while
                    // KeepAllOldResults was set to false, so it follows the inverse of keep-all.
                    Assert.Equal(new object[] { 4711, 7u, true }, new object[] { dataLogger.DataLoggerBufferSize, dataLogger.MaximumNumberOfOldResults, dataLogger.AutomaticCleanUp });
                }
                finally
                {
                    api.DataLoggerBufferSize = (uint)old[0];
                    api.GenerateSimulationLog = (bool)old[1];
                    api.GenerateBusMessageLog = (bool)old[2];
                    api.KeepAllOldResults = (bool)old[3];
                    api.NumberOfOldSimulationResults = (uint)old[4];
                    api.RealTimePlotterWindow = (double)old[5];
                    api.RealTimeSimulation = (bool)old[6];
                }
            }
        }

        [Fact]
        public void StatesAnswerFromTheSimulatorAccess()
        {
            using (var test = new TestHost())
            {
                ISimulatorControl api = test.SimulatorControl;
                // The error state of an earlier test's simulation stays for the process, so it is not asserted here.
                Assert.Equal(new object[] { SimulationState.Virgin, SimulationState.Virgin, SystemBuildStateBuildStateEnum.notBuilt, 0.0 },
                    new object[] { api.State, api.SimulatorKernelState, api.SystemBuildState, api.SimulationTime });
                api.Stop();
                // Stop with nothing running still moves the build state to cancel.
                Assert.Equal(SystemBuildStateBuildStateEnum.cancel, api.SystemBuildState);

                // The simulator is initialized behind the licence check, as a download or start does it.
                try
                {
                    Assert.Null(SimulationAccess.Initialize(test.Experiment));
                    Assert.Same(SimulationAccess.SimulatorKernel, ((ExperimentationSupportService)api.ExperimentationSupport).SimulatorKernel);
                    // The interval starts at 100. After setting the timer to 1500 ms the API reads
                    // 1500, so it reports milliseconds.
                    Assert.Equal(100, api.CyclicEventInterval);
                    SimulationAccess.CyclicEventTimer.CyclicEventInterval = TimeSpan.FromMilliseconds(1500);
                    Assert.Equal(1500, api.CyclicEventInterval);
                }
                finally
                {
                    SimulationAccess.ShutDown(true);
                }
            }
        }

        [Fact]
        public void FullyQualifiedOsaFileNameIsNullUntilTheFileExists()
        {
            using (var test = new TestHost())
            {
                var simulationSystem = test.Experiment.SimulationSystem;
                // Before the file exists the component answers null, while SimulationSystemAccess
                // still computes the path.
                Assert.Null(test.SimulatorControl.GetFullyQualifiedOsaFileName(simulationSystem));

                string path = SimulationSystemAccess.GetFullyQualifiedOsaFileName(simulationSystem);
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                File.WriteAllText(path, string.Empty);
                Assert.Equal(path, test.SimulatorControl.GetFullyQualifiedOsaFileName(simulationSystem));
                Assert.StartsWith(test.Project.RootFolder, path);
                // The path lies under the project's root folder and ends with the system's name
                // followed by "OSA".
                Assert.EndsWith(simulationSystem.Name + "OSA", path);
            }
        }
    }
}
