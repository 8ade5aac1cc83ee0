using System;
using System.Collections.Generic;

namespace LorleTec.Internal.Core.Data.DatabaseSchema
{
    /// <summary>
    /// A collection of columns (or indexes).
    /// </summary>
    public interface IColumnCollection<T> : ICollection<T>, IDisposable
        where T : IColumn
    {
    }
}
