using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using torneTec.SystemDesk.Components;
using torneTec.SystemDesk.Entities.EntityFoundation.Core;
using torneTec.SystemDesk.Entities.Projects;
using torneTec.SystemDesk.HostStandIn;

namespace Host
{
    /// <summary>
    /// Plays the host program: loads SimulatorControlComponent, opens a small project and runs the
    /// commands given as arguments, e.g. menu VpuA, click VpuA "Build VPU", command Build, prefs, close, exit.
    /// </summary>
    public static class Program
    {
        [STAThread]
        public static void Main(string[] args)
        {
            var host = new ComponentHost();
            host.Load(new SimulatorControlComponent());
            var project = SampleProject.Create(Path.Combine(Path.GetTempPath(), "SimulatorControlDemo"));
            host.OpenProject(project);
            for (int i = 0; i < args.Length; i++)
            {
                Console.WriteLine("> " + args[i]);
                switch (args[i])
                {
                    case "menu":
                        foreach (var item in host.BarKeeper.ContextMenuHelper.OpenContextMenu(Find(project, args[++i])).Values)
                        {
                            Console.WriteLine("  " + item.Command.Caption + (item.Command.Enabled ? "" : " (disabled)"));
                        }
                        break;
                    case "click":
                        var items = host.BarKeeper.ContextMenuHelper.OpenContextMenu(Find(project, args[++i])).Values;
                        string caption = args[++i];
                        items.First(item => item.Command.Caption == caption).Command.Click();
                        break;
                    case "commands":
                        foreach (var command in host.BarKeeper.Menu.Values.Where(entry => entry.Command != null))
                        {
                            Console.WriteLine("  " + command.Command.Caption + (command.Command.Enabled ? "" : " (disabled)"));
                        }
                        break;
                    case "command":
                        string name = args[++i];
                        host.BarKeeper.Menu.Values.First(entry => entry.Command != null && entry.Command.Caption == name).Command.Click();
                        break;
                    case "prefs":
                        var dialog = host.Preferences.CreateDialog("Simulation");
                        dialog.Show();
                        for (int t = 0; t < 30; t++)
                        {
                            Application.DoEvents();
                            System.Threading.Thread.Sleep(100);
                        }
                        dialog.Ok();
                        break;
                    case "close":
                        host.CloseProject();
                        break;
                    case "exit":
                        host.Shutdown();
                        return;
                }
                Application.DoEvents();
            }
            host.Shutdown();
        }

        private static BaseElement Find(Project project, string name)
        {
            var elements = project.ComponentTypes.Concat(project.SystemValues.SelectMany(system =>
                new BaseElement[] { system, system.SoftwareArchitecture }.Concat(system.Experiments.SelectMany(experiment =>
                    new BaseElement[] { experiment, experiment.SimulationSystem }
                        .Concat(experiment.SimulationSystem.Vpus)
                        .Concat(experiment.Simulations)
                        .Concat(experiment.SimulationGroups)
                        .Concat(experiment.SimulationGroups.SelectMany(group => group.Simulations))))));
            return elements.First(element => element.Name == name);
        }
    }
}
