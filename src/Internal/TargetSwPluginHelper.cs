using System.Collections.Generic;
using System.IO;
using System.Xml;
using torneTec.CmnEcuConfigBaseServices;
using torneTec.CmnEcuConfigBaseServices.Messages;
using torneTec.SystemDesk.Components.SimulatorControl.Exceptions;
using torneTec.SystemDesk.Components.SimulatorControl.Messages;
using torneTec.SystemDesk.Core;
using torneTec.SystemDesk.Libraries.EcuConfigurationServices.WrapperEntityImportExport;

namespace torneTec.SystemDesk.Components.SimulatorControl.Internal
{
    /// <summary>
    /// Helper class to handle the various operations for the torneTec_Sim plugins.
    /// </summary>
    internal static class TargetSwPluginHelper
    {
        /// <summary>The definition reference for the operating system.</summary>
        internal const string DefinitionRefOs = "/torneTec_Sim/Os";
        /// <summary>The definition reference for the ECUM driver.</summary>
        internal const string DefinitionRefEcuM = "/torneTec_Sim/EcuM";
        /// <summary>The definition reference for the system access backend.</summary>
        internal const string DefinitionRefSab = "/torneTec_Sim/Sab";


        /// <summary>Gets the path and name of the torneTec_Sim module definition file.</summary>
        /// <value>The path and name.</value>
        internal static string DefinitionFileNameSimulationBswRelative
        {
            // The path is relative to the application root, not the working directory;
            // GetAbsolutDefinitionFileName resolves it against EnvironmentManager.ApplicationRoot.
            get { return Path.Combine(".", "BswPlugins", "torneTec_Sim_EcuCParamDef_VET_1.0.arxml"); }
        }

        /// <summary>Gets the path and name of the torneTec_Rte module definition file.</summary>
        /// <value>The path and name.</value>
        internal static string DefinitionFileNameTornetecRelative
        {
            get { return Path.Combine(".", "BswPlugins", "torneTec_Rte_3.2.arxml"); }
        }

        /// <summary>Gets the path and name of the torneTec_Rte module definition file.</summary>
        /// <value>The path and name.</value>
        internal static string DefinitionFileNameTornetecAbsolute
        {
            // Resolved on every read, so a change of ApplicationRoot shows up in the next value
            // returned.
            get { return GetAbsolutDefinitionFileName(DefinitionFileNameTornetecRelative); }
        }

        /// <summary>Gets the absolute definition filename.</summary>
        /// <param name="definitionFilename">The definition filename.</param>
        /// <returns>The absolute path and filename.</returns>
        internal static string GetAbsolutDefinitionFileName(string definitionFilename)
        {
            // A rooted path is returned unchanged, so callers may pass either a relative or an
            // absolute definition file name.
            if (Path.IsPathRooted(definitionFilename))
            {
                return definitionFilename;
            }
            // GetFullPath collapses the leading "." segment, e.g. root C:\App plus
            // .\BswPlugins\x.arxml gives C:\App\BswPlugins\x.arxml.
            return Path.GetFullPath(Path.Combine(EnvironmentManager.ApplicationRoot, definitionFilename));
        }

        /// <summary>
        /// Creates a new SystemDesk module wrapper instance.
        /// </summary>
        /// <param name="definitionFilename">Path and name of the definition file.</param>
        /// <param name="definitionReference">The definition reference.</param>
        /// <param name="moduleWrapperType">The type of the module wrapper.</param>
        /// <returns>A SystemDesk module wrapper instance.</returns>
        internal static IModule CreateModuleWrapper(string definitionFilename, string definitionReference,
                                                    System.Type moduleWrapperType)
        {
            // Passing null skips the XML import step, so the wrapper keeps the values it was
            // generated with.
            return CreateModuleWrapper(definitionFilename, definitionReference, moduleWrapperType, null);
        }

        /// <summary>
        /// Creates a new SystemDesk module wrapper instance.
        /// </summary>
        /// <param name="definitionFilename">Path and name of the definition file.</param>
        /// <param name="definitionReference">The definition reference.</param>
        /// <param name="moduleWrapperType">The type of the module wrapper.</param>
        /// <param name="moduleConfiguration">The module configuration.</param>
        /// <returns>A SystemDesk module wrapper instance.</returns>
        internal static IModule CreateModuleWrapper(string definitionFilename, string definitionReference,
                                                   System.Type moduleWrapperType, XmlDocument moduleConfiguration)
        {
            // The existence check and the generator below both use the name resolved against the
            // application root, so the working directory plays no part.
            if (!File.Exists(GetAbsolutDefinitionFileName(definitionFilename)))
            {
                throw new FileNotFoundException("Could not find the definition file: " +
                                                definitionFilename);
            }

            List<IMessage> messages;

            // No module manager is passed, so the wrapper is created detached from any manager.
            IModule module = WrapperGenerator.CreateNewModuleClass(GetAbsolutDefinitionFileName(definitionFilename), definitionReference,
                                                                   moduleWrapperType, (ModuleManager) null, out messages);

            int numberOfFailedSources = 0;

            // Every message is submitted, including warnings and infos, before any decision to
            // throw, so the user sees the full generator output.
            if (messages.Count > 0)
            {
                foreach (IMessage message in messages)
                {
                    // Error, Fatal and Exception severities count as failures; any other severity
                    // only gets reported.
                    if (message.Severity == Severity.Error
                        || message.Severity == Severity.Fatal
                        || message.Severity == Severity.Exception)
                    {
                        numberOfFailedSources += 1;
                    }
                    message.ToRawMessage().Submit();
                }

                // One failing message is enough to reject the whole wrapper; the partly created
                // module is never returned.
                if (numberOfFailedSources > 0)
                {
                    throw new ModuleWrapperGenerationFailedException("Module wrapper could not be initialized");
                }
            }

            // numberOfFailedSources is always zero here because any failure has already thrown;
            // the real condition is whether a configuration was supplied.
            if (numberOfFailedSources == 0 && moduleConfiguration != null)
            {
                // The cast assumes the generator returned a concrete Module; any other IModule
                // implementation would throw InvalidCastException here.
                EnumImportExportResult result = XmlImport.Import(moduleConfiguration, (Module) module);
                switch (result)
                {
                    case EnumImportExportResult.Failed:
                        Module moduleObject = (Module) module;
                        // A failed import with no counted errors would otherwise leave the user
                        // with no explanation, so a generic creation-failed message is submitted
                        // first.
                        if (moduleObject.ImportExportResult.Errors == 0)
                        {
                            new ModuleWrapperCreationFailedMessage(definitionReference).Submit();
                        }
                        foreach (IMessage message in moduleObject.ImportExportResult.Messages)
                        {
                            message.ToRawMessage().Submit();
                        }
                        // Only Failed is treated as fatal; every other import result falls through
                        // and the module is returned.
                        throw new ModuleWrapperGenerationFailedException(
                            "Error during XML import into module wrapper.");
                }
            }

            return module;
        }
    }
}
