// Stand-in for the host's software architecture entities (outside this component).
using System;
using System.Collections.Generic;
using System.IO;
using torneTec.SystemDesk.Entities.EntityFoundation.Collections;
using torneTec.SystemDesk.Entities.EntityFoundation.Core;
using torneTec.SystemDesk.Entities.EntityFoundation.TypedElements;
using torneTec.SystemDesk.Entities.SoftwareSystems.SoftwareComponent;

namespace torneTec.SystemDesk.Entities.SoftwareSystems
{
    public class SoftwareSystem : CompositionValue
    {
        public SoftwareSystem(BaseElement owner) : base(owner)
        {
        }
    }

    public static class SoftwareSystemTreeNode
    {
        public static Action<object> AddVfbContextMenu { get; set; }
    }
}

namespace torneTec.SystemDesk.Entities.SoftwareSystems.SoftwareComponent
{
    public class CompositionType : BaseElement
    {
        public CompositionType(BaseElement owner) : base(owner)
        {
        }
    }

    public class AtomicSoftwareComponentType : BaseElement
    {
        public AtomicSoftwareComponentType(BaseElement owner) : base(owner)
        {
        }
    }

    public class CompositionValue : ValueElement
    {
        public CompositionValue(BaseElement owner) : base(owner)
        {
            Components = new OrderedEntityList<BaseElement>();
        }

        public CompositionType Type { get; set; }
        public OrderedEntityList<BaseElement> Components { get; private set; }

        public CompositionValue AddNewCompositionValue()
        {
            CompositionValue composition = new CompositionValue(this);
            Components.Add(composition);
            return composition;
        }

        public CompositionValue AddNewCompositionValueInstance(CompositionType type)
        {
            CompositionValue composition = AddNewCompositionValue();
            composition.Type = type;
            composition.Name = type.Name;
            return composition;
        }

        public AtomicSoftwareComponentValue AddNewSoftwareComponentValueInstance(AtomicSoftwareComponentType type)
        {
            AtomicSoftwareComponentValue component = new AtomicSoftwareComponentValue(this) { Name = type.Name };
            Components.Add(component);
            return component;
        }

        public override BaseElement DeepCopy()
        {
            CompositionValue copy = (CompositionValue)base.DeepCopy();
            copy.Components = Components.CopyFor(copy);
            return copy;
        }
    }
}

namespace torneTec.SystemDesk.Entities.SoftwareSystems.IdeConfiguration
{
    public class IdeProjectConfig : BaseElement
    {
        private string workingDirectory;

        public IdeProjectConfig(BaseElement owner) : base(owner)
        {
        }

        public string WorkingDirectory
        {
            get { return workingDirectory; }
            set
            {
                workingDirectory = value;
                OnPropertyChanged("WorkingDirectory");
            }
        }
    }
}

namespace torneTec.SystemDesk.Entities.SoftwareSystems.Implementation
{
    public class CodeFileUri
    {
        public CodeFileUri(Uri uri)
        {
            URIdentifier = uri;
        }

        public Uri URIdentifier { get; private set; }

        public string GetAbsolutePath()
        {
            return URIdentifier != null && URIdentifier.IsAbsoluteUri && URIdentifier.IsFile && File.Exists(URIdentifier.LocalPath) ? URIdentifier.LocalPath : string.Empty;
        }
    }

    public class CodeDescriptor
    {
        public CodeDescriptor()
        {
            CodeFileURIs = new List<CodeFileUri>();
        }

        public List<CodeFileUri> CodeFileURIs { get; private set; }
    }

    public class ImplementationValue
    {
        public ImplementationValue()
        {
            CodeDescriptors = new List<CodeDescriptor>();
        }

        public string WorkingDirectory { get; set; }
        public List<CodeDescriptor> CodeDescriptors { get; private set; }
    }
}
