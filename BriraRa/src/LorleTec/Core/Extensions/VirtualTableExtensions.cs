namespace LorleTec.Core.Extensions
{
    using LorleTec.Core.Data;
    using LorleTec.Core.Data.DatabaseSchema;
    using LorleTec.Core.Data.Virtual;
    using Common;
    using System;
    using System.Collections.Generic;
    using System.Data;
    using DataTable = LorleTec.Core.Data.Virtual.DataTable;

    /// <summary>
    /// Metodi di estensione per utilizzo delle virtual table del LorleTec.Foundations 
    /// </summary>
    public static class VirtualTableExtensions
    {
        /// <summary>
        /// Torna il valore del campo identificato da columnName anche se è DbNull 
        /// verrà tornanto il valore di default del tipo T
        /// </summary>
        /// <typeparam name="T">Tipo del campo</typeparam>
        /// <param name="row">riga da cui prendere il valore</param>
        /// <param name="columnName">nome dell'attributo</param>
        /// <returns>Il valore del campo attributo</returns>
        public static T Field<T>(this IKeyValuePair row, string columnName)
        {
            // Uses default(T) as the fallback, so a missing value becomes 0, false or null
            // depending on T.
            return Field<T>(row, columnName, default(T));
        }

        /// <summary>
        /// Torna il valore del campo identificato da columnName anche se è DbNull 
        /// verrà tornanto dbNullValue
        /// </summary>
        /// <typeparam name="T">Tipo del campo</typeparam>
        /// <param name="row">riga da cui prendere il valore</param>
        /// <param name="columnName">nome dell'attributo</param>
        /// <param name="dbNullValue">Valore da torbare in caso di DbNull </param>
        /// <returns>Il valore del campo attributo</returns>
        public static T Field<T>(this IKeyValuePair row, string columnName, T dbNullValue)
        {
            // A null reference or DBNull.Value is replaced by the fallback. Any other value goes
            // to the conversion as it is.
            object value = row[columnName];
            if ((value == null) || (value == DBNull.Value))
            {
                value = dbNullValue;
            }

            // The fallback also passes through the conversion, so it must be convertible to T like
            // any stored value.
            return Conversions.ChangeType<T>(value);
        }

        /// <summary>
        /// Torna il valore del campo identificato da columnName anche se è DbNull 
        /// verrà tornanto il valore di default del tipo T
        /// </summary>
        /// <typeparam name="T">Tipo del campo</typeparam>
        /// <param name="row">riga da cui prendere il valore</param>
        /// <param name="column">attributo</param>
        /// <returns>Il valore del campo attributo</returns>
        public static T Field<T>(this Row row, Column column)
        {
            // Same rule as the name-based overload, with the column given as an object instead of
            // a name.
            return Field<T>(row, column, default(T));
        }

        /// <summary>
        /// Torna il valore del campo identificato da columnName anche se è DbNull 
        /// verrà tornanto dbNullValue
        /// </summary>
        /// <typeparam name="T">Tipo del campo</typeparam>
        /// <param name="row">riga da cui prendere il valore</param>
        /// <param name="column">attributo</param>
        /// <param name="dbNullValue">Valore da torbare in caso di DbNull </param>
        /// <returns>Il valore del campo attributo</returns>
        public static T Field<T>(this Row row, Column column, T dbNullValue)
        {
            // Same as the name-based lookup: null or DBNull.Value is swapped for dbNullValue
            // before the conversion.
            object value = row[column];
            if ((value == null) || (value == DBNull.Value))
            {
                value = dbNullValue;
            }

            return Conversions.ChangeType<T>(value);
        }
        /// <summary>
        /// Memorizza il valore del campo identificato da column
        /// </summary>
        /// <typeparam name="T">Tipo del campo</typeparam>
        /// <param name="row">riga in cui memorizzare il valore</param>
        /// <param name="column">attributo</param>
        /// <param name="value">Valore da assegnare</param>
        public static void SetField<T>(this Row row, Column column, T value)
        {
            // Stores the value without looking up the schema, so the caller supplies the Column
            // object.
            row[column] = value;
        }

        /// <summary>
        /// Memorizza il valore del campo identificato da columnName
        /// </summary>
        /// <typeparam name="T">Tipo del valore</typeparam>
        /// <param name="row">riga in cui memorizzare il valore</param>
        /// <param name="columnName">nome dell'attributo</param>
        /// <param name="value">Valore da assegnare</param>
        public static void SetField<T>(this Row row, string columnName, T value)
        {
            // The name is resolved through the table schema. A row with no table or no schema
            // therefore can never find the column.
            Column column = null;
            if ((row.Table != null) && (row.Table.Schema != null))
            {
                column = row.Table.Schema.Columns[columnName];
            }

            // An unknown name throws rather than being ignored, so a misspelt column fails at
            // once. The table name in the message is null when there is no schema.
            if (column == null)
            {
                string tableName = null;
                if ((row.Table != null) && (row.Table.Schema != null))
                {
                    tableName = row.Table.Schema.Name;
                }

                throw new KeyNotFoundException(string.Format("Colonna '{0}' non trovata in '{1}'", columnName, tableName));
            }

            // The value is boxed and stored without any conversion to the column's type.
            row[column] = value;
        }

        /// <summary>
        /// Torna true se il valore del campo identificato da columnName è DbNull
        /// </summary>
        /// <param name="row">riga da cui prendere il valore</param>
        /// <param name="columnName">nome dell'attributo</param>
        /// <returns>il valore è NULL</returns>
        public static bool IsNull(this Row row, string columnName)
        {
            // Column resolution and the KeyNotFoundException match SetField by name.
            Column column = null;
            if ((row.Table != null) && (row.Table.Schema != null))
            {
                column = row.Table.Schema.Columns[columnName];
            }

            if (column == null)
            {
                string tableName = null;
                if ((row.Table != null) && (row.Table.Schema != null))
                {
                    tableName = row.Table.Schema.Name;
                }

                throw new KeyNotFoundException(string.Format("Colonna '{0}' non trovata in '{1}'", columnName, tableName));
            }

            // Counts both a null reference and DBNull.Value as null, because rows can hold either
            // one.
            return (row[column] == null) || (row[column] == DBNull.Value);
        }

        /// <summary>
        /// Carica una riga del dataTable leggendo dal database
        /// </summary>
        /// <param name="dataTable">Virtual table da caricare</param>
        /// <param name="dr">DataReader associato al risultato di una query</param>
        /// <returns>la riga caricata</returns>
        public static Row LoadRow(this DataTable dataTable, IDataReader dr)
        {
            // The default is strict: a table column missing from the query result throws.
            return LoadRow(dataTable, dr, true);
        }

        /// <summary>
        /// Torna l'elenco delle posizioni nel dataReader associate agli attributi di dataTable
        /// Valore predefinito -1 se il valore non è presente nel risultato dello statement 
        /// </summary>
        /// <param name="dataTable">DataTable</param>
        /// <param name="dr">DataReader</param>
        /// <param name="throwNonExistentColumns">
        /// Valore booleano che indica se generare eccezione se 
        /// gli attributi non sono presenti nel result set dello statement
        /// </param>
        /// <returns>elenco delle posizioni nel DataReader</returns>
        public static int[] GetOrdinals(this DataTable dataTable, IDataReader dr, bool throwNonExistentColumns)
        {
            // There is one slot per table column, in the order the columns are enumerated. LoadRow
            // reads the slots back by that same position.
            int[] ordinals = new int[dataTable.Columns.Count];
            int index = -1;
            foreach (Column column in dataTable.Columns)
            {
                try
                {
                    // The index moves forward before GetOrdinal, so the catch block writes to the
                    // slot of the column that failed.
                    index++;
                    ordinals[index] = dr.GetOrdinal(column.Name);
                }
                catch (Exception ex)
                {
                    // -1 marks a column that is absent from the result set. LoadRow skips those
                    // columns.
                    ordinals[index] = -1;
                    // Only the out-of-range exceptions mean "column not in result". With
                    // throwNonExistentColumns false, those columns stay at -1 and loading goes on.
                    if ((ex is IndexOutOfRangeException) || (ex is ArgumentOutOfRangeException))
                    {
                        if (throwNonExistentColumns)
                        {
                            throw new KeyNotFoundException(string.Format("Colonna '{0}' non trovata nella query di '{1}'", column.Name, dataTable.Schema.Name));
                        }
                    }
                    else
                    {
                        // Any other failure from the reader is always rethrown, wrapped with the
                        // column and table names.
                        throw new Exception(String.Format("Colonna '{0}' non trovata nella query di '{1}'", column.Name, dataTable.Schema.Name), ex);
                    }
                }
            }

            return ordinals;
        }

        /// <summary>
        /// Carica una riga del dataTable leggendo dal database
        /// </summary>
        /// <param name="dataTable">Virtual table da caricare</param>
        /// <param name="dr">DataReader associato al risultato di una query</param>
        /// <returns>la riga caricata</returns>
        /// <param name="throwNonExistentColumns">
        /// Valore booleano che indica se generare eccezione se 
        /// gli attributi non sono presenti nel result set dello statement
        /// </param>
        public static Row LoadRow(this DataTable dataTable, IDataReader dr, bool throwNonExistentColumns)
        {
            // Ordinals are worked out again on every call. When reading many rows, get them once
            // with GetOrdinals and use the int[] overload.
            return LoadRow(dataTable, dr, dataTable.GetOrdinals(dr, throwNonExistentColumns));
        }

        /// <summary>
        /// Carica una riga del dataTable leggendo dal database
        /// usando le posizioni indicate in ordinals
        /// </summary>
        /// <param name="dataTable">DataTable</param>
        /// <param name="dr">DataReader</param>
        /// <param name="ordinals">
        /// elenco numerico delle posizioni nel Data Reader in base agli attributi presenti nel dataTable
        /// </param>
        /// <returns>la riga caricata</returns>
        public static Row LoadRow(this DataTable dataTable, IDataReader dr, int[] ordinals)
        {
            // A new row is created for every call, even when no column gets a value.
            Row row = dataTable.Rows.New();
            int index = -1;
            foreach (Column column in dataTable.Columns)
            {
                index++;
                // ordinals must line up with dataTable.Columns position by position. For example,
                // ordinals {2, -1} fills the first column from reader field 2 and leaves the
                // second one untouched.
                int ordinal = ordinals[index];
                if (ordinal != -1)
                {
                    // Goes through the name-based SetField, so every column must also be found in
                    // the table schema or a KeyNotFoundException is thrown.
                    row.SetField(column.Name, dr.GetValue(ordinal));
                }
            }

            return row;
        }

        /// <summary>
        /// Torna l'elenco delle colonne in base agli attributi presenti negli array
        /// </summary>
        /// <param name="columns">Collezione attributi</param>
        /// <param name="includeList">
        /// Elenco di attributi da recuperare inlcusi per tipo di operazion
        /// </param>
        /// <param name="excludeList">Elenco di attributi da escludere</param>
        /// <returns>elenco attributi in base alle regole di filtro</returns>
        public static IEnumerable<Column> Filter(
            this ColumnCollection<Column> columns,
            string[] includeList,
            params string[] excludeList)
        {
            // The result keeps the order of the collection, not the order of includeList. Names
            // are compared without regard to case.
            List<Column> columnList = new List<Column>();
            foreach (Column column in columns)
            {
                foreach (string include in includeList)
                {
                    if (String.Compare(column.Name, include, true) == 0)
                    {
                        columnList.Add(column);
                        // The break adds each column at most once, even if includeList repeats its
                        // name.
                        break;
                    }
                }
            }

            // Exclusion runs after inclusion, so a name in both lists ends up excluded.
            foreach (string exclude in excludeList)
            {
                foreach (Column column in columnList)
                {
                    if (String.Compare(column.Name, exclude, true) == 0)
                    {
                        // The break right after Remove stops the enumeration of the list that was
                        // just modified. It also means each exclude entry removes at most one
                        // column.
                        columnList.Remove(column);
                        break;
                    }
                }
            }

            // Returns an empty sequence when nothing matches.
            return columnList;
        }
    }
}
