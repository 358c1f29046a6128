namespace torneTec.SystemDesk.Components.SimulatorControl.Internal.VfbHandler
{
  using torneTec.SystemDesk.Components.SimulatorControl.Messages;
  using torneTec.SystemDesk.Components.SimulatorControl.Properties;
  using torneTec.SystemDesk.Core;
  using torneTec.SystemDesk.Entities.Systems;
  using torneTec.SystemDesk.Entities.SoftwareSystems;
  using torneTec.SystemDesk.Entities.SoftwareSystems.SoftwareComponent;
  using System;
  using System.Windows.Forms;

  /// <summary>
  /// This class provides services for simulating a VFB system
  /// </summary>
  internal static class VfbSimulationHelper
  {
    #region fields

    /// <summary>
    /// Provides access to the methods from the SimulatorControlPart
    /// </summary>
    private static SimulatorControlPart simulatorControlPart;

    #endregion

    #region methods

    /// <summary>
    /// Initializes the simulator control part for usage in this helper class
    /// </summary>
    /// <param name="rpSimulatorControlPart">The simulator control part, which will be accessed here</param>
    internal static void Initialize(SimulatorControlPart rpSimulatorControlPart)
    {
      // Every public method of this class dereferences this field, so Initialize must run before
      // any of them, or they throw a NullReferenceException.
      simulatorControlPart = rpSimulatorControlPart;
    }

    /// <summary>
    /// Creates a VFB simulation system from given software system
    /// </summary>
    /// <param name="softwareSystem">The software system the VFB system should be simulated</param>
    /// <returns>A message helper displaying information about the VFB simulation system or error message about invalid license</returns>
    public static IMessageHelper CreateVfbSimulationSystem(SoftwareSystem softwareSystem)
    {
      IMessageHelper message = null;

      // check if license to configure an ECU is available
      string errorText;
      // The license check runs before anything is added to the project, so a missing license
      // leaves the project unchanged.
      if (!LicenseHelper.CheckSingleEcuDesignerLicense(out errorText))
      {
        return SubmitInvalidLicenseMessage(errorText);
      }

      // The new system is added to the project before generation starts, so it stays in the
      // project even if generation fails.
      SystemValue vfbSystem = softwareSystem.GetProject().AddNewSystemValue();
      // The simulated architecture is a deep copy, so the mapping and configuration below never
      // change the user's original software system.
      SoftwareSystem swArchitectureCopy = softwareSystem.DeepCopy() as SoftwareSystem;
      vfbSystem.SoftwareArchitecture = swArchitectureCopy;
      try
      {
        simulatorControlPart.RpBarKeeper.ApplicationWindow.Cursor = Cursors.WaitCursor;
        // The copied architecture is passed as both the architecture and the composition to map,
        // so the whole copy is mapped to the single ECU.
        message = CreateVfbSystem(vfbSystem.SoftwareArchitecture, vfbSystem.SoftwareArchitecture, simulatorControlPart.RpOsBuilder);
      }
      finally
      {
        simulatorControlPart.RpBarKeeper.ApplicationWindow.Cursor = Cursors.Default;
      }

      return message;
    }

    /// <summary>
    /// Creates a VFB simulation system from given component type referencing a composition type
    /// </summary>
    /// <param name="compositionTypeForVfbSystem">
    /// The composition type the system should be simulated
    /// </param>
    /// <returns>A message helper displaying information about the VFB simulation system</returns>
    public static IMessageHelper CreateVfbSimulationSystem(CompositionType compositionTypeForVfbSystem)
    {
      IMessageHelper messageHelper = null;

      // check if license to configure an ECU is available
      string errorText;
      if (!LicenseHelper.CheckSingleEcuDesignerLicense(out errorText))
      {
        return SubmitInvalidLicenseMessage(errorText);
      }

      SystemValue vfbSystem = compositionTypeForVfbSystem.GetProject().AddNewSystemValue();
      // The composition type is wrapped in a new instance inside the fresh system's architecture,
      // and that instance is the one mapped to the ECU.
      CompositionValue composition = vfbSystem.SoftwareArchitecture.AddNewCompositionValueInstance(compositionTypeForVfbSystem);
      try
      {
        simulatorControlPart.RpBarKeeper.ApplicationWindow.Cursor = Cursors.WaitCursor;
        messageHelper = CreateVfbSystem(vfbSystem.SoftwareArchitecture, composition, simulatorControlPart.RpOsBuilder);
      }
      finally
      {
        simulatorControlPart.RpBarKeeper.ApplicationWindow.Cursor = Cursors.Default;
      }

      return messageHelper;
    }

    /// <summary>
    /// Creates a VFB simulation system from given component type referencing an AtomicSoftwareComponentType
    /// </summary>
    /// <param name="atomicComponentTypeForVfbSystem">
    /// The AtomicSoftwareComponentType that should be sipulated as a simple composition system  
    /// </param>
    /// <returns>A message helper displaying information about the simulation system</returns>
    public static IMessageHelper CreateVfbSimulationSystem(AtomicSoftwareComponentType atomicComponentTypeForVfbSystem)
    {
      IMessageHelper messageHelper = null;

      // check if license to configure an ECU is available
      string errorText;
      if (!LicenseHelper.CheckSingleEcuDesignerLicense(out errorText))
      {
        return SubmitInvalidLicenseMessage(errorText);
      }

      SystemValue vfbSystem = atomicComponentTypeForVfbSystem.GetProject().AddNewSystemValue();
      // A lone atomic component cannot be mapped directly, so it is placed inside a new, otherwise
      // empty composition that is then mapped.
      CompositionValue composition = vfbSystem.SoftwareArchitecture.AddNewCompositionValue();
      composition.AddNewSoftwareComponentValueInstance(atomicComponentTypeForVfbSystem);
      try
      {
        simulatorControlPart.RpBarKeeper.ApplicationWindow.Cursor = Cursors.WaitCursor;
        messageHelper = CreateVfbSystem(vfbSystem.SoftwareArchitecture, composition, simulatorControlPart.RpOsBuilder);
      }
      finally
      {
        simulatorControlPart.RpBarKeeper.ApplicationWindow.Cursor = Cursors.Default;
      }

      return messageHelper;
    }

    /// <summary>
    /// Generates and submits the message that SystemDesk does not have a valid license for creating a VFB system
    /// </summary>
    /// <param name="errorText">The error text from the Veos.Common.Components.ExperimentationSupport.LicenseHelper</param>
    /// <returns>Returns a message helper</returns>
    private static IMessageHelper SubmitInvalidLicenseMessage(string errorText)
    {
      // The message is submitted and displayed at once, and the helper wraps the text that was
      // actually shown.
      return MessageForwarder.CreateMessageHelper(new LicenseForVfbNotValidErrorMessage(errorText).Submit().Display().DisplayedMessage);
    }

    /// <summary>
    /// Creates a VFB system, prepares an ECU configuration with a mapping to a software architecture and generates a runnable schedule 
    /// generates messages and returns a message helper if generation was successful.
    /// </summary>
    /// <param name="swArchitecture">Software architecture of the VFB system which was created earlier.</param>
    /// <param name="mapComposition">Composition that should be mapped to the ECU.</param>
    /// <param name="osBuilder">Os builder instance used for Runnable Schedule generation.</param>
    /// <returns>A <see cref="IMessageHelper"/> or null</returns>
    private static IMessageHelper CreateVfbSystem(SoftwareSystem swArchitecture, CompositionValue mapComposition, IOSBuilder osBuilder)
    {
      // This stays null on failure; only the success branch fills it.
      IMessageHelper message = null;

      // preparing system
      SystemValue systemValue = swArchitecture.OwnerSystemValue;

      // renaming
      string systemName = Resources.VfbSystemName;
      // The counter starts at 1, so the names tried are the base name, then the base name with 1,
      // then with 2, and so on, until TrySetName accepts one. The loop only ends when a name is
      // accepted.
      int newNumber = 1;
      while ((systemValue.TrySetName(systemName) != true))
      {
        systemName = Resources.VfbSystemName + newNumber;
        newNumber++;
      }

      // set the default working directory like it is set, creating a new system with SystemDesk
      SetWorkingDirectoryForEntity(systemValue);

      // preparing ECU-instance
      torneTec.SystemDesk.Entities.Topology.EcuInstanceValue ecuValue = systemValue.HardwareTopology.AddNewEcu();
      // The name is assigned directly; unlike the system name, it is not made unique.
      ecuValue.Name = Resources.VfbEcuName;
      ecuValue.Platform.SelectPlatform(Resources.VfbEcuPlatform);

      // add mapping to ECU-instance
      ecuValue.AddMappedSoftwareComponentValue(mapComposition ?? (mapComposition = swArchitecture));

      // Set only when the runnable schedule was generated and the OS re-import and re-export both
      // succeed.
      bool rteSuccessfull = false;
      string rteGenerationException = string.Empty;

      // preparing adt
      torneTec.SystemDesk.Entities.EcuConfigurations.EcuConfiguration adt = SetupNewEcuConfiguration(ecuValue);
      // The ECU configuration gets the same default working directory rule as the system.
      SetWorkingDirectoryForEntity(adt);

      torneTec.SystemDesk.Entities.EcuConfigurations.ModuleConfiguration osModuleConfiguration;
      torneTec.SystemDesk.Components.OSBuilder.Os.torneTec_3_2_1.IOs modifiedOs; // Os after modifications with the OS Builder
      torneTec.SystemDesk.Entities.EcuConfigurations.ModuleConfiguration ecuMModuleConfiguration;
      torneTec.SystemDesk.Entities.EcuConfigurations.ModuleConfiguration sabModuleConfiguration;
      torneTec.SystemDesk.Components.OSBuilder.Os.torneTec_3_2_1.IOs containerOs; // Os after OS Builder handling default values and Container Manager handled containers
      try
      {
        // create RTE
        CreateNewRteConfigurationForVfb(adt);

        // creating new simulation Os
        osModuleConfiguration = adt.AddNewModuleConfiguration("/torneTec_Sim/Os");
        // The Os definition file has to be set before the wrapper is exported, so the export can
        // resolve against it.
        osModuleConfiguration.DefinitionFilename = TargetSwPluginHelper.DefinitionFileNameSimulationBswRelative;
        osModuleConfiguration.RefinedModuleDef = "/AUTOSAR/Os";
        // creating OS Container wrapper, can be imported when exporting is scheduled / needed
        modifiedOs = CreateNewOsConfigurationWrapper();
        // The Os wrapper is written to the module before schedule generation so that the OS
        // builder has a container to modify.
        torneTec.SystemDesk.Libraries.EcuConfigurationServices.WrapperEntityImportExport.EntityExport.Export(osModuleConfiguration, modifiedOs);

        // add new EcuM
        ecuMModuleConfiguration = adt.AddNewModuleConfiguration("/torneTec_Sim/EcuM");
        ecuMModuleConfiguration.DefinitionFilename = TargetSwPluginHelper.DefinitionFileNameSimulationBswRelative;
        ecuMModuleConfiguration.RefinedModuleDef = "/AUTOSAR/EcuM";

        // add new Sab
        sabModuleConfiguration = adt.AddNewModuleConfiguration("/torneTec_Sim/Sab");
        sabModuleConfiguration.DefinitionFilename = TargetSwPluginHelper.DefinitionFileNameSimulationBswRelative;

        // generating runnable schedule
        bool scheduleGenerated = osBuilder.GenerateRunnableSchedule(adt, false);

        // re-import modified OS container wrapper to check generation
        containerOs = CreateNewOsConfigurationWrapper();
        // A fresh wrapper is used so the values read back are the ones the OS builder wrote, not
        // the ones from the earlier export.
        if (torneTec.SystemDesk.Libraries.EcuConfigurationServices.WrapperEntityImportExport.EntityImport.Import(osModuleConfiguration, containerOs, true) != torneTec.CmnEcuConfigBaseServices.EnumImportExportResult.Failed)
        {
          // Silent mode keeps the OS builder from raising its own messages; failures show up only
          // through the result below.
          osBuilder.InitializeOsConfigurationForVet(containerOs, adt, torneTec.CmnEcuConfigBaseServices.PluginMessageMode.Silent);
          
          // export modified values back into the OS Definition
          if (torneTec.SystemDesk.Libraries.EcuConfigurationServices.WrapperEntityImportExport.EntityExport.Export(osModuleConfiguration, containerOs) != torneTec.CmnEcuConfigBaseServices.EnumImportExportResult.Failed)
          {
            rteSuccessfull = scheduleGenerated;
          }
        }
      }
      catch (Exception ex)
      {
        // Any exception counts as failure, and its text is kept so it can be reported in a
        // separate exception message.
        rteSuccessfull = false;
        rteGenerationException = ex.Message;
      }

      // displaying result
      if (!rteSuccessfull)
      {
        // This resource name is used only if TryGetName leaves it unchanged; an out parameter is
        // always assigned, so what is shown depends on what TryGetName writes.
        string ecuConfigName = Resources.VfbEcuConfigurationName;
        adt.TryGetName(out ecuConfigName);
        RunnableScheduleGenerationAbortedMessage runnableScheduleGenerationMessage = new RunnableScheduleGenerationAbortedMessage(ecuConfigName, MessageForwarder.EncodeParameterLinkInfo("entity", adt));
        runnableScheduleGenerationMessage.Submit();
        // give additional information
        if (!string.IsNullOrEmpty(rteGenerationException))
        {
            new torneTec.SystemDesk.Components.SimulatorControl.Messages.ExceptionMessage(rteGenerationException).Submit();
        }
      }
      else
      {
        // This default label is used only if TryGetName leaves it unchanged; an out parameter is
        // always assigned.
        string swaName = "Software Architecture";
        swArchitecture.TryGetName(out swaName);
        // fill message helper
        VfbSystemCreationFinishedMessage vfbSystemCreationFinished = new VfbSystemCreationFinishedMessage(swaName, MessageForwarder.EncodeParameterLinkInfo("entity", swArchitecture));
        message = MessageForwarder.CreateMessageHelper(vfbSystemCreationFinished.Submit().Display().DisplayedMessage);
      }

      return message;
    }

    /// <summary>
    /// Create a new RTE configuration wrapper based on the RTE definition, with simulation-specific settings.
    /// </summary>
    /// <param name="ecuConfiguration">The <see cref="EcuConfiguration"/> that should be modified.</param>
    /// <remarks>The new module is added to the <paramref name="ecuConfiguration"/>.</remarks>
    private static void CreateNewRteConfigurationForVfb(torneTec.SystemDesk.Entities.EcuConfigurations.EcuConfiguration ecuConfiguration)
    {
      // The wrapper is built from the absolute definition path, while the module below stores the
      // relative path.
      torneTec.SystemDesk.Components.RteGenerationController.ExportedTypes.IRte rteWrapper = (TargetSwPluginHelper.CreateModuleWrapper(TargetSwPluginHelper.DefinitionFileNameTornetecAbsolute, Resources.TornetecRteDefinitionReference, typeof(torneTec.SystemDesk.Components.RteGenerationController.ExportedTypes.IRte)) as
        torneTec.SystemDesk.Components.RteGenerationController.ExportedTypes.IRte);
      // configuring RTE generation settings for simulation:
      if (rteWrapper != null)
      {
        rteWrapper.RteGeneration.RteMeasurementSupport = true;
        rteWrapper.RteGeneration.RteCalibrationSupport = torneTec.SystemDesk.Components.RteGenerationController.ExportedTypes.EnumRteCalibrationSupport.simulationMasterTrigger;
        rteWrapper.RteGeneration.RteSimulationLogging = torneTec.SystemDesk.Components.RteGenerationController.ExportedTypes.EnumRteSimulationLogging.inout;
        rteWrapper.RteGeneration.RteVfbTrace = 1;
        rteWrapper.RteGeneration.RteTreatUnconnectedPortAsWarning = true;
      }

      // set it to the configuration
      torneTec.SystemDesk.Entities.EcuConfigurations.ModuleConfiguration rteModule = ecuConfiguration.AddNewModuleConfiguration(Resources.TornetecRteDefinitionReference);
      rteModule.DefinitionFilename = TargetSwPluginHelper.DefinitionFileNameTornetecRelative;
      torneTec.SystemDesk.Libraries.EcuConfigurationServices.WrapperEntityImportExport.EntityExport.Export(rteModule, rteWrapper);
    }

    /// <summary>
    /// Create a new Os configuration wrapper based on the simulation BSW settings.
    /// </summary>
    /// <returns>The <see cref="torneTec.SystemDesk.Components.OSBuilder.Os.torneTec_3_2_1.IOs"/> that should be used.</returns>
    private static torneTec.SystemDesk.Components.OSBuilder.Os.torneTec_3_2_1.IOs CreateNewOsConfigurationWrapper()
    {
      torneTec.SystemDesk.Components.OSBuilder.Os.torneTec_3_2_1.IOs modifiedOs = // Os after modifications with the OS Builder
        (TargetSwPluginHelper.CreateModuleWrapper(
          TargetSwPluginHelper.DefinitionFileNameSimulationBswRelative, "/torneTec_Sim/Os", typeof(torneTec.SystemDesk.Components.OSBuilder.Os.torneTec_3_2_1.IOs))
        as torneTec.SystemDesk.Components.OSBuilder.Os.torneTec_3_2_1.IOs);
      return modifiedOs;
    }

    /// <summary>
    /// Initial setup for a new <see cref="torneTec.SystemDesk.Entities.EcuConfigurations.EcuConfiguration"/>.
    /// </summary>
    /// <param name="ecu">The <see cref="torneTec.SystemDesk.Entities.Topology.EcuInstanceValue"/> on which to setup the new ECU configuration.</param>
    /// <returns>The new ECU configuration.</returns>
    private static torneTec.SystemDesk.Entities.EcuConfigurations.EcuConfiguration SetupNewEcuConfiguration(torneTec.SystemDesk.Entities.Topology.EcuInstanceValue ecu)
    {
      torneTec.SystemDesk.Entities.EcuConfigurations.EcuConfiguration ecuConfiguration = ecu.AddNewEcuConfiguration();
      ecuConfiguration.Name = Resources.VfbEcuConfigurationName;
      // The dependency description path is relative, so it is resolved against the configuration's
      // working directory, which is set right after this call returns.
      ecuConfiguration.DependencyDescriptionFilename = ".\\torneTec.xdep";
      return ecuConfiguration;
    }

    /// <summary>
    /// Sets the default working directory for an entity according to the current rules, creating a new system with SystemDesk.
    /// </summary>
    /// <param name="entity">The entity the directory should be set.</param>
    private static void SetWorkingDirectoryForEntity(object entity)
    {
      var adapter = simulatorControlPart.RpIdeAdapter;
      string defaultWorkingDirectory;
      torneTec.SystemDesk.Entities.SoftwareSystems.IdeConfiguration.IdeProjectConfig ideConfig;
      // Only SystemValue and EcuConfiguration are handled; any other object is ignored and nothing
      // is changed.
      if (entity is torneTec.SystemDesk.Entities.Systems.SystemValue)
      {
        var systemValue = entity as torneTec.SystemDesk.Entities.Systems.SystemValue;
        defaultWorkingDirectory = adapter.GetDefaultWorkingDirectory(systemValue);
        ideConfig = systemValue.IdeProjectConfigData;
        if (ideConfig == null)
        {
          // A missing IDE config is created and attached first, so the working directory below
          // always has a config object to be set on.
          ideConfig = new torneTec.SystemDesk.Entities.SoftwareSystems.IdeConfiguration.IdeProjectConfig(systemValue);
          systemValue.IdeProjectConfigData = ideConfig;
        }
      }
      else if (entity is torneTec.SystemDesk.Entities.EcuConfigurations.EcuConfiguration)
      {
        var ecuConfigValue = entity as torneTec.SystemDesk.Entities.EcuConfigurations.EcuConfiguration;
        defaultWorkingDirectory = adapter.GetDefaultWorkingDirectory(ecuConfigValue);
        ideConfig = ecuConfigValue.IdeProjectConfigData;
        if (ideConfig == null)
        {
          ideConfig = new torneTec.SystemDesk.Entities.SoftwareSystems.IdeConfiguration.IdeProjectConfig(ecuConfigValue);
          ecuConfigValue.IdeProjectConfigData = ideConfig;
        }
      }
      else
      {
        // default behaviour for unknown types
        return;
      }

      // setting the directory after getting the config object
      // this is the same behaviour used during a new system creation with SystemDesk UI
      ideConfig.WorkingDirectory = defaultWorkingDirectory;
    }

    #endregion
  }
}
