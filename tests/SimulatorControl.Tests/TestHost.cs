using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using torneTec.Common.MessageHandler;
using torneTec.SystemDesk.Components;
using torneTec.SystemDesk.Components.SimulatorControl.Internal;
using torneTec.SystemDesk.Core;
using torneTec.SystemDesk.Entities.Projects;
using torneTec.SystemDesk.Entities.Simulations;
using torneTec.SystemDesk.HostStandIn;

namespace SimulatorControl.Tests
{
    /// <summary>
    /// The component loaded by the host stand-in, with the example's project opened in a fresh folder.
    /// </summary>
    public sealed class TestHost : IDisposable
    {
        public TestHost()
        {
            // GuiCommandHelper makes the Simulate menu, toolbar and status bar once per process; each test host has
            // its own bar keeper, so they are made anew.
            typeof(GuiCommandHelper).GetField("guiCommandsInitialized", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
            MessageForwarder.Clear();
            Host = new ComponentHost();
            Host.Load(new SimulatorControlComponent());
            Project = global::Host.SampleProject.Create(Path.Combine(Path.GetTempPath(), "SimulatorControlTests", Guid.NewGuid().ToString("N")));
            Host.OpenProject(Project);
        }

        public ComponentHost Host { get; private set; }

        public Project Project { get; private set; }

        public ISimulatorControl SimulatorControl
        {
            get { return (ISimulatorControl)Host.GetService(typeof(ISimulatorControl)); }
        }

        public Experiment Experiment
        {
            get { return Project.GetActiveExperiment(); }
        }

        /// <summary>
        /// The texts of all messages in the host's message tree, depth first.
        /// </summary>
        public IList<string> MessageTexts
        {
            get { return MessageForwarder.RootMessages.SelectMany(Flatten).Select(m => m.GetMessageText(CultureInfo.InvariantCulture)).ToList(); }
        }

        public void Dispose()
        {
            Host.Shutdown();
            MessageForwarder.Clear();
        }

        private static IEnumerable<IMessage> Flatten(IMessage message)
        {
            return new[] { message }.Concat(message.Children.SelectMany(Flatten));
        }

        /// <summary>
        /// Opens the element's context menu and clicks the entry with that caption.
        /// </summary>
        public void Click(object element, string caption)
        {
            Host.BarKeeper.ContextMenuHelper.OpenContextMenu(element).Values.First(item => item.Command.Caption == caption).Command.Click();
        }
    }
}
