/*
 * Declares the exceptions of the simulator control component. All derive from
 * SimulatorControlBaseException, itself a BaseException, so a caller can catch every one of them
 * with one handler or pick out a single kind. Most take only a message, while a few fix or build
 * their message themselves. UnknownTsmException and NoDefaultCompilerSpecifiedException also keep
 * the TSM string or VPU involved, so a handler can report it or act on it.
 */
using System;
using torneTec.SystemDesk.Core.Exceptions;
using torneTec.SystemDesk.Entities.Simulations;

namespace torneTec.SystemDesk.Components.SimulatorControl.Exceptions
{
    /// <summary>
    /// Base of the exceptions of the simulator control component.
    /// </summary>
    public class SimulatorControlBaseException : BaseException
    {
        public SimulatorControlBaseException(string message) : base(message)
        {
        }

        public SimulatorControlBaseException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }

    /// <summary>
    /// The only constructor takes an inner exception, so this exception always wraps another one.
    /// </summary>
    public class SimulationCompletedArgumentException : SimulatorControlBaseException
    {
        public SimulationCompletedArgumentException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }

    public class SimulatorInitializationException : SimulatorControlBaseException
    {
        public SimulatorInitializationException(string message) : base(message)
        {
        }
    }

    public class SetupSourceFilesException : SimulatorControlBaseException
    {
        public SetupSourceFilesException(string message) : base(message)
        {
        }
    }

    public class StimulationCodeGenerationException : SimulatorControlBaseException
    {
        public StimulationCodeGenerationException(string message) : base(message)
        {
        }
    }

    public class ContainerExportFailedException : SimulatorControlBaseException
    {
        public ContainerExportFailedException(string message) : base(message)
        {
        }
    }

    public class ModuleWrapperGenerationFailedException : SimulatorControlBaseException
    {
        public ModuleWrapperGenerationFailedException(string message) : base(message)
        {
        }
    }

    public class NoActiveExperimentException : SimulatorControlBaseException
    {
        /// <summary>
        /// The message is fixed, and no constructor accepts another one.
        /// </summary>
        public NoActiveExperimentException() : base("No active experiment found.")
        {
        }
    }

    public class UnknownTsmException : SimulatorControlBaseException
    {
        /// <summary>
        /// The message and the unknown TSM string are kept apart, so a handler can read TsmString
        /// without parsing the message.
        /// </summary>
        public UnknownTsmException(string message, string tsm) : base(message)
        {
            TsmString = tsm;
        }

        /// <summary>
        /// The TSM string that names no known TSM.
        /// </summary>
        public string TsmString { get; private set; }
    }

    public class NoDefaultCompilerSpecifiedException : SimulatorControlBaseException
    {
        public NoDefaultCompilerSpecifiedException(string message, Vpu vpu) : base(message)
        {
            Vpu = vpu;
        }

        /// <summary>
        /// The VPU that needs the default compiler.
        /// </summary>
        public Vpu Vpu { get; private set; }
    }

    public class NoEcuConfigurationReferenceForVpuException : SimulatorControlBaseException
    {
        /// <summary>
        /// The message is built from vpu.Name before the base constructor runs, so a null vpu
        /// throws NullReferenceException instead of creating this exception. Unlike
        /// NoDefaultCompilerSpecifiedException, this class does not keep the VPU.
        /// </summary>
        public NoEcuConfigurationReferenceForVpuException(Vpu vpu) : base("The VPU " + vpu.Name + " references no ECU configuration.")
        {
        }
    }

    public class SignalFormConversionFailedException : SimulatorControlBaseException
    {
        /// <summary>
        /// The message is copied from the inner exception, so an inner message "Bad signal" reads
        /// the same here. A null inner exception throws NullReferenceException while the arguments
        /// are evaluated.
        /// </summary>
        public SignalFormConversionFailedException(Exception innerException) : base(innerException.Message, innerException)
        {
        }
    }
}
