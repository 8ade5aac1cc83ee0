/*
 * Two sort directions; Asc is declared first, so it has value zero.
 */
namespace LorleTec.Core.Data.DatabaseSchema
{
    public enum Order
    {
        Asc,
        Desc
    }

}
