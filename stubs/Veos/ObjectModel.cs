// Stand-in for the simulator's object model and persistence manager for simulation system (OSA) files (outside this component).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Xml;
using torneTec.Veos.Common.Libraries.VeosObjectModel;

namespace torneTec.Veos.Common.Libraries.VeosObjectModel
{
    public enum VpuKind
    {
        SoftwareBased,
        ECU,
        PluginECU
    }

    public enum VpuPortDirection
    {
        Inport,
        Outport,
        VirtualPort
    }

    public enum VpuPortTransmissionFunction
    {
        Cyclic,
        EventDriven,
        Virtual
    }

    public enum SerialPortEnum
    {
        COM1 = 1,
        COM2,
        COM3,
        COM4,
        COM5,
        COM6,
        COM7,
        COM8
    }

    public interface IXcpServiceInstance
    {
        ushort TcpPort { get; }
    }

    public interface IVpuPortBase
    {
        string Name { get; }
        string Description { get; }
        string Origin { get; }
        string Unit { get; }
        VpuPortDirection Direction { get; }
        VpuPortTransmissionFunction TransmissionFunction { get; }
    }

    public interface IScalarVpuPort : IVpuPortBase
    {
        VpuPortElement Element { get; }
    }

    public interface IVectorialVpuPort : IVpuPortBase
    {
        IEnumerable<VpuPortElement> Elements { get; }
    }

    public interface IVpu
    {
        Guid Id { get; }
        string Name { get; }
        VpuKind VpuKind { get; }
        IEnumerable<IVpuPortBase> VpuPorts { get; }
        VpuConfiguration Configuration { get; }
        VpuMetaData MetaData { get; }
        TargetSoftware TargetSoftware { get; }
    }

    public class XcpServiceInstance : IXcpServiceInstance
    {
        public ushort TcpPort { get; set; }
        public ushort BufferSize { get; set; }
        public bool Enabled { get; set; }
    }

    public class VpuPortElement
    {
        public double InitialValue { get; set; }
    }

    public class ScalarVpuPort : IScalarVpuPort
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public string Origin { get; set; }
        public string Unit { get; set; }
        public VpuPortDirection Direction { get; set; }
        public VpuPortTransmissionFunction TransmissionFunction { get; set; }
        public VpuPortElement Element { get; set; }
    }

    public class VpuConfiguration
    {
        public double Drift { get; set; }
        public double Offset { get; set; }
        public SerialPortEnum ComPort { get; set; }
    }

    public class VpuMetaData
    {
        public string Description { get; set; }
    }

    public class TargetSoftware
    {
        public IXcpServiceInstance InternalXcpService { get; set; }
        public IXcpServiceInstance ExternalXcpService { get; set; }
    }

    public class OsaVpu : IVpu
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public VpuKind VpuKind { get; set; }
        public IEnumerable<IVpuPortBase> VpuPorts { get; set; }
        public VpuConfiguration Configuration { get; set; }
        public VpuMetaData MetaData { get; set; }
        public TargetSoftware TargetSoftware { get; set; }
    }

    // The content of a simulation system file: a plain XML document.
    public class OsaSimulationSystem
    {
        private const string FormatVersion = "1.0";

        public string Name { get; set; }
        public string Author { get; set; }
        public string Description { get; set; }
        public List<IVpu> Vpus { get; } = new List<IVpu>();

        internal static string Hash(string path)
        {
            using (var md5 = MD5.Create())
            {
                return BitConverter.ToString(md5.ComputeHash(File.ReadAllBytes(path))).Replace("-", string.Empty);
            }
        }

        internal static OsaSimulationSystem Load(string path, bool validate)
        {
            var document = new XmlDocument();
            document.Load(path);
            XmlElement root = document.DocumentElement;
            if (validate && (root.Name != "SimulationSystem" || root.GetAttribute("FormatVersion") != FormatVersion))
            {
                throw new InvalidDataException("'" + path + "' is not a simulation system file of format " + FormatVersion + ".");
            }

            var system = new OsaSimulationSystem { Name = root.GetAttribute("Name"), Author = root.GetAttribute("Author"), Description = root.GetAttribute("Description") };
            foreach (XmlElement v in root.SelectNodes("Vpu"))
            {
                system.Vpus.Add(new OsaVpu
                {
                    Id = new Guid(v.GetAttribute("Id")),
                    Name = v.GetAttribute("Name"),
                    VpuKind = Parse<VpuKind>(v.GetAttribute("Kind")),
                    MetaData = new VpuMetaData { Description = v.GetAttribute("Description") },
                    Configuration = new VpuConfiguration { Drift = Number(v, "Drift"), Offset = Number(v, "Offset"), ComPort = Parse<SerialPortEnum>(v.GetAttribute("ComPort")) },
                    TargetSoftware = new TargetSoftware { InternalXcpService = Xcp(v, "Internal"), ExternalXcpService = Xcp(v, "External") },
                    VpuPorts = v.SelectNodes("Port").Cast<XmlElement>().Select(p => (IVpuPortBase)new ScalarVpuPort
                    {
                        Name = p.GetAttribute("Name"),
                        Description = p.GetAttribute("Description"),
                        Origin = p.GetAttribute("Origin"),
                        Unit = p.GetAttribute("Unit"),
                        Direction = Parse<VpuPortDirection>(p.GetAttribute("Direction")),
                        TransmissionFunction = Parse<VpuPortTransmissionFunction>(p.GetAttribute("TransmissionFunction")),
                        Element = new VpuPortElement { InitialValue = Number(p, "InitialValue") }
                    }).ToList()
                });
            }

            return system;
        }

        internal void Save(string path)
        {
            var document = new XmlDocument();
            XmlElement root = Add(document, "SimulationSystem", "Name", Name, "Author", Author, "Description", Description, "FormatVersion", FormatVersion);
            foreach (IVpu vpu in Vpus)
            {
                XmlElement v = Add(root, "Vpu", "Id", vpu.Id.ToString(), "Name", vpu.Name, "Description", vpu.MetaData.Description, "Kind", vpu.VpuKind.ToString(),
                    "Drift", Text(vpu.Configuration.Drift), "Offset", Text(vpu.Configuration.Offset), "ComPort", vpu.Configuration.ComPort.ToString());
                Add(v, "XcpService", "Kind", "Internal", "TcpPort", vpu.TargetSoftware.InternalXcpService.TcpPort.ToString(CultureInfo.InvariantCulture));
                Add(v, "XcpService", "Kind", "External", "TcpPort", vpu.TargetSoftware.ExternalXcpService.TcpPort.ToString(CultureInfo.InvariantCulture));
                foreach (IScalarVpuPort port in vpu.VpuPorts)
                {
                    Add(v, "Port", "Name", port.Name, "Description", port.Description, "Origin", port.Origin, "Unit", port.Unit, "Direction", port.Direction.ToString(),
                        "TransmissionFunction", port.TransmissionFunction.ToString(), "InitialValue", Text(port.Element.InitialValue));
                }
            }

            document.Save(path);
        }

        private static XmlElement Add(XmlNode parent, string name, params string[] attributes)
        {
            XmlElement element = (parent.OwnerDocument ?? (XmlDocument)parent).CreateElement(name);
            for (int i = 0; i < attributes.Length; i += 2)
            {
                element.SetAttribute(attributes[i], attributes[i + 1] ?? string.Empty);
            }

            parent.AppendChild(element);
            return element;
        }

        private static T Parse<T>(string text)
        {
            return (T)Enum.Parse(typeof(T), text);
        }

        private static double Number(XmlElement element, string attribute)
        {
            return double.Parse(element.GetAttribute(attribute), CultureInfo.InvariantCulture);
        }

        private static string Text(double value)
        {
            return value.ToString("R", CultureInfo.InvariantCulture);
        }

        private static IXcpServiceInstance Xcp(XmlElement vpu, string kind)
        {
            var xcp = (XmlElement)vpu.SelectSingleNode("XcpService[@Kind='" + kind + "']");
            return xcp == null ? null : new XcpServiceInstance { TcpPort = ushort.Parse(xcp.GetAttribute("TcpPort"), CultureInfo.InvariantCulture) };
        }
    }
}

namespace torneTec.Veos.Common.Components.PersistenceManagerFacade
{
    public interface ISession : IDisposable
    {
        string FilePath { get; }
        OsaSimulationSystem SimulationSystem { get; }
        event EventHandler OnFileDeleted;
        event EventHandler OnFileModified;
        void RefreshSimulationSystem();
        string GetFileConsistencyHash();
    }

    public class PersistenceManagerFacade
    {
        public static PersistenceManagerFacade Default { get; } = new PersistenceManagerFacade();

        public ISession OpenApplicationFile(string absoluteFilePath, bool suppressValidation = false)
        {
            return new OsaSession(absoluteFilePath, !suppressValidation);
        }
    }

    public class OsaSession : ISession
    {
        private readonly bool validate;
        private readonly FileSystemWatcher watcher;

        public OsaSession(string filePath, bool validate)
        {
            FilePath = Path.GetFullPath(filePath);
            this.validate = validate;
            RefreshSimulationSystem();
            watcher = new FileSystemWatcher(Path.GetDirectoryName(FilePath), Path.GetFileName(FilePath));
            watcher.Changed += (sender, e) => OnFileModified?.Invoke(this, EventArgs.Empty);
            watcher.Deleted += (sender, e) => OnFileDeleted?.Invoke(this, EventArgs.Empty);
            watcher.EnableRaisingEvents = true;
        }

        public event EventHandler OnFileDeleted;
        public event EventHandler OnFileModified;

        public string FilePath { get; private set; }
        public OsaSimulationSystem SimulationSystem { get; private set; }

        public void RefreshSimulationSystem()
        {
            SimulationSystem = OsaSimulationSystem.Load(FilePath, validate);
        }

        public string GetFileConsistencyHash()
        {
            return OsaSimulationSystem.Hash(FilePath);
        }

        public void Dispose()
        {
            watcher.Dispose();
        }
    }
}
