/*
 * Keeps one static session open on a simulation system's application file, finds where that file
 * lives from the owning system's working directory, and copies the units and ports read from the
 * file into the SimulationSystem entity. RegisterSession opens the file through PersistenceManager
 * and hooks its file-deleted and file-modified events. Those events run off the main thread and
 * mark the active experiment's system as changed. CheckNeedRefreshSimulationSystem uses that flag
 * and a stored consistency hash to decide whether RefreshSimulationSystem must run, which matches
 * the file's units to internal Vpus and ExternalVpus by id through four shared helper lists.
 * Initialize must run first, because it creates those lists and the editor access object that the
 * static methods use.
 */
using torneTec.SystemDesk.Components.SimulatorControl.Messages;
using torneTec.SystemDesk.Components.SimulatorControl.Properties;
using torneTec.SystemDesk.Core.Messages;
using torneTec.SystemDesk.Core;
using torneTec.SystemDesk.Entities.EntityFoundation.TypedElements;
using torneTec.SystemDesk.Entities.Simulations.Utilities;
using torneTec.SystemDesk.Entities.Simulations;
using torneTec.Veos.Common.Components.PersistenceManagerFacade;
using torneTec.Veos.Common.Components.VeosAccess;
using torneTec.Veos.Common.Libraries.VeosObjectModel;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using torneTec.SystemDesk.Entities.EntityFoundation.Core;
using torneTec.SystemDesk.Entities.Systems;

namespace torneTec.SystemDesk.Components.SimulatorControl.Internal
{
    /// <summary>
    /// The one and only class that is allowed to directly access the persistence manager.
    /// </summary>
    /// <remarks>
    /// WARNING: The methods of this class are not part of the interface and must not be used in other modules other than the SimulatorControl!
    /// </remarks>
    internal class SimulationSystemAccess
    {
        #region Variables

        /// <summary>
        /// The single open session shared by all methods; null means no file is registered.
        /// RegisterSession sets it and DeRegisterSession disposes it and sets it back to null. The
        /// refresh and check methods register again lazily whenever they find it null.
        /// </summary>
        private static ISession session;
        /// <summary>
        /// Created by Initialize and used only by StartSimulationSystemEditor.
        /// </summary>
        private static VeosAccess veosAccess;
        #region Helper fields
        /// <summary>
        /// Units read from the session's file, refilled by UpdateHelperLists at each
        /// RefreshSimulationSystem.
        /// </summary>
        private static List<IVpu> builtVpus;
        /// <summary>
        /// Ids of the entries in builtVpus, kept in the same order.
        /// </summary>
        private static List<Guid> builtVpuIds;
        /// <summary>
        /// OriginId of each ExternalVpu in the entity, which is the id of the built unit it was
        /// created from (see UpdateExternalVpu).
        /// </summary>
        private static List<Guid> externalVpuIds;
        /// <summary>
        /// Ids of the entity's internal Vpus. RefreshSimulationSystem uses set differences on these
        /// lists: external minus built gives ExternalVpus to delete, internal minus built gives
        /// Vpus to clear, and built minus external minus internal gives units to add as new
        /// ExternalVpus.
        /// </summary>
        private static List<Guid> internalVpuIds;
        #endregion

        /// <summary>
        /// Filled on the first read of PersistenceManager and reused afterwards.
        /// </summary>
        private static PersistenceManagerFacade pmFacade;
        #endregion

        #region Properties

        /// <summary>
        /// Internally registers the SimulatorControlPart to access its members (e. g. packages) from within the SimulationSystemAccess class.
        /// </summary>
        internal static SimulatorControlPart SimulatorControlPart
        {
            // Must be set before GetPathToOsaFile or either session event handler runs, since they
            // read RpProjectManager from it.
            get;
            set;
        }

        internal static PersistenceManagerFacade PersistenceManager
        {
            get
            {
                // Lazy initialisation: the first access stores PersistenceManagerFacade.Default,
                // and every later access returns that stored instance.
                if (pmFacade == null)
                {
                    pmFacade = PersistenceManagerFacade.Default;
                    return pmFacade;
                }
                else
                {
                    return pmFacade;
                }
            }
        }
        #endregion

        #region Methods
        /// <summary>
        /// An instance method that writes static fields. Every call replaces the helper lists with
        /// new empty ones. UpdateHelperLists calls Clear on them, so a refresh before Initialize
        /// would fail.
        /// </summary>
        internal void Initialize()
        {
            veosAccess = new VeosAccess();
            builtVpus = new List<IVpu>();
            builtVpuIds = new List<Guid>();
            externalVpuIds = new List<Guid>();
            internalVpuIds = new List<Guid>();
        }

        /// <summary>
        /// Copies the session's file to the path derived from the system's current name and owner,
        /// then reopens the session on the copy. If the target is missing, its directory is created
        /// and the file copied. If the target exists at a different path, it is deleted first. The
        /// old file stays where it was. Nothing happens without a session or when the session's
        /// file no longer exists. Any exception is reported as AccessToOsaFileFailedMessage and is
        /// not rethrown.
        /// </summary>
        internal static void RenameOsaFile(SimulationSystem simulationSystem)
        {
            try
            {
                if (session != null)
                {
                    string oldOsaFilePath = session.FilePath;
                    if (File.Exists(oldOsaFilePath))
                    {
                        string pathToOsaFile = GetPathToOsaFile(simulationSystem.OwnerSystemValue);
                        string newOsaFilePath = GetFullyQualifiedOsaFileName(simulationSystem);
                        if (!File.Exists(newOsaFilePath))
                        {
                            if (!Directory.Exists(pathToOsaFile))
                            {
                                Directory.CreateDirectory(pathToOsaFile);
                            }
                            // The session is closed before copying and a new one opened on the
                            // copy, so afterwards the session and its event handlers refer to
                            // newOsaFilePath.
                            DeRegisterSession();
                            File.Copy(oldOsaFilePath, newOsaFilePath);
                            RegisterSession(simulationSystem);
                        }
                        else
                        {
                            // Equal paths mean the session already uses the target file, so there
                            // is nothing to copy.
                            if (!oldOsaFilePath.Equals(newOsaFilePath))
                            {
                                // File.Copy without an overwrite flag throws when the destination
                                // exists, so the existing target is deleted first.
                                File.Delete(newOsaFilePath);
                                DeRegisterSession();
                                File.Copy(oldOsaFilePath, newOsaFilePath);
                                RegisterSession(simulationSystem);
                            }
                        }
                    }

                }
            }
            catch (Exception)
            {
                MessageForwarder.Submit(new AccessToOsaFileFailedMessage(simulationSystem.Name, MessageForwarder.EncodeParameterLinkInfo("entity", simulationSystem)));
            }
        }

        /// <summary>
        /// Unlike RenameOsaFile, this reports DirectoryCouldNotBeCratedMessage with the path and
        /// then rethrows, so callers still see the failure.
        /// </summary>
        internal static void CreatePathToOsaFile(SystemValue systemValue)
        {
            try
            {
                // GetPathToOsaFile is evaluated again on each use and reads the active project
                // every time. For a null systemValue it yields an empty string. Directory.Exists
                // returns false for that, and CreateDirectory then throws, which ends in the
                // catch.
                if (!Directory.Exists(SimulationSystemAccess.GetPathToOsaFile(systemValue)))
                {
                    Directory.CreateDirectory(SimulationSystemAccess.GetPathToOsaFile(systemValue));
                }
            }
            catch (Exception)
            {
                MessageForwarder.Submit(new DirectoryCouldNotBeCratedMessage(SimulationSystemAccess.GetPathToOsaFile(systemValue)));

                throw;
            }
        }

        /// <summary>
        /// Gets the fully qualified path to the OSA file path based on the given OwnerSystem.
        /// </summary>
        /// <param name="systemValue">is the SystemValue that owns a SimulationSystem with the OSA file.</param>
        internal static string GetPathToOsaFile(SystemValue systemValue)
        {
            // Stays empty when systemValue is null, and the active project is then not consulted.
            string result = string.Empty;
            if (systemValue != null)
            {
                // Traced with project root C:\P: a working directory of "work" gives C:\P\work\
                // plus SimulationAppTargetFolder, and a rooted "D:\W" gives D:\W\ plus that
                // folder. Missing config data or a blank working directory gives C:\P\ plus that
                // folder.
                string projectRootFolder = SimulatorControlUtilities.DetermineProjectRootFolder(SimulatorControlPart.RpProjectManager.Projects.Active);
                result = Path.Combine(projectRootFolder, Resources.SimulationAppTargetFolder);
                if (systemValue.IdeProjectConfigData != null)
                {
                    string relativePath = systemValue.IdeProjectConfigData.WorkingDirectory;

                    if (!string.IsNullOrWhiteSpace(relativePath))
                    {
                        result = Path.IsPathRooted(relativePath) ? Path.Combine(relativePath, Resources.SimulationAppTargetFolder) : Path.Combine(projectRootFolder, relativePath, Resources.SimulationAppTargetFolder);
                    }
                }
            }
            return result;
        }

        internal static string GetFullyQualifiedOsaFileName(SimulationSystem simulationSystem)
        {
            // The file name is the system name with Resources.OsaFileFormat appended directly,
            // with nothing between them. If the owner is null the directory part is empty, and
            // Path.Combine then returns just the file name as a relative path.
            return Path.Combine(GetPathToOsaFile(simulationSystem.OwnerSystemValue), string.Format("{0}{1}", simulationSystem.Name, Resources.OsaFileFormat));
        }

        internal static bool OsaFileExists(SimulationSystem simulationSystem)
        {
            // The path is recomputed from the system's current name and owner, so after a rename
            // this checks the new location and not the session's file.
            return File.Exists(GetFullyQualifiedOsaFileName(simulationSystem));
        }

        internal static void DeleteOsaFile(SimulationSystem simulationSystem)
        {
            // A missing file is a no-op. An open session is not closed here.
            if (OsaFileExists(simulationSystem))
            {
                File.Delete(GetFullyQualifiedOsaFileName(simulationSystem));
            }
        }

        /// <summary>
        /// Opens the derived file and stores it in session. Returns false only when opening throws,
        /// after showing OsaFileIsCorruptedMessage. A missing file also returns true but leaves
        /// session unchanged, so callers test session for null instead of trusting the result.
        /// Callers here invoke it only when session is null or right after DeRegisterSession,
        /// because it overwrites the field.
        /// </summary>
        internal static bool RegisterSession(SimulationSystem simulationSystem, bool suppressValidation = false)
        {
            /* Check the following:
             * * the file exists on the hard disk
             * * the file is indeed a simulation application file, i. e. protocol version and file format match the expectation */
            string absoluteFilePath = GetFullyQualifiedOsaFileName(simulationSystem);
            if (File.Exists(absoluteFilePath))
            {
                try
                {
                    // suppressValidation is passed on only when true. Otherwise the overload
                    // without it is used.
                    if (suppressValidation)
                    {
                        session = PersistenceManager.OpenApplicationFile(absoluteFilePath, suppressValidation);
                    }
                    else
                    {
                        session = PersistenceManager.OpenApplicationFile(absoluteFilePath);
                    }
                }
                catch (Exception)
                {
                    MessageForwarder.SubmitDisplayTopMost(new OsaFileIsCorruptedMessage(absoluteFilePath, MessageForwarder.EncodeParameterLinkInfo("url", absoluteFilePath)), true, false);
                    return false;
                }
                // Events are hooked only after a successful open. DisconnectSessionEventHandler in
                // DeRegisterSession removes exactly these two handlers.
                ConnectSessionEventHandler();
            }
            return true;
        }

        internal static void DeRegisterSession()
        {
            // With no session this does nothing. Handlers are removed before Dispose, and the
            // field is set to null so the next refresh or check opens a new session.
            if (session != null)
            {
                DisconnectSessionEventHandler();
                session.Dispose();
                session = null;
            }
        }

        /// <summary>
        /// When the file exists and a session can be opened, the entity is reconciled with the
        /// file's units: stale ExternalVpus are deleted, internal Vpus missing from the file are
        /// cleared, matching Vpus and ExternalVpus are updated, and unknown units are added. If the
        /// file is missing or cannot be opened, the entity is reset. Every path ends with
        /// RefreshVpus and clears IsChangedExternally.
        /// </summary>
        internal static void RefreshSimulationSystem(SimulationSystem simulationSystem)
        {
            if (OsaFileExists(simulationSystem))
            {
                if (session == null)
                {
                    RegisterSession(simulationSystem);
                }
                if (session != null)
                {
                    // The session reloads its data from disk only when the entity was flagged,
                    // normally by the file-modified or file-deleted handler.
                    if (simulationSystem.IsChangedExternally)
                    {
                        session.RefreshSimulationSystem();
                    }
                    // The snapshot is taken after any reload, and all set differences below use
                    // this one snapshot, so removals and additions later in the method do not
                    // change which ids count as new.
                    UpdateHelperLists(simulationSystem);
                    #region Remove ExternalVpus
                    // Example: ExternalVpu origins {A, B} and file units {B, C} give {A}, so the
                    // ExternalVpu built from A is deleted.
                    var externalVpusToRemove = externalVpuIds.Except(builtVpuIds);
                    // Matches are collected first and removed afterwards, since removing from
                    // simulationSystem.ExternalVpus while enumerating it would change the
                    // collection being iterated.
                    var elementsToRemove = new List<ExternalVpu>();
                    foreach (var id in externalVpusToRemove)
                    {
                        foreach (var eVpu in simulationSystem.ExternalVpus)
                        {
                            if (id.Equals(eVpu.OriginId))
                            {
                                elementsToRemove.Add(eVpu);
                                break;
                            }
                        }
                    }
                    foreach (var e in elementsToRemove)
                    {
                        // The entity is deleted and then detached from the system, in that order.
                        e.Delete();
                        simulationSystem.RemoveExternalVpu(e);
                    }
                    #endregion
                    #region set Built to false for all Vpus internal and external
                    // should be done at first because after an OSA file deletion,
                    // the ExternalVpus are marked for deletion and therefore no longer included in the ValidationManager.
                    // However, if another OSA is registered without a refresh of the SimulationSystemEntity, e. g. use of other predefined vpu in other project, 
                    // the possibly not refreshed external Vpus should be available as a reuse of predefined vpu could happen.
                    // Therefore the external vpus should be regreshed if if have not been removed
                    var internalVpusToRemove = internalVpuIds.Except(builtVpuIds);
                    // Example: internal ids {X, C} and file units {B, C} give {X}. Vpu X loses its
                    // ports and is marked not built, but stays in the system.
                    foreach (var id in internalVpusToRemove)
                    {
                        Vpu vpuToClearBuildState = null;
                        foreach (var vpu in simulationSystem.Vpus)
                        {
                            if (id.Equals(vpu.Id))
                            {
                                vpuToClearBuildState = vpu;
                                break;
                            }
                        }
                        if (vpuToClearBuildState != null)
                        {
                            vpuToClearBuildState.ClearVpuPorts(); // clear ports, may generate ValidationMessages that are solved after the rebuild.
                            vpuToClearBuildState.Built = false;
                        }
                    }
                    #endregion    
                    #region refresh DataStructure to model
                    // Each internal Vpu that has a unit in the file gets its ports rebuilt and is
                    // marked built. Clearing first means repeated refreshes do not duplicate
                    // ports.
                    foreach (var vpu in simulationSystem.Vpus)
                    {
                        foreach (var builtVpu in builtVpus)
                        {
                            if (vpu.Id.Equals(builtVpu.Id))
                            {
                                vpu.ClearVpuPorts();
                                foreach (var builtVpuPort in builtVpu.VpuPorts)
                                {
                                    var vpuPort = CreateVpuPort(vpu, builtVpuPort);
                                    vpu.AddVpuPort(vpuPort);
                                }
                                // Copies timing and port settings only when the Vpu's
                                // StoAreSynchronToOsaFile flag is set.
                                UpdateSimulationTimeOptions(vpu, builtVpu);
                                vpu.Built = true; 
                                break;
                            }
                        }
                    }
                    #endregion
                    #region Update ExternalVpus (Add not yet contained ExternalVpus)
                    // ExternalVpus still present in the file are overwritten with the file's
                    // current name, description, timing, XCP ports, kind and ports.
                    foreach (var eVpu in simulationSystem.ExternalVpus)
                    {
                        {
                            foreach (var builtVpu in builtVpus)
                            {
                                if (eVpu.OriginId.Equals(builtVpu.Id))
                                {
                                    UpdateExternalVpu(builtVpu, eVpu);
                                    break;
                                }
                            }
                        }
                    }

                    // Example: file units {B, C, D}, ExternalVpu origins {B} and internal ids {C}
                    // leave {D}, so a new ExternalVpu is created for D.
                    var vpusToAdd = builtVpuIds.Except(externalVpuIds);
                    vpusToAdd = vpusToAdd.Except(internalVpuIds);
                    foreach (Guid vpuKeyToAdd in vpusToAdd)
                    {
                        foreach (var builtVpu in builtVpus)
                        {
                            if (vpuKeyToAdd.Equals(builtVpu.Id))
                            {
                                var ev = CreateExternalVpu(builtVpu, simulationSystem);
                                // The check result is tested as a bool and also carries a message.
                                // A rejected ExternalVpu is created but never added, and both the
                                // check message and a display message naming it are submitted.
                                var checkResult = simulationSystem.CheckAddExternalVpu(ev);
                                if (checkResult)
                                {
                                    simulationSystem.AddExternalVpu(ev);
                                    break;
                                }
                                else
                                {
                                    checkResult.Message.Submit();
                                    MessageForwarder.SubmitDisplay(new VpuCouldNotBeAddedToSimulationSystemMessage(ev.Name));
                                    break;
                                }
                            }
                        }
                    }
                    #endregion
                    // Stored so that CheckNeedRefreshSimulationSystem can later tell whether the
                    // file has changed since this refresh.
                    simulationSystem.ConsistencyHash = session.GetFileConsistencyHash();
                }
                else
                {
                    // Reached when the file exists but RegisterSession could not open it.
                    ResetSimulationSystem(simulationSystem);
                }
            }
            else
            {
                ResetSimulationSystem(simulationSystem);
            }
            // Runs on every path, including after a reset.
            simulationSystem.RefreshVpus();
            
            // After the refresh the message structure is up to date!
            simulationSystem.IsChangedExternally = false;
        }

        /// <summary>
        /// Run after a successful build. It opens the session with validation suppressed if none is
        /// open, and does not reload an already open session. Only internal Vpus that match a built
        /// unit are updated: ports are rebuilt and Built is set. ExternalVpus are untouched and
        /// nothing is removed. If no session can be opened, for example because the file is
        /// missing, the entity is reset instead.
        /// </summary>
        internal static void RefreshSimulationSystemAfterSuccessfulBuild(SimulationSystem simulationSystem)
        {
            if (session == null)
            {
                RegisterSession(simulationSystem, true);
            }
            if (session != null)
            {
                foreach (var vpu in simulationSystem.Vpus)
                {
                    foreach (var builtVpu in session.SimulationSystem.Vpus)
                    {
                        if (vpu.Id.Equals(builtVpu.Id))
                        {
                            // Update ports
                            vpu.ClearVpuPorts();
                            foreach (var builtVpuPort in builtVpu.VpuPorts)
                            {
                                var vpuPort = CreateVpuPort(vpu, builtVpuPort);
                                vpu.AddVpuPort(vpuPort);
                            }
                            // A Vpu that turns from not built to built starts with
                            // StoAreSynchronToOsaFile set. A Vpu that was already built keeps its
                            // current flag. Timing values are not copied in this method.
                            if (vpu.Built == false)
                            {
                                vpu.StoAreSynchronToOsaFile = true;
                            }
                            vpu.Built = true;
                            break;
                        }
                    }
                }

                simulationSystem.IsChangedExternally = false;
                // Refreshing the hash together with clearing the flag makes the next
                // CheckNeedRefreshSimulationSystem return false until the file changes.
                simulationSystem.ConsistencyHash = session.GetFileConsistencyHash();
            }
            else
            {
                ResetSimulationSystem(simulationSystem);
            }
        }

        /// <summary>
        /// Checks whether the simulation system must be refreshed before showing it in the SimulationSystemEntityEditor.
        /// </summary>
        /// <returns>
        ///  true if the simulation system has to be refreshed otherwise false.
        /// </returns>
        internal static bool CheckNeedRefreshSimulationSystem(SimulationSystem simulationSystem)
        {
            // A flagged system always needs a refresh. Otherwise: when any Vpu is built or any
            // ExternalVpu exists, the result is true if the file is gone, the stored hash is null
            // or empty, or the hash differs from the file's. If the session cannot be opened it
            // stays false. When nothing is built and there are no ExternalVpus, the result is true
            // only if a file now exists.
            bool result = simulationSystem.IsChangedExternally;

            if (!simulationSystem.IsChangedExternally)
            {
                // no consistency check is needed if SimulationSystem wrapper is still not changed externally.
                if (simulationSystem.Vpus.Any(BuiltVpuExists) || simulationSystem.ExternalVpus.Count > 0)
                {
                    if (!OsaFileExists(simulationSystem))
                    {
                        result = true;
                    }
                    else
                    {
                        if (session == null)
                        {
                            RegisterSession(simulationSystem);
                        }
                        if (session != null)
                        {
                            if (string.IsNullOrEmpty(simulationSystem.ConsistencyHash))
                            {
                                result = true;
                            }
                            else
                            {
                                // The stored hash is compared with the hash the session reports
                                // now, using an invariant-culture comparison.
                                if (!simulationSystem.ConsistencyHash.Equals(session.GetFileConsistencyHash(), StringComparison.InvariantCulture))
                                {
                                    result = true;
                                }
                            }
                        }
                    }
                }
                else if (OsaFileExists(simulationSystem))
                {
                    result = true;
                }
            }
            return result;
        }
        #endregion

        #region Helpers
        /// <summary>
        /// Copies drift, offset and port only when the file has a configuration and the Vpu's
        /// StoAreSynchronToOsaFile flag is set. The port mapping subtracts one from the underlying
        /// enum value: a SerialPortEnum with value 3 becomes PilCommunicationPortEnum value 2.
        /// </summary>
        private static void UpdateSimulationTimeOptions(Vpu vpu, IVpu builtVpu)
        {
            if (builtVpu.Configuration != null && vpu.StoAreSynchronToOsaFile)
            {
                vpu.TrySetDrift(builtVpu.Configuration.Drift);
                vpu.TrySetOffset(builtVpu.Configuration.Offset);
                SerialPortEnum serialPort = builtVpu.Configuration.ComPort;
                PilCommunicationPortEnum pilPort = (PilCommunicationPortEnum)(serialPort - 1);
                vpu.PilCommunicationPort = pilPort;
            }
        }
        /// <summary>
        /// The same transfer and minus-one port mapping as the Vpu overload, applied to an
        /// ExternalVpu.
        /// </summary>
        private static void UpdateSimulationTimeOptions(ExternalVpu externalVpu, IVpu builtVpu)
        {
            if (builtVpu.Configuration != null && externalVpu.StoAreSynchronToOsaFile)
            {
                externalVpu.TrySetDrift(builtVpu.Configuration.Drift);
                externalVpu.TrySetOffset(builtVpu.Configuration.Offset);
                SerialPortEnum serialPort = builtVpu.Configuration.ComPort;
                PilCommunicationPortEnum pilPort = (PilCommunicationPortEnum)(serialPort - 1);
                externalVpu.PilCommunicationPort = pilPort;
            }
        }

        /// <summary>
        /// Used for both new and existing ExternalVpus, so every field listed here is overwritten
        /// from the built unit on every refresh.
        /// </summary>
        private static void UpdateExternalVpu(IVpu builtVpu, ExternalVpu externalVpu)
        {
            externalVpu.TrySetNameInternal(builtVpu.Name);
            // Linking back to the built unit's id is what lets UpdateHelperLists and the later set
            // differences recognise this ExternalVpu.
            externalVpu.OriginId = builtVpu.Id;
            externalVpu.TrySetDescriptionInternal(builtVpu.MetaData.Description);

            // Time parameters will be transferred only if values for stand-alone execution are synchronous with osa file
            if (builtVpu.Configuration != null && externalVpu.StoAreSynchronToOsaFile)
            {
                // Same transfer and minus-one port mapping as UpdateSimulationTimeOptions.
                externalVpu.TrySetDrift(builtVpu.Configuration.Drift);
                externalVpu.TrySetOffset(builtVpu.Configuration.Offset);
                SerialPortEnum serialPort = builtVpu.Configuration.ComPort;
                PilCommunicationPortEnum pilPort = (PilCommunicationPortEnum)(serialPort - 1);
                externalVpu.PilCommunicationPort = pilPort;
            }
            else if (externalVpu.StoAreSynchronToOsaFile)
            {
                // A file without a configuration gives a synchronous VPU zero drift and offset,
                // and the communication port is left as it is. The values of a VPU that is not
                // synchronous are the user's and stay unchanged.
                externalVpu.TrySetDrift(0.0);
                externalVpu.TrySetOffset(0.0);
            }

            // A port is set only for an XCP service that is present. A missing service leaves the
            // previous port value in place.
            if (builtVpu.TargetSoftware != null)
            {
                IXcpServiceInstance xcpI = builtVpu.TargetSoftware.InternalXcpService;
                IXcpServiceInstance xcpE = builtVpu.TargetSoftware.ExternalXcpService;
                if (xcpI != null)
                {
                    externalVpu.TrySetXcpPort1(xcpI.TcpPort);
                }
                if (xcpE != null)
                {
                    externalVpu.TrySetXcpPort2(xcpE.TcpPort);
                }
            }

            // Only these three kinds are mapped. Any other VpuKind leaves the ExternalVpu's kind
            // unchanged.
            if (builtVpu.VpuKind == VpuKind.SoftwareBased)
            {
                externalVpu.VpuKind = SDVpuKind.None;
            }
            else if (builtVpu.VpuKind == VpuKind.ECU)
            {
                externalVpu.VpuKind = SDVpuKind.Ecu;
            }
            else if (builtVpu.VpuKind == VpuKind.PluginECU)
            {
                externalVpu.VpuKind = SDVpuKind.PluginEcu;
            }
           
            // Ports are rebuilt from scratch, so ports removed from the file disappear here too.
            externalVpu.ClearVpuPorts();
            foreach (var iVpuPort in builtVpu.VpuPorts)
            {
                var vpuPort = CreateExternalVpuPort(externalVpu, iVpuPort);
                externalVpu.AddVpuPort(vpuPort);
            }
            
        }

        /// <summary>
        /// The ExternalVpu is created under simulationSystem and filled in, but not added.
        /// RefreshSimulationSystem adds it only after CheckAddExternalVpu accepts it.
        /// </summary>
        private static ExternalVpu CreateExternalVpu(IVpu builtVpu, SimulationSystem simulationSystem)
        {
            var result = ExternalVpu.CreateNew(simulationSystem);
            UpdateExternalVpu(builtVpu, result);
            return result;
        }

        /// <summary>
        /// A scalar port gets a single initial value. A vector port gets one value per element, in
        /// element order. Other port types keep the default MathQuantity and no initial values.
        /// Direction and transmission values without a matching branch leave the port's defaults.
        /// All three transmission functions map to the Output kinds, whatever the port's direction.
        /// </summary>
        private static VpuPort CreateVpuPort(Vpu vpu, IVpuPortBase iVpuPort)
        {
            var result = VpuPort.CreateNew(vpu);
            result.TrySetNameInternal(iVpuPort.Name);
            result.TrySetDescriptionInternal(CreateDescription(iVpuPort));
            
            // Cleared so that the list holds only values taken from the file.
            result.InitialValues.Clear();
            if (iVpuPort is IScalarVpuPort)
            {
                result.MathQuantity = MathQuantity.OneValue;
                IScalarVpuPort iScalarVpuPort = iVpuPort as IScalarVpuPort;
                result.InitialValues.Add(iScalarVpuPort.Element.InitialValue);
            }
            else if (iVpuPort is IVectorialVpuPort)
            {
                result.MathQuantity = MathQuantity.Vector;
                IVectorialVpuPort iVectorVpuPort = iVpuPort as IVectorialVpuPort;
                foreach (var iElement in iVectorVpuPort.Elements)
                {
                    result.InitialValues.Add(iElement.InitialValue);
                }
            }

            if (iVpuPort.Direction == VpuPortDirection.Inport)
            {
                result.VpuPortDirection = SDVpuPortDirection.InputPort;
            }
            else if (iVpuPort.Direction == VpuPortDirection.Outport)
            {
                result.VpuPortDirection = SDVpuPortDirection.OutputPort;
            }
            else if (iVpuPort.Direction == VpuPortDirection.VirtualPort)
            {
                result.VpuPortDirection = SDVpuPortDirection.VirtualPort;
            }

            if (iVpuPort.TransmissionFunction == VpuPortTransmissionFunction.Cyclic)
            {
                result.VpuPortKind = SDVpuPortKind.OutputCyclic;
            }
            else if (iVpuPort.TransmissionFunction == VpuPortTransmissionFunction.EventDriven)
            {
                result.VpuPortKind = SDVpuPortKind.OutputEventDriven;
            }
            else if (iVpuPort.TransmissionFunction == VpuPortTransmissionFunction.Virtual)
            {
                result.VpuPortKind = SDVpuPortKind.OutputVirtual;
            }

            return result;
        }

        /// <summary>
        /// Mirrors CreateVpuPort for ExternalVpuPort, so the same source port produces matching
        /// names, values, direction and kind on both kinds of unit.
        /// </summary>
        private static ExternalVpuPort CreateExternalVpuPort(ExternalVpu externalVpu, IVpuPortBase iVpuPort)
        {
            var result = ExternalVpuPort.CreateNew(externalVpu);
            result.TrySetNameInternal(iVpuPort.Name);
            result.TrySetDescriptionInternal(CreateDescription(iVpuPort));

            result.InitialValues.Clear();
            if (iVpuPort is IScalarVpuPort)
            {
                result.MathQuantity = MathQuantity.OneValue;
                IScalarVpuPort iScalarVpuPort = iVpuPort as IScalarVpuPort;
                result.InitialValues.Add(iScalarVpuPort.Element.InitialValue);
            }
            else if (iVpuPort is IVectorialVpuPort)
            {
                result.MathQuantity = MathQuantity.Vector;
                IVectorialVpuPort iVectorVpuPort = iVpuPort as IVectorialVpuPort;
                foreach (var iElement in iVectorVpuPort.Elements)
                {
                    result.InitialValues.Add(iElement.InitialValue);
                }
            }

            if (iVpuPort.Direction == VpuPortDirection.Inport)
            {
                result.VpuPortDirection = SDVpuPortDirection.InputPort;
            }
            else if (iVpuPort.Direction == VpuPortDirection.Outport)
            {
                result.VpuPortDirection = SDVpuPortDirection.OutputPort;
            }
            else if (iVpuPort.Direction == VpuPortDirection.VirtualPort)
            {
                result.VpuPortDirection = SDVpuPortDirection.VirtualPort;
            }

            if (iVpuPort.TransmissionFunction == VpuPortTransmissionFunction.Cyclic)
            {
                result.VpuPortKind = SDVpuPortKind.OutputCyclic;
            }
            else if (iVpuPort.TransmissionFunction == VpuPortTransmissionFunction.EventDriven)
            {
                result.VpuPortKind = SDVpuPortKind.OutputEventDriven;
            }
            else if (iVpuPort.TransmissionFunction == VpuPortTransmissionFunction.Virtual)
            {
                result.VpuPortKind = SDVpuPortKind.OutputVirtual;
            }

            return result;
        }

        /// <summary>
        /// Example: description "Speed", origin "O1" and unit "m/s" give "Speed", a line with
        /// DescriptionSeparator, DapOrigin followed by "O1", another separator line, and DapUnit
        /// followed by "m/s". A separator is inserted only when text already precedes it. A null
        /// port gives an empty result.
        /// </summary>
        private static string CreateDescription(IVpuPortBase iVpuPort)
        {
            string result = "";
            if (iVpuPort != null)
            {
                if (!string.IsNullOrEmpty(iVpuPort.Description))
                {
                    result = iVpuPort.Description;
                }
                if (!string.IsNullOrEmpty(iVpuPort.Origin))
                {
                    if (!string.IsNullOrEmpty(result))
                    {
                        result += Environment.NewLine + Resources.DescriptionSeparator + Environment.NewLine;
                    }
                    result += Resources.DapOrigin + iVpuPort.Origin;
                }
                if (!string.IsNullOrEmpty(iVpuPort.Unit))
                {
                    if (!string.IsNullOrEmpty(result))
                    {
                        result += Environment.NewLine + Resources.DescriptionSeparator + Environment.NewLine;
                    }
                    result += Resources.DapUnit + iVpuPort.Unit;
                }
            }
            return result;
        }

        /// <summary>
        /// Requires an open session and a prior Initialize. Snapshotting both sides before any
        /// changes keeps the set differences in RefreshSimulationSystem consistent.
        /// </summary>
        private static void UpdateHelperLists(SimulationSystem simulationSystem)
        {
            builtVpus.Clear();
            foreach (var builtVpu in session.SimulationSystem.Vpus)
            {
                builtVpus.Add(builtVpu);
            }
            builtVpuIds.Clear();
            foreach (var builtVpu in builtVpus)
            {
                builtVpuIds.Add(builtVpu.Id);
            }
            externalVpuIds.Clear();
            foreach (var ev in simulationSystem.ExternalVpus)
            {
                externalVpuIds.Add(ev.OriginId);
            }
            internalVpuIds.Clear();
            foreach (var iv in simulationSystem.Vpus)
            {
                internalVpuIds.Add(iv.Id);
            }
        }

        /// <summary>
        /// Predicate for Any in CheckNeedRefreshSimulationSystem. Only Vpus marked built count.
        /// </summary>
        private static bool BuiltVpuExists(Vpu vpu)
        {
            return vpu.Built;
        }

        /// <summary>
        /// Must be paired with DisconnectSessionEventHandler before the session is replaced, or
        /// handlers would stay attached to the old session.
        /// </summary>
        private static void ConnectSessionEventHandler()
        {
            session.OnFileDeleted += Session_OnFileDeleted;
            session.OnFileModified += Session_OnFileModified;
        }

        private static void DisconnectSessionEventHandler()
        {
            session.OnFileDeleted -= Session_OnFileDeleted;
            session.OnFileModified -= Session_OnFileModified;
        }

        /// <summary>
        /// Only marks the active experiment's SimulationSystem as changed, on the main thread. The
        /// actual refresh happens later, when CheckNeedRefreshSimulationSystem sees the flag.
        /// </summary>
        private static void Session_OnFileModified(object sender, EventArgs e)
        {
            // Background thread: do not use UI elements, no call to Submit the message !!!!
            var experiment = SimulatorControlPart.RpProjectManager.Projects.Active.GetActiveExperiment();
            if (experiment != null && experiment.SimulationSystem != null)
            {
                MainThreadInvoker.Invoke(new VoidVoidDelegate(() => SetSimulationSystemDirty(experiment.SimulationSystem)));
            }
        }

        /// <summary>
        /// The session is closed immediately on the event thread. After the flag is set on the main
        /// thread, the next refresh finds the file missing and resets the entity.
        /// </summary>
        private static void Session_OnFileDeleted(object sender, EventArgs e)
        {
            // Background thread: do not use UI elements, no call to Submit the message !!!!
            DeRegisterSession();
            var experiment = SimulatorControlPart.RpProjectManager.Projects.Active.GetActiveExperiment();
            if (experiment != null && experiment.SimulationSystem != null)
            {
                MainThreadInvoker.Invoke(new VoidVoidDelegate(() => SetSimulationSystemDirty(experiment.SimulationSystem)));
            }
        }

        private static void SetSimulationSystemDirty(SimulationSystem simulationSystem)
        {
            // A null system is ignored.
            if (simulationSystem != null)
            {
                simulationSystem.IsChangedExternally = true;
            }
        }

        /// <summary>
        /// Resets all components to the state that would be there if a new (i. e. empty) SimulationSystem was created.
        /// </summary>
        private static void ResetSimulationSystem(SimulationSystem simulationSystem)
        {
            // Remove all ExternalVpus
            simulationSystem.ClearExternalVpus();
            // Remove all Vpus that are marked for deletion (have not yet been removed after OSA file deletion)
            var vpuToDelete = simulationSystem.Vpus.Where(vpu => vpu.IsMarkedForDeletion).ToList();
            // ToList has already copied the marked Vpus, so deleting and removing them does not
            // disturb enumeration of simulationSystem.Vpus.
            foreach (var v in vpuToDelete)
            {
                v.Delete();
                simulationSystem.RemoveVpu(v);
            }
            // Clear all VpuPorts and Building state of all remaining Vpus
            foreach (var v in simulationSystem.Vpus)
            {
                // Remaining Vpus keep their identity but lose ports and built state, matching the
                // "not built" state used elsewhere.
                v.ClearVpuPorts();
                v.Built = false;
            }
        }

        /// <summary>
        /// Start the Simulator Control editor accessible for the provided simulation system.
        /// </summary>
        /// <param name="simulationSystem">for which the simulator control editor shall be started.</param>
        internal static void StartSimulationSystemEditor(SimulationSystem simulationSystem)
        {
            // Any failure while starting the editor is caught and reported instead of propagating:
            // a not-started message set as context, then an info message carrying the exception
            // text.
            try
            {
                // Directly invoke the SimulatorControl.
                veosAccess.StartEditor(GetFullyQualifiedOsaFileName(simulationSystem));
            }
            catch (Exception e)
            {
                // der Code unten ist aufgrund der Funktionalität des AutomationMessageSubmitters wegen zweier übereinanderliegender
                // ForwarderContexte notwendig - die blieben nach dem ersten Aufruf des Message-Submitters bzw. Forwarders offen
                // mit dieser Änderung sind die Contexte nach der Ausgabe der Meldung wieder geschlossen
                MessageHelper.SubmittedMessageAdapter submittedMessage =
                    new VeosPlayerNotStartedMessage().Submit().SetAsContext();
                InfoMessage infoMessage = new InfoMessage(e.Message);
                infoMessage.Submit();
                submittedMessage.Display();
                // Must follow Display so that the context opened by SetAsContext is closed again.
                MessageForwarder.RemoveContext();
            }
        }
        #endregion
    }
}
