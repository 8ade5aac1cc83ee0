/*
 * Wraps a List<T> as a keyed group for list views and exposes the items through IList<T>, together
 * with display texts that fall back to the key's string form. The string-keyed subclass only
 * forwards its constructors. Among the list members, only RemoveAt raises a change notification,
 * for Count. Add, Insert, Clear, Remove, AddRange, Sort and the indexer change the list without
 * notifying, so bound views depend on the caller or on overrides of the virtual members.
 */
using LorleTec.Foundations;

using System;
using System.Collections;
using System.Collections.Generic;

namespace One.Common.ViewModels
{
    /// <summary>
    /// A group keyed by a string; it adds nothing beyond the two constructors.
    /// </summary>
    public class GroupedItemsViewModel<T> : GroupedItemsViewModel<string, T>
    {
        public GroupedItemsViewModel(string key)
            : base(key)
        {
        }

        public GroupedItemsViewModel(string key, IEnumerable<T> collection)
            : base(key, collection)
        {
        }
    }

    public class GroupedItemsViewModel<K, T> : ObservableObject, IList<T>
    {
        public K Key
        {
            get;
            protected set;
        }

        /// <summary>
        /// Backing list for every IList member. The constructor always assigns it, so it is never
        /// null after construction.
        /// </summary>
        protected List<T> entities;
        protected string text;
        protected string detailText;

        public virtual string Text
        {
            get
            {
                // Returns Key.ToString() while no text is set, and setting null brings that
                // fallback back. The fallback needs a non-null Key.
                return this.text ?? this.Key.ToString();
            }

            set
            {
                this.SetAndNotifyIfChanged(ref this.text, value, nameof(this.Text));
            }
        }

        public virtual string DetailText
        {
            get
            {
                return this.detailText;
            }

            set
            {
                this.SetAndNotifyIfChanged(ref this.detailText, value, nameof(this.DetailText));
            }
        }

        private string groupTotal;
        public virtual string GroupTotal
        {
            get
            {
                return this.groupTotal;
            }
            set
            {
                // Compares strings by value and notifies only when the value actually changes.
                if (this.groupTotal != value)
                {
                    this.groupTotal = value;
                    NotifyPropertyChanged(nameof(this.GroupTotal));
                }
            }
        }

        protected string shortText;

        public virtual string ShortText
        {
            get
            {
                // Uses the same key fallback as Text: a null shortText shows Key.ToString().
                return this.shortText ?? this.Key.ToString();
            }

            set
            {
                if (this.shortText != value)
                {
                    this.shortText = value;
                    this.NotifyPropertyChanged(nameof(this.ShortText));
                }
            }
        }

        public GroupedItemsViewModel(K key)
            : this(key, null)
        { }

        /// <summary>
        /// Copies the given items into a new list, so later changes to the source do not reach the
        /// group. A null collection gives an empty group.
        /// </summary>
        public GroupedItemsViewModel(K key, IEnumerable<T> collection)
        {
            this.Key = key;

            if (collection == null)
                this.entities = new List<T>();
            else
                this.entities = new List<T>(collection);
        }

        #region Unit of work of List

        /// <summary>
        /// List.AddRange throws on a null collection. The added items raise no Count notification.
        /// </summary>
        public void AddRange(IEnumerable<T> collection)
        {
            this.entities.AddRange(collection);
        }

        IEnumerator<T> IEnumerable<T>.GetEnumerator()
        {
            return this.entities.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.entities.GetEnumerator();
        }

        public int IndexOf(T item)
        {
            return this.entities.IndexOf(item);
        }

        public void Insert(int index, T item)
        {
            this.entities.Insert(index, item);
        }

        public virtual void RemoveAt(int index)
        {
            this.entities.RemoveAt(index);
            // This is the only mutator that reports the new Count.
            NotifyPropertyChanged(() => this.Count);
        }

        public T this[int index]
        {
            get
            {
                return this.entities[index];
            }
            set
            {
                this.entities[index] = value;
            }
        }

        public virtual void Add(T item)
        {
            this.entities.Add(item);
        }

        public virtual void Clear()
        {
            this.entities.Clear();
        }

        public bool Contains(T item)
        {
            return this.entities.Contains(item);
        }

        public void CopyTo(T[] array, int arrayIndex)
        {
            this.entities.CopyTo(array, arrayIndex);
        }

        public virtual bool Remove(T item)
        {
            return this.entities.Remove(item);
        }

        public int Count => this.entities.Count;

        /// <summary>
        /// The group always reports itself as writable.
        /// </summary>
        public bool IsReadOnly => false;

        /// <summary>
        /// Sorts in place with List.Sort, which is not stable: items that compare equal may change
        /// their order.
        /// </summary>
        public virtual void Sort(Comparison<T> comparison)
        {
            this.entities.Sort(comparison);
        }

        #endregion
    }
}
