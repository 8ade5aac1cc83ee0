/*
 * Maps between text type ids, StorageType values and .NET types through four dictionaries filled
 * by the StorageTypeExtensions static constructor. StorageTypeFactory reads two of those maps to
 * go from an id or a .NET type to a StorageType, and the extension methods go back to an id or a
 * .NET type, or parse stored text into a typed value. Every lookup that misses throws
 * NotSupportedException rather than returning a default. Parse returns text types unchanged and a
 * 16-byte array for Guid.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace LorleTec.Core.Data.DatabaseSchema
{
    /// <summary>
    /// Turns type ids or .NET types into StorageType and throws NotSupportedException for anything
    /// it does not map.
    /// </summary>
    public static class StorageTypeFactory
    {
        /// <summary>
        /// Ids are matched case-sensitively by the default string comparer: "int32" gives Int32,
        /// while "Int32" throws. A null id throws ArgumentNullException from TryGetValue.
        /// </summary>
        public static StorageType FromTypeId(string storageTypeId)
        {
            StorageType result;

            // Reading this static field runs the StorageTypeExtensions static constructor first,
            // so the map is already full when the lookup runs.
            if (!StorageTypeExtensions.TypeIdToStorageTypeMap.TryGetValue(storageTypeId, out result))
                throw new NotSupportedException(string.Format("StorageTypeId {0} non supportato", storageTypeId));

            return result;
        }

        /// <summary>
        /// A nullable type is unwrapped first, then an enum is reduced to its underlying type, for
        /// example an int-based enum, nullable or not, maps to Int32.
        /// </summary>
        public static StorageType FromNetType(Type type)
        { 
            if (Nullable.GetUnderlyingType(type) != null)
            {
                type = Nullable.GetUnderlyingType(type);
            }
            if (type.IsEnum)
            {
                // An enum based on byte maps to Int8, while one based on uint or sbyte has no
                // entry and throws below.
                type = type.GetEnumUnderlyingType();
            }
            StorageType result;

            // Only the thirteen types added in the static constructor match, so typeof(object) or
            // UInt16 throws.
            if (!StorageTypeExtensions.NetTypeToStorageTypeMap.TryGetValue(type, out result))
                throw new NotSupportedException(string.Format("Type {0} non supportato", type));

            return result;
        }
    }

    /// <summary>
    /// The static constructor fills all four maps before first use. Each map is filled once and
    /// never changed afterwards.
    /// </summary>
    public static class StorageTypeExtensions
    {
        static StorageTypeExtensions()
        {
            // These seventeen lowercase spellings are the only ids FromTypeId accepts.
            TypeIdToStorageTypeMap.Add("ansi-string", StorageType.AnsiString);
            TypeIdToStorageTypeMap.Add("ansi-char", StorageType.AnsiChar);
            TypeIdToStorageTypeMap.Add("ansi-text", StorageType.AnsiLongText);
            TypeIdToStorageTypeMap.Add("char", StorageType.Char);
            TypeIdToStorageTypeMap.Add("text", StorageType.LongText);
            TypeIdToStorageTypeMap.Add("string", StorageType.String);
            TypeIdToStorageTypeMap.Add("bool", StorageType.Boolean);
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

            // The reverse map depends on each StorageType appearing only once above, otherwise Add
            // throws and the type fails to initialize.
            foreach (KeyValuePair<string, StorageType> keyValuePair in TypeIdToStorageTypeMap)
            {
                StorageTypeToTypeIdMap.Add(keyValuePair.Value, keyValuePair.Key);
            }

            // Byte maps to Int8, which matches byte.Parse in Parse, so an Int8 value round-trips
            // as an unsigned byte.
            NetTypeToStorageTypeMap.Add(typeof(Char), StorageType.Char);
            NetTypeToStorageTypeMap.Add(typeof(string), StorageType.String);
            NetTypeToStorageTypeMap.Add(typeof(Boolean), StorageType.Boolean);
            NetTypeToStorageTypeMap.Add(typeof(Byte), StorageType.Int8);
            NetTypeToStorageTypeMap.Add(typeof(Int16), StorageType.Int16);
            NetTypeToStorageTypeMap.Add(typeof(Int32), StorageType.Int32);
            NetTypeToStorageTypeMap.Add(typeof(Int64), StorageType.Int64);
            NetTypeToStorageTypeMap.Add(typeof(Single), StorageType.Single);
            NetTypeToStorageTypeMap.Add(typeof(Double), StorageType.Double);
            NetTypeToStorageTypeMap.Add(typeof(Decimal), StorageType.Decimal);
            NetTypeToStorageTypeMap.Add(typeof(DateTime), StorageType.DateTime);
            NetTypeToStorageTypeMap.Add(typeof(byte[]), StorageType.Binary);
            NetTypeToStorageTypeMap.Add(typeof(Guid), StorageType.Guid);

            // Ansi and long-text types have no .NET key, so they are added one-way below and
            // FromNetType never returns them.
            foreach (KeyValuePair<Type, StorageType> keyValuePair in NetTypeToStorageTypeMap)
            {
                StorageTypeToNetType.Add(keyValuePair.Value, keyValuePair.Key);
            }

            // After these lines every StorageType in the id map also has a .NET type, so
            // LongText.ToNetType() returns string while FromNetType(typeof(string)) gives String.
            StorageTypeToNetType.Add(StorageType.AnsiString, typeof(string));
            StorageTypeToNetType.Add(StorageType.AnsiChar, typeof(char));
            StorageTypeToNetType.Add(StorageType.AnsiLongText, typeof(string));
            StorageTypeToNetType.Add(StorageType.LongText, typeof(string));
        }

        /// <summary>
        /// Turns stored text into a typed value. Numbers use the current culture, except floating
        /// point, decimal and DateTime, which use invariant formats.
        /// </summary>
        public static object Parse(this StorageType storageType, string data)
        {
            switch (storageType)
            {
                case StorageType.AnsiChar:
                case StorageType.AnsiString:
                case StorageType.AnsiLongText:
                case StorageType.Char:
                case StorageType.LongText:
                case StorageType.String:
                    // Text types return the input as it is, null included.
                    return data;

                case StorageType.Boolean:
                    {
                        bool boolVal = false;

                        bool canParse = true;
                        try
                        {
                            // Boolean.Parse ignores case and surrounding whitespace. Null data
                            // also ends in the catch and then throws FormatException below.
                            boolVal = Boolean.Parse(data);
                        }
                        catch
                        {
                            canParse = false;
                        }

                        if (!canParse)
                        {
                            // Any text that Boolean.Parse rejects is accepted only as "1" or "0".
                            if (data == "1")
                                boolVal = true;
                            else if (data == "0")
                                boolVal = false;
                            else
                                throw new FormatException(string.Format("Cannot convert value '{0}' to boolean", data));
                        }
                        return boolVal;
                    }

                case StorageType.Int64:
                    // Integer types use the current culture with the default integer style, so "
                    // 42 " parses but "1,000" throws FormatException.
                    return Int64.Parse(data);

                case StorageType.Int32:
                    return Int32.Parse(data);

                case StorageType.Int16:
                    return Int16.Parse(data);

                case StorageType.Int8:
                    // Int8 is unsigned here, so byte.Parse accepts only 0 to 255, and "-1" or
                    // "256" throws OverflowException.
                    return byte.Parse(data);

                case StorageType.Double:
                    // With invariant info the dot is the decimal separator whatever the device
                    // culture. A comma counts as a thousands separator, so "1,5" parses as 15.
                    return Double.Parse(data, NumberFormatInfo.InvariantInfo);

                case StorageType.Single:
                    return Single.Parse(data, NumberFormatInfo.InvariantInfo);

                case StorageType.Decimal:
                    return Decimal.Parse(data, NumberFormatInfo.InvariantInfo);

                case StorageType.DateTime:
                    // The invariant culture fixes the day and month order regardless of the device
                    // culture.
                    return DateTime.Parse(data, DateTimeFormatInfo.InvariantInfo);

                // The result is a 16-element byte[], not a System.Guid. Each dash-separated piece
                // must be one hex byte, for example "0A-FF-…" with exactly 16 pieces.
                case StorageType.Guid:
                    {
                        byte[] bytes = new byte[16];
                        int byteIndex = 0;
                        // Only '-' separates the pieces. Standard Guid text with longer groups
                        // fails, because each piece must fit in one byte.
                        foreach (string str in data.Split(new Char[] { '-' }))
                        {
                            // This check runs before the write, so a seventeenth piece throws
                            // FormatException instead of an index error.
                            if (byteIndex == 16)
                                throw new FormatException(string.Format("Cannot convert value '{0}' to guid. Il valore contiene piu' di 16 bytes.", data));
                            // A piece above FF overflows and throws OverflowException from
                            // Convert.ToByte.
                            bytes[byteIndex] = Convert.ToByte(str, 16);
                            byteIndex += 1;
                        }
                        // With fewer pieces, for example 15, the last bytes stay unfilled and this
                        // check throws.
                        if (byteIndex < 16)
                            throw new FormatException(string.Format("Cannot convert value '{0}' to guid. Il valore non contiene esattamente 16 bytes.", data));
                        return bytes;
                    }

                case StorageType.Binary:
                    return Conversions.DecodeData(data);

                default:
                    // Any StorageType without a case, including a value outside the enum, throws.
                    throw new NotSupportedException(string.Format("StorageType {0} non supportato", storageType));
            }
        }

        /// <summary>
        /// Every type in the id map round-trips, for example Int8 gives "int8".
        /// </summary>
        public static string ToTypeId(this StorageType storageType)
        {
            string result;

            if (!StorageTypeToTypeIdMap.TryGetValue(storageType, out result))
                throw new NotSupportedException(string.Format("StorageType {0} non supportato", storageType));

            return result;
        }

        /// <summary>
        /// Covers the thirteen .NET-mapped types plus the four text types added one way.
        /// </summary>
        public static Type ToNetType(this StorageType storageType)
        {
            Type result;

            if (!StorageTypeToNetType.TryGetValue(storageType, out result))
                throw new NotSupportedException(string.Format("StorageType {0} non supportato", storageType));

            return result;
        }

        /// <summary>
        /// Static field initializers run before the static constructor body, so the maps exist when
        /// it fills them. They are internal so that StorageTypeFactory can read them.
        /// </summary>
        internal static Dictionary<string, StorageType> TypeIdToStorageTypeMap = new Dictionary<string, StorageType>();
        internal static Dictionary<StorageType, string> StorageTypeToTypeIdMap = new Dictionary<StorageType, string>();
        internal static Dictionary<Type, StorageType> NetTypeToStorageTypeMap = new Dictionary<Type, StorageType>();
        internal static Dictionary<StorageType, Type> StorageTypeToNetType = new Dictionary<StorageType, Type>();
    }
}
