// Stand-in for the host's message forwarder (outside this component): keeps the message tree and writes it to the console.
using System;
using System.Collections.Generic;
using System.Globalization;
using torneTec.Common.MessageHandler;
using torneTec.SystemDesk.Entities.EntityFoundation.Core;

namespace torneTec.SystemDesk.Core
{
    public static class MessageForwarder
    {
        private static readonly List<IMessage> roots = new List<IMessage>();
        private static readonly List<IMessage> contexts = new List<IMessage>();

        public static IList<IMessage> RootMessages
        {
            get { return roots; }
        }

        public static void Clear()
        {
            roots.Clear();
            contexts.Clear();
        }

        public static IMessage Submit(RawMessage message)
        {
            IMessage parent = contexts.Count > 0 ? contexts[contexts.Count - 1] : null;
            var submitted = new TreeMessage(message, parent);
            (parent == null ? roots : parent.Children).Add(submitted);
            int depth = 0;
            for (IMessage p = parent; p != null; p = p.Parent)
            {
                depth++;
            }
            Console.WriteLine(new string(' ', 2 * depth) + submitted.Text);
            return submitted;
        }

        public static IMessage SubmitAndReturnMessage(RawMessage message)
        {
            return Submit(message);
        }

        public static void SubmitDisplay(RawMessage message)
        {
            DisplayMessage(Submit(message));
        }

        public static void SubmitDisplay(RawMessage message, ref DialogResultCode response)
        {
            SubmitDisplay(message);
            // No dialog is shown and there is no user to answer it, so the answer is always Ok.
            response = DialogResultCode.Ok;
        }

        public static void SubmitDisplayTopMost(RawMessage message, bool topMost, bool modal)
        {
            SubmitDisplay(message);
        }

        public static void DisplayMessage(IMessage message)
        {
            ((TreeMessage)message).Displayed = true;
        }

        public static void SetRootContext(RawMessage message)
        {
            SetRootContextAndReturnMessage(message);
        }

        public static IMessage SetRootContextAndReturnMessage(RawMessage message)
        {
            contexts.Clear();
            return SetContextAndReturnMessage(message);
        }

        public static IMessage SetContextAndReturnMessage(RawMessage message)
        {
            IMessage submitted = Submit(message);
            contexts.Add(submitted);
            return submitted;
        }

        internal static void OpenContext(IMessage message)
        {
            contexts.Add(message);
        }

        public static void RemoveContext()
        {
            if (contexts.Count > 0)
            {
                contexts.RemoveAt(contexts.Count - 1);
            }
        }

        public static void RemoveContext(IMessage message)
        {
            int index = contexts.IndexOf(message);
            if (index >= 0)
            {
                contexts.RemoveRange(index, contexts.Count - index);
            }
        }

        public static IMessageHelper CreateMessageHelper(IMessage message)
        {
            return new MessageHelper(message);
        }

        public static string EncodeParameterLinkInfo(string linkKind, object target)
        {
            object value = target is BaseElement ? ((BaseElement)target).Id : target;
            return string.Format("<{0}>{1}</{0}>", linkKind, value);
        }

        public static string GetMessageText(RawMessage message)
        {
            return message.ToString();
        }

        // The texts are built from the message data, so the host's translation files are not read.
        public static void AddResourcePath(string directory)
        {
        }

        private class TreeMessage : IMessage
        {
            public TreeMessage(RawMessage message, IMessage parent)
            {
                Text = message.ToString();
                Parent = parent;
                Children = new List<IMessage>();
            }

            public string Text { get; private set; }

            public IMessage Parent { get; private set; }

            public IList<IMessage> Children { get; private set; }

            public bool Displayed { get; set; }

            public string GetMessageText(CultureInfo culture)
            {
                return Text;
            }
        }
    }
}
