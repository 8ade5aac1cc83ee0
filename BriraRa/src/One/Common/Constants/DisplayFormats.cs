/*
 * Shared .NET custom format strings for percentages, amounts, quantities, prices and dates; each
 * numeric pattern has a second section, after the semicolon, for negative values.
 */
namespace One.Common.Constants
{
    public static class DisplayFormats
    {
        public static string FORMAT_PERC = "#0.00;-#0.00";
        public static string FORMAT_IMPORTO = "###,###,##0.00;-###,###,##0.00";
        /// <summary>
        /// Shows at least two and at most four decimals.
        /// </summary>
        public static string FORMAT_QTA = "###,###,##0.00##;-###,###,##0.00##";
        public static string FORMAT_PREZZO = "###,###,##0.00##;-###,###,##0.00##";
        public static string FORMAT_MAG = "##0";

        public static string FORMAT_DATETIME = "dd/MM/yyyy HH:mm:ss";
        public static string FORMAT_DATE = "dd/MM/yyyy";
    }
}
