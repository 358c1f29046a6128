// Stand-in for the simulator's common types, message forwarding and component container (outside this component).
using System;
using System.Collections;
using System.Collections.Generic;
using torneTec.Common.MessageHandler;
using torneTec.Common.MessageHandler.MessageService.Types;
using torneTec.Veos.Common.Components.ExperimentationSupport;
using torneTec.Veos.Common.Components.SystemBuilder;
using torneTec.Veos.Common.Libraries.VeosTypes;

namespace torneTec.Veos.Common.Libraries.VeosTypes
{
    public enum SimulatorState
    {
        SimulatorNotInitialized,
        Downloaded,
        Started,
        Paused
    }

    public enum SimulationCompletionReason
    {
        StopTimeReached,
        ManuallyStopped,
        FatalError,
        AbortCompletion
    }

    public enum AccessLevel
    {
        None,
        Control,
        SimulationManipulation
    }

    public enum OffSimSeverity
    {
        Info,
        Error
    }

    public enum OffSimDialogFormat
    {
        Text,
        MessageBox
    }

    public enum OffSimMessageType
    {
        Private,
        Root,
        Child,
        Release,
        Remove,
        CloseContext,
        CloseSubContext
    }

    public delegate string SubmitMessageEventHandler(IOffSimRawMessage message, OffSimMessageType messageType);

    public interface IOffSimRawMessage
    {
        OffSimSeverity Severity { get; }
        OffSimDialogFormat DialogFormat { get; }
        string ModuleName { get; }
        int MainModuleNumber { get; }
        int SubModuleNumber { get; }
        int MessageCode { get; }
        IEnumerable Parameters { get; }
    }

    public interface IOffSimParameterListItem
    {
        object Value { get; }
    }

    public interface IOffSimMessageParameter
    {
        Guid ObjectId { get; }
        string Name { get; }
        string LinkType { get; }
    }

    public interface IVpuProperties
    {
        Guid Id { get; }
        uint SerialComPortId { get; }
        double Drift { set; }
        double Offset { set; }
    }

    public class OffSimBaseException : Exception
    {
        public OffSimBaseException(string message) : base(message)
        {
        }
    }

    public class OffSimParameterListItem : IOffSimParameterListItem
    {
        public object Value { get; set; }
    }

    // A simulator message; its text travels as the only parameter.
    public class OffSimRawMessage : IOffSimRawMessage, ISubmittedMessage
    {
        public OffSimRawMessage(OffSimSeverity severity, string moduleName, int mainModuleNumber, int messageCode, string text, MessageContextKind context = MessageContextKind.Plain)
        {
            Severity = severity;
            ModuleName = moduleName;
            MainModuleNumber = mainModuleNumber;
            MessageCode = messageCode;
            MessageContext = context;
            Parameters = new List<IOffSimParameterListItem> { new OffSimParameterListItem { Value = text } };
        }

        public OffSimSeverity Severity { get; private set; }
        public OffSimDialogFormat DialogFormat { get; private set; }
        public string ModuleName { get; private set; }
        public int MainModuleNumber { get; private set; }
        public int SubModuleNumber { get; private set; }
        public int MessageCode { get; private set; }
        public IEnumerable Parameters { get; private set; }
        public MessageContextKind MessageContext { get; private set; }
    }
}

namespace torneTec.Veos.Common.Libraries.VeosCore
{
    public static class OffSimMessageForwarder
    {
        public static event SubmitMessageEventHandler SubmitMessageEvent;

        public static string Submit(IOffSimRawMessage message, OffSimMessageType messageType)
        {
            var handler = SubmitMessageEvent;
            return handler == null ? string.Empty : handler(message, messageType);
        }
    }
}

namespace torneTec.Veos.Common.Libraries.VeosCore.ComponentFoundation
{
    public class ComponentContainer
    {
        private readonly Dictionary<Type, object> components = new Dictionary<Type, object>();

        public static ComponentContainer Default { get; } = new ComponentContainer();

        public T InitiateLifeCycleForComponent<T>(IList<IOffSimRawMessage> startupMessages, bool createNew) where T : class
        {
            lock (components)
            {
                object component;
                if (createNew || !components.TryGetValue(typeof(T), out component))
                {
                    try
                    {
                        // The simulator's components the component asks for: the system builder and the experimentation support.
                        component = typeof(T) == typeof(ISystemBuilder) ? new SystemBuilderService() : (object)new ExperimentationSupportService();
                    }
                    catch (Exception e)
                    {
                        startupMessages.Add(new OffSimRawMessage(OffSimSeverity.Error, "ComponentContainer", 3, 1, "Unable to start the component " + typeof(T).Name + ": " + e.Message));
                        return null;
                    }

                    components[typeof(T)] = component;
                }

                return (T)component;
            }
        }

        public void ShutDownComponent<T>()
        {
            lock (components)
            {
                components.Remove(typeof(T));
            }
        }
    }
}
