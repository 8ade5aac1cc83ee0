/*
 * Byte codes for a document state, normal, confirmed or suspended, exposed as static readonly
 * fields.
 */
using System;

namespace BriraRa.Constants
{
    public class FlagStatoDoc
    {
        public FlagStatoDoc()
        {
        }

        public readonly static Byte Normale = 0;
        public readonly static Byte Confermato = 1;
        public readonly static Byte Sospeso = 2;
    }

}
