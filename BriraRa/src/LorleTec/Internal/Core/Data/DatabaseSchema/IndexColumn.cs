/*
 * Wraps a schema Column with a sort order for use inside an index; its name is read from the
 * wrapped column, and the order starts ascending.
 */
namespace LorleTec.Internal.Core.Data.DatabaseSchema
{
    public class IndexColumn : IColumn
    {
        public Column Column
        {
            get;
            private set;
        }

        public Order Order
        {
            get;
            set;
        }

        public string Name
        {
            get
            {
                return this.Column.Name;
            }
        }

        public IndexColumn(Column column)
        {
            this.Column = column;
            this.Order = Order.Asc;
        }
    }
}
