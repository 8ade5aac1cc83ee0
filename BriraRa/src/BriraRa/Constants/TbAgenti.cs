/*
 * Nests the PrivSconti flags enum of discount privileges that can be combined.
 */
using System;

namespace BriraRa.Constants
{
    public class TbAgenti
    {
        public TbAgenti()
        {
        }

        /// <summary>
        /// The powers of two combine bitwise, for example ScoCom | Sco2 = 5, and Nessuno (0) means
        /// no flag is set.
        /// </summary>
        [Flags]
        public enum PrivSconti
        {
            Nessuno = 0,
            ScoCom = 1,
            Sco1 = 2,
            Sco2 = 4,
            Sco3 = 8,
            Sco4 = 16,
            Sco5 = 32,
            Sco6 = 64,
        }

    }
}
