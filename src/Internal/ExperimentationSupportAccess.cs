/*
 * Gives lazily created, process-wide access to the experimentation support component and to its
 * data logger and stimulus generator. The first read of any accessor runs Initialize. Initialize
 * starts the component through the default component container, forwards the messages collected
 * during startup, subscribes to the component's message event and copies the simulation
 * preferences to the data logger. Messages raised by the component are run on the main thread
 * before being submitted. ShutDown unsubscribes, shuts the component down and clears the field, so
 * the next access starts a new instance.
 */
#region Imports

using System;
using System.Collections.Generic;
using torneTec.SystemDesk.Components.SimulatorControl.Messages;
using torneTec.SystemDesk.Core;
using torneTec.Veos.Common.Components;
using torneTec.Veos.Common.Libraries.VeosCore.ComponentFoundation;
using torneTec.Veos.Common.Libraries.VeosTypes;

#endregion

namespace torneTec.SystemDesk.Components.SimulatorControl.Internal
{
    public static class ExperimentationSupportAccess
    {
        #region Singelton

        private static IExperimentationSupport rpExperimentationSupport;
        internal static IExperimentationSupport ExperimentationSupportInstance
        {
            get { if (rpExperimentationSupport == null)
                {
                    Initialize();
                }
                    return rpExperimentationSupport;
                }
        }

        internal static IDataLogger DataLoggerInstance
        {
            get
            {
                if (rpExperimentationSupport == null)
                {
                    Initialize();
                }
                return rpExperimentationSupport.DataLogger;
            }
        }

        internal static IStimulusGenerator StimulusGeneratorInstance
        {
            get
            {
                if (rpExperimentationSupport == null)
                {
                    Initialize();
                }
                return rpExperimentationSupport.StimulusGenerator;
            }
        }

        private static void Initialize()
        {
            if (rpExperimentationSupport == null)
            {

                // Startup messages are gathered here and forwarded below whether or not a
                // component was returned, so a failed start still reports its log.
                IList<IOffSimRawMessage> logMessages = new List<IOffSimRawMessage>();
                rpExperimentationSupport = ComponentContainer.Default.InitiateLifeCycleForComponent<IExperimentationSupport>(logMessages, false);
                foreach (IOffSimRawMessage message in logMessages)
                {
                    MessageForwarder.Submit(new OffSimTransferMessage(message));
                }

                // When the container returns null, only a failure message is submitted and the
                // field stays null, so the next accessor read tries to initialize again.
                if (rpExperimentationSupport != null)
                {
                    ConnectEvents();
                    SetSimulationPreferencesToDataLogger();
                }
                else
                {
                    new VeosUnableToInitializeExperimentationSupportMessage().Submit();
                }

            }

        }

        private static void ConnectEvents()
        {
            rpExperimentationSupport.SubmitMessageEvent += SubmitExperimentationSupportMessage;
        }

        internal static void ShutDown()
        {
            if (rpExperimentationSupport != null)
            {
                DisconnectEvents();
                ComponentContainer.Default.ShutDownComponent<IExperimentationSupport>();
                // Clearing the field after the container shutdown lets a later accessor read run
                // Initialize again.
                rpExperimentationSupport = null;
            }
        }

        private static void DisconnectEvents()
        {
            rpExperimentationSupport.SubmitMessageEvent -= SubmitExperimentationSupportMessage;
        }

        private static string SubmitExperimentationSupportMessage(IOffSimRawMessage message, OffSimMessageType messageType)
        {
            string result = string.Empty;

            // Invoke waits for the delegate to finish, whether it is marshalled or run directly,
            // so result holds the submit result by the return below. A CloseSubContext message
            // removes the current context and yields an empty string.
            MainThreadInvoker.Invoke(new VoidVoidDelegate(() =>
                                                              {
                                                                  if (messageType == OffSimMessageType.CloseSubContext)
                                                                  {
                                                                      MessageForwarder.RemoveContext();
                                                                  }
                                                                  else
                                                                  {
                                                                      OffSimTransferMessage messageToSubmit = new OffSimTransferMessage(message);
                                                                      result = messageToSubmit.Submit(messageType);
                                                                  }

                                                              }));

            return result;
        }
        #endregion

        internal static void SetSimulationPreferencesToDataLogger()
        {
            if (rpExperimentationSupport != null)
            {
                // The preference is clamped before the cast, so a size of 3,000,000,000 becomes
                // 2,147,483,647 instead of wrapping to a negative int.
                rpExperimentationSupport.DataLogger.DataLoggerBufferSize = (int)Math.Min((uint)int.MaxValue, SimulationPreferences.DataLoggerBufferSize);
                rpExperimentationSupport.DataLogger.MaximumNumberOfOldResults = SimulationPreferences.NumberOfOldSimulationResults;
                // Automatic clean-up is on exactly when old results are not all kept.
                rpExperimentationSupport.DataLogger.AutomaticCleanUp = !SimulationPreferences.KeepAllOldResults;
            }
            else
                throw new NullReferenceException("Data Logger not initilized to set Preferences");
        }
    }
}
