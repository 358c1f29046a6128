/*
 * Hosts a SimulatorControlPart, connects it to the services it needs, offers it as the
 * ISimulatorControl service, and adds context-menu commands for simulation entities and software
 * component types. When a context menu opens, OnModifyContextMenu or OnModifyContextMenuForVfb
 * stores the right-clicked object in a field, decides whether the matching command is enabled, and
 * adds its menu item. A later click runs a handler that reads the stored field and passes the
 * object to the part to build, start, refresh, edit or create a VFB simulation system. These
 * fields are the state shared between menu and click, so a click acts on the object from the last
 * matching menu. ProjectClosedInternal clears most of them.
 */
using System;
using System.Linq;
using System.Windows.Forms;

using torneTec.SystemDesk.ComponentFoundation;
using torneTec.SystemDesk.Entities.EntityFoundation.Collections;
using torneTec.SystemDesk.Entities.Simulations;
using torneTec.SystemDesk.Entities.Simulations.Utilities;
using torneTec.SystemDesk.Entities.Systems;
using torneTec.SystemDesk.Entities.SoftwareSystems;

using torneTec.SystemDesk.Components.SimulatorControl.Internal;
using torneTec.SystemDesk.Components.Pool;
using torneTec.SystemDesk.Components.StimulationCodeGenerator;

using Properties = torneTec.SystemDesk.Components.SimulatorControl.Properties;
using SoftwareComponent = torneTec.SystemDesk.Entities.SoftwareSystems.SoftwareComponent;

namespace torneTec.SystemDesk.Components
{
    /// <summary>
    /// Process Oriented Component for SimulatorControlComponent.
    /// </summary>
    public class SimulatorControlComponent : ComponentBase
    {
        #region Public members

        /// <summary>
        /// Factory function for PpSimulatorControl port.
        /// </summary>
        public torneTec.SystemDesk.ComponentFoundation.MultiPort PpSimulatorControl
        {
            // Returns the field filled by CreateMultiPorts. Before that method runs this is null,
            // and reading the property creates no port.
            get { return this.ppSimulatorControl; }
        }

        /// <summary>
        /// Factory function for RpBasicServices port.
        /// </summary>
        public torneTec.SystemDesk.ComponentFoundation.MultiPort RpBasicServices
        {
            // This port is created with the string contract name IGuiServices and supplies both
            // IBarKeeper and IOutputWindow, which are read in PrepareToStartImpl and
            // ConnectRequiredInternal.
            get { return this.rpBasicServices; }
        }

        /// <summary>
        /// Factory function for RpGuiServices port.
        /// </summary>
        public torneTec.SystemDesk.ComponentFoundation.MultiPort RpGuiServices
        {
            get { return this.rpGuiServices; }
        }

        /// <summary>
        /// Factory function for RpStimulationCodeGenerator port.
        /// </summary>
        public torneTec.SystemDesk.ComponentFoundation.MultiPort RpStimulationCodeGenerator
        {
            // ConnectRequiredInternal passes the IStimulationCodeGenerator service from this port
            // to the part. This component calls nothing on it directly.
            get { return this.rpStimulationCodeGenerator; }
        }

        /// <summary>
        /// Factory function for RpOsBuilder port.
        /// </summary>
        public torneTec.SystemDesk.ComponentFoundation.MultiPort RpOsBuilder
        {
            get { return this.rpOsBuilder; }
        }

        /// <summary>
        /// Factory function for RpProjectServices port.
        /// </summary>
        public torneTec.SystemDesk.ComponentFoundation.MultiPort RpProjectServices
        {
            // ConnectRequiredInternal reads four services from this port for the part, and
            // OnLocateEcuGuiCommand reads the project manager from it through this property.
            get { return this.rpProjectServices; }
        }

        /// <summary>
        /// Factory function for RpVariableDescriptionServices port.
        /// </summary>
        public torneTec.SystemDesk.ComponentFoundation.MultiPort RpVariableDescriptionServices
        {
            get { return this.rpVariableDescriptionServices; }
        }

        /// <summary>
        /// Factory function for RpIdeAdapter port.
        /// </summary>
        public torneTec.SystemDesk.ComponentFoundation.MultiPort RpIdeAdapter
        {
            get { return this.rpIdeAdapter; }
        }

        /// <summary>
        /// Factory function for RpContainerManagement port.
        /// </summary>
        public torneTec.SystemDesk.ComponentFoundation.MultiPort RpContainerManagement
        {
            // The IContainerManagement service from this port goes only to the part, in
            // ConnectRequiredInternal.
            get { return this.rpContainerManagement; }
        }
        #endregion

        /// <summary>
        /// Source of Vfbsystem-generation.
        /// </summary>
        private enum VfbSystemSourceEnum
        {
            /// <summary>
            /// None
            /// </summary>
            None,

            /// <summary>
            /// CompositionType
            /// </summary>
            CompositionType,

            /// <summary>
            /// SoftwareArchitecture
            /// </summary>
            SoftwareArchitecture,

            /// <summary>
            /// AtomicSoftwareComponentType
            /// </summary>
            AtomicSoftwareComponentType
        }

        #region Private members
        /// <summary>
        /// vfbSystemSource
        /// </summary>
        private VfbSystemSourceEnum vfbSystemSource = VfbSystemSourceEnum.None;
        /// <summary>
        /// Gui command buildVpuContextGuiCommand
        /// </summary>
        private IGuiCommand buildVpuContextGuiCommand;

        /// <summary>
        /// Gui command buildSystemContextGuiCommand
        /// </summary>
        private IGuiCommand buildSystemContextGuiCommand;

        /// <summary>
        /// Gui command startSimulationSimulationContextGuiCommand
        /// </summary>
        private IGuiCommand startSimulationSimulationContextGuiCommand;

        /// <summary>
        /// Gui command startSimulationGroupSimulationContextGuiCommand
        /// </summary>
        private IGuiCommand startSimulationGroupSimulationContextGuiCommand;

        /// <summary>
        /// Gui command startExperimentSimulationContextGuiCommand
        /// </summary>
        private IGuiCommand startExperimentSimulationContextGuiCommand;

        /// <summary>
        /// Gui command createVFBContextGuiCommand
        /// </summary>
        private IGuiCommand createVFBContextGuiCommand;

        /// <summary>
        /// Gui command locateEcuGuiCommand
        /// </summary>
        private IGuiCommand locateEcuGuiCommand;

        /// <summary>
        /// Gui command editSimulationSystemGuidCommand
        /// </summary>
        private IGuiCommand editSimulationSystemGuidCommand;

        /// <summary>
        /// Gui command refreshSimulationSystemGuidCommand
        /// </summary>
        private IGuiCommand refreshSimulationSystemGuidCommand;

        /// <summary>
        /// The Experiment
        /// </summary>
        private torneTec.SystemDesk.Entities.Simulations.Experiment experimentEntity;

        /// <summary>
        /// The simulation system
        /// </summary>
        private torneTec.SystemDesk.Entities.Simulations.SimulationSystem simulationSystemEntity;

        /// <summary>
        /// The vpu
        /// </summary>
        private torneTec.SystemDesk.Entities.Simulations.Vpu vpuEntity;

        /// <summary>
        /// The simulation
        /// </summary>
        private torneTec.SystemDesk.Entities.Simulations.Simulation simulationEntity;

        /// <summary>
        /// The simulation group
        /// </summary>
        private torneTec.SystemDesk.Entities.Simulations.SimulationGroup simulationGroupEntity;

        /// <summary>
        /// The softwareSystem
        /// </summary>
        private SoftwareSystem softwareSystemEntity;

        /// <summary>
        /// compositionTypeForVfbSystem
        /// </summary>
        private SoftwareComponent.CompositionType compositionTypeForVfbSystem;

        /// <summary>
        /// atomicComponentTypeForVfbSystem
        /// </summary>
        private SoftwareComponent.AtomicSoftwareComponentType atomicComponentTypeForVfbSystem;

        /// <summary>
        /// multi port ppSimulatorControl
        /// </summary>
        private torneTec.SystemDesk.ComponentFoundation.MultiPort ppSimulatorControl;

        /// <summary>
        /// multi port rpBasicServices
        /// </summary>
        private torneTec.SystemDesk.ComponentFoundation.MultiPort rpBasicServices;

        /// <summary>
        /// multi port rpGuiServices
        /// </summary>
        private torneTec.SystemDesk.ComponentFoundation.MultiPort rpGuiServices;

        /// <summary>
        /// multi port rpStimulationCodeGenerator
        /// </summary>
        private torneTec.SystemDesk.ComponentFoundation.MultiPort rpStimulationCodeGenerator;

        /// <summary>
        /// multi port rpOsBuilder
        /// </summary>
        private torneTec.SystemDesk.ComponentFoundation.MultiPort rpOsBuilder;

        /// <summary>
        /// multi port rpProjectServices
        /// </summary>
        private torneTec.SystemDesk.ComponentFoundation.MultiPort rpProjectServices;

        /// <summary>
        /// multi port rpVariableDescriptionServices
        /// </summary>
        private torneTec.SystemDesk.ComponentFoundation.MultiPort rpVariableDescriptionServices;

        /// <summary>
        /// multi port rpIdeAdapter
        /// </summary>
        private torneTec.SystemDesk.ComponentFoundation.MultiPort rpIdeAdapter;

        /// <summary>
        /// multi port rpContainerManagement
        /// </summary>
        private torneTec.SystemDesk.ComponentFoundation.MultiPort rpContainerManagement;

        /// <summary>
        /// multi port rpPool
        /// </summary>
        private torneTec.SystemDesk.ComponentFoundation.MultiPort rpPool;

        /// <summary>
        /// component part simulatorControlPart
        /// </summary>
        private torneTec.SystemDesk.Components.SimulatorControl.Internal.SimulatorControlPart simulatorControlPart;
        #endregion

        #region Protected members

        /// <summary>
        /// Start the Impl.
        /// </summary>
        protected override void PrepareToStartImpl()
        {
            // The base preparation runs first, then the part's own preparation, and only then are
            // the GUI commands created. StartShutDownImpl reverses this order.
            base.PrepareToStartImpl();
            #region Beginning of User Section PrepareToStartImpl

            simulatorControlPart.PrepareToStartImpl();

            #endregion End of User Section PrepareToStartImpl
            // Requires the GUI services port to supply an IBarKeeper. The as cast yields null
            // otherwise, and the next line dereferences the result without a check.
            IBarKeeper iBarKeeper = this.rpGuiServices.GetService(typeof(IBarKeeper)) as IBarKeeper;
            // The helper obtained here is used below to register OnModifyContextMenu for each
            // entity type whose context menu this component extends.
            IContextMenuHelper iContextMenuHelper = iBarKeeper.ContextMenuHelper;

            // Create the GuiCommand

            this.buildVpuContextGuiCommand = iBarKeeper.GuiCommands.CreateOrGetContextCommand("BuildVpuContextGuiCommand",
                                                                                               Properties.Resources.BuildVpuCaption,
                                                                                               Properties.Resources.BuildVpuTooltip,
                                                                                               Properties.Resources.BuildVpuDescription,
                                                                                               42,
                                                                                               Properties.Resources.BuildIcon);


            // The build VPU and build system commands share the build icon, and the three start
            // commands below share the start icon. Captions, tooltips and descriptions all come
            // from this component's resources.
            this.buildSystemContextGuiCommand = iBarKeeper.GuiCommands.CreateOrGetContextCommand("BuildSystemContextGuiCommand",
                                                                                               Properties.Resources.BuildSystemCaption,
                                                                                               Properties.Resources.BuildSystemTooltip,
                                                                                               Properties.Resources.BuildSystemDescription,
                                                                                               42,
                                                                                               Properties.Resources.BuildIcon);

            // The three start commands are separate objects, so OnModifyContextMenu can enable
            // each one for its own entity type without affecting the others.
            this.startSimulationSimulationContextGuiCommand = iBarKeeper.GuiCommands.CreateOrGetContextCommand("StartSimulationSimulationContextGuiCommand",
                                                                                               Properties.Resources.StartSimulationCaption,
                                                                                               Properties.Resources.StartSimulationTooltip,
                                                                                               Properties.Resources.StartSimulationDescription,
                                                                                               42,
                                                                                               Properties.Resources.StartIcon);

            this.startSimulationGroupSimulationContextGuiCommand = iBarKeeper.GuiCommands.CreateOrGetContextCommand("StartSimulationGroupSimulationContextGuiCommand",
                                                                                               Properties.Resources.StartSimulationGroupCaption,
                                                                                               Properties.Resources.StartSimulationGroupTooltip,
                                                                                               Properties.Resources.StartSimulationGroupDescription,
                                                                                               42,
                                                                                               Properties.Resources.StartIcon);

            this.startExperimentSimulationContextGuiCommand = iBarKeeper.GuiCommands.CreateOrGetContextCommand("StartExperimentSimulationContextGuiCommand",
                                                                                               Properties.Resources.StartExperimentSimulationCaption,
                                                                                               Properties.Resources.StartExperimentSimulationTooltip,
                                                                                               Properties.Resources.StartExperimentSimulationDescription,
                                                                                               42,
                                                                                               Properties.Resources.StartIcon);

            // The VFB command passes null for the image, which the inline note marks as using the
            // standard image. The locate command below does the same.
            this.createVFBContextGuiCommand = iBarKeeper.GuiCommands.CreateOrGetContextCommand("CreateVFBContextGuiCommand",
                                                                                               Properties.Resources.CreateVfbCaption,
                                                                                               Properties.Resources.CreateVfbTooltip,
                                                                                               Properties.Resources.CreateVfbDescription,
                                                                                               42,
                                                                                               null /* use standard image */);

            // The key here is LocateContextGuiCommand, not the field name, and both the tooltip
            // and the description are the None resource.
            this.locateEcuGuiCommand = iBarKeeper.GuiCommands.CreateOrGetContextCommand("LocateContextGuiCommand",
                                                                                               Properties.Resources.LocateEcuContextMenu,
                                                                                               Properties.Resources.None,
                                                                                               Properties.Resources.None,
                                                                                               42,
                                                                                               null /* use standard image */);

            // This command opens the simulation system editor. OnModifyContextMenu enables it only
            // when an OSA file exists for the system and its experiment is active and idle.
            this.editSimulationSystemGuidCommand = iBarKeeper.GuiCommands.CreateOrGetContextCommand("EditSimulationSystemContextGuidCommand",
                                                                                               Properties.Resources.SimulationSystemEditorContextMenuEntry,
                                                                                               Properties.Resources.SimulationSystemEditorContextMenuEntryTooltip,
                                                                                               Properties.Resources.SimulationSystemEditorContextMenuEntryDescription,
                                                                                               42,
                                                                                               Properties.Resources.VeosPlayerIcon);

            // Unlike the other commands, refresh is created with five arguments and no image
            // argument.
            this.refreshSimulationSystemGuidCommand = iBarKeeper.GuiCommands.CreateOrGetContextCommand("RefreshSimulationSystemContextGuidCommand",
                                                                                               Properties.Resources.RefreshExperimentCaption,
                                                                                               Properties.Resources.RefreshExperimentTooltip,
                                                                                               Properties.Resources.RefreshExperimentDescription,
                                                                                               42);
            #region Beginning of User Section gui command initialization
            // Click handlers are attached here. Each one acts on an entity field that
            // OnModifyContextMenu or OnModifyContextMenuForVfb filled when the menu was opened, so
            // most handlers skip the work through their null checks if no matching menu has been
            // opened.
            this.buildVpuContextGuiCommand.PrimaryEventHandler += new EventHandler(OnBuildVpuContextGuiCommand);
            this.buildSystemContextGuiCommand.PrimaryEventHandler += new EventHandler(OnBuildSystemContextGuiCommand);
            this.startSimulationSimulationContextGuiCommand.PrimaryEventHandler += new EventHandler(OnStartSimulationSimulationContextGuiCommand);
            this.startSimulationGroupSimulationContextGuiCommand.PrimaryEventHandler += new EventHandler(OnStartSimulationGroupSimulationContextGuiCommand);
            this.startExperimentSimulationContextGuiCommand.PrimaryEventHandler += new EventHandler(OnStartExperimentSimulationContextGuiCommand);
            this.createVFBContextGuiCommand.PrimaryEventHandler += new EventHandler(OnCreateVFBGuiCommand);

            this.locateEcuGuiCommand.PrimaryEventHandler += new EventHandler(OnLocateEcuGuiCommand);
            this.editSimulationSystemGuidCommand.PrimaryEventHandler += new EventHandler(OnEditSimulationSystemGuidCommand);
            this.refreshSimulationSystemGuidCommand.PrimaryEventHandler += new EventHandler(OnRefreshSimulationSystemGuidCommand);

            // SystemValue is registered with AddBaseEventHandler, while every other type uses
            // AddEventHandler. All registrations route to the same OnModifyContextMenu, which
            // tells the cases apart by testing the type of the context object.
            iContextMenuHelper.AddBaseEventHandler(typeof (SystemValue),
                new ModifyContextMenuEventHandler(OnModifyContextMenu));

            iContextMenuHelper.AddEventHandler(typeof (Vpu),
                new ModifyContextMenuEventHandler(OnModifyContextMenu));

            iContextMenuHelper.AddEventHandler(typeof (Experiment),
                new ModifyContextMenuEventHandler(OnModifyContextMenu));

            iContextMenuHelper.AddEventHandler(typeof (SimulationSystem),
                new ModifyContextMenuEventHandler(OnModifyContextMenu));

            iContextMenuHelper.AddEventHandler(typeof (SimulationGroup),
                new ModifyContextMenuEventHandler(OnModifyContextMenu));

            iContextMenuHelper.AddEventHandler(typeof (Simulation),
                new ModifyContextMenuEventHandler(OnModifyContextMenu));

            iContextMenuHelper.AddEventHandler(typeof(Experiment),
                new ModifyContextMenuEventHandler(this.OnModifyContextMenu));

            // Both software component types lead to the same VFB creation command.
            // OnModifyContextMenu records in vfbSystemSource which kind was clicked.
            iContextMenuHelper.AddEventHandler(typeof(SoftwareComponent.CompositionType),
                new ModifyContextMenuEventHandler(this.OnModifyContextMenu));

            iContextMenuHelper.AddEventHandler(typeof(SoftwareComponent.AtomicSoftwareComponentType),
                new ModifyContextMenuEventHandler(this.OnModifyContextMenu));

            iContextMenuHelper.AddEventHandler(typeof(SoftwareSystem),
                new ModifyContextMenuEventHandler(this.OnModifyContextMenu));
            #endregion End of User Section
        }

        /// <summary>
        /// Startup completed the Impl.
        /// </summary>
        protected override void StartupCompletedImpl()
        {
            #region Beginning of user section StartupCompletedImpl

            // The part is initialised here, separately from the PrepareToStartImpl call it
            // receives during preparation.
            this.simulatorControlPart.Initialize();

            // Plain assignment replaces any delegate held before, so
            // SoftwareSystemTreeNode.AddVfbContextMenu now refers only to
            // OnModifyContextMenuForVfb, which takes a single object array instead of the helper's
            // four arguments.
            SoftwareSystemTreeNode.AddVfbContextMenu = this.OnModifyContextMenuForVfb;

            #endregion End of user section StartupCompletedImpl
        }

        /// <summary>
        /// Does what's necessary when the context menu shall be modified.
        /// </summary>
        /// <param name="sender">The sender that triggered this.</param>
        /// <param name="contextMenuItems">The context menu items.</param>
        /// <param name="contextObject">The object that holds the context this command shall be addd to.</param>
        /// <param name="point">The location of the point where the context menu is requested.</param>
        private void  OnModifyContextMenu(object sender, IContextMenuItems contextMenuItems, Object contextObject, System.Drawing.Point point)
        {
            #region Beginning of user section OnModifyContextMenu

            // Without an item collection nothing is changed. Otherwise the if-else chain handles
            // only the first type that matches, and each branch stores the object in a field that
            // the matching click handler reads later.
            if (contextMenuItems != null)
            {
                if (contextObject is Vpu)
                {
                    // Stored for OnBuildVpuContextGuiCommand and OnLocateEcuGuiCommand, which act
                    // on this VPU when clicked.
                    this.vpuEntity = contextObject as Vpu;

                    bool isBuildEnabled = false;
                    // A VPU under a result node gets neither the build item nor the locate item.
                    if (!vpuEntity.IsUnderResultNode())
                    {
                        // The owner is cast to SimulationSystem, so this branch requires the VPU's
                        // owner to be one. That system must not be changed externally, and its
                        // experiment must be the active one.
                        if ((vpuEntity != null)
                          && (vpuEntity.EcuConfiguration != null)
                          && !vpuEntity.IsMarkedForDeletion
                          && (!((SimulationSystem)vpuEntity.Owner).IsChangedExternally)
                          && ((SimulationSystem)vpuEntity.Owner).Experiment().IsActiveExperiment)
                        {
                            // Example: a VPU with an ECU configuration in the active experiment
                            // stays disabled while a build or a simulation is running in that
                            // experiment, and becomes enabled once both flags are false.
                            if (!((SimulationSystem)vpuEntity.Owner).Experiment().IsBuildProcessRunning
                                && !((SimulationSystem)vpuEntity.Owner).Experiment().IsSimulationRunning)
                            {
                                isBuildEnabled = true;
                            }
                        }

                        // Enabled is set on the shared command object before the item is added, so
                        // the item shows the state computed for this VPU.
                        this.buildVpuContextGuiCommand.Enabled = isBuildEnabled;
                        contextMenuItems.CreateOrGetStandardMenuItem("BuildVpuContextMenuItem",
                                                                              ContextMenuHelperEnums.StandardEntryOrder.Properties,
                                                                              this.buildVpuContextGuiCommand);
                        contextMenuItems.CreateOrGetStandardMenuItem("LocateEcuContextMenuItem",
                                                                              ContextMenuHelperEnums.StandardEntryOrder.EDrive,
                                                                              this.locateEcuGuiCommand);
                        // Locate depends only on the ECU configuration, not on the build or run
                        // state that controls the build command.
                        this.locateEcuGuiCommand.Enabled = (vpuEntity.EcuConfiguration != null);
                    }
                }
                else if (contextObject is Experiment)
                {
                    // The SimulationGroup and Simulation branches also write this field, so the
                    // experiment start handler uses whichever of the three branches set it last.
                    this.experimentEntity = contextObject as Experiment;

                    // Aggregate with seed false and | is true when any simulation in any group is
                    // enabled, and false when there are no groups or no simulations. Example:
                    // groups holding [false, true] and [false] give true.
                    bool isSimulationEnabled = experimentEntity.SimulationGroups.SelectMany(simulationGroup => simulationGroup.Simulations)
                            .Aggregate(false, (current, simulation) => current | simulation.SimulationEnabled);

                    // The experiment's direct simulations are folded in, using the result so far
                    // as the seed, so one enabled direct simulation is also enough.
                    isSimulationEnabled = experimentEntity.Simulations.Aggregate(isSimulationEnabled, (current, simulation) => current | simulation.SimulationEnabled);
                        
                    // The experiment must be built and its simulation system must have an OSA
                    // file. Compound &= evaluates its right side even when the flag is already
                    // false, but the && inside calls OsaFileExists only for a built experiment.
                    isSimulationEnabled &= experimentEntity.Built && SimulationSystemAccess.OsaFileExists(this.experimentEntity.SimulationSystem);

                    // These static GuiCommandHelper flags gate all three start commands alike. The
                    // same four checks are repeated in the group and simulation branches.
                    isSimulationEnabled &= GuiCommandHelper.BuildCommandStatus;
                    isSimulationEnabled &= GuiCommandHelper.StartCommandStatus;

                    isSimulationEnabled &= this.experimentEntity.IsActiveExperiment;
                    // Example: one enabled simulation, a built experiment, an OSA file present and
                    // both helper flags true, but an inactive experiment, gives false, so the item
                    // is shown disabled.
                    this.startExperimentSimulationContextGuiCommand.Enabled = isSimulationEnabled;
                    contextMenuItems.CreateOrGetStandardMenuItem("StartExperimentSimulationContextGuiCommand",
                                                                              ContextMenuHelperEnums.StandardEntryOrder.Properties,
                                                                              this.startExperimentSimulationContextGuiCommand);
                }
                else if (contextObject is SimulationGroup)
                {
                    this.simulationGroupEntity = contextObject as SimulationGroup;

                    // True when any simulation in the group is enabled. An empty group yields
                    // false, so the command stays disabled.
                    bool isSimulationEnabled = this.simulationGroupEntity.Simulations.Aggregate(false, (current, simulation) => current | simulation.SimulationEnabled);
                    // The group's experiment replaces experimentEntity, which the start-experiment
                    // handler also reads.
                    this.experimentEntity = this.simulationGroupEntity.Experiment();
                    isSimulationEnabled &=
                        this.experimentEntity.Built &&
                        SimulationSystemAccess.OsaFileExists(this.experimentEntity.SimulationSystem);

                    isSimulationEnabled &= GuiCommandHelper.BuildCommandStatus;
                    isSimulationEnabled &= GuiCommandHelper.StartCommandStatus;

                    isSimulationEnabled &= this.experimentEntity.IsActiveExperiment;
                    this.startSimulationGroupSimulationContextGuiCommand.Enabled = isSimulationEnabled;
                    // This item goes at the Internet position, while the simulation and experiment
                    // start items use the Properties position.
                    contextMenuItems.CreateOrGetStandardMenuItem("StartSimulationGroupSimulationContextMenuItem",
                                                                              ContextMenuHelperEnums.StandardEntryOrder.Internet,
                                                                              this.startSimulationGroupSimulationContextGuiCommand);
                }
                else if (contextObject is Simulation)
                {
                    this.simulationEntity = contextObject as Simulation;
                    this.experimentEntity = this.simulationEntity.Experiment();

                    // Starting from false, the |= leaves exactly the simulation's own enabled
                    // flag, which the experiment checks below can only clear.
                    bool isSimulationEnabled = false;
                    isSimulationEnabled |= this.simulationEntity.SimulationEnabled;
                    isSimulationEnabled &= this.experimentEntity.Built && SimulationSystemAccess.OsaFileExists(this.experimentEntity.SimulationSystem);

                    isSimulationEnabled &= GuiCommandHelper.BuildCommandStatus;
                    isSimulationEnabled &= GuiCommandHelper.StartCommandStatus;

                    isSimulationEnabled &= this.experimentEntity.IsActiveExperiment;
                    this.startSimulationSimulationContextGuiCommand.Enabled = isSimulationEnabled;
                    contextMenuItems.CreateOrGetStandardMenuItem("StartSimulationSimulationContextMenuItem",
                                                                              ContextMenuHelperEnums.StandardEntryOrder.Properties,
                                                                              this.startSimulationSimulationContextGuiCommand);
                }
                else if (contextObject is SimulationSystem)
                {
                    // Stored for the build, refresh and edit handlers, which all read this one
                    // field.
                    this.simulationSystemEntity = contextObject as SimulationSystem;

                    // A system under a result node gets no build, edit or refresh item.
                    if (!simulationSystemEntity.IsUnderResultNode())
                    {
                        var isBuildEnabled = false;
                        var isRefreshEnabled = false;
                        var isEditEnabled = false;

                        if (simulationSystemEntity != null)
                        {
                            // An externally changed system blocks only the build command. Refresh
                            // and edit are still computed.
                            if (!simulationSystemEntity.IsChangedExternally)
                            {
                                OrderedEntityList<Vpu> vpus = simulationSystemEntity.Vpus;
                                // Build is enabled when at least one VPU has an ECU configuration
                                // and is not marked for deletion, and the experiment is active
                                // with no build or simulation running. An empty VPU list leaves it
                                // disabled. Example: VPUs [no ECU configuration, ECU
                                // configuration] in an active, idle experiment enable it through
                                // the second VPU.
                                if (vpus.Any(
                                        vpu =>
                                        (vpu.EcuConfiguration != null) && !vpu.IsMarkedForDeletion
                                        && !simulationSystemEntity.Experiment().IsBuildProcessRunning
                                        && !simulationSystemEntity.Experiment().IsSimulationRunning
                                        && simulationSystemEntity.Experiment().IsActiveExperiment))
                                {
                                    isBuildEnabled = true;
                                }
                            }

                            // Refresh needs only an active experiment with no build or simulation
                            // running. It does not depend on any VPU.
                            isRefreshEnabled = !simulationSystemEntity.Experiment().IsBuildProcessRunning
                                               && !simulationSystemEntity.Experiment().IsSimulationRunning
                                               && simulationSystemEntity.Experiment().IsActiveExperiment;

                            // Edit also requires an OSA file for the system, the same file the
                            // start commands check through the experiment.
                            isEditEnabled = SimulationSystemAccess.OsaFileExists(simulationSystemEntity)
                                            && !simulationSystemEntity.Experiment().IsBuildProcessRunning
                                            && !simulationSystemEntity.Experiment().IsSimulationRunning
                                            && simulationSystemEntity.Experiment().IsActiveExperiment;
                        }

                        // All three commands get a fresh value each time this menu opens, so the
                        // state from the last system does not carry over.
                        this.buildSystemContextGuiCommand.Enabled = isBuildEnabled;
                        this.refreshSimulationSystemGuidCommand.Enabled = isRefreshEnabled;
                        this.editSimulationSystemGuidCommand.Enabled = isEditEnabled;
                        contextMenuItems.CreateOrGetStandardMenuItem("EditSimulationSystemContextMenuItem",
                                                                              ContextMenuHelperEnums.StandardEntryOrder.Internet,
                                                                              this.editSimulationSystemGuidCommand);
                        contextMenuItems.CreateOrGetStandardMenuItem("BuildSystemContextMenuItem",
                                                                              ContextMenuHelperEnums.StandardEntryOrder.Properties,
                                                                              this.buildSystemContextGuiCommand);
                        contextMenuItems.CreateOrGetStandardMenuItem("RefreshSystemContextMenuItem",
                                                                             ContextMenuHelperEnums.StandardEntryOrder.EDrive,
                                                                             this.refreshSimulationSystemGuidCommand);
                    }
                }
                else if (contextObject is SoftwareComponent.CompositionType)
                {
                    // Only the composition field and the source are set. Earlier atomic or
                    // software system values stay, but vfbSystemSource decides which field
                    // OnCreateVFBGuiCommand uses.
                    this.compositionTypeForVfbSystem = contextObject as SoftwareComponent.CompositionType;
                    this.vfbSystemSource = VfbSystemSourceEnum.CompositionType;
                    // For component types the VFB command is enabled without further checks.
                    this.createVFBContextGuiCommand.Enabled = true;
                    contextMenuItems.CreateOrGetStandardMenuItem("CreateVFBContextMenuItem",
                                                                      ContextMenuHelperEnums.StandardEntryOrder.EDrive,
                                                                      this.createVFBContextGuiCommand);
                }
                else if (contextObject is SoftwareComponent.AtomicSoftwareComponentType)
                {
                    this.atomicComponentTypeForVfbSystem = contextObject as SoftwareComponent.AtomicSoftwareComponentType;
                    this.vfbSystemSource = VfbSystemSourceEnum.AtomicSoftwareComponentType;
                    this.createVFBContextGuiCommand.Enabled = true;
                    contextMenuItems.CreateOrGetStandardMenuItem("CreateVFBContextMenuItem",
                                                                      ContextMenuHelperEnums.StandardEntryOrder.EDrive,
                                                                      this.createVFBContextGuiCommand);
                }
            }

            #endregion End of user section OnModifyContextMenu
        }

        private void  OnModifyContextMenuForVfb(object args)
        {
            // The delegate receives one object. It must be an array of exactly two elements, the
            // menu item collection first and the context object second, or the method returns
            // without changes.
            var objArray = args as object[];
            if((objArray == null) || (2 != objArray.Length))
            {
                return;
            }

            var contextMenusObj = objArray[0];
            var contextObject = objArray[1];

            // A first element that is not an IContextMenuItems also leaves the method without
            // changes.
            var contextMenuItems = contextMenusObj as IContextMenuItems;

            if (null != contextMenuItems)
            {
                // A context object that is not a SoftwareSystem stores null here. The command is
                // still enabled and added, but OnCreateVFBGuiCommand then creates nothing for it.
                this.softwareSystemEntity = contextObject as SoftwareSystem;
                    this.vfbSystemSource = VfbSystemSourceEnum.SoftwareArchitecture;
                    this.createVFBContextGuiCommand.Enabled = true;
                    contextMenuItems.CreateOrGetStandardMenuItem("CreateVFBContextMenuItem",
                                                                      ContextMenuHelperEnums.StandardEntryOrder.EDrive,
                                                                      this.createVFBContextGuiCommand);
            }
        }

        /// <summary>
        /// buildVpuContextGuiCommand Click event handler.
        /// </summary>
        /// <param name="sender">The sender that triggered this.</param>
        /// <param name="e">Additional event information.</param>
        private void OnBuildVpuContextGuiCommand(object sender, EventArgs e)
        {
            #region Beginning of user section OnBuildVpuContextGuiCommand
            // The null and ECU configuration checks run again at click time. A null field, for
            // example after ProjectClosedInternal, makes the click do nothing.
            if ((this.vpuEntity != null) && (this.vpuEntity.EcuConfiguration != null))
            {
                simulatorControlPart.Build(this.vpuEntity);
            }
            #endregion End of user section OnBuildVpuContextGuiCommand
        }

        /// <summary>
        /// buildSystemContextGuiCommand Click event handler.
        /// </summary>
        /// <param name="sender">The sender that triggered this.</param>
        /// <param name="e">Additional event information.</param>
        private void OnBuildSystemContextGuiCommand(object sender, EventArgs e)
        {
            #region Beginning of user section OnBuildSystemContextGuiCommand
            // A system with zero VPUs is not built, which matches the menu rule that at least one
            // VPU must qualify.
            if ((this.simulationSystemEntity != null) && (this.simulationSystemEntity.Vpus.Count > 0))
            {
                simulatorControlPart.Build(this.simulationSystemEntity);
            }
            #endregion End of user section OnBuildSystemContextGuiCommand
        }

        /// <summary>
        /// startSimulationSimulationContextGuiCommand Click event handler.
        /// </summary>
        /// <param name="sender">The sender that triggered this.</param>
        /// <param name="e">Additional event information.</param>
        private void OnStartSimulationSimulationContextGuiCommand(object sender, EventArgs e)
        {
            #region Beginning of user section OnStartSimulationSimulationContextGuiCommand
            if (this.simulationEntity != null)
            {
                // The part's Start accepts a simulation, a simulation group or an experiment. The
                // static type of the field picks which one is called.
                simulatorControlPart.Start(this.simulationEntity);
            }
            #endregion End of user section OnStartSimulationSimulationContextGuiCommand
        }

        /// <summary>
        /// startSimulationGroupSimulationContextGuiCommand Click event handler.
        /// </summary>
        /// <param name="sender">The sender that triggered this.</param>
        /// <param name="e">Additional event information.</param>
        private void OnStartSimulationGroupSimulationContextGuiCommand(object sender, EventArgs e)
        {
            #region Beginning of user section OnStartSimulationGroupSimulationContextGuiCommand
            if (this.simulationGroupEntity != null)
            {
                simulatorControlPart.Start(this.simulationGroupEntity);
            }
            #endregion End of user section OnStartSimulationGroupSimulationContextGuiCommand
        }

        /// <summary>
        /// startExperimentSimulationContextGuiCommand Click event handler.
        /// </summary>
        /// <param name="sender">The sender that triggered this.</param>
        /// <param name="e">Additional event information.</param>
        private void OnStartExperimentSimulationContextGuiCommand(object sender, EventArgs e)
        {
            #region Beginning of user section OnStartExperimentSimulationContextGuiCommand
            if (this.experimentEntity != null)
            {
                // experimentEntity may come from an Experiment, SimulationGroup or Simulation
                // menu, whichever was opened last.
                simulatorControlPart.Start(this.experimentEntity);
            }
            #endregion End of user section OnStartExperimentSimulationContextGuiCommand
        }

        /// <summary>
        /// editSimulationSystemGuidCommand Click event handler.
        /// </summary>
        /// <param name="sender">The sender that triggered this.</param>
        /// <param name="e">Additional event information.</param>
        private void OnEditSimulationSystemGuidCommand(object sender, EventArgs e)
        {
            #region Beginning of user section OnEditSimulationSystemGuidCommand
            // The OSA file check is repeated at click time before the editor is started.
            if ((this.simulationSystemEntity != null) && SimulationSystemAccess.OsaFileExists(this.simulationSystemEntity))
            {
                SimulationSystemAccess.StartSimulationSystemEditor(this.simulationSystemEntity);
            }
            #endregion End of user section OnEditSimulationSystemGuidCommand
        }

        /// <summary>
        /// refreshSimulationSystemGuidCommand Click event handler.
        /// </summary>
        /// <param name="sender">The sender that triggered this.</param>
        /// <param name="e">Additional event information.</param>
        private void OnRefreshSimulationSystemGuidCommand(object sender, EventArgs e)
        {
            #region Beginning of user section OnRefreshSimulationSystemGuidCommand
            if (this.simulationSystemEntity != null)
            {
                // Refresh uses the same stored system as build and edit.
                this.simulatorControlPart.RefreshSimulationSystem(this.simulationSystemEntity);
            }
            #endregion End of user section OnRefreshSimulationSystemGuidCommand
        }

        /// <summary>
        /// add vfb system command Click event handler.
        /// </summary>
        /// <param name="sender">The sender that triggered this.</param>
        /// <param name="e">Additional event information.</param>
        private void OnCreateVFBGuiCommand(object sender, EventArgs e)
        {
            // vfbSystemSource selects exactly one source. If the matching field is null, for
            // instance after a non-SoftwareSystem object came through OnModifyContextMenuForVfb,
            // nothing is created.
            if (this.vfbSystemSource == VfbSystemSourceEnum.SoftwareArchitecture && this.softwareSystemEntity != null)
            {
                simulatorControlPart.CreateVfbSimulationSystem(this.softwareSystemEntity);
            }
            else if (this.vfbSystemSource == VfbSystemSourceEnum.CompositionType && this.compositionTypeForVfbSystem != null)
            {
                simulatorControlPart.CreateVfbSimulationSystem(this.compositionTypeForVfbSystem);
            }
            else if (this.vfbSystemSource == VfbSystemSourceEnum.AtomicSoftwareComponentType && this.atomicComponentTypeForVfbSystem != null)
            {
                simulatorControlPart.CreateVfbSimulationSystem(this.atomicComponentTypeForVfbSystem);
            }

            // All VFB fields and the source are reset whether or not a system was created.
            // Example: open the menu on a composition type and click to create, then click again
            // without reopening the menu: the source is now None, so nothing happens.
            this.softwareSystemEntity = null;
            this.compositionTypeForVfbSystem = null;
            this.atomicComponentTypeForVfbSystem = null;
            this.vfbSystemSource = VfbSystemSourceEnum.None;
        }

        /// <summary>
        /// OnLocateEcuGuiCommand event handler.
        /// </summary>
        /// <param name="sender">The sender that triggered this.</param>
        /// <param name="e">Additional event information.</param>
        private void OnLocateEcuGuiCommand(object sender, EventArgs e)
        {
            #region Beginning of user section OnLocateEcuGuiCommand
            // Reads the project manager through the public RpProjectServices property, which
            // returns the rpProjectServices field. Without an IProjectManager the click does
            // nothing.
            var projectManager = this.RpProjectServices.GetService(typeof(IProjectManager)) as IProjectManager;
            if (projectManager != null)
            {
                // The ECU is looked up from the VPU stored when the VPU menu was last opened, and
                // is then selected in the project explorer.
                var ecu = FindEntities.FindEcu(this.vpuEntity);
                projectManager.Projects.SelectInProjectExplorer(ecu);
            }
            #endregion End of user section OnLocateEcuGuiCommand
        }

        /// <summary>
        /// Project closed functionality of this component.
        /// </summary>
        protected override void ProjectClosedInternal()
        {
            // Base handling runs first. The stored context entities are then dropped, so the null
            // checks in the handlers skip later clicks until a menu is opened again.
            base.ProjectClosedInternal();

            #region Beginning of user code ProjectClosedInternal

            this.experimentEntity = null;
            this.simulationSystemEntity = null;
            this.vpuEntity = null;
            this.simulationEntity = null;
            this.simulationGroupEntity = null;
            this.softwareSystemEntity = null;

            // After the fields are cleared, the part releases its own objects.
            this.simulatorControlPart.ReleaseObjects();
            #endregion End of user code ProjectClosedInternal
        }

        /// <summary>
        /// Start shut down internal functionality of this component.
        /// </summary>
        protected override void StartShutDownImpl()
        {
            #region Beginning of user section StartShutDownImpl

            // The part shuts down before the base does, which is the reverse of
            // PrepareToStartImpl, where the base comes first.
            simulatorControlPart.ShutDown();

            #endregion End of user section StartShutDownImpl
            base.StartShutDownImpl();
        }

        /// <summary>
        /// Service hook-up of this component.
        /// </summary>
        protected override void ConnectProvidedInternal()
        {
            // The part itself, not this component, is offered as the ISimulatorControl service on
            // the provided port.
            this.ppSimulatorControl.AddService(typeof (ISimulatorControl), this.simulatorControlPart);
        }

        /// <summary>
        /// Hook-up for all the required Ports of this component.
        /// </summary>
        protected override void ConnectRequiredInternal()
        {
            // Each service is fetched with as, so a missing or mismatched service leaves the
            // part's property null without an error here.
            this.simulatorControlPart.RpPreferenceManager = rpBasicServices.GetService(typeof(IPreference)) as IPreference;
            this.simulatorControlPart.RpOsBuilder = rpOsBuilder.GetService(typeof(IOSBuilder)) as IOSBuilder;
            this.simulatorControlPart.RpStimulationCodeGenerator = rpStimulationCodeGenerator.GetService(typeof(IStimulationCodeGenerator)) as IStimulationCodeGenerator;
            this.simulatorControlPart.RpVariableDescriptionServices = rpVariableDescriptionServices.GetService(typeof(IVariableDescriptionServices)) as IVariableDescriptionServices;
            this.simulatorControlPart.RpIdeAdapter = rpIdeAdapter.GetService(typeof(IIdeAdapter)) as IIdeAdapter;

            // The GUI services port supplies two of the part's services: the bar keeper and the
            // output window.
            this.simulatorControlPart.RpBarKeeper = rpGuiServices.GetService(typeof(IBarKeeper)) as IBarKeeper;
            this.simulatorControlPart.RpOutputWindow = rpGuiServices.GetService(typeof(IOutputWindow)) as IOutputWindow;

            // The project services port supplies four services: project manager, import/export
            // manager, validation manager and pool.
            this.simulatorControlPart.RpProjectManager = rpProjectServices.GetService(typeof(IProjectManager)) as IProjectManager;
            this.simulatorControlPart.RpImportExportManager = rpProjectServices.GetService(typeof(IImportExportManager)) as IImportExportManager;
            this.simulatorControlPart.RpValidationManager = rpProjectServices.GetService(typeof(IValidationManager)) as IValidationManager;
            this.simulatorControlPart.RpPool = rpProjectServices.GetService(typeof(IPoolComponent)) as IPoolComponent;
            
            this.simulatorControlPart.RpContainerManagement = rpContainerManagement.GetService(typeof(IContainerManagement)) as IContainerManagement;
        }
        #endregion

        /// <summary>
        /// Creates all required multiports for this component.
        /// </summary>
        protected override void CreateMultiPorts()
        {
            // Ports named by a string contract (basic, GUI and project services) bundle several
            // services that are read in ConnectRequiredInternal. The others are tied to a single
            // interface type. Every port is registered under its field name and this component's
            // runtime type name.
            this.rpBasicServices = this.CreateMultiPort("rpBasicServices", this.GetType().Name, "IBasicServices");
            this.rpOsBuilder = this.CreateMultiPort("rpOsBuilder", this.GetType().Name, typeof(IOSBuilder));
            this.rpStimulationCodeGenerator = this.CreateMultiPort("rpStimulationCodeGenerator", this.GetType().Name, typeof(IStimulationCodeGenerator));
            // This is the only provided port, and ConnectProvidedInternal adds the part to it.
            this.ppSimulatorControl = this.CreateMultiPort("ppSimulatorControl", this.GetType().Name, typeof(ISimulatorControl));
            this.rpVariableDescriptionServices = this.CreateMultiPort("rpVariableDescriptionServices", this.GetType().Name, typeof(IVariableDescriptionServices));
            this.rpIdeAdapter = this.CreateMultiPort("rpIdeAdapter", this.GetType().Name, typeof(IIdeAdapter));
            this.rpGuiServices = this.CreateMultiPort("rpGuiServices", this.GetType().Name, "IGuiServices");
            this.rpProjectServices = this.CreateMultiPort("rpProjectServices", this.GetType().Name, "IProjectServices");
            this.rpContainerManagement = this.CreateMultiPort("rpContainerManagement", this.GetType().Name, typeof(IContainerManagement));
            this.rpPool = this.CreateMultiPort("rpPool", this.GetType().Name, typeof(IPoolComponent));
        }

        /// <summary>
        /// Creates all required parts for this component.
        /// </summary>
        protected override void CreateParts()
        {
            // The methods above use simulatorControlPart without null checks, so they rely on this
            // part having been created.
            this.simulatorControlPart = this.CreateIncludedComponentPart<torneTec.SystemDesk.Components.SimulatorControl.Internal.SimulatorControlPart>();
        }
    }
}
