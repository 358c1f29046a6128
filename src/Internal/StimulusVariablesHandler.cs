/*
 * Moves stimulus variable entities into the experimentation support's stimulus generator, and
 * reads their current values back out. Initialization and update share one synchronization pass.
 * For each variable it checks the signal generator, VPU, data type and target element, and
 * synchronizes each VPU with the simulator kernel once. It then builds a variable descriptor and a
 * signal and either updates or adds that signal. To build the signal, ConvertSignalFormSdToOffSim
 * picks the generator's signal kind and InitializeSignal copies the parameters for that form.
 * UpdateStimulusVariableEntities runs the other way: it pulls current target values into pool
 * entities and then copies pool constants into result entities by position. Some faults only
 * submit a message and skip the variable; others submit a message and throw
 * SimulatorInitializationException, which ends the whole pass.
 */
#region Using Directives

using System;
using System.Collections.Generic;

using torneTec.SystemDesk.Components.SimulatorControl.Exceptions;
using torneTec.SystemDesk.Components.SimulatorControl.Messages;
using torneTec.SystemDesk.Core;
using torneTec.SystemDesk.Entities.EcuConfigurations;
using torneTec.SystemDesk.Entities.EntityFoundation.Core;
using torneTec.SystemDesk.Entities.Simulations;
using torneTec.SystemDesk.Entities.Simulations.Signals;
using torneTec.SystemDesk.Entities.Simulations.Utilities;
using torneTec.SystemDesk.Entities.SoftwareSystems.Datatype;
using torneTec.SystemDesk.Entities.SoftwareSystems.Variables;
using torneTec.Veos.Common.Components;
using torneTec.Veos.Common.Components.StimulusGenerator;
using torneTec.Veos.Common.Libraries.ExperimentationSupportTypes;
using torneTec.Veos.Common.Libraries.VeosTypes;

#endregion

namespace torneTec.SystemDesk.Components.SimulatorControl.Internal
{
    /// <summary>
    /// Internal class for handling stimulus variables.
    /// </summary>
    internal static class StimulusVariablesHandler
    {
        #region Internal Methods

        /// <summary>
        /// Initializes stimulus variables.
        /// </summary>
        /// <param name="stimulusVariables">The stimulus variables to initialize.</param>
        internal static void InitializeStimulusVariables(IList<StimulusVariable> stimulusVariables)
        {
            // Initialization needs no separate path, because the shared pass already picks add or
            // update for each variable by asking the generator whether it is available.
            SynchronizeStimulusVariables(stimulusVariables);
        }

        /// <summary>
        /// Updates stimulus variables.
        /// </summary>
        /// <param name="stimulusVariables">The stimulus variables to update.</param>
        internal static void UpdateStimulusVariables(IList<StimulusVariable> stimulusVariables)
        {
            // Same pass as initialization: variables the generator reports as available get
            // UpdateSignal, and the rest are added.
            SynchronizeStimulusVariables(stimulusVariables);
        }

        /// <summary>
        /// Updates the stimulus variable entities in the simulation run with the latest values from the entities in the pool.
        /// </summary>
        /// <param name="poolStimulusVariables">The list of stimulus variable entities from the pool.</param>
        /// <param name="resultStimulusVariables">The list of stimulus variable entities which will be connected to the measurement results.</param>
        internal static void UpdateStimulusVariableEntities(IList<StimulusVariable> poolStimulusVariables, IList<StimulusVariable> resultStimulusVariables)
        {
            // With a null pool list nothing is refreshed and the result list is left untouched as
            // well.
            if (poolStimulusVariables == null)
            {
                return;
            }

            // First pass: refresh each usable pool entity from the generator's current target
            // value.
            foreach (var poolStimulusVariable in poolStimulusVariables)
            {
                if (poolStimulusVariable == null || poolStimulusVariable.IsDeleted)
                {
                    continue;
                }

                // The VPU is resolved from the variable itself, and the simulation system is
                // fetched again for every entry.
                var poolVpu = SimulatorControlUtilities.DetermineVpuFromSimulationVariable(poolStimulusVariable);
                var simulationSystem = SimulationAccess.SimulatorKernel.Simulation.SimulationSystem;

                // Skip this stimulus variable if currently selected VPU is invalid.
                if (poolVpu == null || simulationSystem.Vpus == null || simulationSystem.Vpus[poolVpu.Id] == null)
                {
                    // If the VPU could not be resolved at all, the message falls back to the
                    // generic name "VPU".
                    var displayName = "VPU";
                    if (poolVpu != null)
                    {
                        displayName = poolVpu.Name;
                    }

                    // Unlike the synchronization pass, an invalid VPU here only submits a message
                    // and moves on, so the variable keeps its old values and the other variables
                    // are still refreshed.
                    var vpuIdMismatchMessage = new VpuIdMismatchMessage(displayName, MessageForwarder.EncodeParameterLinkInfo("entity", poolVpu));
                    vpuIdMismatchMessage.Submit();
                    continue;
                }

                // The generator is queried by VPU id and variable id, the same key pair used when
                // the variable was added or updated.
                if (ExperimentationSupportAccess.ExperimentationSupportInstance.StimulusGenerator.IsAvailable(poolVpu.Id, poolStimulusVariable.Id))
                {
                    // Update the current value only if the variable is available in the stimulus generator
                    poolStimulusVariable.InternalValues = new ConstantValue("ConstantValue", poolStimulusVariable);
                    // The internal values were just replaced by a new ConstantValue, whatever they
                    // held before. The cast on the next line therefore works on that new object,
                    // which then holds the generator's current target value.
                    double value = ExperimentationSupportAccess.ExperimentationSupportInstance.StimulusGenerator.GetCurrentTargetValue(poolVpu.Id, poolStimulusVariable.Id);
                    ((ConstantValueBase)poolStimulusVariable.InternalValues).Constant = value;
                }
            }

            // Copy the initial variable values from the entities in the pool to the entities in the simulation run
            if (resultStimulusVariables != null)
            {
                // Entries are paired by index, so result entry i must correspond to pool entry i
                // and the result list needs at least as many entries as the pool list. For
                // example, with pool [A, B(deleted), C] and result [A', B', C'], A' and C' get the
                // physical constants of A and C and B' is left as it was.
                for (int i = 0; i < poolStimulusVariables.Count; i++)
                {
                    // A deletion on either side skips the whole pair.
                    if (resultStimulusVariables[i].IsDeleted || poolStimulusVariables[i].IsDeleted)
                    {
                        continue;
                    }

                    // Each result entity gets its own new ConstantValue rather than the pool's
                    // object. Only the constant is carried over, read from the pool's
                    // PhysicalValues, which therefore must be a ConstantValueBase.
                    resultStimulusVariables[i].PhysicalValues = new ConstantValue("ConstantValue", resultStimulusVariables[i])
                        {
                            Constant = ((ConstantValueBase)poolStimulusVariables[i].PhysicalValues).Constant
                        };
                }
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Synchonizes the stimulus variables to the simulator kernel.
        /// </summary>
        /// <param name="stimulusVariables">The stimulus variables to synchonize.</param>
        private static void SynchronizeStimulusVariables(IEnumerable<StimulusVariable> stimulusVariables)
        {
            // Holds the VPU ids already synchronized in this call. The list is local, so every new
            // pass synchronizes each VPU again.
            List<Guid> vpuIds = new List<Guid>();
            foreach (StimulusVariable stimulusVar in stimulusVariables)
            {
                // Null and deleted entries are skipped without any message.
                if (stimulusVar == null || stimulusVar.IsDeleted)
                {
                    continue;
                }

                // A variable without a signal generator is skipped silently as well; there is
                // nothing to build a signal from.
                SignalGenerator signalGen = stimulusVar.SignalGenerator;
                if (signalGen == null)
                {
                    continue;
                }

                // The signal generator is validated before the VPU check, so a failure here
                // happens even for variables whose VPU is invalid.
                SimulatorControlUtilities.Validate(signalGen);

                // The VPU must be resolvable and present in the simulation system's VPU
                // collection, looked up by its id.
                Vpu vpu = SimulatorControlUtilities.DetermineVpuFromSimulationVariable(stimulusVar);
                var simulationSystem = SimulationAccess.SimulatorKernel.Simulation.SimulationSystem;

                // Check whether VPU are valid.
                if ((vpu == null) || (simulationSystem.Vpus == null) || (simulationSystem.Vpus[vpu.Id] == null))
                {
                    // The message names the signal generator rather than the variable. Only this
                    // variable is skipped and the pass continues.
                    string signalGeneratorName = signalGen.Name;
                    NoReferenceToVpuForSimulationEntityMessage noVpuMessage = new NoReferenceToVpuForSimulationEntityMessage(signalGeneratorName, MessageForwarder.EncodeParameterLinkInfo("entity", signalGen));
                    noVpuMessage.Submit();
                    continue;
                }

                // This check throws when the element is required but missing, ending the pass for
                // all remaining variables, whereas a missing VPU above only skips one.
                CheckSwaElement(stimulusVar);

                IExperimentationSupport experimentationSupport = ExperimentationSupportAccess.ExperimentationSupportInstance;

                // Create VariableDescriptor only once for every VPU. In offline simulation only one call is necessary for the synchronizeStimulusVariablesWithSimulatorKernel.
                if (!vpuIds.Contains(vpu.Id))
                {
                    // The RTE check runs only for the first variable met on each VPU, so the
                    // variable type it tests is that first variable's type.
                    CheckVpuEntity(stimulusVar, vpu);
                    // Synchronization for a VPU happens before that VPU's first variable is added
                    // or updated below.
                    experimentationSupport.StimulusGenerator.SynchronizeStimulusVariablesWithSimulatorKernel(vpu.Id);
                    vpuIds.Add(vpu.Id);
                }

                // Throws if the data type cannot be found, after submitting a message.
                DataTypeValue stimulusVariableDataType = GetStimulusVariableDataType(stimulusVar);

                // The target symbol name is determined here because the descriptor on the next
                // step reads TargetSymbolName; observable variables keep their existing name.
                if (stimulusVar.SimulationVariableType != SimulationVariableType.ObservableVariable)
                {
                    SimulatorControlUtilities.DetermineTargetSymbolNameForStimulusVariable(stimulusVar);
                }

                // The descriptor supplies the scaling for an update, or is passed whole for an
                // add. The final true differs from the false used for the factor variable.
                IExtendedVariableDescriptor variableDescriptor = SimulatorControlUtilities.CreateVariableDescriptor(stimulusVariableDataType, stimulusVar.Name, stimulusVar.TargetSymbolName, stimulusVar.ComplexTypeMemberName, stimulusVar, true);

                // The form is converted first so that the created signal has the interface that
                // InitializeSignal casts it to for the generator's form.
                ISignal signal = experimentationSupport.StimulusGenerator.CreateSignal(ConvertSignalFormSdToOffSim(signalGen));
                InitializeSignal(signalGen, signal);

                // If the variable is already available, only its signal and scaling are replaced;
                // otherwise the variable is registered with its full descriptor.
                if (experimentationSupport.StimulusGenerator.IsAvailable(vpu.Id, stimulusVar.Id))
                {
                    experimentationSupport.StimulusGenerator.UpdateSignal(vpu.Id, stimulusVar.Id, signal, variableDescriptor.Scaling);
                }
                else
                {
                    experimentationSupport.StimulusGenerator.AddNewStimulusVariable(vpu.Id, stimulusVar.Id, variableDescriptor, signal);
                }

                // A factor variable is set up only when a factor symbol name is present.
                if (!string.IsNullOrEmpty(stimulusVar.FactorVariableSymbolName))
                {
                    InitializeFactorVariable(stimulusVar, signalGen, vpu, stimulusVariableDataType, experimentationSupport);
                }
            }
        }

        /// <summary>
        /// Gets the DataType of the stimulus variable.
        /// </summary>
        /// <param name="stimulusVariableEntity">The stimulus variable.</param>
        /// <returns>The DataType of the stimulus variable</returns>
        private static DataTypeValue GetStimulusVariableDataType(StimulusVariable stimulusVariableEntity)
        {
            // Chosen by variable type: normal variables must resolve and validate a data type,
            // while SlipControlMode uses the entity's local data type.
            DataTypeValue returnValue;

            // If the offline simulation variable is a SlipControlMode, then datatype can not be fetched through framework functions.
            // It has to be simulated by a DataTypeValue where the BaseType is either simple or structured depending on the bit offset.
            if (stimulusVariableEntity.SimulationVariableType != SimulationVariableType.SlipControlMode)
            {
                // If the lookup fails, a message is submitted and initialization is aborted by the
                // exception.
                if (!stimulusVariableEntity.TryGetDataType(out returnValue))
                {
                    string stimulusName = stimulusVariableEntity.Name;

                    // Display an error message in case the datatype value cannot be found
                    NoReferenceFromSimulationEntityToTargetMessage noReferenceMessage = new NoReferenceFromSimulationEntityToTargetMessage(stimulusName, MessageForwarder.EncodeParameterLinkInfo("entity", stimulusVariableEntity));
                    noReferenceMessage.Submit();
                    throw new SimulatorInitializationException("The datatype for the stimulus variable could not be found! Stimulus variable name: " + stimulusName);
                }

                // Only a successfully resolved data type is validated; the SlipControlMode branch
                // skips validation.
                SimulatorControlUtilities.Validate(returnValue);
            }
            else
            {
                // Taken as stored, with no null check or validation.
                returnValue = stimulusVariableEntity.LocalDataType;
            }

            return returnValue;
        }

        /// <summary>
        /// Initialize the factor variable of the stimulation variable.
        /// </summary>
        /// <param name="stimulusVariableEntity">The stimulation variable.</param>
        /// <param name="signalGeneratorEntity">The signal generator.</param>
        /// <param name="vpuEntity">VPU.</param>
        /// <param name="dataType">The data type value.</param>
        /// <param name="experimentationSupport">The ISE interface.</param>
        private static void InitializeFactorVariable(StimulusVariable stimulusVariableEntity, SignalGenerator signalGeneratorEntity, Vpu vpuEntity, DataTypeValue dataType, IExperimentationSupport experimentationSupport)
        {
            // Uses the same data type, name and member as the stimulus variable but targets
            // FactorVariableSymbolName, with false as the final argument.
            IExtendedVariableDescriptor descriptor = SimulatorControlUtilities.CreateVariableDescriptor(dataType, stimulusVariableEntity.Name, stimulusVariableEntity.FactorVariableSymbolName, stimulusVariableEntity.ComplexTypeMemberName, stimulusVariableEntity, false);

            // Set display name for simulation variable.
            descriptor.DisplayName = stimulusVariableEntity.Name;

            // The factor signal is always a constant 0 that is enabled for the same start and stop
            // times as the stimulus signal.
            ISignal signal = experimentationSupport.StimulusGenerator.CreateSignal(SignalForm.Constant);
            signal.StartTime = signalGeneratorEntity.StartTime;
            signal.StopTime = signalGeneratorEntity.StopTime;
            signal.Enabled = true;
            // Relies on CreateSignal returning an IConstantSignal for SignalForm.Constant.
            IConstantSignal constantSignal = signal as IConstantSignal;
            constantSignal.Value = 0;

            // A new transport object supplies the name. The Id passed to the generator is read
            // from this object, not from the entity.
            IStimulusVariable stimulusVariable = new torneTec.Veos.Common.Libraries.WcfTypes.StimulusVariable();
            stimulusVariable.Name = stimulusVariableEntity.Name;

            // The factor variable is always added, never updated, because no availability check is
            // made.
            experimentationSupport.StimulusGenerator.AddNewStimulusVariable(vpuEntity.Id, stimulusVariable.Id, descriptor, signal);
        }

        /// <summary>
        /// Checks SWA element.
        /// </summary>
        /// <param name="stimulusVariableEntity">The stimulus variable.</param>
        private static void CheckSwaElement(StimulusVariable stimulusVariableEntity)
        {
            // SWA-element is needed for ASCET, C-Code, Ext.Mdl Loader and Simulink Parameter Experiment Frames
            if (SimulatorControlUtilities.IsSwaElementNeeded(stimulusVariableEntity))
            {
                // If no SWA element is referenced for SimulationVariable of type ASCET, C-Code, Ext.Mdl or Simulink Parameter Experiment Frame, we cannot proceed
                if (stimulusVariableEntity.SwaElement == null)
                {
                    // When the element is required but missing, a message is submitted and
                    // initialization is aborted; when the element exists, it is validated.
                    string stimulusName = stimulusVariableEntity.Name;

                    // Display an error message
                    NoReferenceFromSimulationEntityToTargetMessage noReferenceMessage = new NoReferenceFromSimulationEntityToTargetMessage(stimulusName, MessageForwarder.EncodeParameterLinkInfo("entity", stimulusVariableEntity));
                    MessageForwarder.Submit(noReferenceMessage);
                    throw new SimulatorInitializationException("No weak reference from stimulus variable to a SWA element like dataType! Stimulus variable name: " + stimulusName);
                }

                SimulatorControlUtilities.Validate(stimulusVariableEntity.SwaElement);
            }
        }

        /// <summary>
        /// Checks VPU entity.
        /// </summary>
        /// <param name="stimulusVariableEntity">The stimulus variable.</param>
        /// <param name="vpuEntity">VPU.</param>
        private static void CheckVpuEntity(StimulusVariable stimulusVariableEntity, Vpu vpuEntity)
        {
            // Checks regarding RTE simulation logging
            if ((vpuEntity.EcuConfiguration != null) && (stimulusVariableEntity.SimulationVariableType != SimulationVariableType.ObservableVariable)
                && (!TargetBuilderFactory.RteCodeGenerationSimulationAndStimulationModeEnabled(vpuEntity, false, false)))
            {
                // The ECU configuration name is captured up front because the exception needs it
                // even when no Rte module configuration exists.
                string ecuConfigName = vpuEntity.EcuConfiguration.Name;
                // The module configuration is looked up only to link it in the message.
                ModuleConfiguration moduleConfig = vpuEntity.EcuConfiguration.GetModuleConfiguration("Rte");

                // The message is submitted only when the module configuration exists, but the
                // exception below is thrown either way.
                if (moduleConfig != null)
                {
                    string moduleConfigName = moduleConfig.Name;

                    // Display error message
                    RteSimulationAndStimulationModeOffSimulationRunStimulusErrorMessage rteErrorMessage = new RteSimulationAndStimulationModeOffSimulationRunStimulusErrorMessage(vpuEntity.Name, MessageForwarder.EncodeParameterLinkInfo("entity", vpuEntity), ecuConfigName, MessageForwarder.EncodeParameterLinkInfo("entity", vpuEntity.EcuConfiguration), moduleConfigName, MessageForwarder.EncodeParameterLinkInfo("entity", moduleConfig));
                    MessageForwarder.Submit(rteErrorMessage);
                }

                // Reached only for VPUs with an ECU configuration, non-observable variables, and
                // the RTE mode check returning false.
                throw new SimulatorInitializationException("Stimulation for VPU " + vpuEntity.Name + " is impossible because RTE for ECU configuration " + ecuConfigName + " was generated with 'SimulationLogging' option switched to 'NONE' or 'SIMULATION'.");
            }
        }

        /// <summary>
        /// Initializes the signal.
        /// </summary>
        /// <param name="signalGenerator">Signal generator.</param>
        /// <param name="signal">The signal.</param>
        private static void InitializeSignal(SignalGenerator signalGenerator, ISignal signal)
        {
            // Timing and signal type are copied for every form before the parameter check, so even
            // a disabled signal carries them.
            signal.StartTime = signalGenerator.StartTime;
            signal.StopTime = signalGenerator.StopTime;
            signal.SampleTimeInterval = signalGenerator.SampleTimeInterval;
            // Converted by name; throws SignalFormConversionFailedException when no matching name
            // exists.
            signal.SignalType = ConvertSignalTypeSdToOffSim(signalGenerator.SignalType);
            signal.Enabled = true;

            // With no parameters the signal is disabled and returned early; the caller still adds
            // or updates it.
            if (signalGenerator.SignalParam == null)
            {
                // No valid signal parameters were found
                string signalGeneratorName = signalGenerator.Name;
                SignalGeneratorWithoutSignalMessage noSignalMessage = new SignalGeneratorWithoutSignalMessage(signalGeneratorName, MessageForwarder.EncodeParameterLinkInfo("entity", signalGenerator));
                MessageForwarder.Submit(noSignalMessage);
                signal.Enabled = false;
                return;
            }

            // Each case assumes that SignalParam has the runtime type matching the form and that
            // the signal has the matching interface; a mismatch throws InvalidCastException. Forms
            // without a case keep their default parameters.
            switch (signalGenerator.SignalForm)
            {
                case SDSignalForm.Constant:
                    ConstantSignal constSigParam = (ConstantSignal)signalGenerator.SignalParam;
                    IConstantSignal constSig = (IConstantSignal)signal;
                    constSig.Value = constSigParam.ConstantValue;
                    break;
                case SDSignalForm.Sinusoidal:
                case SDSignalForm.SquareWave:
                case SDSignalForm.SawToothWave:
                case SDSignalForm.RampWave:
                {
                    WaveFormSignal waveFormSigParam = (WaveFormSignal)signalGenerator.SignalParam;
                    IWaveSignal waveFormSig = (IWaveSignal)signal;
                    waveFormSig.Amplitude = waveFormSigParam.Amplitude;
                    waveFormSig.Period = waveFormSigParam.Period;
                    waveFormSig.PhaseShift = waveFormSigParam.PhaseShift;
                    waveFormSig.Bias = waveFormSigParam.Bias;
                    if (signalGenerator.SignalForm == SDSignalForm.SawToothWave)
                    {
                        // Sawtooth signals are always set to an increasing ramp.
                        ISawtoothWaveSignal sawTooth = (ISawtoothWaveSignal)signal;
                        sawTooth.IncreasingRamp = true;
                    }

                    break;
                }

                case SDSignalForm.Step:
                    StepSignal stepSigParam = (StepSignal)signalGenerator.SignalParam;
                    IStepSignal stepSig = (IStepSignal)signal;
                    stepSig.FirstValue = stepSigParam.FirstValue;
                    stepSig.LastValue = stepSigParam.LastValue;
                    stepSig.StepTime = stepSigParam.StepTime;
                    break;
                case SDSignalForm.SignalFromFile:
                {
                    // The lookup table is converted from key/value pairs into the two-row array
                    // the generator takes.
                    ReplaySignal replaySigParam = (ReplaySignal)signalGenerator.SignalParam;
                    IEnumerable<KeyValuePair<double, double>> lookupTableEnumerable = replaySigParam.LookupTable;
                    // A null table leaves the replay signal without a lookup table.
                    if (lookupTableEnumerable != null)
                    {
                        List<KeyValuePair<double, double>> lookupTableList = new List<KeyValuePair<double, double>>(lookupTableEnumerable);
                        // Row 0 holds keys and row 1 holds values. For example, pairs (0, 1) and
                        // (0.5, 3) become [[0, 0.5], [1, 3]].
                        double[][] lookupTable = new double[2][]; ////Rows and Columns
                        lookupTable[0] = new double[lookupTableList.Count];
                        lookupTable[1] = new double[lookupTableList.Count];
                        for (int index = 0; index < lookupTableList.Count; index++)
                        {
                            lookupTable[0][index] = lookupTableList[index].Key;
                            lookupTable[1][index] = lookupTableList[index].Value;
                        }

                        // Which interface the signal has depends on DisableInterpolate, as chosen
                        // in ConvertSignalFormSdToOffSim.
                        if (signal is IReplaySignal)
                        {
                            IReplaySignal replaySig = signal as IReplaySignal;
                            replaySig.LookupTable = lookupTable;
                        }
                        else if (signal is IReplayNonInterpolatedSignal)
                        {
                            IReplayNonInterpolatedSignal replaySig = signal as IReplayNonInterpolatedSignal;
                            replaySig.LookupTable = lookupTable;
                        }
                    }

                    break;
                }

                // Uniform noise copies amplitude, bias and seed.
                case SDSignalForm.UniformRandomNoise:
                    UniformRandomSignal uniformSigParam = (UniformRandomSignal)signalGenerator.SignalParam;
                    IUniformRandomSignal uniformSig = (IUniformRandomSignal)signal;
                    uniformSig.Amplitude = uniformSigParam.Amplitude;
                    uniformSig.Bias = uniformSigParam.Bias;
                    uniformSig.Seed = uniformSigParam.Seed;
                    break;
                // Gaussian noise copies mean, standard deviation and seed.
                case SDSignalForm.GaussianWhiteNoise:
                    WhiteNoiseSignal whiteSigParam = (WhiteNoiseSignal)signalGenerator.SignalParam;
                    IGaussianWhiteNoiseSignal whiteSig = (IGaussianWhiteNoiseSignal)signal;
                    whiteSig.Mean = whiteSigParam.Mean;
                    whiteSig.StandardDeviation = whiteSigParam.StandardDeviation;
                    whiteSig.Seed = whiteSigParam.Seed;
                    break;
                // Ramps are always made finite.
                case SDSignalForm.Ramp:
                    RampSignal rampSigParam = (RampSignal)signalGenerator.SignalParam;
                    IRampSignal rampSig = (IRampSignal)signal;
                    rampSig.FirstValue = rampSigParam.FirstValue;
                    rampSig.LastValue = rampSigParam.LastValue;
                    rampSig.Slope = rampSigParam.Slope;
                    rampSig.FiniteRamp = true;
                    break;
            }
        }

        /// <summary>
        /// Converts Signal Form Sd to OffSim.
        /// </summary>
        /// <param name="signalGenerator">The signal generator.</param>
        /// <returns>Returns converted signal form.</returns>
        private static SignalForm ConvertSignalFormSdToOffSim(SignalGenerator signalGenerator)
        {
            // Constant is the result for any form not listed below.
            SignalForm signalForm = SignalForm.Constant;
            switch (signalGenerator.SignalForm)
            {
                case SDSignalForm.Constant:
                    signalForm = SignalForm.Constant;
                    break;
                case SDSignalForm.GaussianWhiteNoise:
                    signalForm = SignalForm.GaussianWhiteNoise;
                    break;
                case SDSignalForm.Ramp:
                    signalForm = SignalForm.Ramp;
                    break;
                case SDSignalForm.SignalFromFile:
                    // File signals become non-interpolated when DisableInterpolate is set and
                    // interpolated otherwise; this cast requires SignalParam to be a ReplaySignal.
                    signalForm = ((ReplaySignal)signalGenerator.SignalParam).DisableInterpolate ? SignalForm.NonInterpolatedLookupTable : SignalForm.InterpolatedLookUpTable;
                    break;
                case SDSignalForm.SawToothWave:
                    signalForm = SignalForm.SawTooth;
                    break;
                case SDSignalForm.Sinusoidal:
                    signalForm = SignalForm.Sine;
                    break;
                case SDSignalForm.SquareWave:
                    signalForm = SignalForm.Square;
                    break;
                case SDSignalForm.Step:
                    signalForm = SignalForm.Step;
                    break;
                case SDSignalForm.RampWave:
                    signalForm = SignalForm.Triangle;
                    break;
                case SDSignalForm.UniformRandomNoise:
                    signalForm = SignalForm.UniformNoise;
                    break;
            }

            return signalForm;
        }

        /// <summary>
        /// Converts Signal Type Sd to OffSim.
        /// </summary>
        /// <param name="signalType">The signal type.</param>
        /// <returns>Returns converted signal type.</returns>
        private static SignalType ConvertSignalTypeSdToOffSim(SDSignalType signalType)
        {
            // Maps by member name. A value whose name has no counterpart in SignalType makes
            // Enum.Parse throw ArgumentException, which is wrapped.
            SignalType offSimSignalType;
            try
            {
                offSimSignalType = (SignalType)Enum.Parse(typeof(SignalType), signalType.ToString());
            }
            catch (ArgumentException e)
            {
                throw new SignalFormConversionFailedException(e);
            }

            return offSimSignalType;
        }
        #endregion
    }
}
