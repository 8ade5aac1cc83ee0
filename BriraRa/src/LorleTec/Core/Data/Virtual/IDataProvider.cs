/*
 * Describes a disposable row source with a table schema: it hands out enumerators over rows for a
 * given RowCollection, accepts added rows and reports a row count.
 */
using System;
using System.Collections.Generic;
using LorleTec.Core.Data.DatabaseSchema;

namespace LorleTec.Core.Data.Virtual
{
    public interface IDataProvider : IDisposable
    {
        TableSchema Schema
        {

            get;
        }

        IEnumerator<Row> CreateEnumerator(RowCollection rowColl);

        void AddRow(Row row);

        int RowCount { get; }
    }
}
