using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using torneTec.SystemDesk.Components.SimulatorControl.Exceptions;
using torneTec.SystemDesk.Components.SimulatorControl.Messages;
using torneTec.SystemDesk.Core;
using torneTec.SystemDesk.Core.Messages;
using torneTec.SystemDesk.Entities;
using torneTec.SystemDesk.Entities.EcuConfigurations;
using torneTec.SystemDesk.Entities.EntityFoundation.Core;
using torneTec.SystemDesk.Entities.Projects;
using torneTec.SystemDesk.Entities.Simulations;
using torneTec.SystemDesk.Entities.Simulations.EntityWrapper;
using torneTec.SystemDesk.Entities.Simulations.Exceptions;
using torneTec.SystemDesk.Entities.Simulations.Messages;
using torneTec.SystemDesk.Entities.Simulations.Utilities;
using torneTec.SystemDesk.Entities.SoftwareSystems.Datatype;
using torneTec.SystemDesk.Entities.SoftwareSystems.IdeConfiguration;
using torneTec.SystemDesk.Entities.SoftwareSystems.InterfaceElements;
using torneTec.SystemDesk.Entities.SoftwareSystems.SoftwareComponent;
using torneTec.SystemDesk.Entities.SoftwareSystems.Variables;
using torneTec.SystemDesk.Entities.Topology;
using torneTec.Veos.Common.Libraries.ExperimentationSupportTypes;
using torneTec.Veos.Common.Libraries.VeosTypes;
using torneTec.Veos.Common.Libraries.WcfTypes;
using torneTec.SystemDesk.Components.SimulatorControl.Properties;
using torneTec.Veos.Common.Libraries.BuilderTypes;
using torneTec.SystemDesk.Entities.Simulations.EntityWrapper.Utilities;
using StimulusVariable = torneTec.SystemDesk.Entities.Simulations.StimulusVariable;

/// <summary>
/// The torneTec SystemDesk namespace.
/// </summary>
namespace torneTec.SystemDesk.Components.SimulatorControl.Internal
{
    /// <summary>
    /// Provides some utility methods for the SimulatorControl.
    /// </summary>
    [SuppressMessage("StyleCop.CSharp.DocumentationRules", "SA1600:ElementsMustBeDocumented", Justification = "This is an internal class! Define~ names are not self-explaining but used within the whole namespace.")]
    internal static class SimulatorControlUtilities {
      #region Variables

      /// <summary>
      /// Holds the reference to the SimulatorControl instance.
      /// </summary>
      private static SimulatorControlPart simulatorControlPart;

      /// <summary>
      /// Holds the reference to a validation procedure for validating the VE system.
      /// </summary>
      private static IValidateProcedure validateProcedure;

      /// <summary>
      /// Contains the ids of all elemenents are already checked.
      /// </summary>
      private static IList<Guid> validationList;
      #endregion

      #region Properties

      /// <summary>
      /// Gets the VariableDescriptionServices instance from the simulatorControlPart.
      /// </summary>
      public static IVariableDescriptionServices VariableDescriptionServices {
        // Throws a NullReferenceException until Initialize has been called.
        get {
          return simulatorControlPart.RpVariableDescriptionServices;
        }
      }
      #endregion

      #region Methods

      /// <summary>
      /// Stores the reference to the current simulatorControlPart and clears/initializes stuff.
      /// </summary>
      /// <param name="rpSimulatorControlPart">current simulatorControlPart.</param>
      public static void Initialize(SimulatorControlPart rpSimulatorControlPart) {
        simulatorControlPart = rpSimulatorControlPart;
        // Initialize replaces the validation list, so every element is validated again afterwards.
        // The cached validation procedure is kept.
        validationList = new List<Guid>();
      }

      /// <summary>
      /// Determines the directory name of the project root folder.
      /// </summary>
      /// <param name="project">Current project.</param>
      /// <returns>Name of the directory with full path.</returns>
      public static string DetermineProjectRootFolder(Project project) {
        return FindEntities.DetermineProjectRootFolder(project);
      }

      /// <summary>
      /// Determines the file path based on the specified IDE project configuration entity and the root folder path.
      /// </summary>
      /// <param name="ide">IDE project configuration entity.</param>
      /// <param name="rootDir">Name of the project root folder path.</param>
      /// <returns>File path of the IDE project configuration entity.</returns>
      public static string DetermineDirFromIde(IdeProjectConfig ide, string rootDir) {
        return FindEntities.DetermineDirFromIde(ide, rootDir);
      }

      /// <summary>
      /// Clears the validation list.
      /// </summary>
      public static void ClearValidationList() {
        if (validationList == null) {
          validationList = new List<Guid>();
        } else {
          validationList.Clear();
        }
      }

      /// <summary>
      /// Validates a simulation system entity if necessary and throws a exception if validation fails.
      /// </summary>
      /// <param name="element">Simulation system to validate.</param>
      public static void Validate(BaseElement element) {
        Validate(element, true);
      }

      /// <summary>
      /// Validates a simulation entity if necessary and throws an exception if validation fails (if specified).
      /// </summary>
      /// <param name="element">Simulation entity to validate.</param>
      /// <param name="throwException">The exception SimulatorInitializationException is raised if the validation of the current element fails if this parameter is set to true.</param>
      /// <returns>True if the entity has to be checked, false if the entity is already checked.</returns>
      private static bool Validate(BaseElement element, bool throwException) {
        if (validationList == null) {
          validationList = new List<Guid>();
        }

        // Each element id is validated at most once for the lifetime of the validation list. A
        // repeated call for an id already in the list returns false without rechecking and without
        // throwing, even if the first validation failed.
        if (!validationList.Contains(element.Id)) {
          if (validateProcedure == null) {
            // The procedure is created on first use and then reused for every element. Its display
            // and silent-mode settings are applied only here, and Initialize and
            // ClearValidationList do not reset it.
            validateProcedure = simulatorControlPart.RpValidationManager.ValidateSimulation(null);
            validateProcedure.ShowModalErrorMessage = false;
            validateProcedure.ShowModalOKMessage = false;
            validateProcedure.ValidateBranch = true;
            validateProcedure.SilentMode = true;
            validateProcedure.ShowProgressDialog = false;
          }

          // Only the root element changes between runs. ValidateBranch stays set, so the whole
          // branch below the element is checked.
          validateProcedure.RootElement = element;
          bool validationSucceeded = validateProcedure.Do();

          // Only error and warning messages are forwarded to the user; other message kinds from
          // the run are dropped.
          foreach (RawMessage rawMessage in validateProcedure.ErrorMessages) {
            if ((rawMessage is ErrorMessage) || (rawMessage is WarningMessage)) {
              rawMessage.Submit();
            }
          }

          if (!validationSucceeded) {
            if (throwException) {
              throw new SimulatorInitializationException("Validation failed!");
            }
          }

          // This line is reached only when no exception was thrown. A failed validation with
          // throwException set leaves the id out of the list, so the next call validates the
          // element again and throws again.
          validationList.Add(element.Id);
          return validationSucceeded;
        }

        return false;
      }

      /// <summary>
      /// Determines the VPU entity of the simulation entity.
      /// </summary>
      /// <param name="simulationVariable">Simulation entity.</param>
      /// <returns>VPU entity.</returns>
      public static Vpu DetermineVpuFromSimulationVariable(MeasCalStimVariableBase simulationVariable) {
        Vpu vpuEntity = simulationVariable.Vpu;

        if (vpuEntity == null) {
          NoReferenceToVpuForSimulationEntityMessage message = new NoReferenceToVpuForSimulationEntityMessage(simulationVariable.Name, MessageForwarder.EncodeParameterLinkInfo("entity", simulationVariable));
          message.Submit();
          throw new SimulatorInitializationException(simulationVariable.Name + " has no VPU.");
        }

        return vpuEntity;
      }

      /// <summary>
      /// Sets TargetSymbolName from the symbols the VPU's ECU configuration holds for the SWA
      /// element. A variable without a SWA element is left untouched. A missing VPU, a missing ECU
      /// configuration or no symbol found each submits a message and throws.
      /// </summary>
      public static void DetermineTargetSymbolName(MeasCalStimVariableBase simulationVariable) {
        if (simulationVariable.SwaElement != null) {
          // get VPU and accordingly the ecu configuration and the overlay list to determine the target symbol name(s)
          Vpu vpuEntity = DetermineVpuFromSimulationVariable(simulationVariable);

          EcuConfiguration configurationEntity = GetEcuConfigurationFromVpu(vpuEntity);
          List<string> targetSymbolNames = null;
          // Any exception from the symbol lookup is swallowed and leaves the list null. That case
          // is then reported exactly like an empty result: a "no target symbol" message is
          // submitted and a SimulatorInitializationException is thrown.
          try {
            targetSymbolNames = simulatorControlPart.RpVariableDescriptionServices.GetSymbolNames(configurationEntity, simulationVariable.SwaElement);
          } catch {
          }

          // Resolve ambiginities
          if ((targetSymbolNames == null) || (targetSymbolNames.Count == 0)) {
            string simulationVariableName = simulationVariable.Name;
            string vpuName = vpuEntity.Name;
            var noTargetSymbolFoundOnGivenVpuMessage = new NoTargetSymbolFoundOnGivenVpuMessage(simulationVariableName, MessageForwarder.EncodeParameterLinkInfo("entity", simulationVariable), vpuName, MessageForwarder.EncodeParameterLinkInfo("entity", vpuEntity));
            noTargetSymbolFoundOnGivenVpuMessage.Submit();
            throw new SimulatorInitializationException("No target symbol for simulation variable " + simulationVariableName + " found on VPU " + vpuName);
          } else if (targetSymbolNames.Count > 0) {
            // Only the first returned name is used, cut at its first dot. For example,
            // "MyStruct.x" becomes "MyStruct", while "MySignal" stays unchanged.
            simulationVariable.TargetSymbolName = targetSymbolNames[0].Contains(".") ? targetSymbolNames[0].Split('.')[0] : targetSymbolNames[0];
            // The ambiguity warning is raised only when there are several names and the first one
            // has no dot. Dotted names are taken to be members of one structure, so several of
            // them do not count as ambiguous.
            if (targetSymbolNames.Count > 1 && !targetSymbolNames[0].Contains(".")) {
              var warning = new MoreThanOneSymbolNameForElementAvailableMessage(simulationVariable.Name, MessageForwarder.EncodeParameterLinkInfo("entity", simulationVariable), targetSymbolNames[0]);
              warning.Submit();
            }
          }
        }
      }

      /// <summary>
      /// Creates a variable descriptor which contains all necessary information.
      /// </summary>
      /// <param name="dataType">Data type of the simulation entity.</param>
      /// <param name="userName">Specified user name for the final variable.</param>
      /// <param name="targetSymbolName">Target symbol name.</param>
      /// <param name="complexTypeMemberName">Complex type member name.</param>
      /// <param name="measCalStimVariable">Simulation entity.</param>
      /// <returns>Variable entry which contains all necessary information.</returns>
      public static IExtendedVariableDescriptor CreateVariableDescriptor(DataTypeValue dataType, string userName, string targetSymbolName, string complexTypeMemberName, MeasCalStimVariableBase measCalStimVariable) {
        return CreateVariableDescriptor(dataType, userName, targetSymbolName, complexTypeMemberName, measCalStimVariable, true);
      }

      /// <summary>
      /// Creates a variable descriptor which contains all necessary information.
      /// </summary>
      /// <param name="dataType">Data type of the simulation entity.</param>
      /// <param name="userName">Specified user name for the final variable.</param>
      /// <param name="targetSymbolName">Target symbol name.</param>
      /// <param name="complexTypeMemberName">Complex type member name.</param>
      /// <param name="measCalStimVariable">Simulation entity.</param>
      /// <param name="withScaling">Scaling should be added to the variable entry if set to true.</param>
      /// <returns>Variable entry which contains all necessary information.</returns>
      public static IExtendedVariableDescriptor CreateVariableDescriptor(DataTypeValue dataType, string userName, string targetSymbolName, string complexTypeMemberName, MeasCalStimVariableBase measCalStimVariable, bool withScaling) {
        // Builds the descriptor from the variable and its scaling. Stimulus variables get a
        // primitive type and the raw target symbol as path; all other variables get a full type
        // tree and a path extended by the member name.
        IScaling scaling;
        string unitName;

        IExtendedVariableDescriptor variableDescriptor = ExperimentationSupportAccess.ExperimentationSupportInstance.CreateExtendedVariableDescriptor();
        
        // The direction is internal-to-physical (false). The data type this returns is discarded
        // here. The call still runs when withScaling is false, because the unit name is needed in
        // every case.
        DetermineScaling(measCalStimVariable, dataType, complexTypeMemberName, false, out scaling, out unitName);

        variableDescriptor.TargetSymbolName = targetSymbolName;
        variableDescriptor.DisplayName = userName;

        if (measCalStimVariable is StimulusVariable) {
          StimulusVariable stimulusVariable = (StimulusVariable)measCalStimVariable;
          StimulusVariable generatedStimVar = GetGeneratedStimulusVariable(stimulusVariable);
          // The data type and element path are filled in only when a generated stimulus variable
          // exists or the variable has no SWA element at all. Otherwise both stay unset on the
          // descriptor.
          if (stimulusVariable.SwaElement != null && generatedStimVar != null || stimulusVariable.SwaElement == null) {
            DataTypeValue myDataType;
            // The member's data type takes precedence; the whole variable's data type is used only
            // when no member type is found.
            stimulusVariable.TryGetDataTypeOfComplexTypeMember(out myDataType);

            if (myDataType == null) {
              stimulusVariable.TryGetDataType(out myDataType);
            }

            if (myDataType != null) {
              var genericPrimitiveDataTypeDescriptor = new PrimitiveDataTypeDescriptor();
              genericPrimitiveDataTypeDescriptor.BaseType = DataTypeToSimulatorDataType(myDataType);

              variableDescriptor.DataType = genericPrimitiveDataTypeDescriptor;

              //Set only the target symbol name if a stimulus variable instance is available. Otherwise it has no read access. 
              variableDescriptor.ElementPath = targetSymbolName;
            }
          }
        } else {
          variableDescriptor.ElementPath = CreateElementPath(complexTypeMemberName, targetSymbolName);
          variableDescriptor.DataType = CreateDataTypeDescriptor(dataType, measCalStimVariable);
        }

        if (withScaling) {
          variableDescriptor.Scaling = scaling;
        }

        // CreateOffSimScaling can leave the unit as an empty string rather than null, so the
        // default unit is applied again here for that case.
        variableDescriptor.UnitString = !String.IsNullOrEmpty(unitName) ? unitName : Resources.DefaultUnitName;

        return variableDescriptor;
      }

      /// <summary>
      /// Determines the scaling function and the unit name for the specified data type.
      /// </summary>
      /// <param name="variable">Simulation entity.</param>
      /// <param name="dataType">Data type.</param>
      /// <param name="complexTypeMemberName">Complex type member name. Can be empty. </param>
      /// <param name="physicalToInternalConversion">Determines the scaling direction. The resulting scaling conversion (physical-to-internal) is returned if this parameter is set to true. Otherwise the resulting scaling is the opposite conversion (internal-to-physical).</param>
      /// <param name="scaling">Corresponding scaling information (equals NULL if no scaling exists).</param>
      /// <param name="unitName">Corresponding unit name.</param>
      /// <returns>Final data type value.</returns>
      private static DataTypeValue DetermineScaling(MeasCalStimVariableBase variable, DataTypeValue dataType, string complexTypeMemberName, bool physicalToInternalConversion, out IScaling scaling, out string unitName) {
        // initialize return parameters
        scaling = null;
        unitName = null;

        // default path if we cannot get any information from the variable
        DataTypeValue finalDataType = dataType;

        // if the variable is linked to a swa element, we can determine the scaling and the unitname from it. 
        if (variable.SwaElement != null) {
          DataElementValue dataElement = variable.SwaElement as DataElementValue;
          OperationValue operation = variable.SwaElement as OperationValue;

          if (dataElement != null) {
            // get scaling of the swa element
            if (dataElement.CheckGetScaling() && dataElement.Scaling != null) {
              scaling = CreateOffSimScaling(dataElement.Scaling, physicalToInternalConversion, out unitName);
            } else if (dataElement.DataType != null && dataElement.DataType.CheckGetScaling() && dataElement.DataType.Scaling != null) {
              scaling = CreateOffSimScaling(dataElement.DataType.Scaling, physicalToInternalConversion, out unitName);
            }
          } else if (operation != null && operation.Arguments.Count == 1 && operation.Arguments[0].CheckGetScaling() && operation.Arguments[0].Scaling != null) {
            // arguments are OperationArgument: "get scaling"
            scaling = CreateOffSimScaling(operation.Arguments[0].Scaling, physicalToInternalConversion, out unitName);
          }
        }

        // only take the swa element scaling or operation scaling if it exists
        if (dataType != null) {
          // is the variable a complex type reference variable?
          if (!string.IsNullOrEmpty(complexTypeMemberName)) {
            // yes, the variable is a complex type reference variable
            DataTypeValue dataTypeOfComplexTypeMember = DataTypeHelpers.DetermineDataTypeForComplexMember(dataType, complexTypeMemberName);

            // When the member cannot be resolved, the whole data type is kept both for the scaling
            // lookup and as the return value.
            if (dataTypeOfComplexTypeMember != null) {
              finalDataType = dataTypeOfComplexTypeMember;
              dataType = finalDataType;
            }
          }

          // scaling not determined through swa element or operation
          if (scaling == null) {
            // This overload throws ScalingNotSupportedException when the data type has a scaling
            // that cannot be mapped to a simulator scaling.
            scaling = DetermineScaling(dataType, physicalToInternalConversion, out unitName);
          }
        }

        // fall back, if no scaling and/or no unit were determined
        // scaling
        if (scaling == null) {
          scaling = ExperimentationSupportAccess.ExperimentationSupportInstance.Scalings.CreateLinearScaling(1, 0);
        }

        // unit
        if (unitName == null) {
          // Only a null unit is replaced here. An empty string coming from CreateOffSimScaling
          // stays as it is.
          unitName = Resources.DefaultUnitName;
        }

        return finalDataType;
      }

      /// <summary>
      /// Determines the correct scaling for the specified data type.
      /// </summary>
      /// <param name="dataType">Data type instance.</param>
      /// <param name="physicalToInternalConversion">Determines the scaling direction. The resulting scaling conversion (physical-to-internal) is returned if this parameter is set to true. Otherwise the resulting scaling is the opposite conversion (internal-to-physical).</param>
      /// <param name="unitName">Corresponding unit name.</param>
      /// <returns>Scaling for the referenced data type (equals NULL if no scaling exists).</returns>
      /// <exception cref="ScalingNotSupportedException">Is raised if the referenced scaling of the simulation entity is not supported by VEOS.</exception>
      private static IScaling DetermineScaling(DataTypeValue dataType, bool physicalToInternalConversion, out string unitName) {
        // initializing unit the name
        unitName = Resources.DefaultUnitName;

        IScaling scaling;
        // RECORD types never carry a scaling here, so they and unscaled types both get the
        // identity scaling.
        if ((dataType != null) && (dataType.BaseType != BaseTypeEnum.RECORD) && (dataType.Scaling != null)) {
          // creating equivalent offsim scaling
          scaling = CreateOffSimScaling(dataType.Scaling, physicalToInternalConversion, out unitName);
          
          // A null result means CreateOffSimScaling could not map the conversion, for example a
          // rational formula with higher-order terms or with a zero slope or denominator.
          if (scaling == null) {
            // 2G scaling not yet supported by offsim
            string dtParameterLink = MessageForwarder.EncodeParameterLinkInfo("entity", dataType);
            var message = new ScalingNotSupportedErrorMessage(dataType.Name, dtParameterLink);
            MessageForwarder.Submit(message);
            throw new ScalingNotSupportedException(message);
          }
        } else {
          // scaling is not defined to the referenced data type! use default scaling!
          scaling = ExperimentationSupportAccess.ExperimentationSupportInstance.Scalings.CreateLinearScaling(1, 0);
        }

        return scaling;
      }

      /// <summary>
      /// Creates an offsim scaling entry based on system designs scaling information.
      /// </summary>
      /// <param name="scalingValue">System designs scaling information.</param>
      /// <param name="physicalToInternalConversion">Determines the scaling direction. The resulting scaling conversion (physical-to-internal) is returned if this parameter is set to true. Otherwise the resulting scaling is the opposite conversion (internal-to-physical).</param>
      /// <param name="unitName">name of the unit.</param>
      /// <returns>Offsim scaling entry.</returns>
      private static IScaling CreateOffSimScaling(ScalingValue scalingValue, bool physicalToInternalConversion, out string unitName) {
        // initializing return values
        IScaling scaling = null;
        // The unit stays empty when the scaling value has no unit, and scaling stays null for any
        // conversion that cannot be mapped.
        unitName = string.Empty;

        // getting conversion
        Conversion conversion = physicalToInternalConversion ? scalingValue.PhysToInternalConversion : scalingValue.InternalToPhysConversion;

        if (conversion is LinearConversion) {
          scaling = ExperimentationSupportAccess.ExperimentationSupportInstance.Scalings.CreateLinearScaling(((LinearConversion)conversion).Lsb, ((LinearConversion)conversion).Offset);
        } else if (conversion is RationalConversion) {
          // when a linear scaling is specified as a rational formula, this is commonly specified by only one non zero denomiantor and nummerator.
          // here, we check if there are non-zero values literally after the second position.
          // For linear scaling, these are really all values no: all values that are not linear are 0.
          RationalConversion rationalConversion = conversion as RationalConversion;
          // The formula is treated as linear only if every numerator term from index 2 on is zero
          // and every denominator term from index 1 on is zero. That leaves (n0 + n1*x) / d0.
          bool conversionIsLinear = true;
          // check for nummerator high order terms:
          for (int index = 2; index < rationalConversion.Numerator.Length; ++index) {
            if (rationalConversion.Numerator[index] != 0)
              conversionIsLinear = false;
          }
          // check for denominator high order terms:
          for (int index = 1; index < rationalConversion.Denominator.Length; ++index) {
            if (rationalConversion.Denominator[index] != 0)
              conversionIsLinear = false;
          }
          // transform to linear:
          // desired result: out = m*x + off, all other terms are zero!
          // The rational conversion is usually given with denominator 1:
          // 0 0 m off / 1 0, we repair this by dividing through denominator(0)
          if (conversionIsLinear) {
            double numerator_0 = rationalConversion.Numerator[0];
            double numerator_1 = rationalConversion.Numerator[1];
            // Example: numerator {2, 0.5} and denominator {4} give a slope of 0.125 and an offset
            // of 0.5. A zero slope or a zero d0 leaves scaling null.
            if ((numerator_1 != 0) && (rationalConversion.Denominator[0] != 0)) {
              numerator_0 /= rationalConversion.Denominator[0];
              numerator_1 /= rationalConversion.Denominator[0];
              scaling = ExperimentationSupportAccess.ExperimentationSupportInstance.Scalings.CreateLinearScaling(numerator_1, numerator_0);
            }
          }
        } else if (conversion is SymbolicConversion) {
          // Symbolic conversions carry no numeric formula, so the raw value passes through
          // unchanged.
          scaling = ExperimentationSupportAccess.ExperimentationSupportInstance.Scalings.CreateLinearScaling(1, 0);
        } else if (conversion is LinearAndSymbolicConversion) {
          scaling = ExperimentationSupportAccess.ExperimentationSupportInstance.Scalings.CreateLinearScaling(((LinearAndSymbolicConversion)conversion).LinearScale.Lsb, ((LinearAndSymbolicConversion)conversion).LinearScale.Offset);
        } else if (conversion is RationalAndSymbolicConversion) {
          scaling = ExperimentationSupportAccess.ExperimentationSupportInstance.Scalings.CreateRationalScaling( ExperimentationSupportAccess.ExperimentationSupportInstance.Scalings.CreateRationalFunction( ExperimentationSupportAccess.ExperimentationSupportInstance.Scalings.CreatePolynomial(((RationalAndSymbolicConversion)conversion).RationalScale.Numerator),  ExperimentationSupportAccess.ExperimentationSupportInstance.Scalings.CreatePolynomial(((RationalAndSymbolicConversion)conversion).RationalScale.Denominator)));
        } else if (conversion == null) {
          // SDCAUT2G-792, request to check for other conversion and apply inverted scaling
          conversion = physicalToInternalConversion ? scalingValue.InternalToPhysConversion : scalingValue.PhysToInternalConversion;
          if (conversion is LinearConversion) {
            double lsb = ((LinearConversion)conversion).Lsb;
            double offset = ((LinearConversion)conversion).Offset;
            // Inverting y = lsb*x + offset gives x = y/lsb - offset/lsb. Example: lsb 2 and offset
            // 4 give slope 0.5 and offset -2. A zero slope cannot be inverted, so the slope
            // becomes 1 and the offset is only negated.
            if (lsb != 0) {
              offset /= lsb;
              lsb = 1/lsb;
            } else {
              lsb = 1;
            }
            scaling = ExperimentationSupportAccess.ExperimentationSupportInstance.Scalings.CreateLinearScaling(lsb, -offset);
          } else if (conversion is SymbolicConversion) {
            scaling = ExperimentationSupportAccess.ExperimentationSupportInstance.Scalings.CreateLinearScaling(1, 0);
          } else if (conversion is LinearAndSymbolicConversion) {
            scaling = ExperimentationSupportAccess.ExperimentationSupportInstance.Scalings.CreateLinearScaling(((LinearAndSymbolicConversion)conversion).LinearScale.Lsb, ((LinearAndSymbolicConversion)conversion).LinearScale.Offset);
          } else if (conversion is RationalAndSymbolicConversion) {
            scaling = ExperimentationSupportAccess.ExperimentationSupportInstance.Scalings.CreateRationalScaling(ExperimentationSupportAccess.ExperimentationSupportInstance.Scalings.CreateRationalFunction(ExperimentationSupportAccess.ExperimentationSupportInstance.Scalings.CreatePolynomial(((RationalAndSymbolicConversion)conversion).RationalScale.Numerator), ExperimentationSupportAccess.ExperimentationSupportInstance.Scalings.CreatePolynomial(((RationalAndSymbolicConversion)conversion).RationalScale.Denominator)));
          } else {
            scaling = ExperimentationSupportAccess.ExperimentationSupportInstance.Scalings.CreateLinearScaling(1, 0);
          }
        }

        if (scalingValue.Unit != null) {
          unitName = scalingValue.Unit.Name;
        }

        return scaling;
      }

      /// <summary>
      /// Creates a unique name for the result file.
      /// </summary>
      /// <param name="timeStamp">Current timestamp.</param>
      /// <returns>Unique result name.</returns>
      public static string CreateResultName(DateTime timeStamp) {
        // The result is "Result_" followed by year, month and day, an underscore, then 24-hour
        // hour, minute and second. The quote pairs are empty literals and add no characters. Names
        // are unique only down to the second.
        string creationTime = "Result_" + timeStamp.ToString("yyyy''MM''dd'_'HH''mm''ss");

        return creationTime;
      }

      /// <summary>
      /// Determines the correct TSM for the specified VPU entity.
      /// </summary>
      /// <param name="vpu">VPU entity of the simulation entity.</param>
      /// <returns>Determined TSM string.</returns>
      public static string GetCorrectTsm(Vpu vpu) {
        // An empty TSM falls back to the default target module and submits a warning naming that
        // compiler. If no default exists, NoDefaultCompilerSpecifiedException is thrown with the
        // rendered message text.
        string tsmString = vpu.Tsm;

        // take default compiler if no TSM is specified
        if (String.IsNullOrEmpty(tsmString)) {
          string vpuParameterLink = MessageForwarder.EncodeParameterLinkInfo("entity", vpu);

          if (TsmInformationHelper.DefaultTargetModule != null) {
            new NoCompilerSpecifiedWarningMessage(CreateReadableTsmName(TsmInformationHelper.DefaultTargetModule), vpu.Name, vpuParameterLink).Submit();

            tsmString = TsmInformationHelper.CreateTsmString(TsmInformationHelper.DefaultTargetModule);
          } else {
            string errorText = MessageForwarder.GetMessageText(new NoDefaultCompilerSpecifiedErrorMessage(vpu.Name, MessageForwarder.EncodeParameterLinkInfo("entity", vpu)));

            throw new NoDefaultCompilerSpecifiedException(errorText, vpu);
          }
        }

        return tsmString;
      }
      #endregion

      #region Extensions
      internal static bool IsSwaElementNeeded(this MeasCalStimVariableBase simulationVariable) {
        // Every variable kind except model data access and stimulus variables needs a SWA element.
        return (simulationVariable.SimulationVariableType != SimulationVariableType.MODEL_DATA_ACCESS) && (simulationVariable.SimulationVariableType != SimulationVariableType.STIMULUS_VARIABLE);
      }

      /// <summary>
      /// Returns a string which holds the compiler name, the compiler version and the corresponding platform type.
      /// </summary>
      /// <param name="tsmInformation">TSM string which has to be transformed.</param>
      /// <returns>The formatted tsm string.</returns>
      private static string CreateReadableTsmName(TsmInformation tsmInformation) {
        if (tsmInformation != null) {
          return tsmInformation.CompilerName + " (" + tsmInformation.CompilerVersion + ")";
        }

        return string.Empty;
      }

      /// <summary>
      /// Finds out if the specified ECU is referenced by a VPU.
      /// </summary>
      /// <param name="ecu">Checks if a vpu instance references the ecu instance.</param>
      /// <returns>True if the ECU instance is used by a VPU instance.</returns>
      internal static bool HasVpu(this EcuInstanceValue ecu) {
        // The check is made only when the owning system has exactly one experiment; with zero or
        // several experiments the result is always false.
        if ((ecu != null) && (ecu.OwnerSystemValue.Experiments.Count == 1)) {
          SimulationSystem simulationSystem = ecu.OwnerSystemValue.Experiments[0].SimulationSystem;
          // A VPU counts only if it has an ECU configuration and that configuration belongs to
          // this ECU instance.
          return simulationSystem.Vpus.Any(currentVpu => (currentVpu.EcuConfiguration != null) && ecu.EcuConfigurations.Contains(currentVpu.EcuConfiguration));
        }

        return false;
      }

      /// <summary>
      /// Queries the ecu configuration of the current given VPU entity. If the query does not succed, the exception NoEcuConfigurationReferenceForVpuException is raised.
      /// </summary>
      /// <param name="vpuEntity">Queried VPU entity.</param>
      /// <returns>Found ecu configuration.</returns>
      internal static EcuConfiguration GetEcuConfigurationFromVpu(Vpu vpuEntity) {
        // A missing configuration is reported as a message before the exception is thrown, so the
        // user sees it even if the caller catches the exception.
        EcuConfiguration configurationEntity = vpuEntity.EcuConfiguration;
        if (configurationEntity == null) {
          string vpuName = vpuEntity.Name;
          new NoEcuConfigurationReferenceForVpuMessage(vpuName, MessageForwarder.EncodeParameterLinkInfo("entity", vpuEntity)).Submit();
          throw new NoEcuConfigurationReferenceForVpuException(vpuEntity);
        }
        return configurationEntity;
      }
      #endregion

      /// <summary>
      /// Gets the target symbol name of a StimulusVariable with an existing SwaElement.
      /// </summary>
      /// <param name="stimulusVariable">A StimulusVariable, which might be linked to a SwaElement.</param>
      public static void DetermineTargetSymbolNameForStimulusVariable(StimulusVariable stimulusVariable) {
        if (stimulusVariable.SwaElement != null) {
          DetermineTargetSymbolNameFromStimulationCodeGenerator(stimulusVariable);
        }
      }

      /// <summary>
      /// Gets the target symbol name as well as the factor variable symbol name from the beast.
      /// </summary>
      private static void DetermineTargetSymbolNameFromStimulationCodeGenerator(StimulusVariable stimulusVariable) {
        if (stimulusVariable.SwaElement != null) {
          Vpu vpuEntity = DetermineVpuFromSimulationVariable(stimulusVariable);
          StimulusVariable generatedStimulus = GetGeneratedStimulusVariable(stimulusVariable);

          // Symbol names from the generated variable always overwrite the current ones. Without a
          // generated variable, names that are already set are kept and nothing is reported.
          if (generatedStimulus != null) {
            stimulusVariable.TargetSymbolName = generatedStimulus.TargetSymbolName;
            stimulusVariable.FactorVariableSymbolName = generatedStimulus.FactorVariableSymbolName;
          } else if (string.IsNullOrEmpty(stimulusVariable.TargetSymbolName) && string.IsNullOrEmpty(stimulusVariable.FactorVariableSymbolName))        {
            string simulationVariableName = stimulusVariable.Name;
            string vpuName = vpuEntity.Name;

            // A missing data access is reported in preference to the more general "no target
            // symbol" error, since it names the cause.
            if (HasNoDataAccess(stimulusVariable)) {
              var dataAccessForSwaElementMissingMessage = new VariableHasNoDataAccessMessage(simulationVariableName, MessageForwarder.EncodeParameterLinkInfo("entity", stimulusVariable), stimulusVariable.SwaElement.Name,  MessageForwarder.EncodeParameterLinkInfo("entity", stimulusVariable.SwaElement));
              MessageForwarder.Submit(dataAccessForSwaElementMissingMessage);
              throw new SimulatorInitializationException("No data access defined for the SWA element referenced by '" + simulationVariableName + "'.");
            }

            var noTargetSymbolFoundOnGivenVpuMessage = new NoTargetSymbolFoundOnGivenVpuMessage(simulationVariableName, MessageForwarder.EncodeParameterLinkInfo("entity", stimulusVariable), vpuName, MessageForwarder.EncodeParameterLinkInfo("entity", vpuEntity));
            MessageForwarder.Submit(noTargetSymbolFoundOnGivenVpuMessage);
            throw new SimulatorInitializationException("No target symbol for simulation variable " + simulationVariableName + " found on VPU " + vpuName);
          }
        }
      }

      /// <summary>
      /// Determines if a stimulus variable has no data access.
      /// </summary>
      private static bool HasNoDataAccess(StimulusVariable stimulusVariable) {
        var isWriteable = false;
        BaseElement swaElement = stimulusVariable.SwaElement;

        SoftwareComponentValue softwareComponent = null;

        if (swaElement is DataElementValue) {
          softwareComponent = FindEntities.FindSoftwareComponentValue(swaElement as DataElementValue);
        } else if (swaElement is OperationArgumentValue) {
          softwareComponent = FindEntities.FindSoftwareComponentValue(swaElement as OperationArgumentValue);
          // For an operation argument, the owning operation is compared instead, because runnables
          // reference operations rather than their arguments.
          swaElement = (swaElement as OperationArgumentValue).Owner;
        } else if (swaElement is CalibrationElementValue) {
          softwareComponent = FindEntities.FindSoftwareComponentValue(swaElement as CalibrationElementValue);
        }

        // Only atomic components with a default internal behaviour are searched. In every other
        // case the variable counts as having no data access.
        if (softwareComponent != null && softwareComponent is AtomicSoftwareComponentValue) {
          var atomicSoftwareComponent = softwareComponent as AtomicSoftwareComponentValue;
          if (atomicSoftwareComponent.DefaultInternalBehaviour != null) {
            foreach (var runnable in atomicSoftwareComponent.DefaultInternalBehaviour.Runnables) {
              if (swaElement is OperationValue) {
                foreach (var operationAccess in runnable.OperationAccess) {
                  // An element counts as accessible if any runnable of that behaviour references
                  // it.
                  isWriteable = operationAccess.AssociatedOperation == swaElement;
                  if (isWriteable) {
                    break;
                  }
                }
              } else {
                foreach (var dataAccess in runnable.DataAccess) {
                  isWriteable = dataAccess.AssociatedInterfaceElement == swaElement;
                  if (isWriteable) {
                    break;
                  }
                }
              }
              if (isWriteable) {
                break;
              }
            }
          }
        }

        return !isWriteable;
      }

      private static IDataTypeDescriptor CreateDataTypeDescriptor(DataTypeValue dataType, MeasCalStimVariableBase measCalStimVariable) {
        IDataTypeDescriptor dataTypeDescriptor = null;

        if (dataType != null) {
          // Record types are built recursively, with one child descriptor per struct element,
          // named after that element. A record with no elements yields an empty record.
          if (dataType.BaseType == BaseTypeEnum.RECORD) {
            dataTypeDescriptor = new RecordDataTypeDescriptor();
            ((IRecordDataTypeDescriptor)dataTypeDescriptor).RecordElements.Clear();

            if ((dataType.DataTypeStructElements != null) && (dataType.DataTypeStructElements.Count > 0)) {
              foreach (DataTypeStructElementValue structElement in dataType.DataTypeStructElements) {
                IDataTypeDescriptor genericDataTypeDescriptor = CreateDataTypeDescriptor(structElement.DataType, measCalStimVariable);
                genericDataTypeDescriptor.Name = structElement.Name;
                ((IRecordDataTypeDescriptor)dataTypeDescriptor).RecordElements.Add(genericDataTypeDescriptor);
              }
            }
            return dataTypeDescriptor;
          }
          {
            var primitiveDataTypeDescriptor = new PrimitiveDataTypeDescriptor();
            primitiveDataTypeDescriptor.BaseType = DataTypeToSimulatorDataType(dataType);
            dataTypeDescriptor = primitiveDataTypeDescriptor;
            if (dataType.CheckGetName()) {
              dataTypeDescriptor.Name = dataType.Name;
            }

            var arrayWidthForArrayTypes = GetArrayWidthForArrayTypes(measCalStimVariable);

            // The array width comes from the data type first, then from the SWA element, and is 0
            // otherwise. Only positive widths are taken over.
            if (dataType.CheckGetArrayWidth() && dataType.ArrayWidth.HasValue && dataType.ArrayWidth.Value > 0) {
              dataTypeDescriptor.ArrayWidth = (uint)dataType.ArrayWidth.Value;
            } else if (arrayWidthForArrayTypes.HasValue && arrayWidthForArrayTypes.Value > 0) {
              dataTypeDescriptor.ArrayWidth = (uint)arrayWidthForArrayTypes.Value;
            } else {
              dataTypeDescriptor.ArrayWidth = 0;
            }
          }
        }
        return dataTypeDescriptor;
      }

      private static int? GetArrayWidthForArrayTypes(MeasCalStimVariableBase measCalStimVariable)
      {
        int? arrayWidth = null;
        // Only data elements and operation arguments carry an array width; every other element
        // kind yields null.
        if (measCalStimVariable.SwaElement is DataElementValue) {
          DataElementValue dataElement = measCalStimVariable.SwaElement as DataElementValue;
          if (dataElement.CheckGetArrayWidth()) {
            arrayWidth = dataElement.ArrayWidth;
          }
        } else if (measCalStimVariable.SwaElement is OperationArgumentValue) {
          OperationArgumentValue operationArgument = measCalStimVariable.SwaElement as OperationArgumentValue;
          if (operationArgument.CheckGetArrayWidth()) {
            arrayWidth = operationArgument.ArrayWidth;
          }
        }

        return arrayWidth;
      }

      /// <summary>
      /// Combines the complex type member name and the target symbol name to form a proper element path.
      /// </summary>
      /// <param name="complexTypeMemberName">Complex type member name.</param>
      /// <param name="targetSymbolName">Target symbol name.</param>
      /// <returns>Formed element path.</returns>
      private static string CreateElementPath(string complexTypeMemberName, string targetSymbolName) {
        string elementPath = null;

        // An empty member name yields a null path, not the bare symbol name.
        if (!String.IsNullOrEmpty(complexTypeMemberName)) {
          elementPath = targetSymbolName;

          // is complex type member name an array?
          if (complexTypeMemberName.StartsWith("[")) {
            elementPath += complexTypeMemberName;
          } else {
            elementPath = elementPath + "." + complexTypeMemberName;
          }
        }

        return elementPath;
      }

      /// <summary>
      /// Gets the corresponding <see cref="StimulusVariable"/> instance that was generated and calculated by the StimulationCodeGenerator.
      /// </summary>
      /// <param name="stimulusVariable">The original <see cref="StimulusVariable"/>.</param>
      /// <returns>The generated <see cref="StimulusVariable"/>.</returns>
      private static StimulusVariable GetGeneratedStimulusVariable(StimulusVariable stimulusVariable) {
        var foundSimulationVariable = default(StimulusVariable);

        if (stimulusVariable.SwaElement != null) {
          // The lookup key starts as the SWA element id. For a struct member or an array element
          // it becomes the member data type's id instead.
          Guid foundSimulationVariableId = stimulusVariable.SwaElement.Id;

          DataTypeValue dataTypeValue;
          if (stimulusVariable.TryGetDataType(out dataTypeValue)) {
            DataTypeValue dataTypeOfComplexTypeMember;
            if (!stimulusVariable.ComplexTypeMemberName.Equals(string.Empty, StringComparison.InvariantCulture) && stimulusVariable.TryGetDataTypeOfComplexTypeMember(out dataTypeOfComplexTypeMember)) {
              // complex data type (either struct member or array element of complex data type)
              foundSimulationVariableId = dataTypeOfComplexTypeMember.Id;
            }

            Vpu vpuEntity = DetermineVpuFromSimulationVariable(stimulusVariable);
            if (vpuEntity != null) {
              IDictionary<string, Guid> generatedSimVariables = vpuEntity.Experiment().GeneratedStimulusVariables;
              // is there any stimulus variable already calculated by the stimulus code generator or even no stimulus used!
              if ((generatedSimVariables != null) && (generatedSimVariables.Count > 0) && (foundSimulationVariableId != Guid.Empty)) {
                // The generated variables are keyed by a modified id from the stimulation code
                // generator. Returns null when nothing was generated, the key is absent, or no
                // pool is available.
                string modifiedSimulationVariableGuid = TargetBuilderFactory.RpStimulationCodeGenerator.GetModifiedGuidOfStimulusVariable(stimulusVariable, foundSimulationVariableId);
                if (generatedSimVariables.ContainsKey(modifiedSimulationVariableGuid)) {
                  Guid stimVariableGuid = generatedSimVariables[modifiedSimulationVariableGuid];
                  if ((stimVariableGuid != Guid.Empty) && (simulatorControlPart.RpPool != null)) {
                    StimulusVariable foundEntity = simulatorControlPart.RpPool.GetObject<StimulusVariable>(stimVariableGuid, true);

                    if (foundEntity != null) {
                      foundSimulationVariable = foundEntity;
                    }
                  }
                }
              }
            }
          }
        }

        return foundSimulationVariable;
      }

      /// <summary>
      /// Converts SDs data type structure into the corresponding data type enumeration for the data access framework.
      /// </summary>
      /// <param name="dataType">SDs data type structure.</param>
      /// <returns>Corresponding BaseType for the DAF.</returns>
      private static BaseType DataTypeToSimulatorDataType(DataTypeValue dataType) {
        BaseType baseType = BaseType.BT_UNKNOWN;
        if (dataType != null) {
          switch (dataType.BaseType) {
          case BaseTypeEnum.INT:
            baseType = BaseType.BT_SINT32;
            break;
          case BaseTypeEnum.INTEGER:
            baseType = BaseType.BT_SINT8;
            break;
          case BaseTypeEnum.LONG:
            baseType = BaseType.BT_SINT16;
            break;
          case BaseTypeEnum.UINT:
            baseType = BaseType.BT_UINT32;
            break;
          case BaseTypeEnum.UINT8:
            baseType = BaseType.BT_UINT8;
            break;
          case BaseTypeEnum.ULONG:
            baseType = BaseType.BT_UINT16;
            break;
          case BaseTypeEnum.BOOL:
            baseType = BaseType.BT_BOOLEAN;
            break;
          case BaseTypeEnum.DOUBLE:
            baseType = BaseType.BT_DOUBLE;
            break;
          case BaseTypeEnum.VOID:
            baseType = BaseType.BT_UNKNOWN;
            break;
          case BaseTypeEnum.CHAR:
            baseType = BaseType.BT_SINT8;

            // The CHAR width follows NumberOfBits: more than 16 bits maps to 32-bit signed, more
            // than 8 bits to 16-bit signed, and anything else to 8-bit signed.
            if (dataType.NumberOfBits > 16) {
              baseType = BaseType.BT_SINT32;
            } else if (dataType.NumberOfBits > 8) {
              baseType = BaseType.BT_SINT16;
            }

            break;
          default:
            // Any base type not listed here is rejected. VOID and a null type both map to
            // BT_UNKNOWN without throwing.
            throw new NotImplementedException("Base type structure are unknown to the OfflineSimulator!");
          }
        }

        return baseType;
      }
      /// <summary>
      /// SDCAUT2G-484 DataAccess framework provides old dataAccess Format (/Symbol/Array).
      /// </summary>
      /// <param name="targetSymbolName">target symbol name from DS VarDesc.</param>
      /// <returns>"Symbol".</returns>
      internal static string GetTargetSymbolNameFromDsVarDesc(string targetSymbolName) {
        // Example: "/Model/MyStruct.x[7]" gives "MyStruct". Without a slash, LastIndexOf returns
        // -1 and the whole string is used.
        var lastIndexOf = targetSymbolName.LastIndexOf("/", StringComparison.InvariantCulture);
        var substring = targetSymbolName.Substring(lastIndexOf + 1);

        string[] finalString = substring.Split('.');

        // remove sudden indizes like in MyStruct.x[7]:
        finalString = finalString[0].Split('[');

        return finalString[0];
      }
    }
}
