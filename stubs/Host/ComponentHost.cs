// Stand-in for the host program: creates the host services, loads components and opens and closes projects.
using System;
using System.Collections.Generic;
using torneTec.SystemDesk.ComponentFoundation;
using torneTec.SystemDesk.Components;
using torneTec.SystemDesk.Components.Pool;
using torneTec.SystemDesk.Components.StimulationCodeGenerator;
using torneTec.SystemDesk.Entities.Projects;

namespace torneTec.SystemDesk.HostStandIn
{
    public class ComponentHost
    {
        private readonly Dictionary<Type, object> services = new Dictionary<Type, object>();
        private readonly List<ComponentBase> components = new List<ComponentBase>();

        public ComponentHost()
        {
            Add<IOutputWindow>(OutputWindow);
            Add<IBarKeeper>(BarKeeper);
            Add<IProjectManager>(ProjectManager);
            Add<IPreference>(Preferences);
            Add<IOSBuilder>(new OsBuilderService());
            Add<IIdeAdapter>(new IdeAdapterService());
            Add<IContainerManagement>(new ContainerManagementService());
            Add<IImportExportManager>(new ImportExportManagerService());
            Add<IValidationManager>(new ValidationManagerService());
            Add<IVariableDescriptionServices>(new VariableDescriptionService());
            Add<IStimulationCodeGenerator>(new StimulationCodeGeneratorService());
            Add<IPoolComponent>(new PoolService());
        }

        public OutputWindow OutputWindow { get; } = new OutputWindow();

        public BarKeeper BarKeeper { get; } = new BarKeeper();

        public ProjectManager ProjectManager { get; } = new ProjectManager();

        public Preferences Preferences { get; } = new Preferences();

        public object GetService(Type serviceType)
        {
            object service;
            services.TryGetValue(serviceType, out service);
            return service;
        }

        public void Load(ComponentBase component)
        {
            components.Add(component);
            component.Load(services);
        }

        public void OpenProject(Project project)
        {
            ProjectManager.Active = project;
            project.Open();
        }

        // An experiment the host creates in the open project is initialized, as those of a loaded project are.
        public Entities.Simulations.Experiment AddExperiment(Entities.Systems.SystemValue system, string name)
        {
            var experiment = system.AddNewExperiment(name);
            Entities.Simulations.Experiment.RaiseInitializeExperiment(experiment);
            return experiment;
        }

        public void CloseProject()
        {
            ProjectManager.RaiseProjectClosed();
            components.ForEach(c => c.CloseProject());
            ProjectManager.Active = null;
        }

        public void Shutdown()
        {
            components.ForEach(c => c.ShutDown());
        }

        private void Add<T>(T service)
        {
            services[typeof(T)] = service;
        }
    }
}
