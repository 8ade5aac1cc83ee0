using System;

namespace BriraRa.Constants
{
    public class FlagGestMatr
    {
        /// <summary>
        /// Serial-number handling of the Opzioni GestMatr value: 0 when serial numbers are not
        /// handled.
        /// </summary>
        public readonly static Byte NonGestiti = 0;
    }
}
