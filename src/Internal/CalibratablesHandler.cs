/*
 * Copies calibration values between the calibratable entities of the model and the calibratables
 * registered with the experimentation support instance, which are keyed by a VPU id and the
 * entity's id. InitializeTargetCalibratables adds one scalar or array calibratable per entity and
 * seeds it with the entity's values. UpdateTargetCalibratables later writes changed entity values
 * into online calibratables and downloads them. UpdateCalibratableEntities works the other way: it
 * fills entities that have no values from online calibratables, then copies those values into a
 * parallel result list.
 */
using System.Collections.Generic;
using torneTec.SystemDesk.Entities.Simulations;
using torneTec.SystemDesk.Entities.SoftwareSystems.Datatype;
using torneTec.SystemDesk.Entities.Simulations.Utilities;
using torneTec.SystemDesk.Entities.SoftwareSystems.Variables;
using torneTec.SystemDesk.Components.SimulatorControl.Messages;
using torneTec.SystemDesk.Core;
using torneTec.Veos.Common.Components.ExperimentationSupport;
using torneTec.Veos.Common.Libraries.ExperimentationSupportTypes;
using torneTec.SystemDesk.Components.SimulatorControl.Exceptions;

namespace torneTec.SystemDesk.Components.SimulatorControl.Internal
{
  internal static class CalibratablesHandler
  {
    /// <summary>
    /// Initializes OffSim calibratables from the calibration parameters
    /// </summary>
    internal static void InitializeTargetCalibratables(IList<Calibratable> calibratables)
    {
      // If any entity fails the data type lookup, the whole loop ends with an exception, and the
      // entities before it have already been added.
      foreach (Calibratable calibratable in calibratables)
      {
        Vpu vpu = SimulatorControlUtilities.DetermineVpuFromSimulationVariable(calibratable);

        DataTypeValue dataType;
        // Non-referenced entities must resolve a weakly referenced data type, which is then
        // validated; referenced entities use their own local data type without validation.
        if (calibratable.SimulationVariableType != SimulationVariableType.Referenced)
        {
          // The message is submitted before the throw, so the missing reference also shows up in
          // the message output.
          if (!calibratable.TryGetDataType(out dataType))
          {
            string name = calibratable.Name;
            var message = new NoReferenceFromSimulationEntityToTargetMessage(name, MessageForwarder.EncodeParameterLinkInfo("entity", calibratable));
            MessageForwarder.Submit(message);
            throw new SimulatorInitializationException("No weak reference from Calibration parameter to DataType for Calibration parameter: " + name);
          }
          SimulatorControlUtilities.Validate(dataType);
        }
        else
        {
          dataType = calibratable.LocalDataType;
        }

        // Only non-local entities have their target symbol name determined; the descriptor below
        // reads TargetSymbolName as it stands after this step.
        if (calibratable.SimulationVariableType != SimulationVariableType.Local)
        {
          SimulatorControlUtilities.DetermineTargetSymbolName(calibratable);
        }

        // The descriptor is built from the declared data type, before a struct type is narrowed to
        // its member's type below.
        var variableDescriptor = SimulatorControlUtilities.CreateVariableDescriptor(
            dataType,
            calibratable.Name,
            calibratable.TargetSymbolName,
            calibratable.ComplexTypeMemberName,
            calibratable,
            true);

        // For a struct, the type of the member named by ComplexTypeMemberName decides whether a
        // scalar or an array calibratable is created.
        if (dataType.BaseType == BaseTypeEnum.structType)
        {
          dataType = torneTec.SystemDesk.Entities.Simulations.Utilities.DataTypeHelpers.DetermineDataTypeForComplexMember(dataType, calibratable.ComplexTypeMemberName);
        }


        // A null or zero width means scalar. For example, a width of 4 adds an array calibratable
        // with 4 elements.
        if (dataType.ArrayWidth != null && dataType.ArrayWidth.Value > 0)
        {
          var portCalibratable = ExperimentationSupportAccess.ExperimentationSupportInstance.AddNewCalibratable(vpu.Id,
              calibratable.Name,
              variableDescriptor,
              (uint)dataType.ArrayWidth.Value,
              calibratable.Id);
          // Both flags are set on every calibratable added here, in the array and the scalar
          // branch alike.
          portCalibratable.AutoDownload = true;
          portCalibratable.AutoUpload = true;

          // Only an ArrayConstantValue is copied, with portion j going into element j; other value
          // kinds are not copied.
          ArrayConstantValue arrayConstantValue = calibratable.PhysicalValues as ArrayConstantValue;
          if (arrayConstantValue != null)
          {
            for (int j = 0; j < arrayConstantValue.Portions.Count; j++)
            {
              portCalibratable.PhysicalValues[j] = arrayConstantValue.Portions[j].PortionValue.Constant;
            }
          }
        }
        else
        {
          var portCalibratable = ExperimentationSupportAccess.ExperimentationSupportInstance.AddNewCalibratable(vpu.Id,
              calibratable.Name,
              variableDescriptor,
              calibratable.Id);
          portCalibratable.AutoDownload = true;
          portCalibratable.AutoUpload = true;

          // When the entity has no values, no physical value is assigned to the new scalar
          // calibratable.
          if (calibratable.PhysicalValues != null)
          {
            portCalibratable.PhysicalValue = calibratable.PhysicalValues.Constant;
          }
        }
      }
    }

    /// <summary>
    /// Updates OffSim calibratables
    /// </summary>
    internal static void UpdateTargetCalibratables(IList<Calibratable> calibratables)
    {
      foreach (Calibratable calibratable in calibratables)
      {
        // Null or deleted entries are skipped. An entity without a VPU is only reported, and the
        // loop goes on with the next one.
        if (calibratable != null && !calibratable.IsDeleted)
        {
          SimulatorControlUtilities.Validate(calibratable);

          var vpu = calibratable.Vpu;
          if (vpu == null)
          {
            var vpuMessage = new Messages.NoReferenceToVpuForSimulationEntityMessage(calibratable.Name, MessageForwarder.EncodeParameterLinkInfo("entity", calibratable));
            MessageForwarder.Submit(vpuMessage);
          }
          else
          {
            var portCalibratable = ExperimentationSupportAccess.ExperimentationSupportInstance.GetCalibratable(vpu.Id, calibratable.Id);

            // Only online calibratables are written and downloaded, and only when the entity has
            // values; otherwise nothing happens for this entry.
            if (portCalibratable != null && portCalibratable.Online && calibratable.PhysicalValues != null)
            {
              // The scalar case is tried first. The array case needs both an array calibratable
              // and an array value. If neither matches, Download still runs without new values.
              var scalarCalibratable = portCalibratable as IScalarCalibratable;
              if (scalarCalibratable != null)
              {
                scalarCalibratable.PhysicalValue = calibratable.PhysicalValues.Constant;
              }
              else if (portCalibratable is IArrayCalibratable && calibratable.PhysicalValues is ArrayConstantValue)
              {
                ArrayConstantValue arrayConstantValue = calibratable.PhysicalValues as ArrayConstantValue;
                if (arrayConstantValue != null)
                {
                  for (int j = 0; j < arrayConstantValue.Portions.Count; j++)
                  {
                    ((IArrayCalibratable)portCalibratable).PhysicalValues[j] = arrayConstantValue.Portions[j].PortionValue.Constant;
                  }
                }
              }
              portCalibratable.Download();
            }
          }
        }
      }
    }

    internal static void UpdateCalibratableEntities(IList<Calibratable> poolCalibratables, IList<Calibratable> resultCalibratables)
    {
      // A null pool returns before the result list is touched.
      if (poolCalibratables == null)
        return;

      foreach (Calibratable poolCalibratable in poolCalibratables)
      {
        // Only entities that still lack values are filled; entities that already hold values keep
        // them.
        if (poolCalibratable == null || poolCalibratable.IsDeleted || poolCalibratable.PhysicalValues != null)
          continue;

        var vpu = poolCalibratable.Vpu;
        if (vpu == null)
        {
          var vpuMessage = new Messages.NoReferenceToVpuForSimulationEntityMessage(poolCalibratable.Name, MessageForwarder.EncodeParameterLinkInfo("entity", poolCalibratable));
          MessageForwarder.Submit(vpuMessage);
        }
        else
        {
          // The VPU's calibratables are searched one by one for the first online entry with the
          // same id.
          var portCalibratables = ExperimentationSupportAccess.ExperimentationSupportInstance.GetCalibratables(vpu.Id);
          if (portCalibratables != null)
          {
            foreach (ICalibratable portCalibratable in portCalibratables)
            {
              if (portCalibratable != null && portCalibratable.Online && portCalibratable.Id == poolCalibratable.Id)
              {
                // A scalar becomes a single ConstantValue. An array becomes one portion per
                // element, so the values [1.0, 2.5] yield two portions in that order.
                if (portCalibratable is IScalarCalibratable)
                {
                  poolCalibratable.PhysicalValues = new ConstantValue("ConstantValue", poolCalibratable)
                  {
                    Constant = ((IScalarCalibratable)portCalibratable).PhysicalValue
                  };
                  break;
                }
                else if(portCalibratable is IArrayCalibratable)
                {
                  var arrayConstantValue = new ArrayConstantValue("ArrayConstantValue", poolCalibratable);
                  poolCalibratable.PhysicalValues = arrayConstantValue;

                  double[] portcalibratableValues = ((IArrayCalibratable)portCalibratable).PhysicalValues;
                  foreach (double value in portcalibratableValues)
                  {
                    ArrayConstantValuePortion portion = arrayConstantValue.AddNewArrayConstantValuePortion();
                    portion.PortionValue = new ConstantValue("ConstantValue", portion)
                    {
                      Constant = value
                    };
                  }
                  break;
                }
                // A matching entry that is neither scalar nor array still ends the search, and the
                // entity stays without values.
                break;
              }
            }
          }
        }
      }

      if (resultCalibratables != null)
      {
        // The two lists are paired by index: result i receives a copy of pool i's values, or an
        // empty ConstantValue if pool i has none.
        for (int i = 0; i < poolCalibratables.Count; i++)
        {
          if (!resultCalibratables[i].IsDeleted && !poolCalibratables[i].IsDeleted
            && resultCalibratables[i].PhysicalValues == null)
          {
            resultCalibratables[i].PhysicalValues = new ConstantValue("ConstantValuE", resultCalibratables[i]);

            if (poolCalibratables[i].PhysicalValues != null)
            {
              resultCalibratables[i].PhysicalValues = (ConstantValue)poolCalibratables[i].PhysicalValues.DeepCopy();
            }
          }
        }
      }
    }
  }
}
