/*
 * Converts strings to numbers, booleans and dates, and tests whether a string parses. Every method
 * catches any exception from the framework parser, so null, empty, malformed or out-of-range input
 * yields the type's default (0, false, DateTime.MinValue) or false. Parsing follows the current
 * culture.
 */
using System;
using System.Globalization;

namespace BriraRa.Core
{
    public class Formatter 
    {
        /// <summary>
        /// This is the separator the culture-dependent parsers below expect; compare it with
        /// InvariantNumberDecimalSeparator to see whether text such as "1.5" will be read as
        /// intended.
        /// </summary>
        public static string CurrentNumberDecimalSeparator
        {
            get
            {
                return CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator;
            }
        }

        public static string InvariantNumberDecimalSeparator
        {
            get
            {
                return CultureInfo.InvariantCulture.NumberFormat.NumberDecimalSeparator;
            }
        }

        /// <summary>
        /// Returns 0 both for "0" and for unparsable text, so the two can't be told apart; call
        /// IsInt first when that matters.
        /// </summary>
        public static int ToInt(string data)
        {
            try { return int.Parse(data); }
            catch { return 0; }
        }
        public static short ToShort(string data)
        {
            try { return short.Parse(data); }
            catch { return 0; }
        }
        public static double ToDouble(string data)
        {
            try { return double.Parse(data); }
            catch { return 0; }
        }
        public static float ToFloat(string data)
        {
            try { return float.Parse(data); }
            catch { return 0; }
        }
        /// <summary>
        /// Passes the current culture's number format explicitly, which matches what the other
        /// parsers use by default.
        /// </summary>
        public static decimal ToDecimal(string data)
        {
            try { return decimal.Parse(data, CultureInfo.CurrentCulture.NumberFormat); }
            catch { return 0; }
        }
        public static bool ToBool(string data)
        {
            try { return bool.Parse(data); }
            catch { return false; }
        }
        /// <summary>
        /// An input that really parses to DateTime.MinValue gives the same result as a failure.
        /// </summary>
        public static DateTime ToDate(string data)
        {
            try { return DateTime.Parse(data); }
            catch { return DateTime.MinValue; }
        }

        /// <summary>
        /// Each Is method repeats the parse of its matching To method and discards the value, so
        /// the two agree on what is valid.
        /// </summary>
        public static bool IsDate(string data)
        {
            try { DateTime.Parse(data); return true; }
            catch { return false; }
        }
        public static bool IsInt(string data)
        {
            try { int.Parse(data); return true; }
            catch { return false; }
        }
        public static bool IsDouble(string data)
        {
            try { double.Parse(data); return true; }
            catch { return false; }
        }
        public static bool IsFloat(string data)
        {
            try { float.Parse(data); return true; }
            catch { return false; }
        }
    }
}
