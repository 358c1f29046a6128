// Stand-in for the host's component framework (ports, parts, life cycle, application state).
using System;
using System.Collections.Generic;

namespace torneTec.SystemDesk.ComponentFoundation
{
    public class ComponentBase
    {
        private IDictionary<Type, object> services = new Dictionary<Type, object>();

        public void Load(IDictionary<Type, object> hostServices)
        {
            services = hostServices;
            CreateMultiPorts();
            CreateParts();
            ConnectRequiredInternal();
            ConnectProvidedInternal();
            PrepareToStartImpl();
            StartupCompletedImpl();
        }

        public void CloseProject()
        {
            ProjectClosedInternal();
        }

        public void ShutDown()
        {
            StartShutDownImpl();
        }

        protected virtual void CreateMultiPorts()
        {
        }

        protected virtual void CreateParts()
        {
        }

        protected virtual void ConnectRequiredInternal()
        {
        }

        protected virtual void ConnectProvidedInternal()
        {
        }

        protected virtual void PrepareToStartImpl()
        {
        }

        protected virtual void StartupCompletedImpl()
        {
        }

        protected virtual void ProjectClosedInternal()
        {
        }

        protected virtual void StartShutDownImpl()
        {
        }

        protected MultiPort CreateMultiPort(string portName, string componentName, string interfaceName)
        {
            return new MultiPort(null, services);
        }

        protected MultiPort CreateMultiPort(string portName, string componentName, Type interfaceType)
        {
            return new MultiPort(interfaceType, services);
        }

        protected T CreateIncludedComponentPart<T>() where T : new()
        {
            return new T();
        }
    }

    // A port named after a service group ("IGuiServices", ...) reaches every registered service;
    // a port declared by an interface type reaches only the service of that type.
    public class MultiPort
    {
        private readonly IDictionary<Type, object> services;

        public MultiPort(Type interfaceType, IDictionary<Type, object> services)
        {
            InterfaceType = interfaceType;
            this.services = services;
        }

        public Type InterfaceType { get; }

        public object GetService(Type serviceType)
        {
            object service;
            if ((InterfaceType != null && InterfaceType != serviceType) || !services.TryGetValue(serviceType, out service))
            {
                return null;
            }
            return service;
        }

        public void AddService(Type serviceType, object implementation)
        {
            services[serviceType] = implementation;
        }
    }

    public enum SimulatorStateEnum
    {
        Ready,
        BuildApplicationStarted,
        SimulatorNotRunning,
        SimulationRunning,
        SimulationPaused
    }

    public class ApplicationStateManager
    {
        private static readonly ApplicationStateManager instance = new ApplicationStateManager();

        private ApplicationStateManager()
        {
        }

        public SimulatorStateEnum SimulatorState { get; private set; }

        public static ApplicationStateManager GetInstance()
        {
            return instance;
        }

        public void RequestSimulatorState(SimulatorStateEnum state)
        {
            SimulatorState = state;
        }
    }
}
