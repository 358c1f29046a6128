/*
 * Builds a project named Demo in the given folder. It has one system with the experiment
 * Experiment, an ECU with two ECU configurations that each expose one port (VpuAOut, VpuBOut) and
 * back the VPUs VpuA and VpuB, a group holding two simulations, and a composition type. The
 * experiment is then made active, and the host's active-experiment commands rely on that.
 */
using torneTec.SystemDesk.Entities.Projects;
using torneTec.SystemDesk.Entities.Simulations;

namespace Host
{
    /// <summary>
    /// Builds the small project that the example host opens.
    /// </summary>
    public static class SampleProject
    {
        public static Project Create(string rootFolder)
        {
            var project = new Project("Demo") { RootFolder = rootFolder };
            var system = project.AddNewSystemValue();
            system.Name = "System";
            var experiment = system.AddNewExperiment("Experiment");
            var ecu = system.HardwareTopology.AddNewEcu();
            ecu.Name = "Ecu";
            foreach (var name in new[] { "VpuA", "VpuB" })
            {
                var ecuConfiguration = ecu.AddNewEcuConfiguration();
                ecuConfiguration.Name = name + "Configuration";
                ecuConfiguration.Ports.Add(name + "Out");
                experiment.SimulationSystem.AddNewVpu(name, ecuConfiguration);
            }
            var group = experiment.AddNewSimulationGroup("Group");
            group.AddNewSimulation("Simulation1");
            group.AddNewSimulation("Simulation2");
            project.AddNewCompositionType("Composition");
            experiment.MakeExperimentActive();
            return project;
        }
    }
}
