/*
 * Builds a two-row System.Data table with several column types, copies its rows through a data
 * reader into a virtual table on a memory provider, and serializes them to a UTF-8 text file
 * without a byte-order mark. The file is then read back through a text-reader provider and each
 * value is compared with the source. Guids come back as byte arrays and nulls as null. The test
 * also reads the file without its trailing newline and checks that column positions stay distinct
 * after a schema edit.
 */
using System.Data;
using System.Text;
using LorleTec.Internal.Core.Data.DatabaseSchema;
using LorleTec.Internal.Core.Data.Serializer;
using LorleTec.Internal.Core.Data.Virtual;
using LorleTec.Internal.Core.Extensions;
using VirtualDataTable = LorleTec.Internal.Core.Data.Virtual.DataTable;

namespace BriraRa.Tests;

public class VirtualTableTests
{
    /// <summary>
    /// The second row holds edge values: a quote and a comma inside text, the minimum date, an
    /// empty guid and a null byte array.
    /// </summary>
    static System.Data.DataTable Source()
    {
        var t = new System.Data.DataTable("TbIva");
        t.Columns.Add("Az", typeof(short));
        t.Columns.Add("Cod", typeof(string));
        t.Columns.Add("Aliq", typeof(decimal));
        t.Columns.Add("DataIns", typeof(DateTime));
        t.Columns.Add("Guid", typeof(Guid));
        t.Columns.Add("Esente", typeof(bool));
        t.Columns.Add("Logo", typeof(byte[]));
        t.Rows.Add((short)1, "22", 22.5m, new DateTime(2026, 12, 31, 10, 0, 0, 250), Guid.Parse("0f8fad5b-d9cb-469f-a165-70867728950e"), false, new byte[] { 1, 2, 255 });
        t.Rows.Add((short)1, "N \"8\", art.", 0m, DateTime.MinValue, Guid.Empty, true, DBNull.Value);
        return t;
    }

    [Fact]
    public void RowsLoadedFromAReaderAreWrittenAndReadBackWithTheirTypes()
    {
        var source = Source();
        var path = Path.GetTempFileName();
        // The same reader is handed to the provider and then advanced by the loop, which loads
        // each current row.
        using (var reader = source.CreateDataReader())
        using (var table = new VirtualDataTable(new MemoryDataProvider(reader, "TbIva")))
        {
            while (reader.Read())
                table.Rows.Add(table.LoadRow(reader));
            Assert.Equal(2, table.Rows.Count);
            // The writer is disposed when the block ends, so the file is flushed and closed before
            // it is read back.
            using var writer = new StreamWriter(new FileStream(path, FileMode.Create), new UTF8Encoding(false));
            Assert.Equal(2, TextFileSerializer.Serialize(table, writer));
        }

        using var read = new VirtualDataTable(new TextReaderDataProvider(path));
        var rows = read.Rows.ToList();
        Assert.Equal(2, rows.Count);
        for (int i = 0; i < 2; i++)
            foreach (DataColumn column in source.Columns)
                if (column.DataType == typeof(Guid))   // guids are read back as their 16 bytes
                    Assert.Equal(source.Rows[i][column], new Guid((byte[])rows[i][column.ColumnName]));
                else
                    Assert.Equal(source.Rows[i].IsNull(column) ? null : source.Rows[i][column], rows[i][column.ColumnName]);
        Assert.IsType<short>(rows[0]["Az"]);
        Assert.True(rows[1].IsNull("Logo"));

        File.WriteAllText(path, File.ReadAllText(path).TrimEnd('\n'));   // a last record with no newline after it
        Assert.Equal(2, new VirtualDataTable(new TextReaderDataProvider(path)).Rows.ToList().Count);

        // A column removed from a schema leaves every later column a position of its own.
        var columns = read.Schema.Columns;
        columns.Remove(columns["Cod"]);
        columns.Add(new Column("Note"));
        // Equal counts mean no two column names share an index.
        Assert.Equal(columns.Count, columns.Select(column => columns.GetColumnIndex(column.Name)).Distinct().Count());

        // A nullable enum is stored as its underlying type.
        Assert.Equal(StorageType.Int8, StorageTypeFactory.FromNetType(typeof(BriraRa.Constants.TipoScaden?)));
    }
}
