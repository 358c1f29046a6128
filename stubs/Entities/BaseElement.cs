// Stand-in for the host's entity foundation (outside this component).
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using torneTec.SystemDesk.Entities.Projects;
using torneTec.SystemDesk.Entities.Systems;

namespace torneTec.SystemDesk.Entities.EntityFoundation.Core
{
    public class BaseElement : INotifyPropertyChanged
    {
        private static readonly Dictionary<Guid, BaseElement> registry = new Dictionary<Guid, BaseElement>();
        private string name;

        public BaseElement()
        {
            Id = Guid.NewGuid();
            lock (registry)
            {
                registry[Id] = this;
            }
        }

        public BaseElement(BaseElement owner) : this()
        {
            Owner = owner;
        }

        public event EventHandler NotifyDeleted;
        public event PropertyChangedEventHandler PropertyChanged;

        public Guid Id { get; private set; }
        public BaseElement Owner { get; set; }
        public bool IsDeleted { get; private set; }

        public string Name
        {
            get { return name; }
            set
            {
                name = value;
                OnPropertyChanged("Name");
            }
        }

        public SystemValue OwnerSystemValue
        {
            get { return Ancestor<SystemValue>(); }
        }

        public Project GetProject()
        {
            return Ancestor<Project>();
        }

        internal T Ancestor<T>() where T : BaseElement
        {
            for (BaseElement e = Owner; e != null; e = e.Owner)
            {
                if (e is T)
                {
                    return (T)e;
                }
            }
            return null;
        }

        public virtual void Delete()
        {
            IsDeleted = true;
            lock (registry)
            {
                registry.Remove(Id);
            }
            NotifyDeleted?.Invoke(this, EventArgs.Empty);
        }

        public virtual BaseElement DeepCopy()
        {
            BaseElement copy = (BaseElement)MemberwiseClone();
            copy.Id = Guid.NewGuid();
            copy.IsDeleted = false;
            copy.NotifyDeleted = null;
            copy.PropertyChanged = null;
            lock (registry)
            {
                registry[copy.Id] = copy;
            }
            return copy;
        }

        public bool TryGetName(out string name)
        {
            name = Name;
            return name != null;
        }

        public bool TrySetName(string name)
        {
            List<BaseElement> all;
            lock (registry)
            {
                all = registry.Values.ToList();
            }
            if (all.Any(e => e != this && e.Owner == Owner && e.GetType() == GetType() && e.Name == name))
            {
                return false;
            }
            Name = name;
            return true;
        }

        public static BaseElement GetObject(Type type, Guid id)
        {
            BaseElement element;
            lock (registry)
            {
                registry.TryGetValue(id, out element);
            }
            return element != null && !element.IsDeleted && type.IsInstanceOfType(element) ? element : null;
        }

        protected void OnPropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}

namespace torneTec.SystemDesk.Entities.EntityFoundation.Collections
{
    using torneTec.SystemDesk.Entities.EntityFoundation.Core;

    public class OrderedEntityList<T> : Collection<T> where T : BaseElement
    {
        protected override void InsertItem(int index, T item)
        {
            base.InsertItem(index, item);
            item.NotifyDeleted += OnItemDeleted;
        }

        protected override void RemoveItem(int index)
        {
            this[index].NotifyDeleted -= OnItemDeleted;
            base.RemoveItem(index);
        }

        protected override void ClearItems()
        {
            foreach (T item in this)
            {
                item.NotifyDeleted -= OnItemDeleted;
            }
            base.ClearItems();
        }

        internal OrderedEntityList<T> CopyFor(BaseElement owner)
        {
            OrderedEntityList<T> list = new OrderedEntityList<T>();
            foreach (T item in this)
            {
                T copy = (T)item.DeepCopy();
                copy.Owner = owner;
                list.Add(copy);
            }
            return list;
        }

        private void OnItemDeleted(object sender, EventArgs e)
        {
            Remove((T)sender);
        }
    }
}

namespace torneTec.SystemDesk.Entities.EntityFoundation.TypedElements
{
    using torneTec.SystemDesk.Entities.EntityFoundation.Core;

    public enum MathQuantity
    {
        OneValue,
        Vector
    }

    public class ValueElement : BaseElement
    {
        public ValueElement()
        {
        }

        public ValueElement(BaseElement owner) : base(owner)
        {
        }
    }
}
