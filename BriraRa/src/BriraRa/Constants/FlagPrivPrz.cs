using System;

namespace BriraRa.Constants
{
    public class FlagPrivPrz
    {
        /// <summary>
        /// Price privilege of an agent (TbAgenti.PrivPrz): 0 when the agent may not see prices.
        /// </summary>
        public readonly static Byte NoPriv = 0;
    }
}
