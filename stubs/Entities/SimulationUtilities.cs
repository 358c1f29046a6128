// Stand-in for the host's simulation entity helpers and target module information (outside this component).
using System.Collections.Generic;
using System.IO;
using System.Linq;
using torneTec.SystemDesk.Entities.EntityFoundation.Core;
using torneTec.SystemDesk.Entities.Projects;
using torneTec.SystemDesk.Entities.SoftwareSystems.IdeConfiguration;
using torneTec.SystemDesk.Entities.Topology;
using torneTec.Veos.Common.Components.SystemBuilder;

namespace torneTec.SystemDesk.Entities.Simulations.Utilities
{
    public static class SimulationEntityExtensions
    {
        public static Experiment Experiment(this BaseElement element)
        {
            for (BaseElement e = element; e != null; e = e.Owner)
            {
                if (e is Experiment)
                {
                    return (Experiment)e;
                }
            }
            return null;
        }

        public static bool IsUnderResultNode(this BaseElement element)
        {
            return element.Ancestor<Result>() != null;
        }
    }

    public static partial class FindEntities
    {
        public static EcuInstanceValue FindEcu(Vpu vpu)
        {
            return vpu != null && vpu.EcuConfiguration != null ? vpu.EcuConfiguration.Owner as EcuInstanceValue : null;
        }

        public static string DetermineProjectRootFolder(Project project)
        {
            return project.RootFolder;
        }

        public static string DetermineDirFromIde(IdeProjectConfig ide, string rootDir)
        {
            if (ide == null || string.IsNullOrWhiteSpace(ide.WorkingDirectory))
            {
                return rootDir;
            }
            return Path.IsPathRooted(ide.WorkingDirectory) ? ide.WorkingDirectory : Path.Combine(rootDir, ide.WorkingDirectory);
        }
    }
}

namespace torneTec.SystemDesk.Entities.Simulations.EntityWrapper.Utilities
{
    public class TsmInformation : ITargetSimulationModule
    {
        public TsmInformation(string compilerUserName, string compilerName, string compilerVersion, string targetBoard)
        {
            CompilerUserName = compilerUserName;
            CompilerName = compilerName;
            CompilerVersion = compilerVersion;
            TargetBoard = targetBoard;
        }

        public string CompilerUserName { get; private set; }
        public string CompilerName { get; private set; }
        public string CompilerVersion { get; private set; }
        public string TargetBoard { get; private set; }
    }

    public static class TsmInformationHelper
    {
        static TsmInformationHelper()
        {
            TargetModulesAvailable = new List<TsmInformation>();
        }

        public static IList<TsmInformation> TargetModulesAvailable { get; private set; }
        public static TsmInformation DefaultTargetModule { get; set; }

        public static string CreateTsmString(TsmInformation tsm)
        {
            return tsm.TargetBoard + "|" + tsm.CompilerName + "|" + tsm.CompilerVersion;
        }

        public static TsmInformation GetTsmForTsmString(string tsmString)
        {
            return TargetModulesAvailable.FirstOrDefault(t => CreateTsmString(t) == tsmString);
        }
    }
}
