/*
 * Registers result measurements with the data logger when the simulator is initialized, and later
 * copies the last logged values back into the measurement entities. InitializeMeasurements works
 * out a data type for each result measurement from its simulation variable type, builds a variable
 * descriptor, and adds a log variable to a raster grouped by VPU and OS task. The new log variable
 * id is stored on the result measurement and on its matching pool measurement.
 * OnMeasurementNotifyDeleted and UpdateMeasurementEntities both find the log variable through that
 * stored id, so InitializeMeasurements must run before either can act.
 */
namespace torneTec.SystemDesk.Components.SimulatorControl.Internal
{
	using System;
	using System.Collections.Generic;
	using System.Collections.ObjectModel;
	using System.Linq;
	using torneTec.SystemDesk.Components.SimulatorControl.Exceptions;
	using torneTec.SystemDesk.Components.SimulatorControl.Messages;
	using torneTec.SystemDesk.Core;
	using torneTec.SystemDesk.Entities;
	using torneTec.SystemDesk.Entities.EntityFoundation.Core;
	using torneTec.SystemDesk.Entities.Simulations;
	using torneTec.SystemDesk.Entities.Simulations.Utilities;
	using torneTec.SystemDesk.Entities.SoftwareSystems;
	using torneTec.SystemDesk.Entities.SoftwareSystems.Datatype;
	using torneTec.SystemDesk.Entities.SoftwareSystems.InterfaceElements;
	using torneTec.SystemDesk.Entities.SoftwareSystems.InternalBehaviour;
	using torneTec.SystemDesk.Entities.SoftwareSystems.Variables;
	using torneTec.Veos.Common.Components.DataLogger;
	using torneTec.Veos.Common.Components.ExperimentationSupport;
	using torneTec.Veos.Common.Libraries.ExperimentationSupportTypes;
	using torneTec.Veos.Common.Libraries.VeosCore;
	using torneTec.Veos.Common.Libraries.VeosTypes;

	/// <summary>
	/// Represents the handler for Measurements.
	/// </summary>
	internal static class MeasurementsHandler
	{
		/// <summary>
		/// Get the measurement for the given measurement from the measurements defined in pool.
		/// </summary>
		/// <param name="activeMeasurements">The active measurements.</param>
		/// <param name="resultMeasurement">The result measurement.</param>
		/// <param name="originVariableFolder">The origin variable folder of the result measurement.</param>
		/// <returns>Returns the measurement with the given name or null, if no measurement with this name exists.</returns>
		private static Measurement GetMeasurement(IEnumerable<Measurement> activeMeasurements, Measurement resultMeasurement, VariableFolder originVariableFolder)
		{
			// The result stays null in three cases: the origin folder is null, no undeleted
			// measurement in it has the exact, case-sensitive name, or the match is not among the
			// active measurements.
			Measurement foundMeasurement = null;
			if (originVariableFolder != null)
			{
				Measurement measurement = originVariableFolder.Measurements.FirstOrDefault(
					currentMeasurement => (currentMeasurement != null)
					&& (currentMeasurement.IsDeleted == false)
					&& currentMeasurement.Name.Equals(resultMeasurement.Name));

				// When no name matched, measurement is null here, and the method returns null
				// whatever Contains reports.
				if (activeMeasurements.Contains(measurement))
				{
					foundMeasurement = measurement;
				}
			}

			return foundMeasurement;
		}

		/// <summary>
		/// Called when [measurement notify deleted].
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">The <see cref="System.EventArgs" /> instance containing the event data.</param>
		private static void OnMeasurementNotifyDeleted(object sender, EventArgs e)
		{
			Measurement measurement = sender as Measurement;
			// Guid.Empty means no log variable was ever assigned, for example a measurement that
			// InitializeMeasurements skipped, so there is nothing to remove.
			if ((measurement != null) && (measurement.LogVariableId != Guid.Empty))
			{
				// Removal is only marked for measurements under a result node; other measurements
				// carrying the same id do not trigger it.
				if (measurement.IsUnderResultNode())
				{
					ExperimentationSupportAccess.DataLoggerInstance.MarkLogVariableForRemoval(measurement.LogVariableId);
				}
			}
		}

		/// <summary>
		/// Initializes the logger with the measurements defined in the given pool.
		/// </summary>
		/// <param name="poolMeasurements">The pool measurements.</param>
		/// <param name="resultMeasurements">The result measurements.</param>
		/// <param name="copyToOriginFolderMap">Key=Guid of the map -> Id of the Measurements, Value = build Origin Folder of the Key</param>
		internal static void InitializeMeasurements(IList<Measurement> poolMeasurements, IList<Measurement> resultMeasurements, IDictionary<Guid, VariableFolder> copyToOriginFolderMap)
		{
			// Declared outside the loop, so a measurement without an OS task reuses the previous
			// measurement's sample time. For example, a 0.01 task followed by a task-less
			// measurement gives both 0.01, while a task-less first measurement gets 0.0.
			double simulatorSampleTime = 0.0;
			Collection<Vpu> vpus = new Collection<Vpu>();

			foreach (Measurement resultMeasurement in resultMeasurements)
			{
				DataTypeValue localChoosenDataType = null;
				Vpu vpu = SimulatorControlUtilities.DetermineVpuFromSimulationVariable(resultMeasurement);
				if (!(vpus.Contains(vpu)))
				{
					vpus.Add(vpu);
				}

				// The map must hold an entry for every owner id; a missing key makes the
				// dictionary indexer throw.
				Measurement measurement = GetMeasurement(poolMeasurements, resultMeasurement, copyToOriginFolderMap[resultMeasurement.Owner.Id]);
				// Messages and the target symbol name use the result measurement itself when no pool
				// measurement matches.
				Measurement poolOrResultMeasurement = measurement ?? resultMeasurement;

				// The data type comes from LocalDataType for raw kinds and from the typed
				// SwaElement for the other kinds. Any kind not listed is skipped by the continue
				// below and gets no log variable.
				if (resultMeasurement.SimulationVariableType == SimulationVariableType.RawMeasurement)
				{
					if (resultMeasurement.LocalDataType != null)
					{
						localChoosenDataType = resultMeasurement.LocalDataType;
					}
					else
					{
						// The linked message is submitted before the exception, which stops
						// initialization for all remaining measurements.
						NoReferenceFromSimulationEntityToTargetMessage noReferenceFromSimEntityToTargMsg = new NoReferenceFromSimulationEntityToTargetMessage(poolOrResultMeasurement.Name, MessageForwarder.EncodeParameterLinkInfo("entity", poolOrResultMeasurement));
						MessageForwarder.Submit(noReferenceFromSimEntityToTargMsg);
						throw new SimulatorInitializationException(@"No reference from Raw-Measurement to DataType for Measurement: " + poolOrResultMeasurement.Name);
					}
				}
				else if (resultMeasurement.SimulationVariableType == SimulationVariableType.RemoteRawMeasurement)
				{
					// Unlike the raw case, a null LocalDataType is accepted here; it leaves no
					// descriptor, so no log variable is created.
					localChoosenDataType = resultMeasurement.LocalDataType;
				}
				else if (resultMeasurement.SimulationVariableType == SimulationVariableType.ScalarMeasurement)
				{
					DataElementValue dataElementValue = null;
					// Each SwaElement-based branch needs the element to be of that branch's exact
					// value type; otherwise it reports the entity and throws like the raw case.
					if ((resultMeasurement.SwaElement != null) && (resultMeasurement.SwaElement is DataElementValue))
					{
						dataElementValue = resultMeasurement.SwaElement as DataElementValue;
					}
					else
					{
						NoReferenceFromSimulationEntityToTargetMessage message = new NoReferenceFromSimulationEntityToTargetMessage(poolOrResultMeasurement.Name, MessageForwarder.EncodeParameterLinkInfo("entity", poolOrResultMeasurement));
						MessageForwarder.Submit(message);
						throw new SimulatorInitializationException(@"No reference from Measurement to DataElementValue for Measurement: " + poolOrResultMeasurement.Name);
					}

					localChoosenDataType = dataElementValue.DataType;
				}
				else if (resultMeasurement.SimulationVariableType == SimulationVariableType.InterRunnableVariableMeasurement)
				{
					InterRunnableVariableValue interRunnableVariableValue = null;
					if ((resultMeasurement.SwaElement != null) && (resultMeasurement.SwaElement is InterRunnableVariableValue))
					{
						interRunnableVariableValue = resultMeasurement.SwaElement as InterRunnableVariableValue;
					}
					else
					{
						NoReferenceFromSimulationEntityToTargetMessage message = new NoReferenceFromSimulationEntityToTargetMessage(poolOrResultMeasurement.Name, MessageForwarder.EncodeParameterLinkInfo("entity", poolOrResultMeasurement));
						MessageForwarder.Submit(message);
						throw new SimulatorInitializationException(@"No weak reference from Measurement " + poolOrResultMeasurement.Name + @" to InterRunnableVariable.");
					}

					localChoosenDataType = interRunnableVariableValue.DataType;
				}
				else if (resultMeasurement.SimulationVariableType == SimulationVariableType.OperationArgumentMeasurement)
				{
					OperationArgumentValue argumentValue = null;
					if ((resultMeasurement.SwaElement != null) && (resultMeasurement.SwaElement is OperationArgumentValue))
					{
						argumentValue = resultMeasurement.SwaElement as OperationArgumentValue;
					}
					else
					{
						NoReferenceFromSimulationEntityToTargetMessage message = new NoReferenceFromSimulationEntityToTargetMessage(poolOrResultMeasurement.Name, MessageForwarder.EncodeParameterLinkInfo("entity", poolOrResultMeasurement));
						MessageForwarder.Submit(message);
						throw new SimulatorInitializationException(@"No weak reference from Measurement " + poolOrResultMeasurement.Name + @" to OperationArgument.");
					}

					localChoosenDataType = argumentValue.DataType;
				}
				else
				{
					continue;
				}

				// Raw measurements keep their own TargetSymbolName. For every other kind it is
				// derived on the pool measurement, or on the result measurement when there is no
				// match, and then copied to the result.
				if (resultMeasurement.SimulationVariableType != SimulationVariableType.RawMeasurement)
				{
					SimulatorControlUtilities.DetermineTargetSymbolName(poolOrResultMeasurement);
					resultMeasurement.TargetSymbolName = poolOrResultMeasurement.TargetSymbolName;
				}

				IExtendedVariableDescriptor variableDescriptor = null;
				if (localChoosenDataType != null)
				{
					// Validation runs before the descriptor is built, so a data type that fails it
					// never reaches the logger.
					SimulatorControlUtilities.Validate(localChoosenDataType);
					variableDescriptor = SimulatorControlUtilities.CreateVariableDescriptor(localChoosenDataType, resultMeasurement.Name, resultMeasurement.TargetSymbolName, resultMeasurement.ComplexTypeMemberName, resultMeasurement);
				}

				if (variableDescriptor != null)
				{
					if (resultMeasurement.OsTask != null)
					{
						simulatorSampleTime = resultMeasurement.OsTask.SampleTime();
					}

					// SampleTime and VpuTimerDrift are single settings on the shared logger, so
					// the last measurement processed decides their values.
					ExperimentationSupportAccess.DataLoggerInstance.SampleTime = simulatorSampleTime;

					ExperimentationSupportAccess.DataLoggerInstance.VpuTimerDrift = vpu.Drift;
					// Measurements without an OS task all share the raster keyed by the empty
					// name.
					string osTaskName = string.Empty;
					if (resultMeasurement.OsTask != null)
					{
						osTaskName = resultMeasurement.OsTask.Name;
					}
					
					// Stores and rasters are fetched or created, so measurements on the same VPU
					// and task share one raster. Each measurement still gets its own new log
					// variable.
					IVpuDataStore vpuDataStore = ExperimentationSupportAccess.DataLoggerInstance.ActiveExperimentStore.ActiveResultStore.VpuDataStores.AddNewOrGetExisting(SimulationAccess.SimulatorKernel.Simulation.SimulationSystem.Vpus[vpu.Id].Id);
					IMeasurementRaster measurementRaster = vpuDataStore.MeasurementRasters.AddNewOrGetExisting(osTaskName);
					ILogVariable logVariable = measurementRaster.LogVariables.AddNew(variableDescriptor);

					// Both entities keep the id: the deleted handler and UpdateMeasurementEntities
					// both rely on it.
					resultMeasurement.LogVariableId = logVariable.Id;
					resultMeasurement.NotifyDeleted += OnMeasurementNotifyDeleted;

					if (measurement != null)
					{
						measurement.LogVariableId = logVariable.Id;
					}

					// The time axis is set up only once per raster, by its first log variable, as
					// a double-valued axis.
					if (logVariable.MeasurementRaster.TimeAxisValueStore == null)
					{
						// the first LogVariale in the MeasurementRaster
						IExtendedVariableDescriptor timeAxisDescriptor = ExperimentationSupportAccess.ExperimentationSupportInstance.CreateExtendedVariableDescriptor();
						timeAxisDescriptor.BaseType = BaseType.T_F_DOUBLE;
						logVariable.MeasurementRaster.Initialize(timeAxisDescriptor);
					}
				}
			}
		}

		/// <summary>
		/// Updates the measurement with the given name.
		/// </summary>
		/// <param name="measurementList">The measurements to be updated.</param>
		internal static void UpdateMeasurementEntities(IList<Measurement> measurementList)
		{
			// Deleted measurements are skipped. A measurement whose id the logger does not know
			// gets a message, and the loop moves on to the next one.
			foreach (Measurement measurement in measurementList)
			{
				if (measurement.IsDeleted == false)
				{
					if (!ExperimentationSupportAccess.DataLoggerInstance.LogVariables.ContainsKey(measurement.LogVariableId))
					{
						NoLogVariableForMeasurementMessage message = new NoLogVariableForMeasurementMessage(measurement.Name, MessageForwarder.EncodeParameterLinkInfo("entity", measurement));
						MessageForwarder.Submit(message);
					}
					else
					{
						ILogVariable logVariable = ExperimentationSupportAccess.DataLoggerInstance.LogVariables[measurement.LogVariableId];
						// An empty value store leaves the physical values untouched. Otherwise the
						// newest sample is taken: with 5 items, index 4.
						if (logVariable.ValueStore.NumberOfItems > 0)
						{
							// Fresh physical values are created first; the cast on the next line
							// requires them to be a ConstantValueBase.
							measurement.SetNewPhysicalValues();
							((ConstantValueBase)measurement.PhysicalValues).Constant = logVariable.ValueStore.GetPhysicalValue(logVariable.ValueStore.NumberOfItems - 1);
						}
					}
				}
			}
		}
	}
}
