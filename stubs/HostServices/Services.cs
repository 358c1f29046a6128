// Stand-in for the host's service components that the simulator control requires (outside this component).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using torneTec.CmnEcuConfigBaseServices;
using torneTec.SystemDesk.Components;
using torneTec.SystemDesk.Components.OSBuilder.Os.torneTec_3_2_1;
using torneTec.SystemDesk.Components.Pool;
using torneTec.SystemDesk.Components.RteGenerationController.ExportedTypes;
using torneTec.SystemDesk.Components.StimulationCodeGenerator;
using torneTec.SystemDesk.Core;
using torneTec.SystemDesk.Core.Messages;
using torneTec.SystemDesk.Entities.EcuConfigurations;
using torneTec.SystemDesk.Entities.EntityFoundation.Core;
using torneTec.SystemDesk.Entities.Projects;
using torneTec.SystemDesk.Entities.Simulations;
using torneTec.SystemDesk.Entities.Simulations.Utilities;
using torneTec.SystemDesk.Entities.SoftwareSystems.Datatype;
using torneTec.SystemDesk.Entities.SoftwareSystems.SoftwareComponent;
using torneTec.SystemDesk.Entities.Systems;
using torneTec.SystemDesk.Entities.Topology;
using torneTec.SystemDesk.ImportExport.AutosarExport.Internal;
using torneTec.SystemDesk.Libraries.EcuConfigurationServices.WrapperEntityImportExport;

namespace torneTec.SystemDesk.HostStandIn
{
    public class PoolService : IPoolComponent
    {
        public T GetObject<T>(Guid id, bool flag) where T : class
        {
            return BaseElement.GetObject(typeof(T), id) as T;
        }
    }

    public class IdeAdapterService : IIdeAdapter
    {
        public string GetDefaultWorkingDirectory(SystemValue systemValue)
        {
            return DefaultDirectory(systemValue);
        }

        public string GetDefaultWorkingDirectory(EcuConfiguration ecuConfiguration)
        {
            return DefaultDirectory(ecuConfiguration);
        }

        // A folder named after the element, under the project's root folder when the project has one.
        private static string DefaultDirectory(BaseElement element)
        {
            Project project = element.GetProject();
            return project == null ? element.Name : Path.Combine(project.RootFolder, element.Name);
        }
    }

    public class ContainerManagementService : IContainerManagement
    {
        public bool ExportVEcuContainer(EcuConfiguration ecuConfiguration, string containerPath, bool overwrite, bool silent)
        {
            if (ecuConfiguration == null || ecuConfiguration.IsDeleted || (!overwrite && File.Exists(containerPath)))
            {
                return false;
            }
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(containerPath)));
            new XElement("VEcuContainer", new XAttribute("Name", ecuConfiguration.Name ?? string.Empty),
                ecuConfiguration.Ports.Select(p => new XElement("Port", new XAttribute("Name", p)))).Save(containerPath);
            return true;
        }
    }

    public class ImportExportManagerService : IImportExportManager
    {
        private readonly AutosarExportPlugin autosarExport = new AutosarExportPlugin();

        public object GetExportPluginByName(string name)
        {
            return name == "AUTOSARExport" ? autosarExport : null;
        }
    }

    public class VariableDescriptionService : IVariableDescriptionServices
    {
        // The RTE names the symbol of a software architecture element after the element.
        public List<string> GetSymbolNames(EcuConfiguration ecuConfiguration, BaseElement swaElement)
        {
            List<string> names = new List<string>();
            if (ecuConfiguration != null && swaElement != null && !string.IsNullOrEmpty(swaElement.Name))
            {
                names.Add("Rte_" + swaElement.Name);
            }
            return names;
        }
    }

    public class ValidationManagerService : IValidationManager
    {
        public IValidateProcedure ValidateSimulation(BaseElement rootElement)
        {
            return new ValidateProcedure { RootElement = rootElement };
        }
    }

    // Checks an element (and with ValidateBranch the elements it owns) for deletion, dangling references and missing names.
    public class ValidateProcedure : IValidateProcedure
    {
        public ValidateProcedure()
        {
            ErrorMessages = new List<RawMessage>();
        }

        public bool ShowModalErrorMessage { get; set; }
        public bool ShowModalOKMessage { get; set; }
        public bool ValidateBranch { get; set; }
        public bool SilentMode { get; set; }
        public bool ShowProgressDialog { get; set; }
        public BaseElement RootElement { get; set; }
        public IList<RawMessage> ErrorMessages { get; private set; }

        public bool Do()
        {
            ErrorMessages.Clear();
            if (RootElement != null)
            {
                Check(RootElement, new HashSet<BaseElement>());
            }
            if (!SilentMode)
            {
                foreach (RawMessage message in ErrorMessages)
                {
                    message.Submit();
                }
            }
            return !ErrorMessages.OfType<ErrorMessage>().Any();
        }

        private void Check(BaseElement element, HashSet<BaseElement> visited)
        {
            visited.Add(element);
            string label = element.GetType().Name + " '" + element.Name + "' (" + element.Id + ")";
            if (element.IsDeleted)
            {
                ErrorMessages.Add(new ErrorMessage(label + " is deleted."));
            }
            if (element == RootElement && string.IsNullOrWhiteSpace(element.Name))
            {
                ErrorMessages.Add(new ErrorMessage(label + " has no name."));
            }
            foreach (System.Reflection.PropertyInfo property in element.GetType().GetProperties(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance).Where(p => p.GetIndexParameters().Length == 0 && p.Name != "Owner"))
            {
                object value = property.GetValue(element);
                IEnumerable<BaseElement> related = value is BaseElement ? new[] { (BaseElement)value }
                    : value is IEnumerable && !(value is string) ? ((IEnumerable)value).OfType<BaseElement>() : Enumerable.Empty<BaseElement>();
                foreach (BaseElement other in related.ToList())
                {
                    if (other.Owner == element)
                    {
                        if (ValidateBranch && !visited.Contains(other))
                        {
                            Check(other, visited);
                        }
                    }
                    else if (other.IsDeleted)
                    {
                        ErrorMessages.Add(new ErrorMessage(label + " refers to the deleted " + other.GetType().Name + " '" + other.Name + "' (" + property.Name + ")."));
                    }
                }
            }
        }
    }

    public class OsModuleWrapper : Module, IOs
    {
    }

    public class RteModuleWrapper : Module, IRte, IRteGeneration
    {
        public IRteGeneration RteGeneration
        {
            get { return this; }
        }

        public bool RteMeasurementSupport
        {
            set { Containers["RteGeneration"]["RteMeasurementSupport"] = value ? "true" : "false"; }
        }

        public EnumRteCalibrationSupport RteCalibrationSupport
        {
            set { Containers["RteGeneration"]["RteCalibrationSupport"] = value.ToString(); }
        }

        public EnumRteSimulationLogging RteSimulationLogging
        {
            set { Containers["RteGeneration"]["RteSimulationLogging"] = value.ToString(); }
        }

        public int RteVfbTrace
        {
            set { Containers["RteGeneration"]["RteVfbTrace"] = value.ToString(CultureInfo.InvariantCulture); }
        }

        public bool RteTreatUnconnectedPortAsWarning
        {
            set { Containers["RteGeneration"]["RteTreatUnconnectedPortAsWarning"] = value ? "true" : "false"; }
        }
    }

    // The runnable schedule is one OS task that runs the runnables of every component mapped to the ECU, in mapping order.
    public class OsBuilderService : IOSBuilder
    {
        public bool GenerateRunnableSchedule(EcuConfiguration ecuConfiguration, bool interactive)
        {
            ModuleConfiguration os = ecuConfiguration.Modules.FirstOrDefault(m => m.DefinitionReference.EndsWith("/Os", StringComparison.Ordinal));
            if (os == null)
            {
                return false;
            }
            EntityExport.SetParameter(os, "OsTask", "OsTaskRunnables", string.Join(",", Runnables(ecuConfiguration)));
            return true;
        }

        // A virtual ECU runs the OS in scalability class 1 and, until a schedule was generated, with the runnables of its components.
        public bool InitializeOsConfigurationForVet(IOs os, EcuConfiguration ecuConfiguration, PluginMessageMode messageMode)
        {
            Module module = os as Module;
            if (module == null || !module.Containers.ContainsKey("OsOS") || !module.Containers.ContainsKey("OsTask"))
            {
                return false;
            }
            module.Containers["OsOS"]["OsScalabilityClass"] = "SC1";
            if (string.IsNullOrEmpty(module.Containers["OsTask"]["OsTaskRunnables"]))
            {
                module.Containers["OsTask"]["OsTaskRunnables"] = string.Join(",", Runnables(ecuConfiguration));
            }
            return true;
        }

        private static IEnumerable<string> Runnables(EcuConfiguration ecuConfiguration)
        {
            EcuInstanceValue ecu = ecuConfiguration.Owner as EcuInstanceValue;
            return ecu == null ? Enumerable.Empty<string>() : Runnables(ecu.MappedSoftwareComponentValues);
        }

        private static IEnumerable<string> Runnables(IEnumerable<BaseElement> components)
        {
            return components.SelectMany(c => c is CompositionValue ? Runnables(((CompositionValue)c).Components)
                : c is AtomicSoftwareComponentValue && ((AtomicSoftwareComponentValue)c).DefaultInternalBehaviour != null
                    ? ((AtomicSoftwareComponentValue)c).DefaultInternalBehaviour.Runnables.Select(r => r.Name) : Enumerable.Empty<string>());
        }
    }

    // Generates C variables (value and factor) for the stimulus variables of a VPU, with init and de-init functions.
    public class StimulationCodeGeneratorService : IStimulationCodeGenerator
    {
        public bool HasStimulusVariablesDefined(Vpu vpu)
        {
            return StimulusVariables(vpu).Any();
        }

        // The key joins the VPU, the element (or member data type) and the member path, so members of equal type stay apart.
        public string GetModifiedGuidOfStimulusVariable(StimulusVariable stimulusVariable, Guid id)
        {
            return string.Join("/", stimulusVariable.Vpu == null ? Guid.Empty : stimulusVariable.Vpu.Id, id, stimulusVariable.ComplexTypeMemberName);
        }

        public StimulationCodeInformation StartStimulationCodeGeneration(Vpu vpu, string ecuConfigurationWorkingDir, string targetDirectory)
        {
            StimulationCodeInformation info = new StimulationCodeInformation { GenerationStatus = GenerationStatus.Skipped };
            string prefix = "StimVars_" + Regex.Replace(vpu.Name ?? string.Empty, "[^A-Za-z0-9_]", "_");
            foreach (StimulusVariable variable in StimulusVariables(vpu))
            {
                DataTypeValue memberType;
                Guid id = variable.ComplexTypeMemberName.Length > 0 && variable.TryGetDataTypeOfComplexTypeMember(out memberType) ? memberType.Id : variable.SwaElement.Id;
                string key = GetModifiedGuidOfStimulusVariable(variable, id);
                if (!info.GeneratedStimulusVariables.ContainsKey(key))
                {
                    StimulusVariable generated = (StimulusVariable)variable.DeepCopy();
                    generated.TargetSymbolName = prefix + "_Value" + info.GeneratedStimulusVariables.Count;
                    generated.FactorVariableSymbolName = prefix + "_Factor" + info.GeneratedStimulusVariables.Count;
                    info.GeneratedStimulusVariables.Add(key, generated);
                }
            }
            if (info.GeneratedStimulusVariables.Count == 0)
            {
                return info;
            }
            info.InitFunctionName = prefix + "_Init";
            info.DeInitFunctionName = prefix + "_DeInit";
            info.HeaderFilePath = Path.GetFullPath(Path.Combine(targetDirectory, prefix + ".h"));
            info.SourceFilePath = Path.GetFullPath(Path.Combine(targetDirectory, prefix + ".c"));
            List<StimulusVariable> variables = info.GeneratedStimulusVariables.Values.ToList();
            Func<StimulusVariable, string> initialValue = v => (v.PhysicalValues == null ? 0.0 : v.PhysicalValues.Constant).ToString("R", CultureInfo.InvariantCulture);
            string header = "/* Stimulus variables of VPU " + vpu.Name + " */\n#ifndef " + prefix.ToUpperInvariant() + "_H\n#define " + prefix.ToUpperInvariant() + "_H\n\n"
                + string.Concat(variables.Select(v => "extern volatile double " + v.TargetSymbolName + "; /* " + v.Name + " */\nextern volatile double " + v.FactorVariableSymbolName + ";\n"))
                + "\nvoid " + info.InitFunctionName + "(void);\nvoid " + info.DeInitFunctionName + "(void);\n\n#endif\n";
            string source = "#include \"" + prefix + ".h\"\n\n"
                + string.Concat(variables.Select(v => "volatile double " + v.TargetSymbolName + " = " + initialValue(v) + ";\nvolatile double " + v.FactorVariableSymbolName + " = 1.0;\n"))
                + "\nvoid " + info.InitFunctionName + "(void)\n{\n" + string.Concat(variables.Select(v => "    " + v.TargetSymbolName + " = " + initialValue(v) + ";\n    " + v.FactorVariableSymbolName + " = 1.0;\n"))
                + "}\n\nvoid " + info.DeInitFunctionName + "(void)\n{\n" + string.Concat(variables.Select(v => "    " + v.TargetSymbolName + " = 0.0;\n    " + v.FactorVariableSymbolName + " = 0.0;\n")) + "}\n";
            try
            {
                Directory.CreateDirectory(targetDirectory);
                File.WriteAllText(info.HeaderFilePath, header);
                File.WriteAllText(info.SourceFilePath, source);
                info.GenerationStatus = GenerationStatus.Success;
                info.Message = new InfoMessage("Stimulation code for " + variables.Count + " stimulus variable(s) of VPU " + vpu.Name + " generated: " + info.SourceFilePath);
            }
            catch (IOException e)
            {
                info.GenerationStatus = GenerationStatus.Error;
                info.Message = new ErrorMessage("Stimulation code generation for VPU " + vpu.Name + " failed: " + e.Message);
            }
            catch (UnauthorizedAccessException e)
            {
                info.GenerationStatus = GenerationStatus.Error;
                info.Message = new ErrorMessage("Stimulation code generation for VPU " + vpu.Name + " failed: " + e.Message);
            }
            return info;
        }

        // The stimulus variables of the VPU's experiment that stimulate a software architecture element of this VPU.
        private static List<StimulusVariable> StimulusVariables(Vpu vpu)
        {
            Experiment experiment = vpu.Experiment();
            return experiment == null ? new List<StimulusVariable>() : experiment.Simulations.Concat(experiment.SimulationGroups.SelectMany(g => g.Simulations))
                .SelectMany(s => EntityListHelpers.StimulusVariablesList(s, false)).Where(v => v.Vpu == vpu && v.SwaElement != null).Distinct().ToList();
        }
    }
}
