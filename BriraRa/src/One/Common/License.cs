using System;
using System.Text;

namespace One.Common
{
    public class License
    {
        /// <summary>
        ///  Le licenze attuali sono costituite dalla concatenzazione di 4 blocchi e dal relativo checksum
        ///         e_xxxxxx-xxxxxx-xxxxxx-xxxxxx-xxxx + checksum(2 B) = 29 char
        ///         xxxxxx e' un intero (6cifre decimali)
        /// </summary>
        public static string ComputeChecksum(string block1, string block2, string block3, string block4)
        {
            int checksum = 0;
            checksum = ComputeChecksum(block1);
            checksum += ComputeChecksum(block2);
            checksum += ComputeChecksum(block3);
            checksum += ComputeChecksum(block4);
            // Keeps the low byte of the summed codes, e.g. 0x1A3 becomes 0xA3, so the result is
            // always two hex digits.
            checksum &= 0xFF;
            return checksum.ToString("X2").ToUpper();
        }
        private static int ComputeChecksum(string data)
        {
            int checksum = 0;
            // Uppercased first, so letter case never changes the checksum.
            data = data.ToUpper();
            foreach (char ch in data)
            {
                // Characters outside ASCII encode as '?' and add 63.
                checksum += Encoding.ASCII.GetBytes(new char[] { ch }, 0, 1)[0];
            }
            return checksum;
        }
    }
}
