/*
 * Shared static SQL literal fragments, date bounds and format strings, plus a check that a
 * DateTime lies strictly inside those bounds.
 */
using System;

namespace LorleTec.Core.Data
{
    class SqlLiterals
    {
        public static bool IsValidDate(DateTime date)
        {
            // Both bounds are exclusive, so a value equal to either one returns false.
            return date > SqlDateMin && date < SqlDateMax;
        }

        public static string SQL_NULL = "null";
        public static string SQL_FLD_DELIM_BEG = "[";
        public static string SQL_FLD_DELIM_END = "]";
        public static string SQL_BOOL_TRUE = "1";
        public static string SQL_BOOL_FALSE = "0";
        public static string SQL_WILDCARD_LIKE = "%";
        public static string SQL_WILDCARD_CHAR_LIKE = "_";
        public static string SQL_STRING_DELIMITER = @"'";
        public static string SQL_DATETIME_DELIMITER = @"'";
        /// <summary>
        /// Static initializers run in textual order, so this must stay below SQL_STRING_DELIMITER
        /// or it would be empty.
        /// </summary>
        public static string SQL_DOUBLE_STRING_DELIMITER = SQL_STRING_DELIMITER + SQL_STRING_DELIMITER;
        public static DateTime SqlDateMin = new DateTime(1900, 1, 1, 0, 0, 0);
        public static DateTime SqlDateMax = new DateTime(2200, 12, 31, 23, 59, 0);
        /// <summary>
        /// The time part is literal zeros, so any time of day is dropped.
        /// </summary>
        public static string SQL_DATE_FORMAT = @"yyyy-MM-dd 00:00:00";
        public static string SQL_DATETIME_FORMAT = @"yyyy-MM-dd HH:mm:ss";
    }
}
