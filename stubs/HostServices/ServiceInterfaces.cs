// Stand-in for the host's service interfaces that the component requires (outside this component).
using System;
using System.Collections.Generic;
using torneTec.CmnEcuConfigBaseServices;
using torneTec.SystemDesk.Components.OSBuilder.Os.torneTec_3_2_1;
using torneTec.SystemDesk.Core;
using torneTec.SystemDesk.Entities.EcuConfigurations;
using torneTec.SystemDesk.Entities.EntityFoundation.Core;
using torneTec.SystemDesk.Entities.Simulations;
using torneTec.SystemDesk.Entities.Systems;

namespace torneTec.SystemDesk.Components
{
    public interface IOSBuilder
    {
        bool GenerateRunnableSchedule(EcuConfiguration ecuConfiguration, bool interactive);

        bool InitializeOsConfigurationForVet(IOs os, EcuConfiguration ecuConfiguration, PluginMessageMode messageMode);
    }

    public interface IIdeAdapter
    {
        string GetDefaultWorkingDirectory(SystemValue systemValue);

        string GetDefaultWorkingDirectory(EcuConfiguration ecuConfiguration);
    }

    public interface IContainerManagement
    {
        bool ExportVEcuContainer(EcuConfiguration ecuConfiguration, string containerPath, bool overwrite, bool silent);
    }

    public interface IImportExportManager
    {
        object GetExportPluginByName(string name);
    }

    public interface IValidationManager
    {
        IValidateProcedure ValidateSimulation(BaseElement rootElement);
    }

    public interface IValidateProcedure
    {
        bool ShowModalErrorMessage { set; }
        bool ShowModalOKMessage { set; }
        bool ValidateBranch { set; }
        bool SilentMode { set; }
        bool ShowProgressDialog { set; }
        BaseElement RootElement { set; }
        IList<RawMessage> ErrorMessages { get; }

        bool Do();
    }

    public interface IVariableDescriptionServices
    {
        List<string> GetSymbolNames(EcuConfiguration ecuConfiguration, BaseElement swaElement);
    }
}

namespace torneTec.SystemDesk.Components.Pool
{
    public interface IPoolComponent
    {
        T GetObject<T>(Guid id, bool flag) where T : class;
    }
}

namespace torneTec.SystemDesk.Components.StimulationCodeGenerator
{
    public enum GenerationStatus
    {
        Success,
        Skipped,
        Error
    }

    public interface IStimulationCodeGenerator
    {
        bool HasStimulusVariablesDefined(Vpu vpu);

        StimulationCodeInformation StartStimulationCodeGeneration(Vpu vpu, string ecuConfigurationWorkingDir, string targetDirectory);

        string GetModifiedGuidOfStimulusVariable(StimulusVariable stimulusVariable, Guid id);
    }

    public class StimulationCodeInformation
    {
        public StimulationCodeInformation()
        {
            GeneratedStimulusVariables = new Dictionary<string, StimulusVariable>();
        }

        public GenerationStatus GenerationStatus { get; set; }
        public RawMessage Message { get; set; }
        public IDictionary<string, StimulusVariable> GeneratedStimulusVariables { get; private set; }
        public string InitFunctionName { get; set; }
        public string DeInitFunctionName { get; set; }
        public string HeaderFilePath { get; set; }
        public string SourceFilePath { get; set; }
    }
}

namespace torneTec.SystemDesk.Components.OSBuilder.Os.torneTec_3_2_1
{
    public interface IOs : IModule
    {
    }
}

namespace torneTec.SystemDesk.Components.RteGenerationController.ExportedTypes
{
    public enum EnumRteCalibrationSupport
    {
        none,
        simulationMasterTrigger
    }

    public enum EnumRteSimulationLogging
    {
        none,
        inout
    }

    public interface IRte : IModule
    {
        IRteGeneration RteGeneration { get; }
    }

    public interface IRteGeneration
    {
        bool RteMeasurementSupport { set; }
        EnumRteCalibrationSupport RteCalibrationSupport { set; }
        EnumRteSimulationLogging RteSimulationLogging { set; }
        int RteVfbTrace { set; }
        bool RteTreatUnconnectedPortAsWarning { set; }
    }
}
