/*
 * Byte codes for a record state, normal, cancelled or blocked, exposed as static readonly fields.
 */
using System;

namespace BriraRa.Constants
{
    public class FlagStarec
    {
        public FlagStarec()
        {
        }

        public readonly static Byte Normale = 0;
        public readonly static Byte Annullato = 1;
        public readonly static Byte Bloccato = 2;
    }
}
