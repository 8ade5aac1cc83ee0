/*
 * An enumerable collection that creates, adds and counts rows; Row here is a type parameter, not a
 * concrete class.
 */
using System.Collections;
using System.Collections.Generic;

namespace LorleTec.Core.Data.Virtual
{
    public interface IRowCollection<Row> : IEnumerable<Row>, IEnumerable
    {
        Row New();

        void Add(Row row);

        int Count { get; }
    }
}
