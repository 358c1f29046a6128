using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Xml;
using torneTec.Common.MessageHandler;
using torneTec.SystemDesk.Components.SimulatorControl.Exceptions;
using torneTec.SystemDesk.Components.SimulatorControl.Messages;
using torneTec.SystemDesk.Components.SimulatorControl.Properties;
using torneTec.SystemDesk.ComponentFoundation;
using torneTec.SystemDesk.Core;
using torneTec.SystemDesk.Core.Exceptions;
using torneTec.SystemDesk.Entities.EcuConfigurations;
using torneTec.SystemDesk.Entities.Simulations;
using torneTec.SystemDesk.Entities.Simulations.EntityWrapper.Utilities;
using torneTec.SystemDesk.Entities.Simulations.Utilities;
using torneTec.Veos.Common.Components.SystemBuilder;
using torneTec.Veos.Common.Components.SystemBuilder.Delegates;
using torneTec.Veos.Common.Libraries.BuilderTypes.Build;
using torneTec.Veos.Common.Libraries.BuilderTypes.Build.LifeCycle;
using torneTec.Veos.Common.Libraries.VeosTypes;

namespace torneTec.SystemDesk.Components.SimulatorControl.Internal
{
    /// <summary>
    /// Runs one build of a simulation system, an experiment or a single VPU, and moves the GUI
    /// commands and simulator state from "build started" back to "ready" when the build ends or
    /// fails.
    /// </summary>
    internal class BuildProcess
    {
        private readonly SimulatorControlPart simulatorControlPart;

        /// <summary>
        /// Static, so it is shared by all instances. The field is assigned only once until
        /// ReleaseObjects clears it.
        /// </summary>
        private static BuildCompletedHandler buildCompletedHandler;
        private ISimulationSystemBuilder simulationSystemBuilder;
        private IVpuBuilder vpuBuilder;
        private BuildState internalBuildState;

        // holds the Experiment associated with the SimulationSystem which is to build.
        private Experiment experimentBuild;

        private SimulationBase entityToBuild;

        // SimulatorControlPart has called shut down
        private bool shutDownCalled;

        internal BuildProcess(SimulatorControlPart simulatorControlPart)
        {
            this.simulatorControlPart = simulatorControlPart;
        }

        internal void ShutDown()
        {
            shutDownCalled = true;
            ReleaseObjects();
        }

        /// <summary>
        /// This method releases all references to native objects. It is supposed to be called under a safe condition
        /// when the part gets unloaded.
        /// </summary>
        internal void ReleaseObjects()
        {
            simulationSystemBuilder = null;
            vpuBuilder = null;
            experimentBuild = null;
            buildCompletedHandler = null;
        }

        #region TargetBuilder related methods

        /// <summary>
        /// Gets the state of the current TargetBuilder.
        /// </summary>
        /// <value>
        /// The state.
        /// </value>
        [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]
        public BuildState TargetBuilderState
        {
            // A builder that reports Undefined counts as Ready. With no builder, the state last
            // stored by ResetBuild or StopBuild is returned. The system builder takes precedence
            // over the VPU builder.
            get
            {
                BuildState result = internalBuildState;

                if (simulationSystemBuilder != null)
                {
                    result = simulationSystemBuilder.State;

                    if (result == BuildState.Undefined)
                    {
                        result = BuildState.Ready;
                    }
                }
                else if (vpuBuilder != null)
                {
                    result = vpuBuilder.State;

                    if (result == BuildState.Undefined)
                    {
                        result = BuildState.Ready;
                    }
                }

                return result;
            }
        }
        /// <summary>
        /// Returns the submitted message only for an unknown TSM, a missing default compiler or a
        /// failed container export. It returns null when the build starts, or when it is refused
        /// because of the licence or a running build. A null buildObject builds the active
        /// experiment of the active project.
        /// </summary>
        public IMessage StartBuild(SimulationBase buildObject)
        {
            IMessage failedBuild = null;

            if (CheckIfBuildAllowed())
            {
                try
                {
                    // Initialize GUI commands
                    GuiCommandHelper.InitializeGuiCommandsForStartBuild();

                    entityToBuild = buildObject;

                    if (buildObject != null)
                    {
                        experimentBuild = buildObject.Experiment();
                    }
                    else
                    {
                        experimentBuild = simulatorControlPart.RpProjectManager.Projects.Active.GetActiveExperiment();

                        buildObject = experimentBuild;
                    }

                    if (experimentBuild == null)
                    {
                        string parameterLinkInfo = MessageForwarder.EncodeParameterLinkInfo("entity", simulatorControlPart.RpProjectManager.Projects.Active);
                        new NoExperimentFoundMessage(simulatorControlPart.RpProjectManager.Projects.Active.Name, parameterLinkInfo).Submit();
                        throw new NoActiveExperimentException();
                    }

                    // The system builder must exist before
                    // InitSimulationSystemBuilderWithBuildObject, because every VPU builder is
                    // added to it.
                    simulationSystemBuilder = SystemBuilderAccess.SystemBuilderInstance.CreateSimulationSystemBuilder(SimulationSystemAccess.GetFullyQualifiedOsaFileName(experimentBuild.SimulationSystem));

                    experimentBuild.GeneratedStimulusVariables.Clear();

                    // Initialize Simulation System instance with SimulationSystem data.
                    SimulationOutput.WriteLine();
                    SimulationOutput.WriteLine("Initializing target VPU(s) ... ");
                    InitSimulationSystemBuilderWithBuildObject(buildObject);
                    SimulationOutput.WriteLine("... done");
                    SimulationOutput.WriteLine();

                    // Set properties of SimulationSystem.
                    string simAppTargetFolder = SimulationSystemAccess.GetPathToOsaFile(experimentBuild.OwnerSystemValue);
                    SetSimulationSystemProperties(experimentBuild.SimulationSystem, simAppTargetFolder);

                    // deactivate the MessageForwarder during build, because the MF expects root messages.
                    OffSimTransferMessage.ExpectRootMessage = true;
                    ApplicationStateManager.GetInstance().RequestSimulatorState(SimulatorStateEnum.BuildApplicationStarted);

                    // Assigned only once, because the handler field is static and survives earlier
                    // builds until ReleaseObjects clears it.
                    if (buildCompletedHandler == null)
                    {
                        buildCompletedHandler = OnBuildCompleted;
                    }

                    // Set build process to is running in SimulationSystem
                    experimentBuild.IsBuildProcessRunning = true;
                    SimulationSystemAccess.CreatePathToOsaFile(experimentBuild.OwnerSystemValue);

                    // Close the session on the OSA file while the builder writes it; it is
                    // registered again when the build ends or fails.
                    SimulationSystemAccess.DeRegisterSession();

                    // The events are connected right before Build starts. The catch block
                    // disconnects them again on any failure.
                    SystemBuilderAccess.ConnectEvents();

                    // Start simulation system builder process
                    simulationSystemBuilder.Build(buildCompletedHandler);
                }
                catch (Exception exception)
                {
                    // escape: stop the build process since an exception occured
                    if (experimentBuild != null)
                    {
                        experimentBuild.IsBuildProcessRunning = false;
                        SimulationSystemAccess.RegisterSession(experimentBuild.SimulationSystem, false);

                        if (exception is UnknownTsmException)
                        {
                            var e = exception as UnknownTsmException;
                            failedBuild = new UnknownTsmMessage(e.TsmString).Submit().SubmittedMessage;
                        }
                        else if (exception is NoDefaultCompilerSpecifiedException)
                        {
                            var e = exception as NoDefaultCompilerSpecifiedException;
                            failedBuild =
                                new NoDefaultCompilerSpecifiedErrorMessage(e.Vpu.Name,
                                    MessageForwarder.EncodeParameterLinkInfo("entity", e.Vpu)).Submit().SubmittedMessage;
                        }
                        else if (exception is ContainerExportFailedException)
                        {
                            failedBuild = new VecuContainerExportFailedMessage().Submit().SubmittedMessage;
                        }

                        new UnableToBuildMessage().Submit();

                        // If exception is a VEOS-Exception, create Message Logging entry.
                        if (exception as BaseException == null &&
                            exception as OffSimBaseException == null)
                        {
                            new ExceptionMessage(exception.Message + Environment.NewLine + "Stacktrace:" +
                                                 Environment.NewLine + exception.StackTrace).Submit();
                        }

                        // Ensuring log file messages containing some context even if the detailed
                        //  error message is hidden in the message browser.
                        SimulationOutput.WriteLine();
                        SimulationOutput.WriteLine(
                            "Unable to build AUTOSAR system. See message browser or SystemDesk log-file for further details.");
                    }

                    // Also without an experiment, the commands leave the build-started state and
                    // the part's build-running state is cleared, so another build can be started.
                    GuiCommandHelper.ResetGuiCommandsForStartSimulation();
                    GuiCommandHelper.SetGuiCommandsForStartBuild();
                    simulatorControlPart.SetBuildDone();

                    ApplicationStateManager.GetInstance().RequestSimulatorState(SimulatorStateEnum.Ready);
                    SystemBuilderAccess.DisconnectEvents();
                }
            }
            return failedBuild;
        }

        /// <summary>
        /// Only the system builder is dropped here. A VPU builder left from a previous build can
        /// still decide TargetBuilderState.
        /// </summary>
        public void ResetBuild()
        {
            simulationSystemBuilder = null;

            internalBuildState = BuildState.Ready;
        }

        /// <summary>
        /// Stops whichever builder is active, then drops both builders, so TargetBuilderState
        /// reports Aborted afterwards.
        /// </summary>
        public void StopBuild()
        {
            if (simulationSystemBuilder != null)
            {
                simulationSystemBuilder.Stop();
            }
            else if (vpuBuilder != null)
            {
                vpuBuilder.Stop();
            }

            simulationSystemBuilder = null;
            vpuBuilder = null;

            internalBuildState = BuildState.Aborted;
        }

        /// <summary>
        /// Abort the build process.
        /// </summary>
        /// <param name="millisecondsTimeout">The maximum timespan (in milliseconds) to wait, until the build will be aborted - use zero (0) to wait previous builds to complete.</param>
        /// <exception cref="VeosObjectNotFoundException">Thrown in case no build process is running.</exception>
        public void Abort(uint millisecondsTimeout)
        {
            // Throws NullReferenceException if no system build was started or after StopBuild or
            // ResetBuild.
            simulationSystemBuilder.Abort(millisecondsTimeout);
        }
        #endregion

        #region Init TargetBuilder
        private void InitSimulationSystemBuilderWithBuildObject(SimulationBase buildObject)
        {
            // Validates the simulation system of the owner's first experiment, so that list must
            // not be empty.
            SimulatorControlUtilities.Validate(buildObject.OwnerSystemValue.Experiments[0].SimulationSystem); // Workaround for incomplete entity model (may affect the entity deserialization)

            if (buildObject is Vpu)
            {
                var vpu = buildObject as Vpu;
                // For a single VPU, progress and error events come from that VPU builder. The
                // system builder's events are not subscribed.
                vpuBuilder = InitVpuBuilderWithVpu(vpu);
                entityToBuild = vpu;

                vpuBuilder.BuildProgressChanged += OnBuildProgressChanged;
                vpuBuilder.GenerationError += OnGenerationError;
            }
            else if (buildObject is SimulationSystem || buildObject is Experiment)
            {
                SimulationSystem ss;

                if (buildObject is Experiment)
                {
                    ss = (buildObject as Experiment).SimulationSystem;
                }
                else
                {
                    ss = buildObject as SimulationSystem;
                }

                // Iterate through each Vpu in the SimulationSystem and fill VpuBuilderCollection.
                foreach (Vpu simulatorVpu in ss.Vpus)
                {
                    InitVpuBuilderWithVpu(simulatorVpu);
                }

                simulationSystemBuilder.BuildProgressChanged += OnBuildProgressChanged;
                simulationSystemBuilder.GenerationError += OnGenerationError;
            }
        }

        /// <summary>
        /// Sets properties of the target builder. 
        /// </summary>
        /// <param name="simulationSystem">The simulation system.</param>
        /// <param name="simAppTargetFolder">The path to the folder where the OSA file should be generated.</param>
        private void SetSimulationSystemProperties(SimulationSystem simulationSystem, string simAppTargetFolder)
        {
            simulationSystemBuilder.Name = string.IsNullOrWhiteSpace(simulationSystem.Name) ? Resources.DefaultTextUnknown : simulationSystem.Name;
            simulationSystemBuilder.Author = string.IsNullOrWhiteSpace(simulationSystem.Author) ? Resources.DefaultTextUnknown : simulationSystem.Author;
            simulationSystemBuilder.Description = string.IsNullOrWhiteSpace(simulationSystem.Description) ? Resources.DefaultTextNone : simulationSystem.Description;
            simulationSystemBuilder.TargetDirectory = simAppTargetFolder;
            simulationSystemBuilder.EnableLogging = SimulationPreferences.EnableLogging;
        }

        /// <summary>
        /// Check whether it's possible to build a simulation system. 
        /// </summary>
        private bool CheckIfBuildAllowed()
        {
            if (!LicenseHelper.CheckBuildLicense())
            {
                // a message will be displayed by the license check call if no build license is present
                return false;
            }

            // Reads the state before ResetBuild clears the builder, so a build that is still
            // running is detected.
            if (TargetBuilderState == BuildState.Running)
            {
                MessageForwarder.Submit(new BuildRunningMessage());
                return false;
            }

            // Reset the builders - this is needed to start a new build process.
            ResetBuild();

            return true;
        }

        private IVpuBuilder InitVpuBuilderWithVpu(Vpu vpu)
        {
            EcuConfiguration ecuConfiguration = SimulatorControlUtilities.GetEcuConfigurationFromVpu(vpu);
            SimulatorControlUtilities.Validate(ecuConfiguration); // Workaround for incomplete entity model (may affect the entity deserialization)

            // determine ecu configuration path
            string ecuConfPath = GetWorkingDirectoryOfEcuConfiguration(ecuConfiguration);
            // The container file is named after the ECU configuration and lives in that
            // configuration's working directory, so the export overwrites the file from the
            // previous build.
            string tmpContainerPath = Path.Combine(ecuConfPath, string.Format("{0}{1}", ecuConfiguration.Name, Resources.VEcuImplementationContainerFileFormat));

            // export V-ECU implemenation container
            bool exportSucceeded;
            try
            {
                // Any exception from the export is treated like a false result, so every failure
                // reaches the caller as ContainerExportFailedException.
                exportSucceeded = simulatorControlPart.RpContainerManagement.ExportVEcuContainer(ecuConfiguration, tmpContainerPath, true, true);
            }
            catch (Exception)
            {
                exportSucceeded = false;
            }

            if (!exportSucceeded)
            {
                throw new ContainerExportFailedException("The export of the V-ECU container failed");
            }

            // Create new vpu builder for given VPU
            IVpuBuilder builder = simulationSystemBuilder.AddNewVpuBuilder(tmpContainerPath, vpu.Id);
            builder.PreserveIdentificationData = true;

            // fill buildsettings
            // fix bug No. 29770: xcp buffer size has to be determined by the ModelExperiment
            builder.BuildSettings.ExternalXcpServiceInstance.BufferSize = (ushort)vpu.XcpTargetBufferSize;
            builder.BuildSettings.InternalXcpServiceInstance.BufferSize = (ushort)vpu.XcpTargetBufferSize;

            // fix bug No. 27887: xcp port has to be determined by the ModelExperiment
            builder.BuildSettings.InternalXcpServiceInstance.TcpPort = GetVpuXcpPort(vpu, vpu.XcpPort1, true);
            builder.BuildSettings.ExternalXcpServiceInstance.TcpPort = GetVpuXcpPort(vpu, vpu.XcpPort2, false);
            builder.BuildSettings.ExternalXcpServiceInstance.Enabled = true;
            builder.BuildSettings.InternalXcpServiceInstance.Enabled = true;

            // set the TimerOffset, TimerDrift and the SerialCommunicationPortId, so they will be available at runtime as USER_XCP-CANVariables.
            builder.RuntimeSettings.SerialCommunicationPortId = (byte)((int)vpu.PilCommunicationPort + 1);
            builder.RuntimeSettings.TimerDrift = vpu.Drift;
            builder.RuntimeSettings.TimerOffSet = vpu.Offset;

            builder.Name = string.IsNullOrWhiteSpace(vpu.Name) ? Resources.DefaultTextUnknown : vpu.Name;
            builder.Author = string.IsNullOrWhiteSpace(vpu.Author) ? Resources.DefaultTextUnknown : vpu.Author;
            builder.Description = string.IsNullOrWhiteSpace(vpu.Description) ? Resources.DefaultTextNone : vpu.Description;

            string tsm = vpu.Tsm;

            if (string.IsNullOrWhiteSpace(tsm))
            {
                // A blank TSM on the VPU falls back to a derived one. An unknown TSM still ends
                // the build through the exception below.
                tsm = SimulatorControlUtilities.GetCorrectTsm(vpu);
            }

            var tsmInformation = TsmInformationHelper.GetTsmForTsmString(tsm);

            if (tsmInformation != null)
            {
                builder.BuildSettings.TargetBoardName = tsmInformation.TargetBoard;
                builder.BuildSettings.CompilerName = tsmInformation.CompilerName;

                if (!string.IsNullOrWhiteSpace(tsmInformation.CompilerVersion))
                {
                    // System.Version throws on a string that is not in a valid version format. An
                    // empty or whitespace version leaves the compiler version unchanged.
                    builder.BuildSettings.CompilerVersion = new Version(tsmInformation.CompilerVersion);
                }
            }
            else
            {
                // The TSM text is passed along so the StartBuild catch block can report which TSM
                // string was not recognised.
                throw new UnknownTsmException(MessageForwarder.GetMessageText(new UnknownTsmMessage(tsm)), tsm);
            }

            // The baud rate is mapped by enum member name, not by numeric value. Enum.Parse throws
            // if PilCommunicationBaudRate has no member with that name.
            builder.BuildSettings.SerialCommunicationBaudRate = (PilCommunicationBaudRate)Enum.Parse(typeof(PilCommunicationBaudRate), vpu.PilSerialBaudRate.ToString());

            // Set target directory
            builder.TargetDirectory = GetWorkingDirectoryOfVpu(vpu);
            // The message buffer size is fixed at 255 whatever the preferences say.
            builder.BuildSettings.EnableMessageService = true; // use a fix buffer of 255 so the preferences will be working
            builder.BuildSettings.MessageBufferSize = 255;

            builder.BuildSettings.EnableDebugMessages = SimulationPreferences.EnableLogging;

            // Setup CodeSizeAnalysis, Code Coverage 
            builder.CodeAnalysisSettings.EnableCodeSizeAnalysis = vpu.GenerateCodesizeInformation;
            builder.CodeAnalysisSettings.EnableCodeCoverageAnalysis = vpu.EnableCodeCoverage;
            builder.CodeAnalysisSettings.CodeCoverageOutputDirectory = vpu.CodeCoveragePath;

            // Setup Makefilepackage.
            var makePackage = builder.CreateNewMakePackage<ILifecycleMakePackage>();
            makePackage.CompilerOptions = vpu.CompilerOptions;

            // Create the DsIdBusConfiguration if the configuration is valid
            XmlDocument busConfig = TargetBuilderFactory.GetFirstDsIdBusIfConfiguration(vpu);

            // Setup stimulation source files.
            TargetBuilderFactory.SetupStimulationCodeFiles(vpu, makePackage, ecuConfPath, builder.TargetDirectory);

            // Setup source files
            TargetBuilderFactory.SetupSourceFiles(vpu, makePackage, builder.TargetDirectory);

            // Add makefile package to additonal imports list.
            builder.AddAdditionalImport(makePackage);
            if (busConfig != null)
            {
                builder.AddAdditionalImport(busConfig);
            }

            return builder;
        }

        /// <summary>
        /// Starts at the project root folder. The system's working directory is applied first and
        /// the ECU configuration's own one after it, so the configuration's setting wins. A
        /// relative path is combined with the result built so far; a rooted path replaces it.
        /// </summary>
        private string GetWorkingDirectoryOfEcuConfiguration(EcuConfiguration ecuConfiguration)
        {
            string result = SimulatorControlUtilities.DetermineProjectRootFolder(simulatorControlPart.RpProjectManager.Projects.Active);

            if (ecuConfiguration.OwnerSystemValue.IdeProjectConfigData != null)
            {
                string workingDirectory = ecuConfiguration.OwnerSystemValue.IdeProjectConfigData.WorkingDirectory;
                if (!string.IsNullOrWhiteSpace(workingDirectory))
                {
                    result = Path.IsPathRooted(workingDirectory) ? workingDirectory : Path.Combine(result, workingDirectory);
                }
            }

            if (ecuConfiguration.IdeProjectConfigData != null)
            {
                string workingDirectory = ecuConfiguration.IdeProjectConfigData.WorkingDirectory;
                if (!string.IsNullOrWhiteSpace(workingDirectory))
                {
                    result = Path.IsPathRooted(workingDirectory) ? workingDirectory : Path.Combine(result, workingDirectory);
                }
            }

            return result;
        }

        private string GetWorkingDirectoryOfVpu(Vpu vpu)
        {
            return Path.GetFullPath(vpu.WorkingDirectory);
        }
        private static ushort GetVpuXcpPort(Vpu vpu, ushort xcpPort, bool isInternalPort)
        {
            // Explicit ports of 1024 or more are used as given; lower values are replaced by a
            // port derived from the VPU's position in its simulation system.
            if (xcpPort >= 1024)
            {
                return xcpPort;
            }

            int vpuIndex = 0;
            var vpuOwner = vpu.Owner as SimulationSystem;
            if (vpuOwner != null)
            {
                // IndexOf returns -1 when the VPU is not in the owner's list; that case is handled
                // below.
                vpuIndex = vpuOwner.Vpus.IndexOf(vpu);

                if (vpuIndex < 0)
                {
                    // Not found in the owner's list: use the position one past the last VPU, so
                    // the fallback ports follow those of the existing VPUs.
                    vpuIndex = vpuOwner.Vpus.Count;
                }
            }

            // last vpu XCP port + 2
            if (isInternalPort)
            {
                // Each VPU gets an even/odd port pair: the internal port is even and the external
                // port is the next odd number. Example: the VPU at index 3 gets 30006 and 30007. A
                // port below 1024 counts as "not set" and triggers this fallback.
                return Convert.ToUInt16(30000 + vpuIndex * 2);
            }
            return Convert.ToUInt16(30001 + vpuIndex * 2);
        }
        #endregion

        #region OnBuildStart and OnBuildEnd event handler
        private void OnBuildProgressChanged(uint percent)
        {
            if (!shutDownCalled)
            {
                // Runs asynchronously on the UI thread, so the builder thread does not wait for
                // the progress bar update.
                MainThreadInvoker.BeginInvoke((VoidVoidDelegate)delegate
                {
                    GuiCommandHelper.SetNewBuildProgressBarValue(percent);
                });
            }
        }

        private void OnGenerationError(object sender, Exception e)
        {
            if (!shutDownCalled)
            {
                SimulationOutput.WriteLine();
                SimulationOutput.WriteLine("================================================================");
                SimulationOutput.WriteLine("Build finished with Error ");
                SimulationOutput.WriteLine("================================================================");

                // Reset build process flag set in the SimulationSystem
                if (experimentBuild != null)
                {
                    experimentBuild.IsBuildProcessRunning = false;
                    SimulationSystemAccess.RegisterSession(experimentBuild.SimulationSystem, false);
                }

                // Both fields are cleared before the UI callback, which does not read them.
                experimentBuild = null;
                entityToBuild = null;

                // Runs synchronously on the main thread, because it touches GUI commands and
                // message handling.
                MainThreadInvoker.Invoke((VoidVoidDelegate)(() =>
                    {
                        simulatorControlPart.BuildRootMessage = MessageForwarder.CreateMessageHelper(OffSimTransferMessage.LastRootMessage);

                        new UnableToBuildMessage().Submit();

                        // If exception is a VEOS-Exception, create Message Logging entry.
                        if (e as BaseException == null &&
                            e as OffSimBaseException == null)
                        {
                            new ExceptionMessage(e.Message + Environment.NewLine + "Stacktrace:" +
                                                 Environment.NewLine + e.StackTrace).Submit();
                        }

                        // Ensuring log file messages containing some context even if the detailed
                        //  error message is hidden in the message browser.
                        SimulationOutput.WriteLine();
                        SimulationOutput.WriteLine(
                            "Unable to build AUTOSAR system. See message browser or SystemDesk log-file for further details.");

                        GuiCommandHelper.ResetGuiCommandsForStartSimulation();
                        GuiCommandHelper.SetGuiCommandsForStartBuild();

                        simulatorControlPart.SetBuildDone();

                        ApplicationStateManager.GetInstance().RequestSimulatorState(SimulatorStateEnum.Ready);
                    }));
            }
        }

        private void OnBuildCompleted(ISimulationSystemBuildResult simulationSystemBuildResult, BuildState resultState)
        {
            if (!shutDownCalled)
            {
                // On success the blank line is left out before the summary banner.
                if (resultState != BuildState.Passed)
                {
                    SimulationOutput.WriteLine();
                }

                SimulationOutput.WriteLine("================================================================");
                SimulationOutput.WriteLine("Build finished with state " + resultState.ToString().ToUpper());
                SimulationOutput.WriteLine("================================================================");

                // Reset build process flag set in the SimulationSystem class
                bool setGuiCommandsForSimulationStart = false;

                if (experimentBuild != null)
                {
                    experimentBuild.IsBuildProcessRunning = false;

                    if (resultState == BuildState.Passed)
                    {
                        // We do not set Simulatable to false, if the Buildobject is a VPU.
                        // Because if the Vpu Build was successfull and there is one Experiment,
                        // the Experiment could be simulatable.
                        if (!(entityToBuild is Vpu))
                        {
                            experimentBuild.Built = true;
                            setGuiCommandsForSimulationStart = true;
                        }
                        else if (experimentBuild.Built && SimulationSystemAccess.OsaFileExists(experimentBuild.SimulationSystem))
                        {
                            setGuiCommandsForSimulationStart = true;
                        }

                        MainThreadInvoker.Invoke((VoidVoidDelegate)(() => SimulationSystemAccess.RefreshSimulationSystemAfterSuccessfulBuild(experimentBuild.SimulationSystem)));
                    }
                    else
                    {
                        SimulationSystemAccess.RegisterSession(experimentBuild.SimulationSystem, false);
                    }
                }

                // Update GUI
                MainThreadInvoker.Invoke((VoidVoidDelegate)(() =>
                    {
                        simulatorControlPart.BuildRootMessage = MessageForwarder.CreateMessageHelper(OffSimTransferMessage.LastRootMessage);

                        if (setGuiCommandsForSimulationStart)
                        {
                            if (experimentBuild != null)
                            {
                                GuiCommandHelper.SetGuiCommandsForDownloadSimulation(experimentBuild);
                            }
                        }
                        else
                        {
                            GuiCommandHelper.ResetGuiCommandsForStartSimulation();
                        }

                        GuiCommandHelper.SetGuiCommandsForStartBuild();

                        simulatorControlPart.SetBuildDone();
                        ApplicationStateManager.GetInstance().RequestSimulatorState(SimulatorStateEnum.Ready);
                    }));

                // After a failed build, the experiment and the entity stay referenced for later
                // use.
                if (experimentBuild != null && resultState == BuildState.Passed)
                {
                    // Reset information about simulation system build object only if the build was successful.
                    // This gives the user the possibility to start the autocreation builder which needs a reference
                    // to "the last build object" in addition with the information printed to the console.
                    // Also the user may be want to switch the hex-Flag of a message logging variable or a parameter
                    // that is part of the synthesized interface.
                    experimentBuild = null;
                    entityToBuild = null;
                }
            }
        }
        #endregion
    }
}
