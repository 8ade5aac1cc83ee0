/*
 * Wraps a table column for an index, taking its name from that column and sorting ascending unless
 * Order is changed.
 */
namespace LorleTec.Core.Data.DatabaseSchema
{
    public class IndexColumn : IColumn
    {
        public Column Column { get; private set; }

        public Order Order { get; set; }

        public string Name
        {
            get { return this.Column.Name; }
        }

        public IndexColumn(Column column)
        {
            this.Column = column;
            this.Order = Order.Asc;
        }
    }
}
