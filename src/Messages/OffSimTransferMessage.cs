/*
 * Converts a raw message from the offline simulator into a local message and passes it to the
 * message forwarder. The constructor copies severity, module, code and dialog format, with the
 * enums mapped by member name, and turns each parameter into an entity link, a URL link or plain
 * text. Submit then shows the message, submits it, opens a root or child context, or releases the
 * context. The last root message is stored in static state that all instances share.
 */
using System;
using System.Globalization;
using System.Linq;
using torneTec.Common.MessageHandler;
using torneTec.SystemDesk.Core;
using torneTec.SystemDesk.Entities.EntityFoundation.Core;
using torneTec.Veos.Common.Libraries.VeosTypes;
using torneTec.Veos.Common.Libraries.BuilderTypes.Messages;

namespace torneTec.SystemDesk.Components.SimulatorControl.Messages
{
  public class OffSimTransferMessage : RawMessage
  {
    /// <summary>
    /// Set through ExpectRootMessage and cleared again once one message has been recorded as root.
    /// </summary>
    private static bool expectRootMessage = false;

    /// <summary>
    /// When set, Info messages are not forwarded at all, and Submit returns an empty string for
    /// them.
    /// </summary>
    internal static bool SuppressInfoMessages { get; set; }

    internal static bool ExpectRootMessage
    {
      get { return expectRootMessage; }
      set { expectRootMessage = value; }
    }
    /// <summary>
    /// Only Submit sets this, so it holds the most recent message that was recorded as root.
    /// </summary>
    internal static IMessage LastRootMessage { get; private set; }

    public OffSimTransferMessage(IOffSimRawMessage message)
    {
      this.Initialize(message);
    }

    /// <summary>
    /// Leaves all message properties at their defaults.
    /// </summary>
    public OffSimTransferMessage()
    {
    }

    private void Initialize(IOffSimRawMessage message)
    {
      // Enum.Parse maps by member name and throws if the incoming name has no counterpart in the
      // local enum.
      this.Severity = (torneTec.SystemDesk.Core.Severity)Enum.Parse(typeof(torneTec.SystemDesk.Core.Severity), message.Severity.ToString());
      this.ModuleName = message.ModuleName;
      this.MainModuleNumber = message.MainModuleNumber;
      this.SubModuleNumber = message.SubModuleNumber;
      this.MessageCode = message.MessageCode;
      this.DialogFormat = (torneTec.SystemDesk.Core.DialogFormat)Enum.Parse(typeof(torneTec.SystemDesk.Core.DialogFormat), message.DialogFormat.ToString());
      if (message.Parameters != null)
      {
        foreach (IOffSimParameterListItem item in message.Parameters)
        {
          if (item.Value is IOffSimMessageParameter)
          {
            IOffSimMessageParameter offSimMessageParameter = (IOffSimMessageParameter)item.Value;
            // A parameter with an object id becomes a link to that entity, labelled with its Name
            // or with "object" when Name is empty; an id that cannot be resolved falls back to the
            // bare name.
            if (offSimMessageParameter.ObjectId != Guid.Empty)
            {
              BaseElement entityFromGuid = GetEntityFromGuid(offSimMessageParameter.ObjectId);
              if (entityFromGuid != null)
              {
                string parameterName = "object";
                if (!string.IsNullOrEmpty(offSimMessageParameter.Name))
                {
                  parameterName = offSimMessageParameter.Name;
                }

                this.AddParameter(parameterName, MessageForwarder.EncodeParameterLinkInfo("entity", entityFromGuid));
              }
              else
              {
                this.AddParameter(offSimMessageParameter.Name);
              }
            }
            else
            {
              // Without an id, a LinkType that already contains url tags is used as it is; any
              // other LinkType makes the name itself the url link.
              if (offSimMessageParameter.LinkType != null)
              {
                this.AddParameter(offSimMessageParameter.Name, (offSimMessageParameter.LinkType.Contains("<url>") && offSimMessageParameter.LinkType.Contains("</url>")) ? offSimMessageParameter.LinkType : MessageForwarder.EncodeParameterLinkInfo("url", offSimMessageParameter.Name));
              }
              else
              {
                this.AddParameter(offSimMessageParameter.Name);
              }
            }
          }
          else
          {
            // Values that are not message parameters become plain text, and a null value becomes
            // an empty string.
            this.AddParameter((item.Value ?? string.Empty).ToString());
          }
        }
      }
    }

    private static torneTec.SystemDesk.Entities.EntityFoundation.Core.BaseElement GetEntityFromGuid(Guid objectId)
    {
      torneTec.SystemDesk.Entities.EntityFoundation.Core.BaseElement result = null;
      // Only ValueElement is searched. The types are tried in order, and the first one that yields
      // an entity wins.
      Type[] entityTypes = new Type[]
            {
                typeof(torneTec.SystemDesk.Entities.EntityFoundation.TypedElements.ValueElement)
            };
      foreach (var type in entityTypes)
      {
        try
        {
          result = GetEntityFromGuid(type, objectId);
          if (result != null)
            break;
        }
        catch
        {
          // A failing lookup stops the search, and the method returns null.
          break;
        }
      }

      return result;
    }

    private static torneTec.SystemDesk.Entities.EntityFoundation.Core.BaseElement GetEntityFromGuid(Type entityType, Guid objectId)
    {
      return torneTec.SystemDesk.Entities.EntityFoundation.Core.BaseElement.GetObject(entityType, objectId);
    }

    public string Submit(MessageContextKind messageContextKind)
    {
      // Plain and any unlisted kinds are both sent as Private messages.
      switch (messageContextKind)
      {
        case MessageContextKind.Child:
          return Submit(OffSimMessageType.Child);
        case MessageContextKind.Plain:
          return Submit(OffSimMessageType.Private);
        case MessageContextKind.Release:
          return Submit(OffSimMessageType.Release);
        case MessageContextKind.Root:
          return Submit(OffSimMessageType.Root);
        default:
          return Submit(OffSimMessageType.Private);
      }
    }

    public string Submit(OffSimMessageType messageType)
    {
      string result = string.Empty;

      IMessage resultMessage = null;
      DialogResultCode response = default(DialogResultCode);
      if (!SuppressInfoMessages || this.Severity != Severity.Info)
      {
        if (messageType == OffSimMessageType.Private)
        {
          // Message-box formats are displayed through SubmitDisplay and return the name of the
          // dialog response; all other formats are submitted, and the message's text is returned.
          if (this.DialogFormat == DialogFormat.MessageBox || this.DialogFormat == DialogFormat.MessageBoxIconInformation || this.DialogFormat == DialogFormat.MessageBoxIconQuestion || this.DialogFormat == DialogFormat.MessageBoxIconCritical || this.DialogFormat == DialogFormat.MessageBoxIconAppIsDown || this.DialogFormat == DialogFormat.MessageBoxIconAppIsNotConflicted)
          {
            MessageForwarder.SubmitDisplay(this, ref response);
            result = response.ToString();
          }
          else
          {
            resultMessage = MessageForwarder.SubmitAndReturnMessage(this);
          }
        }
        else if (messageType == OffSimMessageType.Root)
        {
          resultMessage = MessageForwarder.SetRootContextAndReturnMessage(this);
        }
        else if (messageType == OffSimMessageType.Child)
        {
          resultMessage = MessageForwarder.SetContextAndReturnMessage(this); 
        }
        else if (messageType == OffSimMessageType.Release)
        {
          // Release only removes the context, so the result stays empty.
          MessageForwarder.RemoveContext();
        }
      }

      if (resultMessage != null)
      {
        result = resultMessage.GetMessageText(CultureInfo.CurrentCulture);
        // A message is recorded as root when it has no parent or when a root was expected. The
        // flag then resets, so it applies to one message only.
        if (resultMessage.Parent == null || expectRootMessage)
        {
          LastRootMessage = resultMessage;
          expectRootMessage = false;
        }
      }
      return result;
    }
  }
}
