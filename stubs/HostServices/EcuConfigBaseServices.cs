// Stand-in for the ECU configuration base services library: module definitions and module wrappers (outside this component).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using torneTec.CmnEcuConfigBaseServices;
using torneTec.CmnEcuConfigBaseServices.Messages;
using torneTec.SystemDesk.Core;

namespace torneTec.CmnEcuConfigBaseServices
{
    public enum EnumImportExportResult
    {
        Success,
        Warning,
        Failed
    }

    public enum PluginMessageMode
    {
        Silent
    }

    public interface IModule
    {
    }

    // A module wrapper: the module's containers with their parameter values (as strings), keyed by the definition's short names.
    public class Module : IModule
    {
        public Module()
        {
            Containers = new Dictionary<string, Dictionary<string, string>>();
            ImportExportResult = new ImportExportResultInfo();
        }

        public string DefinitionReference { get; set; }
        public Dictionary<string, Dictionary<string, string>> Containers { get; private set; }
        public ImportExportResultInfo ImportExportResult { get; private set; }
    }

    public class ImportExportResultInfo
    {
        public ImportExportResultInfo()
        {
            Messages = new List<IMessage>();
        }

        public int Errors { get; set; }
        public List<IMessage> Messages { get; private set; }

        internal EnumImportExportResult AddError(string text)
        {
            Errors++;
            Messages.Add(new ModuleMessage(Severity.Error, text));
            return EnumImportExportResult.Failed;
        }
    }

    public class ModuleManager
    {
    }

    public static class WrapperGenerator
    {
        public static IModule CreateNewModuleClass(string definitionFilename, string definitionReference, Type moduleWrapperType, ModuleManager manager, out List<IMessage> messages)
        {
            messages = new List<IMessage>();
            // The name is opened as given, so a relative one is taken from the working directory.
            string path = Path.GetFullPath(definitionFilename);
            XmlElement definition;
            if (!File.Exists(path))
            {
                messages.Add(new ModuleMessage(Severity.Error, "Definition file not found: " + definitionFilename));
                return null;
            }
            if (!GetModules(path).TryGetValue(definitionReference, out definition))
            {
                messages.Add(new ModuleMessage(Severity.Error, "Module definition " + definitionReference + " not found in " + definitionFilename));
                return null;
            }
            // The wrapper class is the module class that implements the requested wrapper interface.
            Type wrapperClass = moduleWrapperType.IsAssignableFrom(typeof(Module)) ? typeof(Module) : moduleWrapperType.Assembly.GetTypes()
                .FirstOrDefault(t => !t.IsAbstract && typeof(Module).IsAssignableFrom(t) && moduleWrapperType.IsAssignableFrom(t));
            if (wrapperClass == null)
            {
                messages.Add(new ModuleMessage(Severity.Error, "No module wrapper implements " + moduleWrapperType.Name));
                return null;
            }
            Module module = (Module)Activator.CreateInstance(wrapperClass);
            module.DefinitionReference = definitionReference;
            foreach (XmlElement container in Children(definition, "CONTAINERS"))
            {
                module.Containers[Value(container, "SHORT-NAME")] = Children(container, "PARAMETERS")
                    .ToDictionary(p => Value(p, "SHORT-NAME"), p => Value(p, "DEFAULT-VALUE") ?? string.Empty);
            }
            return module;
        }

        // Definition reference ("/Package/Module") of every module definition in the file.
        public static IDictionary<string, XmlElement> GetModules(string definitionFile)
        {
            XmlDocument document = new XmlDocument();
            document.Load(definitionFile);
            return document.SelectNodes("//*[local-name()='MODULE-DEF' or local-name()='ECUC-MODULE-DEF']").Cast<XmlElement>().ToDictionary(
                m => string.Concat(m.SelectNodes("ancestor-or-self::*[*[local-name()='SHORT-NAME']]").Cast<XmlElement>().Select(e => "/" + Value(e, "SHORT-NAME"))));
        }

        internal static IEnumerable<XmlElement> Children(XmlElement element, string listName)
        {
            return element.SelectNodes("*[local-name()='" + listName + "']/*").Cast<XmlElement>();
        }

        internal static string Value(XmlElement element, string name)
        {
            XmlNode node = element.SelectSingleNode("*[local-name()='" + name + "']");
            return node == null ? null : node.InnerText.Trim();
        }
    }

    // Reads a module configuration document (as the AUTOSAR export writes it) into a module wrapper.
    public static class XmlImport
    {
        public static EnumImportExportResult Import(XmlDocument moduleConfiguration, Module module)
        {
            module.ImportExportResult.Errors = 0;
            module.ImportExportResult.Messages.Clear();
            XmlElement configuration = moduleConfiguration.SelectNodes("//*[local-name()='MODULE-CONFIGURATION']").Cast<XmlElement>()
                .FirstOrDefault(c => WrapperGenerator.Value(c, "DEFINITION-REF") == module.DefinitionReference);
            if (configuration == null)
            {
                return module.ImportExportResult.AddError("The document holds no configuration of " + module.DefinitionReference);
            }
            foreach (XmlElement container in WrapperGenerator.Children(configuration, "CONTAINERS"))
            {
                Dictionary<string, string> parameters;
                string containerName = WrapperGenerator.Value(container, "DEFINITION-REF").Split('/').Last();
                if (!module.Containers.TryGetValue(containerName, out parameters))
                {
                    module.ImportExportResult.AddError("Unknown container " + containerName);
                    continue;
                }
                foreach (XmlElement parameter in WrapperGenerator.Children(container, "PARAMETER-VALUES"))
                {
                    string parameterName = WrapperGenerator.Value(parameter, "DEFINITION-REF").Split('/').Last();
                    if (parameters.ContainsKey(parameterName))
                    {
                        parameters[parameterName] = WrapperGenerator.Value(parameter, "VALUE");
                    }
                    else
                    {
                        module.ImportExportResult.AddError("Unknown parameter " + containerName + "/" + parameterName);
                    }
                }
            }
            return module.ImportExportResult.Errors > 0 ? EnumImportExportResult.Failed : EnumImportExportResult.Success;
        }
    }
}

namespace torneTec.CmnEcuConfigBaseServices.Messages
{
    public interface IMessage
    {
        Severity Severity { get; }

        RawMessage ToRawMessage();
    }

    public class ModuleMessage : IMessage
    {
        public ModuleMessage(Severity severity, string text)
        {
            Severity = severity;
            Text = text;
        }

        public Severity Severity { get; private set; }
        public string Text { get; private set; }

        public RawMessage ToRawMessage()
        {
            RawMessage message = new RawMessage(Severity);
            message.AddParameter(Text);
            return message;
        }
    }
}

namespace torneTec.SystemDesk.Core
{
    public static class EnvironmentManager
    {
        // The stand-in application root is the folder the stand-in assembly was loaded from (not a shadow copy), which ships BswPlugins/ beside it.
        public static string ApplicationRoot
        {
            get { return Path.GetDirectoryName(new Uri(typeof(EnvironmentManager).Assembly.CodeBase).LocalPath); }
        }
    }
}

namespace torneTec.SystemDesk.Libraries.EcuConfigurationServices.WrapperEntityImportExport
{
    using torneTec.SystemDesk.Entities.EcuConfigurations;

    // Writes a module wrapper's values into the module configuration entity (one container per definition container).
    public static class EntityExport
    {
        public static EnumImportExportResult Export(ModuleConfiguration moduleConfiguration, IModule wrapper)
        {
            Module module = wrapper as Module;
            if (moduleConfiguration == null || module == null || module.DefinitionReference != moduleConfiguration.DefinitionReference)
            {
                return EnumImportExportResult.Failed;
            }
            foreach (KeyValuePair<string, Dictionary<string, string>> container in module.Containers)
            {
                foreach (KeyValuePair<string, string> parameter in container.Value)
                {
                    SetParameter(moduleConfiguration, container.Key, parameter.Key, parameter.Value);
                }
            }
            return EnumImportExportResult.Success;
        }

        internal static void SetParameter(ModuleConfiguration moduleConfiguration, string container, string parameter, string value)
        {
            ContainerValue containerValue = moduleConfiguration.GetContainers(container).FirstOrDefault() ?? moduleConfiguration.AddNewContainer(container);
            string reference = moduleConfiguration.DefinitionReference + "/" + container + "/" + parameter;
            (containerValue.ParameterValues.FirstOrDefault(p => p.DefinitionReference == reference) ?? containerValue.AddNewParameterValue(reference, null)).ValueString = value;
        }
    }

    // Reads the module configuration entity's values into a module wrapper; values the definition does not know give a warning.
    public static class EntityImport
    {
        public static EnumImportExportResult Import(ModuleConfiguration moduleConfiguration, IModule wrapper, bool silent)
        {
            Module module = wrapper as Module;
            if (moduleConfiguration == null || module == null || module.DefinitionReference != moduleConfiguration.DefinitionReference)
            {
                return EnumImportExportResult.Failed;
            }
            EnumImportExportResult result = EnumImportExportResult.Success;
            foreach (ContainerValue container in moduleConfiguration.Containers)
            {
                Dictionary<string, string> parameters;
                foreach (ParameterValue parameter in container.ParameterValues)
                {
                    string name = parameter.DefinitionReference.Split('/').Last();
                    if (module.Containers.TryGetValue(container.Name, out parameters) && parameters.ContainsKey(name))
                    {
                        parameters[name] = parameter.ValueString;
                    }
                    else
                    {
                        result = EnumImportExportResult.Warning;
                    }
                }
            }
            return result;
        }
    }
}

namespace torneTec.SystemDesk.ImportExport.AutosarExport.Internal
{
    using System.Xml.Linq;
    using torneTec.SystemDesk.Entities.EcuConfigurations;
    using torneTec.SystemDesk.Entities.Projects;

    // Exports a module configuration as an AUTOSAR document of the chosen schema version.
    public class AutosarExportPlugin
    {
        public enum AutosarSchemaVersion
        {
            Autosar321,
            Autosar403
        }

        public AutosarSchemaVersion SchemaVersion { get; set; }
        public ModuleConfiguration EntityToExport { get; set; }
        public Project ProjectRoot { get; set; }

        public XmlDocument ExportIntoXmlDocument()
        {
            XNamespace ns = "http://autosar.org/schema/" + string.Join(".", SchemaVersion.ToString().Substring("Autosar".Length).ToCharArray());
            ModuleConfiguration module = EntityToExport;
            XElement configuration = new XElement(ns + "MODULE-CONFIGURATION", new XElement(ns + "SHORT-NAME", module.Name), new XElement(ns + "DEFINITION-REF", module.DefinitionReference),
                new XElement(ns + "CONTAINERS", module.Containers.Select(c => new XElement(ns + "CONTAINER",
                    new XElement(ns + "SHORT-NAME", c.Name), new XElement(ns + "DEFINITION-REF", module.DefinitionReference + "/" + c.Name),
                    new XElement(ns + "PARAMETER-VALUES", c.ParameterValues.Select(p => new XElement(ns + "PARAMETER-VALUE",
                        new XElement(ns + "DEFINITION-REF", p.DefinitionReference), new XElement(ns + "VALUE", p.ValueString))))))));
            XElement package = new XElement(ns + "AR-PACKAGE", new XElement(ns + "SHORT-NAME", ProjectRoot == null ? "Export" : ProjectRoot.Name), new XElement(ns + "ELEMENTS", configuration));
            XmlDocument document = new XmlDocument();
            document.LoadXml(new XElement(ns + "AUTOSAR", new XElement(ns + "AR-PACKAGES", package)).ToString());
            return document;
        }
    }
}
