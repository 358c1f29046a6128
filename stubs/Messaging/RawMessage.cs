// Stand-in for the host's message types (outside this component).
using System;
using System.Collections.Generic;
using System.Globalization;
using torneTec.Common.MessageHandler;

namespace torneTec.SystemDesk.Core
{
    public enum Severity
    {
        Error,
        Warning,
        Information,
        Info,
        Exception,
        Fatal
    }

    public enum DialogFormat
    {
        Text,
        Dialog,
        Submit,
        SubmitAndDisplay,
        OkOnly,
        Summary,
        Ignore,
        Details,
        MessageBox,
        MessageBoxIconInformation,
        MessageBoxIconQuestion,
        MessageBoxIconCritical,
        MessageBoxIconAppIsDown,
        MessageBoxIconAppIsNotConflicted
    }

    public class RawMessage
    {
        private readonly List<string> parameters = new List<string>();

        public RawMessage()
        {
        }

        public RawMessage(Severity severity)
        {
            Severity = severity;
        }

        public Severity Severity { get; set; }

        public DialogFormat DialogFormat { get; set; }

        public string ModuleName { get; set; }

        public int MainModuleNumber { get; set; }

        public int SubModuleNumber { get; set; }

        public int MessageCode { get; set; }

        public void AddParameter(string text)
        {
            parameters.Add(text);
        }

        // The link infos of the linked parameters, in order.
        public IList<string> Links { get; } = new List<string>();

        // A link cannot be followed on the console, so a linked parameter shows its text only.
        public void AddParameter(string text, string linkInfo)
        {
            parameters.Add(text);
            Links.Add(linkInfo);
        }

        public MessageHelper.SubmittedMessageAdapter Submit()
        {
            return new MessageHelper.SubmittedMessageAdapter(MessageForwarder.Submit(this));
        }

        // The host's translation files are not here, so the text is built from the message data.
        public override string ToString()
        {
            string text = ModuleName == null ? Severity.ToString() : string.Format("{0} {1} {2}.{3}.{4}", Severity, ModuleName, MainModuleNumber, SubModuleNumber, MessageCode);
            return parameters.Count == 0 ? text : text + ": " + string.Join(", ", parameters);
        }
    }

    public interface IMessageHelper
    {
        string MessageText { get; }
        IMessage Message { get; }
    }

    public class MessageHelper : IMessageHelper
    {
        public MessageHelper(IMessage message)
        {
            Message = message;
        }

        public IMessage Message { get; private set; }

        public string MessageText
        {
            get { return Message == null ? string.Empty : Message.GetMessageText(CultureInfo.CurrentCulture); }
        }

        public class SubmittedMessageAdapter
        {
            public SubmittedMessageAdapter(IMessage message)
            {
                SubmittedMessage = message;
            }

            public IMessage SubmittedMessage { get; private set; }

            public IMessage DisplayedMessage { get; private set; }

            public SubmittedMessageAdapter SetAsContext()
            {
                MessageForwarder.OpenContext(SubmittedMessage);
                return this;
            }

            public SubmittedMessageAdapter Display()
            {
                MessageForwarder.DisplayMessage(SubmittedMessage);
                DisplayedMessage = SubmittedMessage;
                return this;
            }
        }
    }
}

namespace torneTec.SystemDesk.Core.Messages
{
    public class InfoMessage : RawMessage
    {
        public InfoMessage(string text) : base(Severity.Information)
        {
            AddParameter(text);
        }
    }

    public class ErrorMessage : RawMessage
    {
        public ErrorMessage(string text) : base(Severity.Error)
        {
            AddParameter(text);
        }
    }

    public class WarningMessage : RawMessage
    {
    }
}

namespace torneTec.SystemDesk.Core.Exceptions
{
    public class BaseException : Exception
    {
        public BaseException(string message) : base(message)
        {
        }

        public BaseException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
