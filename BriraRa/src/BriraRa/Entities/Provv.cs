/*
 * GetProvv ignores every argument, sets both out values to zero and returns an empty string.
 */
using System;

namespace BriraRa.Entities
{
    public class Provv
    {
        public static string GetProvv(string codage, string codart, string anatipo, int anacod, string codclsana, string codclsart, DateTime dataval, out decimal perc, out decimal valore)
        {
            perc = 0;
            valore = 0;
            return "";
        }
    }
}
