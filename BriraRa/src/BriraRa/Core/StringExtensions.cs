/*
 * Parses loosely typed decimal input with the current culture, and adds small string helpers: text
 * between a simple open and close tag, SQL LIKE-style matching, truncation, and removal of
 * characters XML text may not hold. Both parsers scan the input twice. The first pass notes which
 * of the culture's group and decimal separators occur. The second builds a cleaned string that
 * decimal.TryParse reads with that same culture.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;

namespace BriraRa.Core
{
    [SuppressMessage("Microsoft.StyleCop.CSharp.OrderingRules", "SA1204:StaticElementsMustAppearBeforeInstanceElements", Justification = "Reviewed.")]
    public static class StringExtensions
    {
        static char[] allowedNumberChars = new char[] { '.', ',', '+', '-' };

        /// <summary>
        /// Same parse as the overload below, except that group separators are also dropped when
        /// nrOfDecimals is 0 and no decimal separator appears. With '.' as group and ',' as decimal
        /// separator, "1.000" gives 1000 here with nrOfDecimals 0, while the other overload turns
        /// the '.' into ',' and gives 1.
        /// </summary>
        public static bool SmartParseDecimal(this string value, decimal nrOfDecimals, out decimal result)
        {
            result = 0;
            StringBuilder cleanText = new StringBuilder();

            bool ret = false;

            bool numberWithDecimals = false;
            bool hasDecimalSeparator = false;
            bool hasThousandsSeparator = false;

            foreach (char c in value)
            {
                if (c == CultureInfo.CurrentCulture.NumberFormat.NumberGroupSeparator[0])
                {
                    hasThousandsSeparator = true;
                }
                else if (c == CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator[0])
                {
                    hasDecimalSeparator = true;
                }
            }

            numberWithDecimals = hasThousandsSeparator && (hasDecimalSeparator || nrOfDecimals == 0);

            foreach (char valueChar in value)
            {
                char currentChar = valueChar;

                // A leading euro sign or space is dropped only before the first kept character;
                // later, either one ends the scan, so "€ 12 €" cleans to "12".
                if (cleanText.Length == 0 && (currentChar == '€' || currentChar == ' ')) { continue; }

                //if numberWithDecimals is true none of the groups separator are values
                if (numberWithDecimals && currentChar == CultureInfo.CurrentCulture.NumberFormat.NumberGroupSeparator[0]) { continue; }

                bool allowedChar = false;
                foreach (char allowed in allowedNumberChars)
                {
                    if (currentChar == allowed) { allowedChar = true; break; }
                }

                // The scan stops at the first character that is neither a digit nor in
                // allowedNumberChars, so "12kg" reads as 12 while "kg12" leaves nothing to parse.
                if (!allowedChar && !Char.IsDigit(currentChar)) { break; }

                //if the decimal separator that we need is not the same that come from user input we change it
                if (!String.IsNullOrEmpty(CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator) && currentChar != CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator[0])
                {
                    if (currentChar == '.' || currentChar == ',') { currentChar = CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator[0]; }
                }

                cleanText.Append(currentChar);
            }

            // An empty cleaned text skips TryParse, so the method returns false with result 0.
            if (cleanText.Length > 0)
            {
                ret = decimal.TryParse(cleanText.ToString(), NumberStyles.Number, CultureInfo.CurrentCulture.NumberFormat, out result);
            }

            return ret;
        }

        /// <summary>
        /// Decimal are parsed from a string in a smart way. CurrentCulture is used.
        /// All characters that are not [0-9.,€ ] or the current culture NumberGroupSeparator and NumberDecimalSeparator are removed.
        /// Any Number with a group separator and a decimal separator doesn't allow any group separator in the value (Es. 1.000.000,00)
        /// </summary>
        public static bool SmartParseDecimal(this string value, out decimal result)
        {
            result = 0;
            StringBuilder cleanText = new StringBuilder();

            bool ret = false;

            bool numberWithDecimals = false;
            bool hasDecimalSeparator = false;
            bool hasThousandsSeparator = false;

            foreach (char c in value)
            {
                if (c == CultureInfo.CurrentCulture.NumberFormat.NumberGroupSeparator[0])
                {
                    hasThousandsSeparator = true;
                }
                else if (c == CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator[0])
                {
                    hasDecimalSeparator = true;
                }
            }

            // Here group separators are dropped only when a decimal separator is also present;
            // otherwise a '.' or ',' group separator is rewritten below as the decimal separator.
            numberWithDecimals = hasThousandsSeparator && hasDecimalSeparator;

            foreach (char valueChar in value)
            {
                char currentChar = valueChar;

                if (cleanText.Length == 0 && (currentChar == '€' || currentChar == ' ')) { continue; }

                //if numberWithDecimals is true none of the groups separator are values
                if (numberWithDecimals && currentChar == CultureInfo.CurrentCulture.NumberFormat.NumberGroupSeparator[0]) { continue; }

                bool allowedChar = false;
                foreach (char allowed in allowedNumberChars)
                {
                    if (currentChar == allowed) { allowedChar = true; break; }
                }

                if (!allowedChar && !Char.IsDigit(currentChar)) { break; }

                //if the decimal separator that we need is not the same that come from user input we change it
                if (!String.IsNullOrEmpty(CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator) && currentChar != CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator[0])
                {
                    // With ',' as the culture's decimal separator, "3.5" becomes "3,5" and parses
                    // as 3.5.
                    if (currentChar == '.' || currentChar == ',') { currentChar = CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator[0]; }
                }

                cleanText.Append(currentChar);
            }

            if (cleanText.Length > 0)
            {
                ret = decimal.TryParse(cleanText.ToString(), NumberStyles.Number, CultureInfo.CurrentCulture.NumberFormat, out result);
            }

            return ret;
        }

        /// <summary>
        /// Returns an empty string when the tag or its closing tag is not found.
        /// </summary>
        public static string ExtractTag(this string data, string tag)
        {
            return ExtractTag(data, tag, "");
        }

        /// <summary>
        /// Finds the first "&lt;tag&gt;" and the first "&lt;/tag&gt;" after it, and returns the
        /// text between them or defautlValue. For "&lt;a&gt;x&lt;/a&gt;" and tag "a", the start
        /// moves from 0 past the brackets and name to 3, the end is 4, and the result is "x";
        /// "&lt;a&gt;&lt;/a&gt;" gives an empty string.
        /// </summary>
        public static string ExtractTag(this string data, string tag, string defautlValue)
        {
            string ret = defautlValue;
            int startPos = data.IndexOf(String.Format("<{0}>", tag));
            if (startPos >= 0)
            {
                startPos = startPos + tag.Length + 2;
                int endPos = data.IndexOf(String.Format("</{0}>", tag), startPos);
                if (endPos >= startPos)
                {
                    ret = data.Substring(startPos, endPos - startPos);
                }
            }

            return ret;
        }

        /// <summary>
        /// Matches the whole of toSearch against a LIKE-style pattern. Regex metacharacters in
        /// toFind are escaped first, then '_' matches any one character and '%' any run, line
        /// breaks included because of Singleline. The match is case-sensitive, so "Abc".Like("a%")
        /// is false.
        /// </summary>
        public static bool Like(this string toSearch, string toFind)
        {
            return new Regex(@"\A" + new Regex(@"\.|\$|\^|\{|\[|\(|\||\)|\*|\+|\?|\\").Replace(toFind, ch => @"\" + ch).Replace('_', '.').Replace("%", ".*") + @"\z", RegexOptions.Singleline).IsMatch(toSearch);
        }

        /// <summary>
        /// Null input returns null because the lifted comparison is false; otherwise "hello" with 3
        /// gives "hel".
        /// </summary>
        public static string Truncate(this string data, int maxLenght)
        {
            if (data?.Length > maxLenght)
            {
                data = data.Substring(0, maxLenght);
            }
            return data;
        }

        /// <summary>
        /// Built once on first use and shared. The first alternative removes characters outside the
        /// XML ranges, surrogates excepted, and the other two remove unpaired high or low
        /// surrogates, so valid pairs survive.
        /// </summary>
        static Lazy<Regex> xmlCleanRegEx = new Lazy<Regex>(() => new Regex(@"[^\x09\x0A\x0D\x20-\uD7FF\uE000-\uFFFD\uD800-\uDFFF]|[\uD800-\uDBFF](?![\uDC00-\uDFFF])|(?<![\uD800-\uDBFF])[\uDC00-\uDFFF]", RegexOptions.Compiled));
        public static string CleanForCData(this string data) => xmlCleanRegEx.Value.Replace(data, "");
    }
}
