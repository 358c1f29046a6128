// Stand-in for the message handler library (outside this component): message tree interface and its enums.
using System.Collections.Generic;
using System.Globalization;

namespace torneTec.Common.MessageHandler
{
    public interface IMessage
    {
        IMessage Parent { get; }
        IList<IMessage> Children { get; }
        bool Displayed { get; }
        string GetMessageText(CultureInfo culture);
    }

    public enum MessageContextKind
    {
        Plain,
        Root,
        Child,
        Release
    }

    public enum DialogResultCode
    {
        None,
        Ok
    }
}

namespace torneTec.Common.MessageHandler.MessageService.Types
{
    public interface ISubmittedMessage
    {
        MessageContextKind MessageContext { get; }
    }
}
