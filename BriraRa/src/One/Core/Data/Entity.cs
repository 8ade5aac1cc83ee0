/*
 * Base class for persisted objects that tracks whether the object exists in storage, the storage
 * it is bound to, and a nesting depth that silences change notification during initialization.
 * SaveCompleted and DeleteCompleted keep Exists in step with storage operations. CopyTo copies
 * values using the EntityMetadata of the source or target type, with CopyMode flags choosing what
 * is copied. CompareTo orders entities by their ToString text.
 */
using System;
using System.Reflection;
using System.Runtime.CompilerServices;
using LorleTec.Foundations;

namespace One.Core.Data
{
    public abstract class Entity : ObservableObject, ISupportInitialize, IComparable
    {
        protected ILocalStorage storage;
        /// <summary>
        /// Nesting depth of BeginInit calls; Initializing is true while it is above zero, so
        /// BeginInit and EndInit must be called in pairs.
        /// </summary>
        protected int initCounter;

        public virtual void BeginInit()
        {
            initCounter++;
        }

        public virtual void EndInit()
        {
            initCounter--;
        }

        public bool Exists { get; set; }

        public bool Initializing
        {
            get { return initCounter > 0; }
        }

        public virtual void BindTo(ILocalStorage storage)
        {
            this.storage = storage;
        }

        public virtual void SaveCompleted(ILocalStorage storage)
        {
            Exists = true;
            // When the entity also keeps original values, the save refreshes that snapshot with
            // every kind of data via CopyMode.All.
            var originalValues = this as IOriginalValues<Entity>;
                if (originalValues != null)
                    CopyTo(originalValues.OriginalValue, CopyMode.All);
        }

        public virtual void DeleteCompleted(ILocalStorage storage)
        {
            Exists = false;
        }

        public virtual void CopyTo(Entity target, CopyMode copyMode = CopyMode.Data)
        {
            // An unbound target takes this entity's storage; an already bound target keeps its
            // own.
            if (target.storage == null)
                target.BindTo(storage);

            var targetType = target.GetType();
            var myType = GetType();
            EntityMetadata ent;
            // If the target is the same type as this entity or derives from it, this type's
            // metadata is used; otherwise the target type's metadata is used.
            if (myType.GetTypeInfo().IsAssignableFrom(targetType.GetTypeInfo()))
                ent = EntityMetadata.GetMetadata(myType);
            else ent = EntityMetadata.GetMetadata(targetType);

            // Each flag is tested on its own, so a mode combining several flags runs each of the
            // blocks below.
            if ((copyMode & CopyMode.Metadata) == CopyMode.Metadata)
                target.Exists = Exists;

            if ((copyMode & CopyMode.PrimaryKey) == CopyMode.PrimaryKey)
            {
                object source, dest;
                // With a composite key, key values are read from and written to the object held by
                // that property on each entity, not the entities themselves.
                if (ent.CompositeKeyProperty != null)
                {
                    source = ent.CompositeKeyProperty.GetValue(this);
                    dest = ent.CompositeKeyProperty.GetValue(target);
                }
                else
                {
                    source = this;
                    dest = target;
                }
                
                foreach (FieldMetadata f in ent.PrimaryKeyFields)
                    f.PropertyInfo.SetValue(dest, f.PropertyInfo.GetValue(source));
            }

            // Data copies only the Fields list; key properties registered through KeyProperty sit
            // in PrimaryKeyFields and are copied only when the PrimaryKey flag is set.
            if ((copyMode & CopyMode.Data) == CopyMode.Data)
                foreach (FieldMetadata f in ent.Fields)
                    f.PropertyInfo.SetValue(target, f.PropertyInfo.GetValue(this));
        }

        protected override bool SetAndNotifyIfChanged<T>(ref T propertyValue, T proposedValue,
            [CallerMemberName] string propertyName = null)
        {
            // While initializing, the value is stored but no notification is raised and false is
            // returned, even if the value changed.
            if (Initializing)
            {
                propertyValue = proposedValue;
                return false;
            }

            return base.SetAndNotifyIfChanged(ref propertyValue, proposedValue, propertyName);
        }

        public int CompareTo(object obj)
        {
            // A non-null entity always sorts before null.
            if (obj == null)
                return -1;

            return string.Compare(ToString(), obj.ToString());
        }
    }
}
