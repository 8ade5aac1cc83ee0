/*
 * Translates between three forms of a column's storage kind: short text ids such as "int32", .NET
 * types and StorageType values. Four dictionaries, filled once in the static constructor, hold the
 * mappings. StorageTypeFactory reads the forward maps and the extension methods read the reverse
 * ones, and a lookup with no entry throws NotSupportedException. Parse turns the text of one field
 * into a value of the matching kind.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using LorleTec.Core;

namespace LorleTec.Internal.Core.Data.DatabaseSchema
{
    /// <summary>
    /// Resolves storage types from their textual type ids and from .NET types. An unknown id or
    /// type throws NotSupportedException.
    /// </summary>
    public static class StorageTypeFactory
    {
        public static StorageType FromTypeId(string storageTypeId)
        {
            // The map uses the default case-sensitive comparer, so "int32" resolves but "Int32"
            // throws.
            if (!StorageTypeExtensions.TypeIdToStorageTypeMap.TryGetValue(storageTypeId, out var storageType))
            {
                throw new NotSupportedException(string.Format("StorageTypeId {0} non supportato", storageTypeId));
            }

            return storageType;
        }

        public static StorageType FromNetType(Type type)
        {
            // A nullable type is unwrapped first; an enum is mapped through its underlying integer type.
            if (Nullable.GetUnderlyingType(type) != null) { type = Nullable.GetUnderlyingType(type); }
            // Both steps can apply, so a nullable enum declared over byte is unwrapped to the
            // enum, then to byte, and maps to Int8.
            if (type.IsEnum) { type = Enum.GetUnderlyingType(type); }

            // Among integer types only byte, short, int and long are mapped, so sbyte, ushort,
            // uint, ulong and enums over them throw.
            if (!StorageTypeExtensions.NetTypeToStorageTypeMap.TryGetValue(type, out var storageType))
            {
                throw new NotSupportedException(string.Format("Type {0} non supportato", type));
            }

            return storageType;
        }
    }

    public static class StorageTypeExtensions
    {
        internal static Dictionary<string, StorageType> TypeIdToStorageTypeMap;
        internal static Dictionary<StorageType, string> StorageTypeToTypeIdMap;
        internal static Dictionary<Type, StorageType> NetTypeToStorageTypeMap;
        /// <summary>
        /// Unlike the reverse id map, this one also holds the ANSI and long-text kinds, so
        /// ToNetType accepts more kinds than FromNetType can return.
        /// </summary>
        internal static Dictionary<StorageType, Type> StorageTypeToNetType;

        static StorageTypeExtensions()
        {
            TypeIdToStorageTypeMap = new Dictionary<string, StorageType>();
            StorageTypeToTypeIdMap = new Dictionary<StorageType, string>();
            NetTypeToStorageTypeMap = new Dictionary<Type, StorageType>();
            StorageTypeToNetType = new Dictionary<StorageType, Type>();

            TypeIdToStorageTypeMap.Add("ansi-string", StorageType.AnsiString);
            TypeIdToStorageTypeMap.Add("ansi-char", StorageType.AnsiChar);
            TypeIdToStorageTypeMap.Add("ansi-text", StorageType.AnsiLongText);
            TypeIdToStorageTypeMap.Add("char", StorageType.Char);
            TypeIdToStorageTypeMap.Add("text", StorageType.LongText);
            TypeIdToStorageTypeMap.Add("string", StorageType.String);

            TypeIdToStorageTypeMap.Add("bool", StorageType.Boolean);

            // Int8 pairs with byte below, so Parse reads it as 0 to 255, not as a signed byte.
            TypeIdToStorageTypeMap.Add("int8", StorageType.Int8);
            TypeIdToStorageTypeMap.Add("int16", StorageType.Int16);
            TypeIdToStorageTypeMap.Add("int32", StorageType.Int32);
            TypeIdToStorageTypeMap.Add("int64", StorageType.Int64);

            TypeIdToStorageTypeMap.Add("single", StorageType.Single);
            TypeIdToStorageTypeMap.Add("double", StorageType.Double);
            TypeIdToStorageTypeMap.Add("decimal", StorageType.Decimal);

            TypeIdToStorageTypeMap.Add("datetime", StorageType.DateTime);

            TypeIdToStorageTypeMap.Add("bytearray", StorageType.Binary);
            TypeIdToStorageTypeMap.Add("guid", StorageType.Guid);

            // Each type id maps to a distinct StorageType, so the reverse map can never hit a
            // duplicate key.
            foreach (System.Collections.Generic.KeyValuePair<string, StorageType> kvp in TypeIdToStorageTypeMap)
            {
                StorageTypeToTypeIdMap.Add(kvp.Value, kvp.Key);
            }

            // No two keys here may share a StorageType, because the reverse loop adds each value
            // as a key and Add throws on a duplicate.
            NetTypeToStorageTypeMap.Add(typeof(char), StorageType.Char);
            NetTypeToStorageTypeMap.Add(typeof(string), StorageType.String);

            NetTypeToStorageTypeMap.Add(typeof(bool), StorageType.Boolean);

            NetTypeToStorageTypeMap.Add(typeof(byte), StorageType.Int8);
            NetTypeToStorageTypeMap.Add(typeof(short), StorageType.Int16);
            NetTypeToStorageTypeMap.Add(typeof(int), StorageType.Int32);
            NetTypeToStorageTypeMap.Add(typeof(long), StorageType.Int64);

            NetTypeToStorageTypeMap.Add(typeof(float), StorageType.Single);
            NetTypeToStorageTypeMap.Add(typeof(double), StorageType.Double);
            NetTypeToStorageTypeMap.Add(typeof(decimal), StorageType.Decimal);

            NetTypeToStorageTypeMap.Add(typeof(DateTime), StorageType.DateTime);

            NetTypeToStorageTypeMap.Add(typeof(byte[]), StorageType.Binary);
            NetTypeToStorageTypeMap.Add(typeof(Guid), StorageType.Guid);

            foreach (var kvp in NetTypeToStorageTypeMap) { StorageTypeToNetType.Add(kvp.Value, kvp.Key); }

            // The ANSI and long-text kinds share .NET types with other kinds, so they are added
            // only to the map from storage type to .NET type.
            StorageTypeToNetType.Add(StorageType.AnsiString, typeof(string));
            StorageTypeToNetType.Add(StorageType.AnsiChar, typeof(char));
            StorageTypeToNetType.Add(StorageType.AnsiLongText, typeof(string));
            StorageTypeToNetType.Add(StorageType.LongText, typeof(string));
        }

        /// <summary>
        /// Turns the text of one field into the value for the given storage type. Number and date
        /// formats use the invariant culture.
        /// </summary>
        public static object Parse(this StorageType storageType, string data)
        {
            // StorageType.Unknown and any kind without a case reach the default branch and throw.
            switch (storageType)
            {
                case StorageType.AnsiChar:
                case StorageType.AnsiString:
                case StorageType.AnsiLongText:
                case StorageType.Char:
                case StorageType.LongText:
                case StorageType.String:
                    // Text kinds return data as given, with no unquoting or trimming.
                    return data;
                case StorageType.Boolean:
                    bool value = false;
                    bool succeeded = true;
                    try
                    {
                        // Null text throws here and is caught, then fails the "1" and "0" checks
                        // too; " 1" with a space also ends in FormatException.
                        value = bool.Parse(data);
                    }
                    catch
                    {
                        succeeded = false;
                    }
                    if (!succeeded)
                    {
                        // "1" and "0" are also accepted as well as true and false in any letter
                        // case.
                        if (data == "1")
                        { value = true; }
                        else if (data == "0")
                        { value = false; }
                        else
                        { throw new FormatException(string.Format("Cannot convert value '{0}' to boolean", data)); }
                    }
                    return value;
                case StorageType.Int64:
                    // The integer kinds use the current culture, unlike the floating-point,
                    // decimal and date kinds, and out-of-range text such as "300" for Int8 throws
                    // OverflowException.
                    return long.Parse(data);
                case StorageType.Int32:
                    return int.Parse(data);
                case StorageType.Int16:
                    return short.Parse(data);
                case StorageType.Int8:
                    return byte.Parse(data);
                case StorageType.Double:
                    return double.Parse(data, NumberFormatInfo.InvariantInfo);
                case StorageType.Single:
                    return float.Parse(data, NumberFormatInfo.InvariantInfo);
                case StorageType.Decimal:
                    return decimal.Parse(data, NumberFormatInfo.InvariantInfo);
                case StorageType.DateTime:
                    // The invariant culture reads numeric dates month first, matching the
                    // MM/dd/yyyy form that TextFileSerializer writes.
                    return DateTime.Parse(data, DateTimeFormatInfo.InvariantInfo);
                case StorageType.Guid:
                    // A guid is written as 16 hex bytes separated by '-', for example "0A-1B-...".
                    // It is returned as a byte array, not as a Guid.
                    byte[] guidArray = new byte[16];
                    int pos = 0;
                    // Each part is read by Convert.ToByte in base 16, so a part like "1G" or "1FF"
                    // throws instead of being truncated.
                    foreach (string hex in data.Split('-'))
                    {
                        // The check comes before the write, so a 17th part throws instead of
                        // writing past the end of the 16-byte array.
                        if (pos == 16) { throw new FormatException(string.Format("Cannot convert value '{0}' to guid. Il valore contiene piu' di 16 bytes.", data)); }
                        guidArray[pos] = Convert.ToByte(hex, 16);
                        pos += 1;
                    }
                    // Fewer than 16 parts also throw, so a returned array always holds exactly 16
                    // bytes.
                    if (pos < 16) { throw new FormatException(string.Format("Cannot convert value '{0}' to guid. Il valore non contiene esattamente 16 bytes.", data)); }
                    return guidArray;
                case StorageType.Binary:
                    // TextFileSerializer writes Binary fields with EncodeData; this is the
                    // matching decode step.
                    return Conversions.DecodeData(data);
                default:
                    throw new NotSupportedException(string.Format("StorageType {0} non supportato", storageType));
            }
        }

        public static string ToTypeId(this StorageType storageType)
        {
            // Only kinds that have no text id, such as Unknown, are missing here, since the
            // reverse map was built from every forward entry.
            if (!StorageTypeExtensions.StorageTypeToTypeIdMap.TryGetValue(storageType, out var storageTypeId))
            {
                throw new NotSupportedException(string.Format("StorageType {0} non supportato", storageType));
            }

            return storageTypeId;
        }

        public static Type ToNetType(this StorageType storageType)
        {
            // All four text kinds map to string or char, so ToNetType followed by FromNetType
            // turns AnsiString, AnsiLongText and LongText into String and AnsiChar into Char.
            if (!StorageTypeExtensions.StorageTypeToNetType.TryGetValue(storageType, out var type))
            {
                throw new NotSupportedException(string.Format("StorageType {0} non supportato", storageType));
            }

            return type;
        }
    }
}
