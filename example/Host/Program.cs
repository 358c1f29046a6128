/*
 * Drives SimulatorControlComponent from the command line as a host program would. It loads the
 * component into a ComponentHost, builds the sample project in a fresh temporary folder and opens
 * it, then reads the arguments from left to right as a small command language. Each command word
 * takes its own operands by advancing the shared index, so one loop pass may use several
 * arguments. Messages are pumped after every command, so events the component posts are handled
 * before the next command runs. Find turns names into model elements for menu, click, set,
 * activate and delete, while osa and model reach the component's internal OSA file name through
 * reflection.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using torneTec.SystemDesk.Components;
using torneTec.SystemDesk.Entities.EntityFoundation.Core;
using torneTec.SystemDesk.Entities.Projects;
using torneTec.SystemDesk.HostStandIn;
using torneTec.Veos.Common.Components.SystemBuilder;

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
            // Exceptions raised inside the message loop end up here, including those a control
            // event throws in the preferences dialog. Only the first line of the message is
            // printed, and the run goes on with the next argument.
            Application.ThreadException += (sender, e) => Console.WriteLine("  refused: " + e.Exception.Message.Split('\n')[0]);
            var host = new ComponentHost();
            host.Load(new SimulatorControlComponent());
            string root = Path.Combine(Path.GetTempPath(), "SimulatorControlDemo");
            // The demo folder is deleted recursively first, so every run starts without the OSA
            // files or containers an earlier run left behind.
            if (Directory.Exists(root))
            {
                Directory.Delete(root, true);
            }
            var project = SampleProject.Create(root);
            host.OpenProject(project);
            // Operands are read with args[++i], so a command given as the last argument without
            // its operand throws IndexOutOfRangeException. A word that matches no case does
            // nothing except pump messages.
            for (int i = 0; i < args.Length; i++)
            {
                Console.WriteLine("> " + args[i]);
                switch (args[i])
                {
                    case "menu":
                        // Find throws InvalidOperationException when no element has that name or
                        // kind. Each item of the element's context menu is printed with its
                        // caption, and with "(disabled)" when its command is not enabled.
                        foreach (var item in host.BarKeeper.ContextMenuHelper.OpenContextMenu(Find(project, args[++i])).Values)
                        {
                            Console.WriteLine("  " + item.Command.Caption + (item.Command.Enabled ? "" : " (disabled)"));
                        }
                        break;
                    case "click":
                        // click NAME CAPTION: the caption must match exactly, including case and
                        // spaces, so a caption with spaces is quoted, as in click VpuA "Build
                        // VPU". First throws when no item has that caption.
                        var items = host.BarKeeper.ContextMenuHelper.OpenContextMenu(Find(project, args[++i])).Values;
                        string caption = args[++i];
                        // Click runs straight from Main, outside any message loop, so an exception
                        // it lets out is not passed to the ThreadException handler and ends the
                        // program.
                        items.First(item => item.Command.Caption == caption).Command.Click();
                        break;
                    case "commands":
                        // Menu entries with a null Command are skipped. The captions of the
                        // buttons on all toolbars are then flattened into one line, and the status
                        // bar lists its text strips followed by its progress bars as percentages,
                        // with "(hidden)" for those not visible.
                        foreach (var command in host.BarKeeper.Menu.Values.Where(entry => entry.Command != null))
                        {
                            Console.WriteLine("  " + command.Command.Caption + (command.Command.Enabled ? "" : " (disabled)"));
                        }
                        Console.WriteLine("  toolbar: " + string.Join(", ", host.BarKeeper.Toolbars.Values.SelectMany(bar => bar.Values).Select(button => button.Command.Caption + (button.Command.Enabled ? "" : " (disabled)"))));
                        Console.WriteLine("  status bar: " + string.Join(", ", host.BarKeeper.Statusbar.TextStrips.Values.Select(strip => strip.Text + (strip.Visible ? "" : " (hidden)"))
                            .Concat(host.BarKeeper.Statusbar.ProgressBars.Values.Select(bar => bar.ProgressValue + " %" + (bar.Visible ? "" : " (hidden)")))));
                        break;
                    case "command":
                        string name = args[++i];
                        // The command is matched by its caption, as in command Build, not by a
                        // SimulatorControlGuiCommands identifier. Only menu entries are searched,
                        // not toolbar buttons.
                        host.BarKeeper.Menu.Values.First(entry => entry.Command != null && entry.Command.Caption == name).Command.Click();
                        break;
                    case "prefs":
                        // The dialog opens on its Simulation page and is shown modeless, so Main
                        // keeps control and can type into it, pump messages and read it back.
                        var dialog = host.Preferences.CreateDialog("Simulation");
                        dialog.Show();
                        // prefs may be followed by CONTROL=VALUE pairs, typed into the page before OK, e.g. buffersizeTextBox=250 realTimeSimulationCheckBox=True.
                        while (i + 1 < args.Length && args[i + 1].Contains("="))
                        {
                            // Splitting with a limit of two keeps any further '=' in the value:
                            // "a=b=c" gives the control name "a" and the value "b=c".
                            string[] pair = args[++i].Split(new[] { '=' }, 2);
                            // Searching all children finds the control at any depth below the
                            // page. First throws when no control has that name.
                            Control field = dialog.Page.Controls.Find(pair[0], true).First();
                            // Typed through the dialog's message loop, as a host hands on what a user types: what a control's event throws there is reported
                            // through Application.ThreadException, as .NET's loop does (Mono's would keep it in the unread result) and the run goes on.
                            dialog.BeginInvoke((Action)(() => { try { if (field is CheckBox box) box.Checked = bool.Parse(pair[1]); else field.Text = pair[1]; } catch (Exception e) { Application.OnThreadException(e); } }));
                        }
                        // Thirty rounds of DoEvents with 100 ms sleeps, about three seconds, let
                        // the queued typing run and the page react. BeginInvoke only queues, so
                        // without this loop the fields read below would still hold their values
                        // from before the typing.
                        for (int t = 0; t < 30; t++)
                        {
                            Application.DoEvents();
                            System.Threading.Thread.Sleep(100);
                        }
                        // Only fields two levels below the page are listed: the page's direct
                        // children (its groups) and their children, and among those only text
                        // boxes and check boxes. A field placed straight on the page, or nested
                        // deeper, can be typed into above but is not printed.
                        foreach (Control field in dialog.Page.Controls.Cast<Control>().SelectMany(group => group.Controls.Cast<Control>()).Where(c => c is TextBox || c is CheckBox))
                        {
                            Console.WriteLine("  " + field.Name + " = " + (field is CheckBox box ? box.Checked.ToString() : field.Text) + (field.Enabled ? "" : " (disabled)"));
                        }
                        // PreferencesModified is read before Ok, so it shows whether the typed
                        // values counted as changes while the dialog was still open.
                        Console.WriteLine("  modified: " + host.Preferences.PreferencesModified);
                        dialog.Ok();
                        break;
                    case "api":
                        // A few answers of the ISimulatorControl service the component publishes.
                        var api = (ISimulatorControl)host.GetService(typeof(ISimulatorControl));
                        var boards = api.TsmBoardList();
                        Console.WriteLine("  TsmBoardList: " + string.Join(", ", boards));
                        // With an empty board list, FirstOrDefault gives null, which prints as an
                        // empty name and is passed to TsmCompilerList as the board.
                        Console.WriteLine("  TsmCompilerList(" + boards.FirstOrDefault() + "): " + string.Join(", ", api.TsmCompilerList(boards.FirstOrDefault())));
                        Console.WriteLine("  DefaultHostPcCompiler: " + api.DefaultHostPcCompiler);
                        Console.WriteLine("  State: " + api.State + ", ErrorState: " + api.ErrorState + ", SystemBuildState: " + api.SystemBuildState + ", SimulationTime: " + api.SimulationTime);
                        Console.WriteLine("  OSA file: " + (api.GetFullyQualifiedOsaFileName(project.GetActiveExperiment().SimulationSystem) ?? "(none)"));
                        break;
                    case "osa":
                        WriteOsaFile(project, args[++i]);
                        break;
                    case "model":
                        PrintModel(project);
                        break;
                    case "set":
                        // set ELEMENT PROPERTY VALUE, e.g. set SimulationSystem Name Renamed, set VpuA StoAreSynchronToOsaFile True.
                        var element = Find(project, args[++i]);
                        // GetProperty looks up a public instance property by its exact name and
                        // gives null for an unknown one, which then throws here.
                        // Convert.ChangeType turns "True" into a bool for StoAreSynchronToOsaFile
                        // and parses numbers with the current culture. A property without a public
                        // setter makes SetValue throw ArgumentException.
                        var property = element.GetType().GetProperty(args[++i]);
                        property.SetValue(element, Convert.ChangeType(args[++i], property.PropertyType));
                        break;
                    case "workdir":
                        // The active system's IDE configuration gets this working directory; a system without one gets a new one.
                        var systemValue = project.GetActiveExperiment().OwnerSystemValue;
                        if (systemValue.IdeProjectConfigData == null)
                            systemValue.IdeProjectConfigData = new torneTec.SystemDesk.Entities.SoftwareSystems.IdeConfiguration.IdeProjectConfig(systemValue) { WorkingDirectory = args[++i] };
                        else
                            systemValue.IdeProjectConfigData.WorkingDirectory = args[++i];
                        break;
                    case "experiment":
                        host.AddExperiment(project.GetActiveExperiment().OwnerSystemValue, args[++i]);
                        break;
                    case "activate":
                        ((torneTec.SystemDesk.Entities.Simulations.Experiment)Find(project, args[++i])).MakeExperimentActive();
                        break;
                    case "delete":
                        // Delete acts on whichever element Find returns first, so a name shared by
                        // several elements deletes only the earliest one in Find's order.
                        Find(project, args[++i]).Delete();
                        break;
                    case "close":
                        host.CloseProject();
                        break;
                    case "exit":
                        // exit returns at once and skips the message pump at the end of the loop.
                        host.Shutdown();
                        return;
                }
                // Pumping messages after each command lets the events and posted calls raised
                // during that command run before the next command reads any state.
                Application.DoEvents();
            }
            // Reached when the arguments run out without exit, so such a run still shuts the host
            // down.
            host.Shutdown();
        }

        /// <summary>
        /// Collects every element a command may name, in a fixed order: component types first, then
        /// for each system the system, its software architecture and, for each experiment, the
        /// experiment, its simulation system, VPUs, simulations, groups and the groups'
        /// simulations. External VPUs and ECU configurations are not included. The sequence is lazy
        /// and First stops at the earliest match, so when names collide the element earlier in this
        /// order wins. First throws InvalidOperationException when nothing matches.
        /// </summary>
        private static BaseElement Find(Project project, string name)
        {
            var elements = project.ComponentTypes.Concat(project.SystemValues.SelectMany(system =>
                new BaseElement[] { system, system.SoftwareArchitecture }.Concat(system.Experiments.SelectMany(experiment =>
                    new BaseElement[] { experiment, experiment.SimulationSystem }
                        .Concat(experiment.SimulationSystem.Vpus)
                        .Concat(experiment.Simulations)
                        .Concat(experiment.SimulationGroups)
                        .Concat(experiment.SimulationGroups.SelectMany(group => group.Simulations))))));
            // An element is found by its name or, for unnamed or same-named ones (SoftwareSystem, SimulationSystem), by its kind.
            return elements.First(element => element.Name == name || element.GetType().Name == name);
        }

        /// <summary>
        /// Reaches SimulationSystemAccess.GetFullyQualifiedOsaFileName in the component's assembly
        /// by reflection, looking the type up by its full name and the method as non-public and
        /// static. If either cannot be found, GetType or GetMethod returns null and the chain
        /// throws NullReferenceException. A null result of the method stays null through the cast.
        /// </summary>
        private static string OsaFile(torneTec.SystemDesk.Entities.Simulations.SimulationSystem system)
        {
            return (string)typeof(SimulatorControlComponent).Assembly.GetType("torneTec.SystemDesk.Components.SimulatorControl.Internal.SimulationSystemAccess")
                .GetMethod("GetFullyQualifiedOsaFileName", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { system });
        }

        /// <summary>
        /// An outside tool's action: the simulator's builder writes the active experiment's OSA file anew with the
        /// VPUs named (comma-separated, drift 0.001, offset 0.002, COM2). A VPU of the model keeps its id and its
        /// ECU configuration's ports; any other name is a VPU only in the file, with one port. "none" deletes the file.
        /// </summary>
        private static void WriteOsaFile(Project project, string vpuNames)
        {
            var system = project.GetActiveExperiment().SimulationSystem;
            string osaFile = OsaFile(system);
            // CreateDirectory comes first because File.Delete throws DirectoryNotFoundException
            // when the folder is missing, but does nothing when only the file is missing. The old
            // file is removed before anything is written, so "none" leaves no file at all.
            Directory.CreateDirectory(Path.GetDirectoryName(osaFile));
            File.Delete(osaFile);
            if (vpuNames != "none")
            {
                var builder = new SystemBuilderService().CreateSimulationSystemBuilder(osaFile);
                builder.Name = system.Name;
                // Names are split on commas without trimming, so "VpuA, VpuX" yields a second name
                // " VpuX" with a leading space, which matches no model VPU.
                foreach (string vpuName in vpuNames.Split(','))
                {
                    var vpu = system.Vpus.FirstOrDefault(v => v.Name == vpuName);
                    // Each VPU gets a container file named after it next to the OSA file, for
                    // example VpuA.xml. The model's VpuA gives <Container><Port
                    // Name="VpuAOut"/></Container>, and an unknown name VpuX gets the single port
                    // VpuXOut.
                    string container = Path.Combine(Path.GetDirectoryName(osaFile), vpuName + ".xml");
                    var ports = vpu != null ? vpu.EcuConfiguration.Ports : new[] { vpuName + "Out" }.ToList();
                    File.WriteAllText(container, "<Container>" + string.Concat(ports.Select(port => "<Port Name=\"" + port + "\"/>")) + "</Container>");
                    // A model VPU keeps its own Id. Any other name gets a Guid made from the
                    // 16-byte MD5 hash of its UTF-8 bytes, so the same name yields the same id on
                    // every run.
                    var vpuBuilder = builder.AddNewVpuBuilder(container, vpu != null ? vpu.Id : new Guid(System.Security.Cryptography.MD5.Create().ComputeHash(System.Text.Encoding.UTF8.GetBytes(vpuName))));
                    vpuBuilder.Name = vpuName;
                    vpuBuilder.RuntimeSettings.TimerDrift = 0.001;
                    vpuBuilder.RuntimeSettings.TimerOffSet = 0.002;
                    vpuBuilder.RuntimeSettings.SerialCommunicationPortId = 2;
                }
                // The callback prints the OSA file path together with the state that Build
                // reports.
                builder.Build((result, state) => Console.WriteLine("  " + osaFile + ": " + state));
                builder.Abort(0);
            }
            // The component hears of the new file through its file watch.
            System.Threading.Thread.Sleep(500);
        }

        /// <summary>
        /// Prints the model as it stands after the commands: the active experiment with its built
        /// flag, its simulation system's external-change flag and consistency hash, whether the OSA
        /// file exists, and for each VPU and external VPU its ports, drift, offset and PIL
        /// communication port.
        /// </summary>
        private static void PrintModel(Project project)
        {
            var experiment = project.GetActiveExperiment();
            var system = experiment.SimulationSystem;
            Console.WriteLine("  " + experiment.Name + " (active, built " + experiment.Built + "), simulation system " + system.Name + ": changed externally " + system.IsChangedExternally + ", hash " + (system.ConsistencyHash ?? "(none)"));
            Console.WriteLine("  OSA file " + OsaFile(system) + (File.Exists(OsaFile(system)) ? "" : " (missing)"));
            foreach (var vpu in system.Vpus)
            {
                Console.WriteLine("  VPU " + vpu.Name + ": built " + vpu.Built + ", ports " + string.Join(" ", vpu.VpuPorts.Select(port => port.Name)) + ", drift " + vpu.Drift + ", offset " + vpu.Offset + ", " + vpu.PilCommunicationPort);
            }
            foreach (var vpu in system.ExternalVpus)
            {
                Console.WriteLine("  external VPU " + vpu.Name + ": ports " + string.Join(" ", vpu.VpuPorts.Select(port => port.Name)) + ", drift " + vpu.Drift + ", offset " + vpu.Offset + ", " + vpu.PilCommunicationPort);
            }
        }
    }
}
