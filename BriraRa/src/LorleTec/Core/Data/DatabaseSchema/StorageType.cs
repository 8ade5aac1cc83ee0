/*
 * Lists storage types for column values: ANSI and Unicode text as char, string and long text, then
 * boolean, sized integers, floating point, decimal, date, binary and Guid, numbered from zero.
 */
namespace LorleTec.Core.Data.DatabaseSchema
{
    public enum StorageType
    {
        AnsiChar
        , AnsiString
        , AnsiLongText
        , Char
        , LongText
        , String
        , Boolean
        , Int8
        , Int16
        , Int32
        , Int64
        , Single
        , Double
        , Decimal
        , DateTime
        , Binary
        , Guid
    };

}
