// Stand-in for the host's simulation messages and exceptions (outside this component).
using System;
using torneTec.SystemDesk.Core;
using torneTec.SystemDesk.Entities.Simulations.Messages;

namespace torneTec.SystemDesk.Entities.Simulations.Messages
{
    public class ScalingNotSupportedErrorMessage : RawMessage
    {
        public ScalingNotSupportedErrorMessage(string dataTypeName, string dataTypeLink) : base(Severity.Error)
        {
            ModuleName = "Simulations";
            MainModuleNumber = 98;
            SubModuleNumber = 2000;
            MessageCode = 1;
            DialogFormat = DialogFormat.Submit;
            AddParameter(dataTypeName, dataTypeLink);
        }
    }
}

namespace torneTec.SystemDesk.Entities.Simulations.Exceptions
{
    public class ScalingNotSupportedException : Exception
    {
        public ScalingNotSupportedException(ScalingNotSupportedErrorMessage message) : base(MessageForwarder.GetMessageText(message))
        {
        }
    }
}

namespace torneTec.SystemDesk.Entities.EntityFoundation.Core
{
    public class InvalidEntityException : Exception
    {
    }
}
