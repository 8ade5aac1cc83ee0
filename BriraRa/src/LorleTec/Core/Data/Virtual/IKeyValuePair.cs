/*
 * Reads values by column name, with HasColumn telling whether a name is present.
 */
namespace LorleTec.Core.Data.Virtual
{
    public interface IKeyValuePair
    {
        object this[string columnName] { get; }

        bool HasColumn(string columnName);
    }
}
