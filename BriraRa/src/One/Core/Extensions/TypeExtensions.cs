using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace One.Core.Extensions
{
    /// <summary>
    /// Reflection helpers: lists settable properties across a class hierarchy, gives the default
    /// value of a type, tests for nullability, reads a type-level attribute, and maps CLR types to
    /// DbType.
    /// </summary>
    public static class TypeExtensions
    {
        /// <summary>
        /// Walks from the given type up to object and collects the settable properties declared at
        /// each level, derived levels first. The walk ends only at object, so it expects a class or
        /// struct; an interface's BaseType is null.
        /// </summary>
        public static IReadOnlyList<PropertyInfo> GetWritableProperties(this Type data)
        {
            Type type = data;
            var properties = new List<PropertyInfo>();

            while (type != typeof(object))
            {
                TypeInfo typeInfo = type.GetTypeInfo();
                // DeclaredProperties includes non-public and static properties as well, so
                // properties with a private setter are also collected.
                IEnumerable<PropertyInfo> declaredProperties = typeInfo.DeclaredProperties;
                // Keeps a property only when its setter is its own base definition, which skips
                // overrides. If Base declares a virtual Name and Derived overrides it, Name is
                // listed once, from Base. A property hidden with new has its own setter, so it is
                // listed again.
                properties.AddRange(declaredProperties.Where(propertyInfo => propertyInfo.CanWrite && propertyInfo.SetMethod == propertyInfo.SetMethod.GetBaseDefinition()));
                type = typeInfo.BaseType;
            }

            return properties.AsReadOnly();
        }

        public static object GetDefaultValue(this Type data)
        {
            // Reads a DefaultValueAttribute placed on the type itself, searching inherited
            // attributes too. Its Value is returned exactly as stored.
            if (data.TryGetAttribute(out System.ComponentModel.DefaultValueAttribute att))
                return att.Value;

            // Value types get their zero-initialised instance: int gives 0, and int? gives null
            // because an empty Nullable boxes to null.
            if (data.GetTypeInfo().IsValueType)
                return Activator.CreateInstance(data);

            return null;
        }

        public static bool IsNullable(this Type type)
        {
            // Returns true for reference types and for Nullable<T>, and false for every other
            // value type.
            if (!type.GetTypeInfo().IsValueType)
                return true; // ref-type
            if (Nullable.GetUnderlyingType(type) != null)
                return true; // Nullable<T>
            return false; // value-type
        }

        public static bool TryGetAttribute<T>(this Type type, out T result)
            where T : Attribute
        {
            // Searches inherited attributes too. When several match, the first in reflection's
            // order is returned; the cast cannot fail because only T instances are requested.
            var attributes = type.GetTypeInfo().GetCustomAttributes(typeof(T), true);
            result = (T)attributes.FirstOrDefault();
            return result != null;
        }

        /// <summary>
        /// Converts NET type to DbType value.
        /// </summary>
        /// <param name="type">The type to convert.</param>
        /// <returns>The corresponding DbType.</returns>
        public static System.Data.DbType ToDbType(this Type type)
        {
            // Enums map through their underlying type, so an enum based on byte gives Byte.
            if (type.IsEnum)
                type = type.GetEnumUnderlyingType();

            /* ADO.NET:  
             * SqlDbType->DbType-System.Type CLR 
             * System.Byte Bit Byte Byte 
             * System.SByte n/a SByte SByte 
             * System.Int16 SmallInt Int16 Int16 
             * System.UInt16 n/a UInt16 UInt16
             * System.Int32 Int Int32 Int32 
             * System.UInt32 n/a UInt32 UInt32
             * System.Int64 BigInt Int64 Int64 
             * System.UInt64 n/a UInt64 UInt64
             * System.Single real Single Single 
             * System.Double float Double Double 
             * System.Decimal decimal Decimal Decimal 
             * System.Boolean Bit Boolean Boolean 
             * System.String char,varchar,text,nchar,nvarchar,ntext String StringFixedLength,STRING
             * System.Char Char At dbType init StringFixedLength,STRING
             * System.Guid UniqueIdentifier Guid Guid 
             * System.DateTime Date,DateTime,DateTime2 DateTime DateTime 
             * DateTimeOffset DateTimeOffset DateTimeOffset n/a 
             * System.Byte[] Binary,Image,Timestamp,VarBinary Binary,Blob Binary
             */

            if (typeof(byte).GetTypeInfo().IsAssignableFrom(type.GetTypeInfo())) return System.Data.DbType.Byte;
            // For these value types, IsAssignableFrom only matches the exact same type. The first
            // block therefore handles plain types, and Nullable<T> falls through it to the
            // nullable block.
            if (typeof(sbyte).GetTypeInfo().IsAssignableFrom(type.GetTypeInfo())) return System.Data.DbType.SByte;
            if (typeof(short).GetTypeInfo().IsAssignableFrom(type.GetTypeInfo())) return System.Data.DbType.Int16;
            if (typeof(ushort).GetTypeInfo().IsAssignableFrom(type.GetTypeInfo())) return System.Data.DbType.UInt16;
            if (typeof(int).GetTypeInfo().IsAssignableFrom(type.GetTypeInfo())) return System.Data.DbType.Int32;
            if (typeof(uint).GetTypeInfo().IsAssignableFrom(type.GetTypeInfo())) return System.Data.DbType.UInt32;
            if (typeof(long).GetTypeInfo().IsAssignableFrom(type.GetTypeInfo())) return System.Data.DbType.Int64;
            if (typeof(ulong).GetTypeInfo().IsAssignableFrom(type.GetTypeInfo())) return System.Data.DbType.UInt64;
            if (typeof(float).GetTypeInfo().IsAssignableFrom(type.GetTypeInfo())) return System.Data.DbType.Single;
            if (typeof(double).GetTypeInfo().IsAssignableFrom(type.GetTypeInfo())) return System.Data.DbType.Double;
            if (typeof(decimal).GetTypeInfo().IsAssignableFrom(type.GetTypeInfo())) return System.Data.DbType.Decimal;
            if (typeof(bool).GetTypeInfo().IsAssignableFrom(type.GetTypeInfo())) return System.Data.DbType.Boolean;
            if (typeof(string).GetTypeInfo().IsAssignableFrom(type.GetTypeInfo())) return System.Data.DbType.String;
            // A single char maps to a fixed-length string, not to a number.
            if (typeof(char).GetTypeInfo().IsAssignableFrom(type.GetTypeInfo())) return System.Data.DbType.StringFixedLength;
            if (typeof(Guid).GetTypeInfo().IsAssignableFrom(type.GetTypeInfo())) return System.Data.DbType.Guid;
            if (typeof(DateTime).GetTypeInfo().IsAssignableFrom(type.GetTypeInfo())) return System.Data.DbType.DateTime;
            // Only byte arrays map to Binary; arrays of other element types fall through to the
            // exception.
            if (typeof(byte[]).GetTypeInfo().IsAssignableFrom(type.GetTypeInfo())) return System.Data.DbType.Binary;

            // nullable
            if (typeof(byte?).GetTypeInfo().IsAssignableFrom(type.GetTypeInfo())) return System.Data.DbType.Byte;
            if (typeof(sbyte?).GetTypeInfo().IsAssignableFrom(type.GetTypeInfo())) return System.Data.DbType.SByte;
            if (typeof(short?).GetTypeInfo().IsAssignableFrom(type.GetTypeInfo())) return System.Data.DbType.Int16;
            if (typeof(ushort?).GetTypeInfo().IsAssignableFrom(type.GetTypeInfo())) return System.Data.DbType.UInt16;
            // For example typeof(int?) is not matched by typeof(int) above and ends here with
            // Int32.
            if (typeof(int?).GetTypeInfo().IsAssignableFrom(type.GetTypeInfo())) return System.Data.DbType.Int32;
            if (typeof(uint?).GetTypeInfo().IsAssignableFrom(type.GetTypeInfo())) return System.Data.DbType.UInt32;
            if (typeof(long?).GetTypeInfo().IsAssignableFrom(type.GetTypeInfo())) return System.Data.DbType.Int64;
            if (typeof(ulong?).GetTypeInfo().IsAssignableFrom(type.GetTypeInfo())) return System.Data.DbType.UInt64;
            if (typeof(float?).GetTypeInfo().IsAssignableFrom(type.GetTypeInfo())) return System.Data.DbType.Single;
            if (typeof(double?).GetTypeInfo().IsAssignableFrom(type.GetTypeInfo())) return System.Data.DbType.Double;
            if (typeof(decimal?).GetTypeInfo().IsAssignableFrom(type.GetTypeInfo())) return System.Data.DbType.Decimal;
            if (typeof(bool?).GetTypeInfo().IsAssignableFrom(type.GetTypeInfo())) return System.Data.DbType.Boolean;
            if (typeof(char?).GetTypeInfo().IsAssignableFrom(type.GetTypeInfo())) return System.Data.DbType.StringFixedLength;
            if (typeof(Guid?).GetTypeInfo().IsAssignableFrom(type.GetTypeInfo())) return System.Data.DbType.Guid;
            if (typeof(DateTime?).GetTypeInfo().IsAssignableFrom(type.GetTypeInfo())) return System.Data.DbType.DateTime;

            // Every type not listed throws InvalidCastException naming the type, for example
            // DateTimeOffset, TimeSpan or object.
            throw new InvalidCastException(string.Format("conversion from type {0} to DbType not supported", type.FullName));
        }
    }
}
