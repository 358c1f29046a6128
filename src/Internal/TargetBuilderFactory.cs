/*
 * Turns simulator model data into build input for a make package: code file references from a
 * VPU's code descriptors or from a software component's selected implementation become checked
 * code file descriptors. Stimulation code is generated and wired into the package's startup and
 * terminate functions only when the RTE logging mode permits it. Module configurations can also be
 * exported to AUTOSAR XML, with the schema version read from the namespace of the module's
 * definition file. RpImportExportManager must be set before the first export, because the exporter
 * plugin is fetched through it once and then cached. Problems are reported as submitted messages
 * first and then raised as exceptions, so the caller's build setup stops.
 */
namespace torneTec.SystemDesk.Components.SimulatorControl.Internal
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Xml;

    using torneTec.CmnEcuConfigBaseServices;
    using torneTec.SystemDesk.Components.SimulatorControl.Messages;
    using torneTec.SystemDesk.Components.SimulatorControl.Properties;
    using torneTec.SystemDesk.Components.StimulationCodeGenerator;
    using torneTec.SystemDesk.Core;
    using torneTec.SystemDesk.Entities.EcuConfigurations;
    using torneTec.SystemDesk.Entities.EcuConfigurations.Core;
    using torneTec.SystemDesk.Entities.Simulations;
    using torneTec.SystemDesk.Entities.Simulations.Utilities;
    using torneTec.SystemDesk.Entities.SoftwareSystems.Implementation;
    using torneTec.SystemDesk.Entities.SoftwareSystems.SoftwareComponent;
    using torneTec.SystemDesk.Entities.Systems;
    using torneTec.SystemDesk.Entities.Topology;
    using torneTec.SystemDesk.ImportExport.AutosarExport.Internal;
    using torneTec.Veos.Common.Components.DataLogger;
    using torneTec.Veos.Common.Components.ExperimentationSupport;
    using torneTec.Veos.Common.Components.SystemBuilder;
    using torneTec.Veos.Common.Components.SystemBuilder.Delegates;
    using torneTec.Veos.Common.Libraries.BuilderCore.IO;
    using torneTec.Veos.Common.Libraries.BuilderTypes.Build;
    using torneTec.Veos.Common.Libraries.BuilderTypes.Build.LifeCycle;
    using torneTec.Veos.Common.Libraries.BuilderTypes.IO;
    using torneTec.Veos.Common.Libraries.VeosCore.ComponentFoundation;
    using torneTec.Veos.Common.Libraries.VeosTypes;

    internal static class TargetBuilderFactory
    {
        #region fields

        private static IList<string> fileList;

        /// <summary>
        /// Fetched lazily on the first export and then reused by every later export. Each export
        /// briefly changes its SchemaVersion and sets it back afterwards.
        /// </summary>
        private static AutosarExportPlugin autosarExporter;

        #endregion

        #region properties

        internal static SimulationPreferencesControl SimulationPreferencesControl { get; set; }

        /// <summary>
        /// Read only when the exporter is first fetched. A null value at that point makes the first
        /// export throw a NullReferenceException.
        /// </summary>
        public static torneTec.SystemDesk.Components.IImportExportManager RpImportExportManager { get; set; }

        #endregion

        #region

        private static readonly IDictionary<string, StimulusVariable> generatedStimulusVariables =
            new Dictionary<string, StimulusVariable>();

        /// <summary>
        /// Optional; while it is null, SetupStimulationCodeFiles does nothing.
        /// </summary>
        public static IStimulationCodeGenerator RpStimulationCodeGenerator { get; set; }

        #endregion

        #region methods

        public static void Initialize()
        {
            fileList = new List<String>();
        }

        /// <summary>
        /// Returns null when the ECU configuration has no module with the DsId bus interface
        /// definition reference. With several matches, only the first in the Modules order is
        /// exported.
        /// </summary>
        public static XmlDocument GetFirstDsIdBusIfConfiguration(Vpu vpu)
        {
            XmlDocument exportedXML = null;

            // get modules of the DsId bus interface type.
            var moduleConfigList = SimulatorControlUtilities.GetEcuConfigurationFromVpu(vpu).Modules.Where(bswModule => (null != bswModule && Resources.VeosDsIdBusIfModuleDefinitionReference.Equals(bswModule.DefinitionReference, StringComparison.InvariantCulture))).ToList();

            // Null modules are skipped, and the definition reference must match the resource
            // string exactly (invariant culture, case-sensitive).
            if (moduleConfigList.Count > 0)
            {
                var moduleConfig = moduleConfigList.First();
                exportedXML = ExportToAutosar(moduleConfig);
            }

            return exportedXML;
        }

        /// <summary>
        /// The exporter is shared static state, so entity, schema version and project root are all
        /// set right before ExportIntoXmlDocument, which uses them as its input.
        /// </summary>
        internal static XmlDocument ExportToAutosar(ModuleConfiguration moduleConfigurationToExport)
        {
            if (autosarExporter == null)
            {
                autosarExporter = (AutosarExportPlugin)RpImportExportManager.GetExportPluginByName("AUTOSARExport");
            }

            // The previous schema version is saved so the shared exporter gets it back after this
            // export.
            AutosarExportPlugin.AutosarSchemaVersion initialSchemaVersion = autosarExporter.SchemaVersion;

            autosarExporter.EntityToExport = moduleConfigurationToExport;
            autosarExporter.SchemaVersion = DetermineSchemaVersion(moduleConfigurationToExport);
            autosarExporter.ProjectRoot = moduleConfigurationToExport.GetProject();

            XmlDocument exportedXML = autosarExporter.ExportIntoXmlDocument();

            autosarExporter.SchemaVersion = initialSchemaVersion;

            return exportedXML;
        }

        private static AutosarExportPlugin.AutosarSchemaVersion DetermineSchemaVersion(ModuleConfiguration moduleConfiguration)
        {
            #region Check preconditions

            if (moduleConfiguration == null)
            {
                throw new ArgumentNullException("moduleConfiguration");
            }
            #endregion

            // The stored definition filename is turned into an absolute path before the file is
            // checked. A missing file throws before any parsing starts.
            string autosarDefinitionOrigFileName = TargetSwPluginHelper.GetAbsolutDefinitionFileName(moduleConfiguration.DefinitionFilename);
            if (!File.Exists(autosarDefinitionOrigFileName))
            {
                throw new FileNotFoundException("Could not find the definition file: " + moduleConfiguration.DefinitionFilename);
            }

            var modules = WrapperGenerator.GetModules(autosarDefinitionOrigFileName);
            // The definition file must declare the module this configuration refers to, because
            // its namespace URI is the only source of the version.
            if (!modules.ContainsKey(moduleConfiguration.DefinitionReference))
            {
                throw new ArgumentException("Module " + moduleConfiguration.DefinitionReference + " not found in " + moduleConfiguration.DefinitionFilename);
            }

            // split the namespace at the "/" sign and use the last column
            var splittedNamespace = modules[moduleConfiguration.DefinitionReference].NamespaceURI.Split(new char[] { '/' });
            // Only the text after the last '/' counts; a namespace whose last segment is "4.0"
            // gives "4.0".
            string version = splittedNamespace[splittedNamespace.Length - 1].Trim();

            // add ".0" if format of version is "x.y"
            int countOfPoints = (from c in version where c == '.' select c).Count();

            for (var i = 3 - countOfPoints; i > 0; i--)
            {
                version += ".0";
            }

            var systemVersion = new Version(version);

            string autosarVersion = string.Format("Autosar{0}{1}{2}", systemVersion.Major, systemVersion.Minor, systemVersion.Build);
            AutosarExportPlugin.AutosarSchemaVersion result;

            // The match ignores case. A version with no matching enum member stops the export with
            // an InvalidOperationException.
            if (!Enum.TryParse(autosarVersion, true, out result))
            {
                throw new InvalidOperationException("Autosar Version " + autosarVersion + " ist not supported for export!");
            }

            return result;
        }

        /// <summary>
        /// Code file references that are not absolute are resolved against the working directory
        /// taken from the owning system's IDE project configuration, rooted at the project root
        /// folder.
        /// </summary>
        public static void SetupSourceFiles(
            Vpu vpu,
            IMakePackage makePackage,
            string targetDir)
        {
            // Get EcuConfiguration from VPU
            var ecuConfig = SimulatorControlUtilities.GetEcuConfigurationFromVpu(vpu);

            // The owner of the EcuConfiguration must be an EcuInstanceValue
            SystemValue systemValue = ecuConfig.OwnerSystemValue;
            // The cast throws InvalidCastException when the configuration's owner is not an
            // EcuInstanceValue, which stops setup before any file is added.
            EcuInstanceValue ecuInstance = (EcuInstanceValue)ecuConfig.Owner;

            ////    And it must reference a System via IdeProjectConfigData
            string targetGenerationWorkingDirectory = SimulatorControlUtilities.DetermineDirFromIde(systemValue.IdeProjectConfigData, SimulatorControlUtilities.DetermineProjectRootFolder(systemValue.GetProject()));

            ////    Add code descriptors
            AddFilesFromCodeDescriptor(vpu.CodeDescriptors, makePackage, targetGenerationWorkingDirectory, vpu.Name, MessageForwarder.EncodeParameterLinkInfo("entity", vpu));
        }

        /// <summary>
        /// Reports a NoImplementationSelectedMessage linked to the component and then throws when
        /// no implementation is selected. Otherwise the implementation's own working directory is
        /// the root for relative code file URIs.
        /// </summary>
        public static void SetupSourceFilesForSwc(EcuConfiguration ecuConfiguration, AtomicSoftwareComponentValue swc, IMakePackage makePackage, string targetDir)
        {
            // get selected implementation
            var selectedImplementationValue = ecuConfiguration.GetSelectedImplementation(swc);

            if (null == selectedImplementationValue)
            {
                string name = "Software Component";

                swc.TryGetName(out name);

                new NoImplementationSelectedMessage(name, MessageForwarder.EncodeParameterLinkInfo("entity", swc)).Submit();
                throw new Exceptions.SetupSourceFilesException("No weak reference from ImplementationSelection to Implementation!");
            }

            var workingDirectory = selectedImplementationValue.WorkingDirectory;

            AddFilesFromCodeDescriptor(selectedImplementationValue.CodeDescriptors, makePackage, workingDirectory, swc.Name,MessageForwarder.EncodeParameterLinkInfo("entity", swc));
        }

        public static void SetupStimulationCodeFiles(Vpu vpu, ILifecycleMakePackage makePackage, string ecuConfigurationWorkingDir, string targetDirectory)
        {
            // Stimulation code is generated only if all of these hold: there is an ECU
            // configuration, a generator is set, stimulus variables are defined, and the RTE runs
            // in simulation-and-stimulation mode. The mode warning appears only when code size
            // information is off; when it is on, its incompatibility is reported instead.
            if (vpu.EcuConfiguration != null && RpStimulationCodeGenerator != null && RpStimulationCodeGenerator.HasStimulusVariablesDefined(vpu) && RteCodeGenerationSimulationAndStimulationModeEnabled(vpu, true, !(vpu.GenerateCodesizeInformation)))
            {
                if (vpu.GenerateCodesizeInformation)
                {
                    var message = new CodeSizeInformationNotCompatibleWithRteTraceOptionMessage(vpu.Name, MessageForwarder.EncodeParameterLinkInfo("entity", vpu));
                    message.Submit();
                }

                // generate code for stimulation
                var codeInformation = RpStimulationCodeGenerator.StartStimulationCodeGeneration(vpu, ecuConfigurationWorkingDir, targetDirectory);

                // check for generation message
                if (GenerationStatus.Skipped != codeInformation.GenerationStatus)
                {
                    // The generator's message is forwarded for every status except Skipped, so
                    // successes and errors both reach the message view.
                    MessageForwarder.Submit(codeInformation.Message);
                }

                // check generation status
                if (GenerationStatus.Success == codeInformation.GenerationStatus)
                {
                    // Each generated stimulus variable is recorded in the experiment under its
                    // key, with its id as the value, so the experiment can later find the
                    // generated variables.
                    foreach (var currentGeneratedStimulusVariable in codeInformation.GeneratedStimulusVariables)
                    {
                        vpu.Experiment().GeneratedStimulusVariables.Add(currentGeneratedStimulusVariable.Key, currentGeneratedStimulusVariable.Value.Id);
                    }

                    // Registering the init function in the Init startup phase and the deinit
                    // function as a terminate function hooks the generated code into the
                    // simulation lifecycle.
                    makePackage.StartupFunctions[StartupPhase.Init].Add(codeInformation.InitFunctionName);
                    makePackage.TerminateFunction.Add(codeInformation.DeInitFunctionName);

                    // Generated files go into FrameFiles rather than ApplicationFiles and carry no
                    // entity name or link, because they belong to no model entity.
                    AddFile(codeInformation.HeaderFilePath, makePackage, string.Empty, string.Empty, false);
                    AddFile(codeInformation.SourceFilePath, makePackage, string.Empty, string.Empty, false);
                }
                else if (GenerationStatus.Error == codeInformation.GenerationStatus)
                {
                    // Any status other than Success or Error, such as Skipped, adds nothing and
                    // does not throw.
                    throw new Exceptions.StimulationCodeGenerationException("Stimulation code generation failed!");
                }
            }
        }

        /// <summary>
        /// Suffix match with case ignored: a reference ending in
        /// "/RteGeneration/RteSimulationLogging" matches "RteSimulationLogging". Returns the first
        /// match in enumeration order, or the default value (null for reference types) when none
        /// matches. An element whose DefinitionReference is null makes ToUpper throw.
        /// </summary>
        internal static TElementType GetElementByDefinitionReference<TElementType>(IEnumerable<TElementType> list, string definitionReference) where TElementType : IDefinitionReference
        {
            foreach (var element in list)
            {
                if (element.DefinitionReference.ToUpper().EndsWith(definitionReference.ToUpper(), true, null))
                {
                    return element;
                }
            }

            return default(TElementType);
        }

        #endregion

        #region nonpublic methods

        /// <summary>
        /// Null descriptor lists, null descriptors and null URI lists are skipped rather than
        /// treated as errors. Each remaining file must pass AddFile's checks, so one missing file
        /// aborts the whole setup.
        /// </summary>
        private static void AddFilesFromCodeDescriptor(IEnumerable<CodeDescriptor> codeDescriptors, IMakePackage makePackage, string rootDir, string entityName, string entityLinkInfo)
        {
            if (null == codeDescriptors)
            {
                return;
            }

            foreach (var currentCodeDescriptor in codeDescriptors)
            {
                if (currentCodeDescriptor != null)
                {
                    if (currentCodeDescriptor.CodeFileURIs != null)
                    {
                        foreach (var currentCodeFileURI in currentCodeDescriptor.CodeFileURIs)
                        {
                            string filePath = currentCodeFileURI.GetAbsolutePath();
                            // The absolute path is preferred. Only when it is blank is the raw URI
                            // resolved against rootDir, and a reference with neither is skipped
                            // without a message.
                            if ((string.IsNullOrWhiteSpace(filePath)))
                            {
                                if (null == currentCodeFileURI.URIdentifier)
                                {
                                    continue;
                                }

                                filePath = DetermineFilePathFromUri(currentCodeFileURI.URIdentifier, rootDir);
                            }

                            // skip the platform specific type headers
                            if (!string.Equals(Path.GetFileName(filePath), "Platform_Types.h", StringComparison.InvariantCultureIgnoreCase) && !string.Equals(Path.GetFileName(filePath), "Std_Types.h", StringComparison.InvariantCultureIgnoreCase))
                            {
                                // Platform_Types.h and Std_Types.h are left out, compared by file
                                // name with case ignored, whatever directory they are in.
                                AddFile(filePath, makePackage, entityName, entityLinkInfo);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Turns a code file URI into a file system path, keeping absolute paths and prefixing
        /// relative ones with rootDir.
        /// </summary>
        private static string DetermineFilePathFromUri(Uri uri, string rootDir)
        {
            var relativePath = string.Empty;
            try
            {
                // LocalPath throws InvalidOperationException for a relative URI, so the original
                // string is used instead.
                relativePath = uri.LocalPath;
            }
            catch
            {
                relativePath = uri.OriginalString;
            }
            
            // Only these escapes (space, '-', '.', ':', '\' and '_') are decoded, in both hex
            // cases; any other percent escape stays in the path.
            relativePath = relativePath.Replace("%20", " ");
            relativePath = relativePath.Replace("%2d", "-");
            relativePath = relativePath.Replace("%2D", "-");
            relativePath = relativePath.Replace("%2e", ".");
            relativePath = relativePath.Replace("%2E", ".");
            relativePath = relativePath.Replace("%3a", ":");
            relativePath = relativePath.Replace("%3A", ":");
            relativePath = relativePath.Replace("%5c", "\\");
            relativePath = relativePath.Replace("%5C", "\\");
            relativePath = relativePath.Replace("%5f", "_");
            relativePath = relativePath.Replace("%5F", "_");

            // To check if the path is relative or absolute:
            // 1. search for localPath for volume characters
            // 2. if volume characters are there -> use localPath (absolute path)
            // 3. if volume characters aren't there -> add project root (relative path)   
            if (!relativePath.Contains(Path.VolumeSeparatorChar.ToString(CultureInfo.InvariantCulture)))
            {
                // A path without ':' is treated as relative: "src\a.c" with rootDir "C:\proj"
                // becomes "C:\proj\src\a.c".
                relativePath = string.Concat(rootDir, @"\", relativePath);
            }

            return relativePath;
        }

        /// <summary>
        /// Every code file reaches the make package through here. The path is normalized and must
        /// name an existing file with an extension; otherwise a linked message is submitted and a
        /// SetupSourceFilesException is thrown.
        /// </summary>
        private static void AddFile(string filePath, IMakePackage makePackage, string entityName, string linkInfo, bool addToApplicationFiles = true)
        {
            // GetFullPath makes relative paths absolute against the process's current directory
            // and collapses segments such as "..", so the existence check and the descriptor see
            // the same path.
            filePath = Path.GetFullPath(filePath);

            if (!File.Exists(filePath))
            {
                var message = new SourceFileNotFoundMessage(filePath, MessageForwarder.EncodeParameterLinkInfo("url", filePath), entityName, linkInfo);
                message.Submit();
                throw new Exceptions.SetupSourceFilesException("Code file " + filePath + " does not exist!");
            }

            if (!Path.HasExtension(filePath))
            {
                var message = new NoValidFileExtensionMessage(filePath, MessageForwarder.EncodeParameterLinkInfo("url", filePath));
                message.Submit();
                throw new Exceptions.SetupSourceFilesException("Code file name has no isValid file extension!");
            }

            var fileName = Path.GetFileName(filePath);
            var baseDir = Path.GetDirectoryName(filePath);

            // The descriptor keeps file name and directory apart; for "C:\proj\src\a.c" these are
            // "a.c" and "C:\proj\src".
            ICodeFileDescriptor cfd = new CodeFileDescriptor(fileName, baseDir);

            if (addToApplicationFiles)
            {
                makePackage.ApplicationFiles.Add(cfd);
            }
            else
            {
                makePackage.FrameFiles.Add(cfd);
            }
        }

        /// <summary>
        /// Returns true only when the ECU configuration's Rte module has, in its first
        /// RteGeneration container, an RteSimulationLogging value of exactly
        /// "SIMULATION_AND_STIMULATION". A VPU without an ECU configuration gives false with no
        /// message.
        /// </summary>
        internal static bool RteCodeGenerationSimulationAndStimulationModeEnabled(Vpu vpu, bool compileTime, bool showWarningMessage)
        {
            bool rteSimulationAndStimulationModeEnabled = false;

            if (vpu.EcuConfiguration != null)
            {
                EcuConfiguration ecuConfiguration = vpu.EcuConfiguration;
                var rteModule = vpu.EcuConfiguration.GetModuleConfiguration("Rte");
                if (rteModule == null)
                {
                    // A missing Rte module is always reported, even when showWarningMessage is
                    // false.
                    new NoRteConfigurationFoundMessage(ecuConfiguration.Name, MessageForwarder.EncodeParameterLinkInfo("entity", ecuConfiguration)).Submit();
                    return false;
                }

                var rteGenerationContainerList = rteModule.GetContainers("RteGeneration");
                // Only the first RteGeneration container is checked; further ones are ignored.
                if (rteGenerationContainerList.Count > 0)
                {
                    var rteSimulationLoggingParameterValue = GetElementByDefinitionReference(rteGenerationContainerList[0].ParameterValues, "RteSimulationLogging");
                    if (rteSimulationLoggingParameterValue != null && rteSimulationLoggingParameterValue.ValueString == "SIMULATION_AND_STIMULATION")
                    {
                        rteSimulationAndStimulationModeEnabled = true;
                    }
                }

                if (!rteSimulationAndStimulationModeEnabled)
                {
                    if (showWarningMessage)
                    {
                        // The compile-time warning is submitted and also displayed. The
                        // simulation-run variant is only submitted and names the VPU as well as
                        // the ECU configuration.
                        if (compileTime)
                        {
                            var message = new RteSimulationAndStimulationModeOffCompileTimeWarningMessage(ecuConfiguration.Name, MessageForwarder.EncodeParameterLinkInfo("entity", ecuConfiguration), rteModule.Name, MessageForwarder.EncodeParameterLinkInfo("entity", rteModule));
                            message.Submit().Display();
                        }
                        else
                        {
                            var message = new RteSimulationAndStimulationModeOffSimulationRunStimulationWarningMessage(vpu.Name, MessageForwarder.EncodeParameterLinkInfo("entity", vpu), ecuConfiguration.Name, MessageForwarder.EncodeParameterLinkInfo("entity", ecuConfiguration));
                            message.Submit();
                        }
                    }
                }
            }

            return rteSimulationAndStimulationModeEnabled;
        }
        #endregion
    }
}
