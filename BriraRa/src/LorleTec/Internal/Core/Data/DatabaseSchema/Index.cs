/*
 * Named index that holds an ordered collection of IndexColumn entries; the parameterless
 * constructor gives an empty name.
 */
using System;

namespace LorleTec.Internal.Core.Data.DatabaseSchema
{
    public class Index : IColumn
    {
        public string Name { get; internal set; }
        public ColumnCollection<IndexColumn> Columns { get; private set; }
        public Index() : this("") { }
        public Index(string name)
        {
            this.Name = name;
            this.Columns = new ColumnCollection<IndexColumn>();
        }
    }
}
