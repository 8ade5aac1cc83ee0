/*
 * Keeps columns keyed by name, ignoring case, alongside a second dictionary that records each
 * column's zero-based position in order of addition. Add, the indexer setter, Remove and Clear
 * update both dictionaries together, so GetColumnIndex stays in step with the stored columns.
 * Remove renumbers every position after the removed one.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace LorleTec.Internal.Core.Data.DatabaseSchema
{
   public class ColumnCollection<T> : IColumnCollection<T>
       where T : IColumn
   {
        /// <summary>
        /// Holds the columns themselves; Count, both Contains methods, enumeration and CopyTo read
        /// only this dictionary.
        /// </summary>
        private Dictionary<string, T> columns;
        /// <summary>
        /// Maps each name to its position; Add, the indexer, Remove and Clear keep the positions
        /// running from 0 to Count - 1.
        /// </summary>
        private Dictionary<string, int> columnIndexes;

        public ColumnCollection()
        {
            // Lookups by name ignore case, for example "code" and "CODE" find the same column.
            columns = new Dictionary<string, T>(StringComparer.OrdinalIgnoreCase);
            columnIndexes = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
        }

        #region IColumnCollection(of T) Members

        public T this[string name]
        {
            get
            {
                T column;
                // A missing name gives default(T), null for reference types, instead of throwing.
                if (columns.TryGetValue(name, out column)) { return column; }
                else { return default(T); }
            }
            set
            {
                // Only a new name gets a position, at the end; replacing an existing column keeps
                // its old position.
                if (!columns.ContainsKey(name)) { columnIndexes[name] = columns.Count; }
                columns[name] = value;
            }
        }

        public bool Contains(string columnName)
        {
            return columns.ContainsKey(columnName);
        }

        public int GetColumnIndex(string columnName)
        {
            int index;
            // -1 marks a name that is not in the collection.
            if (!columnIndexes.TryGetValue(columnName, out index)) { index = -1; }
            return index;
        }

        #endregion

        #region ICollection(of T) Members

        public int Count
        {
            get { return columns.Count; }
        }

        public bool IsReadOnly
        {
            get { return false; }
        }

        public void Add(T item)
        {
            // The position is the count before the insert, so indexes follow the order of
            // addition. Remove shifts the later indexes down, and adding a duplicate name
            // throws.
            this.columnIndexes.Add(item.Name, this.columns.Count);
            this.columns.Add(item.Name, item);
        }

        public void Clear()
        {
            this.columnIndexes.Clear();
            this.columns.Clear();
        }

        public bool Contains(T item)
        {
            return columns.ContainsKey(item.Name);
        }

        public void CopyTo(T[] array, int arrayIndex)
        {
            columns.Values.CopyTo(array, arrayIndex);
        }

        #endregion

        #region IDisposable Members

        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// Only columns is cleared here; columnIndexes keeps its entries.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                columns.Clear();
            }
        }

        #endregion

        #region IEnumerable(of T) Members

        public IEnumerator<T> GetEnumerator()
        {
            return columns.Values.GetEnumerator();
        }

        public bool Remove(T item)
        {
            int index;
            if (this.columnIndexes.TryGetValue(item.Name, out index))
            {
                // The keys are copied to a list because the loop changes dictionary entries while
                // walking them; with A=0, B=1, C=2, removing B moves C to 1.
                foreach (var name in new List<string>(this.columnIndexes.Keys))
                    if (this.columnIndexes[name] > index) { this.columnIndexes[name]--; }
            }
            this.columnIndexes.Remove(item.Name);
            // Returns false when no column has the item's name, in which case the index removal
            // above changes nothing.
            return this.columns.Remove(item.Name);
        }

        #endregion

        #region IEnumerable Members

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }

        #endregion
    }
}
