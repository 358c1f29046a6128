namespace torneTec.SystemDesk.Components.SimulatorControl.Internal
{
    #region using

    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows.Forms;

    using torneTec.Common.MessageHandler.MessageService.Types;
    using torneTec.SystemDesk.Components.SimulatorControl.Messages;
    using torneTec.SystemDesk.Components.SimulatorControl.Properties;
    using torneTec.SystemDesk.Core;
    using torneTec.SystemDesk.Entities.Simulations;
    using torneTec.SystemDesk.Entities.Simulations.EntityWrapper.Utilities;
    using torneTec.Veos.Common.Components.SystemBuilder;
    using torneTec.Veos.Common.Components.SystemBuilder.Delegates;
    using torneTec.Veos.Common.Libraries.BuilderCore;
    using torneTec.Veos.Common.Libraries.BuilderTypes.Messages;
    using torneTec.Veos.Common.Libraries.VeosTypes;

    #endregion

    /// <summary>
    ///   Provides access to the System Builder, which is integrated as
    ///   a component in the component container or as a static instance.
    /// </summary>
    public static class SystemBuilderAccess
    {
        #region fields
        /// <summary>
        /// Stays null until Initialize succeeds, and ShutDown sets it back to null, so a later
        /// access starts a fresh life cycle.
        /// </summary>
        private static ISystemBuilder rpSystemBuilder = null;
        #endregion

        #region Internal properties

        /// <summary>
        /// Gets the system builder instance using the life cycle for the VEOS SystemBuilder
        /// </summary>
        internal static ISystemBuilder SystemBuilderInstance
        {
            get
            {
                // Access starts the builder lazily. If initialization fails the field stays null,
                // so every later access retries Initialize and can submit the failure message
                // again.
                if (rpSystemBuilder == null)
                {
                    Initialize();
                }

                return rpSystemBuilder;
            }
        }

        #endregion

        #region Internal methods
        /// <summary>
        /// Initialize the VEOS SystemBuilder and the life cycle
        /// </summary>
        internal static void Initialize()
        {
            // Repeated calls are no-ops while a builder instance exists, so the finished-build
            // handler is attached only once per life cycle.
            if (rpSystemBuilder != null)
            {
                return;
            }

            // The container fills this list with messages produced while starting the component.
            // They are forwarded afterwards, whether or not startup succeeded.
            var offSimMessagesList = new List<IOffSimRawMessage>();
            rpSystemBuilder = torneTec.Veos.Common.Libraries.VeosCore.ComponentFoundation.ComponentContainer.Default.InitiateLifeCycleForComponent<ISystemBuilder>(offSimMessagesList, false);

            foreach (var message in offSimMessagesList)
            {
                new OffSimTransferMessage(message).Submit();
            }

            if (rpSystemBuilder == null)
            {
                new VeosUnableToInitializeSystemBuilderMessage().Submit();
            }
            else
            {
                // The forwarder is taken only after a successful start, so ConnectEvents does
                // nothing to it while the builder is unavailable.
                systemBuilderMessageForwarder = torneTec.Veos.Common.Libraries.BuilderCore.BuilderCore.Default.MessageForwarder;
                rpSystemBuilder.OnTargetBuildFinished += OnSystemBuilderFinished;
                InitializeAvailableTargetModules(rpSystemBuilder);
            }
        }

        /// <summary>
        /// Activate forwarding of compiler messages and MAKE output.
        /// </summary>
        public static void ConnectEvents()
        {
            // Builder messages are suppressed at the source and resubmitted through
            // OnBuildMessageSubmitted, so each appears once in the message view. A second call
            // without DisconnectEvents attaches the handlers twice and duplicates messages.
            if (systemBuilderMessageForwarder != null)
            {
                systemBuilderMessageForwarder.MessageSubmitted += OnBuildMessageSubmitted;
                systemBuilderMessageForwarder.ContextRemoved += OnBuildMessageContextRemoved;
                systemBuilderMessageForwarder.SuppressMessageForwarding = true;
                systemBuilderMessageForwarder.InterceptRegularMessages = false;
            }

            // Make output goes to the simulation output window even when no forwarder exists.
            torneTec.Veos.Common.Libraries.BuilderCore.BuilderCore.Default.OutputMethod = SimulationOutput.OnOffSimOutputText;
        }

        /// <summary>
        /// Shut System Builder down
        /// </summary>
        internal static void ShutDown()
        {
            if (rpSystemBuilder != null)
            {
                // Handlers are detached before the component is shut down so no callback reaches a
                // builder that is going away.
                DisconnectEvents();
                torneTec.Veos.Common.Libraries.VeosCore.ComponentFoundation.ComponentContainer.Default.ShutDownComponent<ISystemBuilder>();
                rpSystemBuilder = null;
            }
        }

        /// <summary>
        /// Deactivate forwarding of compiler messages and MAKE output.
        /// </summary>
        public static void DisconnectEvents()
        {
            if (systemBuilderMessageForwarder != null)
            {
                systemBuilderMessageForwarder.MessageSubmitted -= OnBuildMessageSubmitted;
                systemBuilderMessageForwarder.ContextRemoved -= OnBuildMessageContextRemoved;
                // Restores normal forwarding so builder messages are no longer swallowed once this
                // class stops relaying them.
                systemBuilderMessageForwarder.SuppressMessageForwarding = false;
                systemBuilderMessageForwarder.InterceptRegularMessages = false;
            }

            torneTec.Veos.Common.Libraries.BuilderCore.BuilderCore.Default.OutputMethod = null;
        }
        #endregion

        #region Non public methods

        /// <summary>
        /// Called when a messages from the OffSim Builder are submitted.
        /// These OffSimMessages are submitted to all views as RawMessages and are shown in the MessageView.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="messageTree"></param>
        private static void OnBuildMessageSubmitted(object sender, ISubmittedMessage messageTree)
        {
            // Builder events can arrive off the UI thread, so the message view is updated through
            // the main thread.
            MainThreadInvoker.Invoke(
                new VoidVoidDelegate(delegate
                {
                    // The cast assumes every submitted message tree is an IOffSimRawMessage. Any
                    // other type throws InvalidCastException inside the invoked delegate.
                    new OffSimTransferMessage((IOffSimRawMessage)messageTree).Submit(messageTree.MessageContext);
                }));
        }

        /// <summary>
        /// Called when the AoOffsimBuildMessageMdp of the Builder are removed.
        /// Send message to the MessageView to remove those messages.
        /// </summary>
        /// <param name="sender"></param>
        private static void OnBuildMessageContextRemoved(object sender)
        {
            // A context removal clears the relayed messages from the view with a single Remove
            // message.
            MainThreadInvoker.Invoke(
                new VoidVoidDelegate(delegate { new OffSimTransferMessage().Submit(OffSimMessageType.Remove); }));
        }

        /// <summary>
        /// Called when system builder has finished its work.
        /// </summary>
        /// <param name="source"></param>
        /// <param name="resultOfTheLastBuild"></param>
        private static void OnSystemBuilderFinished(
            ITargetBuilderBase source,
            BuildState resultOfTheLastBuild)
        {
            // Forwarding lasts for one build only; ConnectEvents must be called again before the
            // next build.
            DisconnectEvents();
        }

        /// <summary>
        /// Rebuilds the global TSM list from the builder, leaving out the entry whose user name is
        /// "DEFAULT" in any letter case. A null CompilerUserName throws here.
        /// </summary>
        private static void InitializeAvailableTargetModules(ISystemBuilder systemBuilderInstance)
        {
            // add available TSMs to DS Sim/VPU TSM list
            TsmInformationHelper.TargetModulesAvailable.Clear();
            foreach (var tsm in systemBuilderInstance.AvailableTsmList)
            {
                if (tsm.CompilerUserName.ToUpper().Equals("DEFAULT"))
                {
                    continue;
                }

                TsmInformationHelper.TargetModulesAvailable.Add(new TsmInformation(tsm.CompilerUserName, tsm.CompilerName, tsm.CompilerVersion, tsm.TargetBoard));
            }

            // Default TSM
            if (systemBuilderInstance.DefaultTsm == null)
            {
                TsmInformationHelper.DefaultTargetModule = null;
                Vpu.DefaultTsmString = String.Empty;
            }
            else
            {
                // The default TSM is matched to a listed TSM by compiler name, version and target
                // board, ignoring the user name. This lets the default string refer to a real
                // entry even though the "DEFAULT" entry was left out of the list.
                TsmInformationHelper.DefaultTargetModule = new TsmInformation(systemBuilderInstance.DefaultTsm.CompilerUserName, systemBuilderInstance.DefaultTsm.CompilerName, systemBuilderInstance.DefaultTsm.CompilerVersion, systemBuilderInstance.DefaultTsm.TargetBoard);

                // variable to save the default set TSM as string
                TsmInformation tempDefaultTsm = GetRealTsmForDefault(TsmInformationHelper.DefaultTargetModule);
                // If no listed TSM matches the default, the VPU default string becomes empty
                // rather than pointing at a missing entry.
                Vpu.DefaultTsmString = (tempDefaultTsm == null) ? string.Empty : TsmInformationHelper.CreateTsmString(tempDefaultTsm);
            }
        }

        private static TsmInformation GetRealTsmForDefault(TsmInformation tsmInformation)
        {
            // Returns the first match, so if two listed TSMs differ only in user name, the earlier
            // one wins.
            return TsmInformationHelper.TargetModulesAvailable.FirstOrDefault(currentTsm => currentTsm.CompilerName.Equals(tsmInformation.CompilerName) && currentTsm.CompilerVersion.Equals(tsmInformation.CompilerVersion) && currentTsm.TargetBoard.Equals(tsmInformation.TargetBoard));
        }
        #endregion

        #region private fields
        private static IMessageForwarder systemBuilderMessageForwarder = null;

        #endregion
    }
}
