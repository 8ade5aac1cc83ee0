/*
 * Grouped view models for documents. The one-parameter form fixes the key type to string, and the
 * two-parameter form keeps its own list of items and a RowSpan that starts at 1 and raises change
 * notification.
 */
using System.Collections.Generic;
using LorleTec.Foundations;

namespace One.Common.ViewModels
{
    public class DocumentGroupedItemsViewModel<T> : DocumentGroupedItemsViewModel<string, T>
    {
        #region Constructors

        public DocumentGroupedItemsViewModel(string key)
            : base(key)
        {

        }

        public DocumentGroupedItemsViewModel(string key, IEnumerable<T> collection)
            : base(key, collection)
        {
        }

        #endregion
    }

    public class DocumentGroupedItemsViewModel<K, T> : GroupedItemsViewModel<K, T>
    {
        #region Constructors

        public DocumentGroupedItemsViewModel(K key)
            : base(key, null)
        {

        }

        /// <summary>
        /// Copies the given items into a new list, so later changes to the caller's collection
        /// don't reach entities; null gives an empty list. The key-only constructor passes null to
        /// the base and does not run this body.
        /// </summary>
        public DocumentGroupedItemsViewModel(K key, IEnumerable<T> collection)
            : base(key, collection)
        {
            this.Key = key;

            if (collection == null)
                entities = new List<T>();
            else
                entities = new List<T>(collection);
        }
        #endregion


        protected int rowSpan = 1;

        public int RowSpan
        {
            get { return this.rowSpan; }
            set { this.SetAndNotifyIfChanged(ref rowSpan, value); }
        }
    }
}
