using System;

namespace BriraRa.Constants
{
    public class FlagGestLotti
    {
        /// <summary>
        /// Lot handling of the Opzioni GestLotti value: 0 when lots are not handled.
        /// </summary>
        public readonly static Byte NonGestiti = 0;
    }
}
