using System.IO.Hashing;

namespace LorleTec.Internal.Core.Data.Virtual.Bindings
{
    /// <summary>
    /// The 32-bit xxHash of a byte sequence, by System.IO.Hashing.
    /// </summary>
    public static class XXHash
    {
        public static uint CalculateHash(byte[] buffer)
        {
            return XxHash32.HashToUInt32(buffer);
        }
    }
}
