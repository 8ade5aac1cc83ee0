/*
 * Requires only a read-only column name of implementers.
 */
namespace LorleTec.Core.Data.DatabaseSchema
{
    public interface IColumn
    {
        string Name { get; }
    }



}
