using torneTec.SystemDesk.Core;
using torneTec.SystemDesk.Entities.EntityFoundation.Core;
using torneTec.SystemDesk.Entities.Projects;
using torneTec.SystemDesk.Entities.Simulations;
using torneTec.SystemDesk.Entities.Simulations.Utilities;
using torneTec.SystemDesk.Components.SimulatorControl.Exceptions;
using torneTec.SystemDesk.Components.SimulatorControl.Messages;
using torneTec.Veos.Common.Components.DataLogger;
using torneTec.Veos.Common.Components.ExperimentationSupport;
using torneTec.Veos.Common.Components.VeosAccess;
using torneTec.Veos.Common.Libraries.VeosCore;
using System;
using System.Collections.Generic;
using System.Linq;

namespace torneTec.SystemDesk.Components.SimulatorControl.Internal {
    
    /// <summary>
    /// Contains code for initializing the simulator. Code to be shared between different types of simulation
    /// starts is implemented here.
    /// 
    /// Must only be called within a main thread.
    /// </summary>
    static class SimulatorInitializer {
        #region Types

        /// <summary>
        /// The result is deleted through this delegate so the call can be marshalled to the main
        /// thread.
        /// </summary>
        private delegate void EntityDeleter(BaseElement entity); // Used for method calls on entity in main thread context.

        #endregion


        #region Data

        /// <summary>
        /// This is shared static state; the class is meant to be used from the main thread only, so
        /// it is not guarded.
        /// </summary>
        private static uint resultCounter = 0; // Used when trying to find a new unique name when result name is already in use.

        private static List<Calibratable> activeCalibratables; // List of all active calibratables.
        private static List<Calibratable> copyOfCalibratables; // List of all copy of calibratables.

        private static List<Measurement> activeMeasurements; // List of all active measurements.
        private static List<Measurement> copyOfMeasurements; // List of all copy of measurements. Tracked in the result.

        private static List<StimulusVariable> activeStimulusVariables; // List of all active stimulus variables.
        private static List<StimulusVariable> copyOfStimulusVariables; // List of all copy of stimulus variables. Tracked in the result.

        private static EntityDeleter entityDeleter; // Used when deleting entites in main thread context.

        #endregion

        #region Properties
        
        public static SimulationPreferencesControl SimulationPreferencesControl { private get; set; }

        /// <summary>
        /// Gets and sets the <see cref="SimulatorControlPart"/> instance.
        /// </summary>
        internal static SimulatorControlPart SimulatorControlPart { get; set; }

        #endregion Properties

        #region Methods

        /// <summary>
        /// Releases objects currently holded.
        /// </summary>
        public static void ReleaseObjects() {
            // Only the references are dropped; no entity is deleted and no event handler is
            // detached.
            activeCalibratables = null;
            copyOfCalibratables = null;
            activeMeasurements = null;
            copyOfMeasurements = null;
            activeStimulusVariables = null;
            copyOfStimulusVariables = null;
        }


        /// <summary>
        /// Goes through all simulation initialization steps that are required whatever the simulation type.
        /// This method must be called before the simulator is initialized and started.
        /// API users are not meant to call this method or the methods called within this method.
        /// </summary>
        /// <param name="simulation">The simulation to go through initialization steps for.</param>
        /// <param name="activeResult">An existing result in which the simulation logged data or
        /// a result which was newly created within the simulation start.</param>
        public static void PrepareToStart(Simulation simulation, out Result activeResult) {
            // An entity that is already deleted cannot be prepared; this is checked before any
            // logger or result state is touched.
            if (simulation.IsDeleted) {
                throw new InvalidEntityException();
            }

            var configuration = FindEntities.FindSimulationConfiguration(simulation);
            SimulatorControlUtilities.Validate(configuration);

            Experiment experiment = simulation.Experiment();
            var simulationSystem = experiment.SimulationSystem;
            SimulatorControlUtilities.Validate(simulationSystem);

            // Both are assigned inside the try block, and the catch block uses the store's null
            // state to decide whether it has anything to roll back.
            IResultStore resultStore = null;
            activeResult = null;
            try {
                // Initialize data logging. Must be done before starting the simulation because the Datalogging Component needs resources when simulation execution is observed.
                InitializeDataLogger(simulation, configuration);

                // Validation runs after data logger preparation, so a failed validation throws
                // with the logger already prepared for this simulation.
                ValidateSimulationVariables(simulation);

                // By this time, it is assumed that the simulation config selected in the Simulation Start Options dialog is activated as simulation config.
                // So need to create a copy of this config for result.
                Configuration copyConfiguration = configuration.DeepCopy() as Configuration;

                // Get the pool measurements list.
                // The order of the measurements in this list determines the order of the data received from the application.
                activeMeasurements = EntityListHelpers.MeasurementsList(simulation, true);

                // Get the pool calibratables list.
                activeCalibratables = EntityListHelpers.CalibratablesList(simulation);

                // Get the pool stimulus variables list.
                activeStimulusVariables = EntityListHelpers.StimulusVariablesList(simulation, true);

                // Create new result.
                activeResult = simulation.Results.AddNewTransientResult();

                // Result keeps without the simulation platform components used during simulation.
                // This is how SystemDesk keeps configurations entities in the results.
                activeResult.Configuration = copyConfiguration;

                // The data logger keeps one experiment store per experiment id; a second run of
                // the same experiment reuses the store instead of creating a duplicate.
                if(!ExperimentationSupportAccess.DataLoggerInstance.ExperimentStores.ContainsKey(experiment.Id)) {
                    ExperimentationSupportAccess.DataLoggerInstance.CreateExperimentStore(experiment.Id);
                }
                else {
                    ExperimentationSupportAccess.DataLoggerInstance.ActivateExperimentStore(experiment.Id);
                }

                // The result store is keyed by the result id; OnResultNotifyDeleted and the store
                // deletion handler both rely on this one-to-one mapping between result and store.
                resultStore = ExperimentationSupportAccess.DataLoggerInstance.ActiveExperimentStore.ResultStores.AddNew(activeResult.Id, simulation.Id);

                // Result assumes that the directory in file system will be removed.
                activeResult.NotifyDeleted += OnResultNotifyDeleted;

                // Results shouldn't allow to change variables because validation there is not yet supported.
                // However copies of simulation related entities are needed for results.
                IDictionary<Guid, VariableFolder> foldersMappingTable;
                // The mapping table links each original folder id to its copy; it is needed to
                // redirect measurements to the copied folders.
                List<VariableFolder> copyOfVariableFolders = EntityListHelpers.CopyAllFoldersForTheSimulation(simulation, out foldersMappingTable);

                // It's needed to create mapping by the id of the original entities to reassign variable lists.
                copyOfMeasurements = EntityListHelpers.MeasurementsList(copyOfVariableFolders); // Used for result.
                copyOfCalibratables = EntityListHelpers.CalibratablesList(copyOfVariableFolders); // Used for result.
                copyOfStimulusVariables = EntityListHelpers.StimulusVariablesList(copyOfVariableFolders); // Used for result.

                // Measurements need to track measured values over a simulation, which they can't 
                // if they are connected to simulation entities. Change measurements so that they are not connected to 
                // a simulation anymore.
                MeasurementsHandler.InitializeMeasurements(activeMeasurements, copyOfMeasurements, foldersMappingTable);

                // Result has folders before the system is set. Variable list (associations) can be set for variables right away.
                // During a simulation, users are allowed to create new folders and/or move variables between them.
                // This is result-related activity.
                foreach (VariableFolder variableFolder in copyOfVariableFolders) {
                    activeResult.AddVariablesFolder(variableFolder);
                }

                // Get copy of the simulation system (deep copy).
                SimulationSystem copySimulationSystem = EntityCopyHelpers.SimulationSystemDeepCopy(activeResult, simulationSystem, copyOfMeasurements, copyOfCalibratables, copyOfStimulusVariables);

                // The copied system refers only to the copied variables, so later changes to the
                // pool do not reach the result.
                activeResult.SimulationSystem = copySimulationSystem;

                // Assign new date time.
                DateTime currentTime = DateTime.Now;
                activeResult.DateTime = currentTime;

                // Generate result name.
                String resultName = SimulatorControlUtilities.CreateResultName(currentTime);
                // The counter is shared static state and is reset on every start, so suffix
                // numbering always begins at 1 for each new result.
                resultCounter = 0;
                // The first attempt uses the bare generated name; only on failure are suffixes
                // "_1", "_2" and so on tried, up to "_1024". For example, if "Name" and "Name_1"
                // are taken, the result becomes "Name_2".
                if(!activeResult.TrySetName(resultName)) {
                    bool nameSet;
                    do {
                        resultCounter++;
                        nameSet = activeResult.TrySetName(resultName + "_" + resultCounter);
                    } while(!nameSet && resultCounter < 1024u);

                    // The loop stops either on a successful TrySetName or when the counter reaches
                    // 1024; only when the last attempt failed too is the name not set.
                    if(!nameSet) {
                        throw new SimulatorInitializationException("Unable to set result name.");
                    }
                }

                // Initialize calibratables: The value written in the pool for target calibratables must be written to the target.
                CalibratablesHandler.InitializeTargetCalibratables(activeCalibratables);

                // Initialize stimulus variables.
                // Initial value must be written to target for stimulus variables.
                StimulusVariablesHandler.InitializeStimulusVariables(activeStimulusVariables);

                // Configure simulation.
                SimulationAccess.SimulatorKernel.Simulation.SimulationName = simulation.Name;
                SimulationAccess.SimulatorKernel.Simulation.SimulationId = simulation.Id;                
            }
            catch(Exception ex) {
                // The result store is only created after the result exists, so a non-null store
                // means the experiment store for this experiment id is present and the lookup by
                // key cannot miss.
                if(resultStore != null) {
                    ExperimentationSupportAccess.DataLoggerInstance.ExperimentStores[experiment.Id].ResultStores.Remove(resultStore.Id);
                }

                // In case an exception occured check if we must cleanup used entities
                // to avoid leaving these unused entities around in the pool e.g. measurements.
                if(copyOfMeasurements != null) {
                    // Only the copies made for the result are deleted here; the active pool
                    // variables are left in place. Entities already deleted are skipped so Delete
                    // is never called twice.
                    foreach(Measurement measurement in copyOfMeasurements) {
                        if (!measurement.IsDeleted) {
                            measurement.Delete();
                        }
                    }
                }
                if(copyOfCalibratables != null) {
                    foreach(Calibratable calibratable in copyOfCalibratables) {
                        if(!calibratable.IsDeleted) {
                            calibratable.Delete();
                        }
                    }
                }
                if(copyOfStimulusVariables != null) {
                    foreach(StimulusVariable stimulusVariable in copyOfStimulusVariables) {
                        if(!stimulusVariable.IsDeleted) {
                            stimulusVariable.Delete();
                        }
                    }
                }
                
                // Every exception is rethrown, so the caller never goes on with a partly prepared
                // result whose store was removed above. Rethrowing with "throw ex" resets the
                // stack trace to this method.
                throw ex;
            }
        }


        /// <summary>
        /// Updates measurement information in pool and results.
        /// </summary>
        public static void UpdateMeasurementEntities() {
            // Both the pool measurements and their result copies are updated; calling this before
            // PrepareToStart, or after ReleaseObjects, passes null lists.
            MeasurementsHandler.UpdateMeasurementEntities(activeMeasurements);
            MeasurementsHandler.UpdateMeasurementEntities(copyOfMeasurements);
        }


        /// <summary>
        /// Updates the calibratables in the pool and the copies of calibratable in the result.
        /// </summary>
        public static void UpdatePoolAndResultCalibratables() {
            // Calls made after ReleaseObjects pass null lists, because ReleaseObjects clears all
            // six lists.
            CalibratablesHandler.UpdateCalibratableEntities(activeCalibratables, copyOfCalibratables);
        }


        /// <summary>
        /// Updates the stimulus variables in the pool and the copies of stimulus variable in the result.
        /// </summary>
        public static void UpdatePoolAndResultStimulusVariables() {
            StimulusVariablesHandler.UpdateStimulusVariableEntities(activeStimulusVariables, copyOfStimulusVariables);
        }


        /// <summary>
        /// Updates target calibratables and stimulus variables.
        /// </summary>
        public static void UpdateTargetCalibratablesAndStimulusVariables() {
            CalibratablesHandler.UpdateTargetCalibratables(activeCalibratables);
            StimulusVariablesHandler.UpdateStimulusVariables(activeStimulusVariables);
        }

        /// <summary>
        /// Resets measurements tracked in the pool after finishing a simulation.
        /// </summary>
        public static void ResetMeasurements() {
            // This throws if PrepareToStart has not filled the list or ReleaseObjects has cleared
            // it.
            foreach(Measurement measurement in activeMeasurements) {
                if(!measurement.IsDeleted) {
                    measurement.LogVariableId = Guid.Empty;
                }
            }
        }


        /// <summary>
        /// Sets the simulation preferences in the Veos kernel.
        /// </summary>
        /// <param name="simulation">The simulation to use to set signal reading time or step time.</param>
        public static void SetSimulationPreferences(Simulation simulation) {
            UpdateSimulationPrefrencesFromConfiguration(simulation);

            SimulationAccess.SimulatorKernel.Simulation.EnableLogging = SimulationPreferences.EnableLogging;
            SimulationAccess.SimulatorKernel.Simulation.EnableBusLogging = SimulationPreferences.GenerateBusMessageLog;
            SimulationAccess.SimulatorKernel.Simulation.EnableRealTimeSimulation = SimulationPreferences.RealTimeSimulation;
            SimulationAccess.SimulatorKernel.Simulation.RealTimeAccelerationFactor = SimulationPreferences.RealTimeAccelerationFactor;
            // This is reset on every call so a step time from an earlier run never carries over
            // when the preferences no longer hold a valid one.
            SimulationAccess.SimulatorKernel.Simulation.StepTime = 0; // Just the default value is applied before checking if a value is set initially in preferences.

            // Zero, negative, infinite and NaN step times fail this test and leave the step time
            // at 0 as set above.
            if(SimulationPreferences.StepTime > 0 && SimulationPreferences.StepTime < double.PositiveInfinity) {
                SimulationAccess.SimulatorKernel.Simulation.StepTime = SimulationPreferences.StepTime;
            }
        }

        
        /// <summary>
        /// Update the simulation preferences from the configuration of the simulation.
        /// </summary>
        /// <param name="simulation">The simulation to use to update the simulation preferences from its configuration.</param>
        /// <exception cref="InvalidEntityException">Entity is not valid to be used.</exception>
        private static void UpdateSimulationPrefrencesFromConfiguration(Simulation simulation) {
            var configuration = FindEntities.FindSimulationConfiguration(simulation);
            SimulatorControlUtilities.Validate(configuration);
            
            SimulationAccess.SimulatorKernel.Simulation.StopTime = configuration.StopTime;
            SimulationAccess.SimulatorKernel.Simulation.PauseTime = configuration.BreakAtTime;
        }


        /// <summary>
        /// Initializes the VPUs.
        /// </summary>
        /// <param name="simulationSystem">The simulationsystem that contains the VPUs that should be initialized.</param>
        /// <exception cref="InvalidEntityException">At least one entity is not valid to be used.</exception>
        /// <exception cref="SimulatorInitializationException">Initialization failed.</exception>
        public static void InitializeVpus(SimulationSystem simulationSystem) {
            // Make sure that simulator is initialized before doing further adjustements.
            if(!SimulationAccess.IsInitialized) {
                // Without an initialized simulator there is no runtime system to receive clock
                // settings, so the VPUs are silently left unchanged.
                return;
            }

            foreach(var vpu in simulationSystem.Vpus) {

                // Every VPU in the model must exist in the runtime system under the same GUID; a
                // mismatch is reported to the user before initialization is aborted.
                var runtimeVpu = SimulationAccess.SimulatorKernel.Simulation.SimulationSystem.Vpus[vpu.Id];
                if(runtimeVpu == null) {
                    var vpuName = vpu.Name;
                    MessageForwarder.Submit(new VpuIdMismatchMessage(vpuName, MessageForwarder.EncodeParameterLinkInfo("entity", vpu)));
                    throw new SimulatorInitializationException("No VPU with GUID " + vpu.Id.ToString() + " exists!");
                }

                // Update the clock characteristics of the vpu, set the offset and drift.
                SimulationAccess.SimulatorKernel.Simulation.SimulationSystem.Vpus[vpu.Id].Drift = vpu.Drift;
                // Drift and offset are copied as they stand from the model VPU, with no range
                // check here.
                SimulationAccess.SimulatorKernel.Simulation.SimulationSystem.Vpus[vpu.Id].Offset = vpu.Offset;
            }
        }

        /// <summary>
        /// Initializes the data logger.
        /// </summary>
        /// <param name="simulation">The simulation that should be used to initialize the data logger.</param>
        /// <param name="configuration">The configuration that should be used to initialize the data logger.</param>
        private static void InitializeDataLogger(Simulation simulation, Configuration configuration) {
            // The handler is attached only while PrepareSimulation runs, so results are deleted
            // for retention clean-up triggered by this preparation and not for store deletions
            // that happen later.
            ExperimentationSupportAccess.DataLoggerInstance.OnResultStoreDeleted += OnResultStoreDeleted;

            // The preference value is cast to int, so a value above int.MaxValue does not keep its
            // size.
            ExperimentationSupportAccess.DataLoggerInstance.DataLoggerBufferSize = (int)SimulationPreferences.DataLoggerBufferSize;
            ExperimentationSupportAccess.DataLoggerInstance.SignalHistory = configuration.SignalHistory;
            
            bool keepAllOldResults = SimulationPreferences.KeepAllOldResults;
            // Automatic clean-up is the inverse of keeping all old results; when it is on, at most
            // MaximumNumberOfOldResults old results are retained.
            ExperimentationSupportAccess.DataLoggerInstance.AutomaticCleanUp = !keepAllOldResults;
            ExperimentationSupportAccess.DataLoggerInstance.MaximumNumberOfOldResults = SimulationPreferences.NumberOfOldSimulationResults;

            try {
                ExperimentationSupportAccess.DataLoggerInstance.PrepareSimulation(simulation.Id);
            }
            finally {
                ExperimentationSupportAccess.DataLoggerInstance.OnResultStoreDeleted -= OnResultStoreDeleted;
            }
        }


        /// <summary>
        ///  Deletes a result entity when a result store is deleted
        ///  which should happen due to retention policy stuff.
        /// </summary>
        /// <param name="resultStoreId">The guid of the deleted result store.</param>
        static void OnResultStoreDeleted(Guid resultStoreId) {
            var result = FindResult(resultStoreId);
            if(result != null) {
                // Delete the result using the main component thread.
                EntityDeleter deleteEntity = entity => entity.Delete();
                // The store deletion event may arrive on a different thread, while entities must
                // be changed in the main thread context.
                MainThreadInvoker.Invoke(deleteEntity, result);
            }
        }


        /// <summary>
        /// Find a result entity by its GUID.
        /// </summary>
        /// <param name="resultId">The GUID of the result to find.</param>
        /// <returns>Returns the found result, otherwise null.</returns>
        static Result FindResult(Guid resultId) {
            Project activeProject = SimulatorControlPart.RpProjectManager.Projects.Active;

            if(activeProject != null) {
                // Only results in the active project are searched; with no active project, a
                // deleted store has no matching result to delete.
                return activeProject.GetAllSimulationResults().FirstOrDefault(result => result.Id.Equals(resultId));
            }
            return null;
        }


        /// <summary>
        /// Executed when the result gets deleted by a user.
        /// </summary>
        /// <param name="sender">The deleted result.</param>
        /// <param name="e">The event args.</param>
        static void OnResultNotifyDeleted(object sender, EventArgs e) {
            var deletedResult = sender as Result;
            if(deletedResult != null) {
                var experiment = deletedResult.Experiment();
                if(experiment != null) {
                    // This assumes an experiment store exists for the experiment id; the indexer
                    // is used, not a lookup that tolerates a missing key.
                    ExperimentationSupportAccess.DataLoggerInstance.ExperimentStores[experiment.Id].ResultStores.Remove(deletedResult.Id);
                }
            }
        }


        /// <summary>
        /// Validates the variables in the simulation.
        /// </summary>
        /// <param name="simulation">The simulation to used to validate variables.</param>
        /// <exception cref="InvalidEntityException">At least one entity is not valid to be used.</exception>
        static void ValidateSimulationVariables(Simulation simulation) {
            // Validate measurements.
            IList<Measurement> measurements = EntityListHelpers.MeasurementsList(simulation, false);
            // Measurements are validated with the second argument false, while the list used for
            // the run is taken with true, so the validated set and the run set can differ.
            foreach (Measurement measurement in measurements) {
                SimulatorControlUtilities.Validate(measurement);
            }

            // Validate calibratables
            IList<Calibratable> calibratables = EntityListHelpers.CalibratablesList(simulation);
            foreach (Calibratable calibratable in calibratables) {
                SimulatorControlUtilities.Validate(calibratable);
            }

            // Validate stimulus variables.
            IList<StimulusVariable> stimulusVariables = EntityListHelpers.StimulusVariablesList(simulation, false);
            foreach (StimulusVariable sv in stimulusVariables) {
                SimulatorControlUtilities.Validate(sv);
            }
        }
        #endregion
    }
}
