/*
 * Money rounding, fraction-length format strings and decimal-to-TimeSpan conversion for decimal
 * values.
 */
using System;

namespace LorleTec.Foundations
{
    public static class DecimalExtensions
    {
        public const int DEC_DIV_LOC = 2;

        public static decimal MoneyRound(this decimal value)
        {
            return MoneyRound(value, 2);
        }

        public static decimal MoneyRound(this decimal value, int nrdec)
        {
            decimal div_loc = (decimal)Math.Pow(10, nrdec);
            // Scales by 10^nrdec, adds one half and truncates through long: 2.345 with 2 decimals
            // gives 234.5 + 0.5 = 235, then 2.35. Values past the long range throw
            // OverflowException.
            return (long)(value * div_loc + .5m) / div_loc;
        }

        /// <summary>
        /// Returns one zero per fractional digit after a dot: 3.125 gives ".000", or ".00" with
        /// nrDec 2. -1 means no cap, and 0 gives an empty string.
        /// </summary>
        public static string GetDecimalStringFormat(this decimal value, int nrDec = -1)
        {
            string format = "";

            if (nrDec == 0) return "";
            
            // Works in decimal, so the digits follow the decimal's own fractional part.
            decimal mantissa = Math.Abs(value) - Math.Floor(Math.Abs(value));

            while (mantissa > 0m && (nrDec == -1 || nrDec > 0))
            {
                format += "0";
                mantissa = mantissa * 10;
                mantissa = Math.Abs(mantissa) - Math.Floor(Math.Abs(mantissa));
                if (nrDec > 0)
                    nrDec--;
            }

            if (format != "")
                return format = "." + format;
            return "";
        }

        /// <summary>
        /// Without hasCentMinutes the fraction holds minutes as hundredths, so 1.30 gives 1:30 and
        /// 1.75 clamps to 1:59. With it the fraction is a share of an hour, so 1.5 gives 1:30.
        /// </summary>
        public static TimeSpan ToTime(this decimal data, bool hasCentMinutes = false)
        {
            int hours = (int)decimal.Truncate(data);
            decimal decpart = data - hours;
            if (hasCentMinutes)
            {
                decpart = 60 * decpart;
                decpart = decimal.Round(decpart);                
            }
            else
            {
                decpart = 100 * decpart;
                decpart = decimal.Round(decpart);
                decpart = Math.Min(59, decpart);
            }
            
            return new TimeSpan(hours, (int)decpart, 0);
        }
    }
}
