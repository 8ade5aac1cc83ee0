/*
 * An index is named like a column and holds its own name-keyed collection of index columns; the
 * parameterless form uses an empty name.
 */
namespace LorleTec.Core.Data.DatabaseSchema
{
    public class Index : IColumn
    {
        public string Name { get; internal set; }

        public ColumnCollection<IndexColumn> Columns { get; private set; }

        public Index()
			: this("")
        {
        }

        public Index(string name)
        {
            this.Name = name;
            this.Columns = new ColumnCollection<IndexColumn>();
        }
    }
}
