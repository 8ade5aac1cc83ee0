using System;

namespace LorleTec.Core.Data
{
    /// <summary>
    /// Every member here is a mutable public static field rather than a const, so any caller can
    /// reassign these values for the whole process.
    /// </summary>
    internal class SqlLiterals
    {
        // Date formats
        public static string SQL_DATE_FORMAT = "yyyy-MM-dd 00:00:00";
        /// <summary>
        /// The date-only format keeps the time fixed at midnight, so 2024-03-05 14:30 renders as
        /// "2024-03-05 00:00:00".
        /// </summary>
        public static string SQL_DATETIME_FORMAT = "yyyy-MM-dd HH:mm:ss";

        // The date constants
        public static DateTime SqlDateMin = new DateTime(1900, 1, 1, 0, 0, 0);
        public static DateTime SqlDateMax = new DateTime(2200, 12, 31, 23, 59, 0);

        // Literals
        public static string SQL_NULL = "null";
        public static string SQL_FLD_DELIM_BEG = "[";
        public static string SQL_FLD_DELIM_END = "]";

        // booleans
        public static string SQL_BOOL_TRUE = "1";
        public static string SQL_BOOL_FALSE = "0";

        // wildcards
        public static string SQL_WILDCARD_LIKE = "%";
        public static string SQL_WILDCARD_CHAR_LIKE = "_";

        // substrings surrounded by this string are literals
        public static string SQL_STRING_DELIMITER = "'";

        // substrings surrounded by this string are datetimes
        public static string SQL_DATETIME_DELIMITER = "'";

        // if the string delimiter is contained in a uistring, it is 'doubled' in the literal
        public static string SQL_DOUBLE_STRING_DELIMITER = SQL_STRING_DELIMITER + SQL_STRING_DELIMITER;

        // Helper method
        public static bool IsValidDate(DateTime date)
        {
            // Both bounds are exclusive, so SqlDateMin itself and SqlDateMax itself are rejected.
            return date > SqlDateMin && date < SqlDateMax;
        }
    }
}
