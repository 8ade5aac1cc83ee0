using System;
using System.Collections.Generic;

namespace LorleTec.Internal.Core.Data.DatabaseSchema
{
    /// <summary>
    /// A collection of columns (or indexes) looked up by name, ignoring case.
    /// </summary>
    public interface IColumnCollection<T> : ICollection<T>, IDisposable
        where T : IColumn
    {
        T this[string name] { get; set; }

        bool Contains(string columnName);

        int GetColumnIndex(string columnName);
    }
}
