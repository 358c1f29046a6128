/*
 * Checks how raw simulator messages travel into the host's message tree. Each test builds messages
 * with Raw, which gives every message the module header "SimulatorKernel 1.2.7", and submits them
 * through OffSimMessageForwarder, the builder's forwarder, the experimentation support service or
 * the simulation kernel. It then reads the resulting tree from MessageForwarder.RootMessages. The
 * message type sent with each submission opens or closes a context, so the order of submissions
 * decides which node a message hangs under. Assertions compare texts stripped of their header by
 * Text, and process-wide switches are reset in finally blocks.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using torneTec.Common.MessageHandler;
using torneTec.SystemDesk.Components.SimulatorControl.Internal;
using torneTec.SystemDesk.Components.SimulatorControl.Messages;
using torneTec.SystemDesk.Core;
using torneTec.Veos.Common.Components.ExperimentationSupport;
using torneTec.Veos.Common.Libraries.BuilderCore;
using torneTec.Veos.Common.Libraries.BuilderTypes.Messages;
using torneTec.Veos.Common.Libraries.VeosCore;
using torneTec.Veos.Common.Libraries.VeosTypes;
using Xunit;

namespace SimulatorControl.Tests
{
    public class MessageTransferTests
    {
        /// <summary>
        /// Traces context nesting. The Root submission becomes the single tree root. Private
        /// messages hang under the current context. Child opens a nested context that takes later
        /// Private messages until Release closes it, after which messages land beside "child"
        /// again.
        /// </summary>
        [Fact]
        public void SimulatorMessagesLandInTheMessageTreeByContext()
        {
            using (var test = new TestHost())
            {
                // ExpectRootMessage is reached through the type, not the host, so it is set
                // explicitly here rather than depending on what an earlier test left.
                OffSimTransferMessage.ExpectRootMessage = false;
                string root = OffSimMessageForwarder.Submit(Raw(OffSimSeverity.Info, "root"), OffSimMessageType.Root);
                OffSimMessageForwarder.Submit(Raw(OffSimSeverity.Error, "plain"), OffSimMessageType.Private);
                OffSimMessageForwarder.Submit(Raw(OffSimSeverity.Error, "child"), OffSimMessageType.Child);
                OffSimMessageForwarder.Submit(Raw(OffSimSeverity.Error, "in child"), OffSimMessageType.Private);
                // Release carries no raw message and answers with an empty string. It ends the
                // "child" context, which is why "after release" becomes a sibling of "child" and
                // not its child.
                Assert.Equal(string.Empty, OffSimMessageForwarder.Submit(null, OffSimMessageType.Release));
                OffSimMessageForwarder.Submit(Raw(OffSimSeverity.Error, "after release"), OffSimMessageType.Private);
                // A message-box format is displayed and answers with the user's response.
                Assert.Equal("Ok", OffSimMessageForwarder.Submit(Raw(OffSimSeverity.Error, "box", OffSimDialogFormat.MessageBox), OffSimMessageType.Private));

                // A Root submission returns the full formatted text: severity, module name,
                // main.sub.code numbers from RawOffSimMessage, then ": " and the first parameter.
                Assert.Equal("Info SimulatorKernel 1.2.7: root", root);
                IMessage tree = MessageForwarder.RootMessages.Single();
                // Children keep submission order, so index 1 is "child", and index 1 holds the one
                // message sent while that context was open.
                Assert.Equal(new[] { "plain", "child", "after release", "box" }, tree.Children.Select(Text));
                Assert.Equal("in child", Text(tree.Children[1].Children.Single()));
                Assert.True(tree.Children[3].Displayed);
                // The same root text is also kept on the component as SimulatorRootMessage.
                Assert.Equal(root, test.SimulatorControl.SimulatorRootMessage.MessageText);
            }
        }

        [Fact]
        public void InfoMessagesAreDroppedWhileSuppressInfoMessagesIsSet()
        {
            using (var test = new TestHost())
            {
                // Suppression is checked at each submission. While set, an Info Root returns an
                // empty string and adds nothing, and an Info Private message is dropped, while an
                // Error message still lands. Once cleared, Info lands again. Both kept messages
                // become top-level roots because no root context was opened.
                test.SimulatorControl.SuppressInfoMessages = true;
                try
                {
                    Assert.Equal(string.Empty, OffSimMessageForwarder.Submit(Raw(OffSimSeverity.Info, "dropped root"), OffSimMessageType.Root));
                    OffSimMessageForwarder.Submit(Raw(OffSimSeverity.Info, "dropped"), OffSimMessageType.Private);
                    OffSimMessageForwarder.Submit(Raw(OffSimSeverity.Error, "kept"), OffSimMessageType.Private);
                    test.SimulatorControl.SuppressInfoMessages = false;
                    OffSimMessageForwarder.Submit(Raw(OffSimSeverity.Info, "info kept"), OffSimMessageType.Private);
                }
                finally
                {
                    // Resetting in finally means a failing assertion cannot leave info messages
                    // suppressed for the rest of the run.
                    test.SimulatorControl.SuppressInfoMessages = false;
                }

                Assert.Equal(new[] { "kept", "info kept" }, MessageForwarder.RootMessages.Select(Text));
            }
        }

        [Fact]
        public void SeverityDialogFormatAndParametersAreMapped()
        {
            using (var test = new TestHost())
            {
                Guid experiment = test.Experiment.Id;
                // The values after the text are null, an unnamed parameter with the experiment's
                // id, a named one with the same id, an unknown id with LinkType "url", "help" with
                // LinkType "url", "site" whose LinkType is already a tag, and "plain" without a
                // link.
                var message = new OffSimTransferMessage(Raw(OffSimSeverity.Info, "text", OffSimDialogFormat.MessageBox,
                    null,
                    new Parameter { ObjectId = experiment },
                    new Parameter { ObjectId = experiment, Name = "experiment" },
                    new Parameter { ObjectId = Guid.NewGuid(), Name = "unknown", LinkType = "url" },
                    new Parameter { Name = "help", LinkType = "url" },
                    new Parameter { Name = "site", LinkType = "<url>http://site</url>" },
                    new Parameter { Name = "plain" }));

                Assert.Equal(new object[] { Severity.Info, DialogFormat.MessageBox, "SimulatorKernel", 1, 2, 7 },
                    new object[] { message.Severity, message.DialogFormat, message.ModuleName, message.MainModuleNumber, message.SubModuleNumber, message.MessageCode });
                // Parameters are joined with ", " after the text. Null renders as an empty entry,
                // a parameter without a Name renders as "object", and the others render as their
                // Name.
                Assert.Equal("Info SimulatorKernel 1.2.7: text, , object, experiment, unknown, help, site, plain", message.ToString());
                // Only four links result. Both parameters with the experiment's id give entity
                // links, while the unknown id gives none despite its url LinkType. "help" gives
                // "<url>help</url>", "site" keeps its tag unchanged, and "plain" gives nothing.
                Assert.Equal(new[] { "<entity>" + experiment + "</entity>", "<entity>" + experiment + "</entity>", "<url>help</url>", "<url>http://site</url>" }, message.Links);
                // Error maps to Severity.Error, the counterpart of the Info mapping checked above.
                Assert.Equal(Severity.Error, new OffSimTransferMessage(Raw(OffSimSeverity.Error, "error")).Severity);
            }
        }

        /// <summary>
        /// While SystemBuilderAccess's events are connected, the build Root becomes
        /// BuildRootMessage. Child "step" opens a context that takes "compiler error", and Release
        /// "step" closes it, so "after step" lands beside "step" under "build".
        /// </summary>
        [Fact]
        public void BuilderMessagesLandOnceThroughTheBuildersForwarder()
        {
            using (var test = new TestHost())
            {
                // The cast throws InvalidCastException unless the default builder's forwarder is a
                // BuildMessageForwarder.
                var forwarder = (BuildMessageForwarder)BuilderCore.Default.MessageForwarder;
                SystemBuilderAccess.ConnectEvents();
                try
                {
                    forwarder.Submit(this, new OffSimRawMessage(OffSimSeverity.Info, "SystemBuilder", 2, 1, "build", MessageContextKind.Root));
                    forwarder.Submit(this, new OffSimRawMessage(OffSimSeverity.Error, "SystemBuilder", 2, 2, "step", MessageContextKind.Child));
                    forwarder.Submit(this, new OffSimRawMessage(OffSimSeverity.Error, "SystemBuilder", 2, 3, "compiler error"));
                    forwarder.Submit(this, new OffSimRawMessage(OffSimSeverity.Info, "SystemBuilder", 2, 4, "step", MessageContextKind.Release));
                    forwarder.Submit(this, new OffSimRawMessage(OffSimSeverity.Info, "SystemBuilder", 2, 5, "after step"));
                }
                finally
                {
                    // Disconnecting in finally keeps a failed assertion from leaving builder
                    // events routed for later tests.
                    SystemBuilderAccess.DisconnectEvents();
                }

                Assert.Equal("build", Text(test.SimulatorControl.BuildRootMessage.Message));

                // Disconnected, the builder's messages take the regular way through the simulator's forwarder.
                forwarder.Submit(this, new OffSimRawMessage(OffSimSeverity.Info, "SystemBuilder", 2, 6, "after build", MessageContextKind.Root));

                // Exactly two roots prove that each builder message landed once, not through both
                // the connected events and the regular forwarder.
                Assert.Equal(new[] { "build", "after build" }, MessageForwarder.RootMessages.Select(Text));
                IMessage build = MessageForwarder.RootMessages[0];
                Assert.Equal(new[] { "step", "after step" }, build.Children.Select(Text));
                Assert.Equal("compiler error", Text(build.Children[0].Children.Single()));
            }
        }

        [Fact]
        public void KernelAndExperimentationSupportMessagesLandInTheMessageTree()
        {
            using (var test = new TestHost())
            {
                string osaFile = Path.Combine(test.Project.RootFolder, "kernel.osa");
                Directory.CreateDirectory(test.Project.RootFolder);
                // A minimal simulation system file with no VPUs is enough for the kernel to report
                // a download.
                File.WriteAllText(osaFile, "<SimulationSystem Name=\"Kernel\" FormatVersion=\"1.0\" />");
                try
                {
                    // A non-null result from Initialize fails the test before the kernel is used.
                    Assert.Null(SimulationAccess.Initialize(test.Experiment));
                    SimulationAccess.SimulatorKernel.Simulation.Initialize(osaFile, new Dictionary<Guid, uint>());
                    // The kernel reports the download asynchronously. The loop polls at most 100
                    // times with 50 ms sleeps, about 5 seconds, and stops at the first text ending
                    // in "downloaded.". If none arrives, the loop just ends and the next assertion
                    // fails.
                    for (int i = 0; i < 100 && !test.MessageTexts.Any(text => text.EndsWith("downloaded.")); i++)
                    {
                        Thread.Sleep(50);
                    }

                    // The kernel's message lands in the open context and is still taken as the root message.
                    IMessage downloaded = OffSimTransferMessage.LastRootMessage;
                    Assert.Equal("Simulation system 'Kernel' with 0 VPU(s) downloaded.", Text(downloaded));
                    // The message is found among its parent's children, so it sits inside the open
                    // context while also being LastRootMessage.
                    Assert.Contains(downloaded, downloaded.Parent.Children);

                    // Clearing the tree lets the support messages be checked without the kernel's
                    // messages.
                    MessageForwarder.Clear();

                    var support = (ExperimentationSupportService)test.SimulatorControl.ExperimentationSupport;
                    support.Submit(Raw(OffSimSeverity.Error, "support context"), OffSimMessageType.Child);
                    support.Submit(Raw(OffSimSeverity.Error, "in context"), OffSimMessageType.Private);
                    // CloseSubContext plays the part Release plays for the simulator's forwarder:
                    // it takes null, returns an empty string and ends "support context". "after
                    // context" then becomes a second root because the tree was cleared and no root
                    // context is open.
                    Assert.Equal(string.Empty, support.Submit(null, OffSimMessageType.CloseSubContext));
                    support.Submit(Raw(OffSimSeverity.Error, "after context"), OffSimMessageType.Private);
                    Assert.Equal(new[] { "support context", "after context" }, MessageForwarder.RootMessages.Select(Text));
                    Assert.Equal("in context", Text(MessageForwarder.RootMessages[0].Children.Single()));
                }
                finally
                {
                    // Shutting the simulator down in finally keeps it from staying initialized for
                    // later tests.
                    SimulationAccess.ShutDown(true);
                }
            }
        }

        /// <summary>
        /// Strips everything up to and including the first ": ", so "Info SimulatorKernel 1.2.7:
        /// root" gives "root". Without ": ", IndexOf gives -1 and only the first character is cut.
        /// </summary>
        private static string Text(IMessage message)
        {
            string text = message.GetMessageText(System.Globalization.CultureInfo.InvariantCulture);
            return text.Substring(text.IndexOf(": ", StringComparison.Ordinal) + 2);
        }

        /// <summary>
        /// The text becomes the first parameter and the values follow it in order, each wrapped as
        /// an OffSimParameterListItem. A null among the values stays a null Value.
        /// </summary>
        private static IOffSimRawMessage Raw(OffSimSeverity severity, string text, OffSimDialogFormat dialogFormat = OffSimDialogFormat.Text, params object[] values)
        {
            return new RawOffSimMessage
            {
                Severity = severity,
                DialogFormat = dialogFormat,
                Parameters = new[] { text }.Concat(values).Select(value => new OffSimParameterListItem { Value = value }).ToList()
            };
        }

        /// <summary>
        /// The module identity is fixed, so every formatted header reads "SimulatorKernel 1.2.7".
        /// </summary>
        private class RawOffSimMessage : IOffSimRawMessage
        {
            public OffSimSeverity Severity { get; set; }
            public OffSimDialogFormat DialogFormat { get; set; }
            public string ModuleName { get { return "SimulatorKernel"; } }
            public int MainModuleNumber { get { return 1; } }
            public int SubModuleNumber { get { return 2; } }
            public int MessageCode { get { return 7; } }
            public IEnumerable Parameters { get; set; }
        }

        /// <summary>
        /// Settable parameter whose ObjectId, Name and LinkType drive the rendering and link
        /// mapping checked in SeverityDialogFormatAndParametersAreMapped.
        /// </summary>
        private class Parameter : IOffSimMessageParameter
        {
            public Guid ObjectId { get; set; }
            public string Name { get; set; }
            public string LinkType { get; set; }
        }
    }
}
