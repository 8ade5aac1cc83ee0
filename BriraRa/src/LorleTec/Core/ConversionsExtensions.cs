/*
 * Exposes the Conversions helpers as extension methods. Every method passes its arguments
 * unchanged to the Conversions method of the same name and returns that result, with no logic of
 * its own. Behaviour on null, empty or bad input is therefore whatever Conversions does.
 */
using System;
using System.Data;
using LorleTec.Core;

/// <summary>
/// The extension forms of the Conversions helpers, for values, readers and rows.
/// </summary>
public static class ConversionsExtensions
{
    public static string ToSql(this object data)
    {
        return Conversions.ToSql(data);
    }

    /// <summary>
    /// A DateTime receiver binds here rather than to the object overload, because overload
    /// resolution prefers the more specific parameter type.
    /// </summary>
    public static string ToSql(this DateTime data)
    {
        return Conversions.ToSql(data);
    }

    public static string ToSql(this object data, string nullValue)
    {
        return Conversions.ToSql(data, nullValue);
    }

    public static string EncodeData(this byte[] data)
    {
        return Conversions.EncodeData(data);
    }

    public static T ChangeType<T>(this object value)
    {
        return Conversions.ChangeType<T>(value);
    }

    public static bool ToBool(this string data)
    {
        return Conversions.ToBool(data);
    }

    public static int ToInt(this string data)
    {
        return Conversions.ToInt(data);
    }

    public static decimal ToDecimal(this string data)
    {
        return Conversions.ToDecimal(data);
    }

    public static int ToInt(this IDataReader reader, string colname)
    {
        return Conversions.ToInt(reader, colname);
    }

    public static decimal ToDecimal(this IDataReader reader, string colname)
    {
        return Conversions.ToDecimal(reader, colname);
    }

    public static int ToInt(this DataRow row, string colname)
    {
        return Conversions.ToInt(row, colname);
    }

    public static decimal ToDecimal(this DataRow row, string colname)
    {
        return Conversions.ToDecimal(row, colname);
    }

    /// <summary>
    /// This can be called as row.ToString(name) because object.ToString has no overload that takes
    /// a string, so the compiler picks this extension.
    /// </summary>
    public static string ToString(this DataRow row, string colname)
    {
        return Conversions.ToString(row, colname);
    }
}
