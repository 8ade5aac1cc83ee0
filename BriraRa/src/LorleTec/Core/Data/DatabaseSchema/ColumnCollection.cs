/*
 * Keeps schema items by name, ignoring case, and also records each name's position in order of
 * addition so callers can look up a column index. Two dictionaries hold these. Add, the indexer
 * setter, Remove and Clear update both so positions stay 0 to Count-1.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace LorleTec.Core.Data.DatabaseSchema
{
    public class ColumnCollection<T> : ICollection<T>, IColumnCollection<T>, IDisposable where T: IColumn
    {
        private Dictionary<string, T> columns;
        private Dictionary<string, int> columnIndexes;

        public ColumnCollection()
        {
            this.columns = new Dictionary<string, T>(StringComparer.OrdinalIgnoreCase);
            this.columnIndexes = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Returns default(T), null for these classes, for an unknown name instead of throwing. The
        /// setter gives a new name the next position.
        /// </summary>
        public T this[string name]
        {
            get
            {
                T result;
                if (this.columns.TryGetValue(name, out result))
                    return result;
                else
                    return default(T);
            }
            set
            {
                // Replacing an item under an existing name keeps its position.
                if (!this.columns.ContainsKey(name))
                    this.columnIndexes[name] = this.columns.Count;
                this.columns[name] = value;
            }
        }

        public bool Contains(string columnName)
        {
            return this.columns.ContainsKey(columnName);
        }

        public int GetColumnIndex(string columnName)
        {
            int index;
            // An unknown name gives -1.
            if (!this.columnIndexes.TryGetValue(columnName, out index))
                index = -1;
            return index;
        }

        #region ICollection Members

        public int Count
        {
            get { return this.columns.Count; }
        }

        public bool IsReadOnly
        {
            get { return false; }
        }

        #region Default ICollection Methods
        /// <summary>
        /// A name already present in any case makes Dictionary.Add throw on the index dictionary
        /// first, so neither dictionary changes.
        /// </summary>
        public void Add(T item)
        {
            this.columnIndexes.Add(item.Name, this.columns.Count);
            this.columns.Add(item.Name, item);
        }

        public void Clear()
        {
            this.columnIndexes.Clear();
            this.columns.Clear();
        }

        /// <summary>
        /// Matches by name only, so a different item with the same name counts as contained.
        /// </summary>
        public bool Contains(T item)
        {
            return this.columns.ContainsKey(item.Name);
        }

        public void CopyTo(T[] array, int arrayIndex)
        {
            this.columns.Values.CopyTo(array, arrayIndex);
        }

        /// <summary>
        /// Positions of later items are shifted down, so GetColumnIndex never repeats a position.
        /// </summary>
        public bool Remove(T item)
        {
            int index;
            if (this.columnIndexes.TryGetValue(item.Name, out index))
            {
                // Walks a copy of the keys while lowering positions in the dictionary itself; with
                // A at 0, B at 1 and C at 2, removing A leaves B at 0 and C at 1.
                foreach (var name in new List<string>(this.columnIndexes.Keys))
                    if (this.columnIndexes[name] > index) { this.columnIndexes[name]--; }
            }
            this.columnIndexes.Remove(item.Name);
            // A name that is absent leaves both dictionaries unchanged and returns false.
            return this.columns.Remove(item.Name);
        }
        #endregion
        #endregion

        #region IDisposable Members

        public void Dispose()
        {
            this.Dispose(true);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Release managed resources
                this.columns.Clear();
            }
        }

        #endregion

        #region IEnumerable Members

        public IEnumerator<T> GetEnumerator()
        {
            return this.columns.Values.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }
        #endregion
    }
}
