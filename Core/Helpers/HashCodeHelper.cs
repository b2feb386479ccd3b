/*
 * Mixes two hash codes as hash1 times 33 XOR hash2, letting overflow wrap.
 */
namespace NationalInstruments.UDC.Core.Helpers
{
    public static class HashCodeHelper
    {
        public static int CombineHashCodes(int hash1, int hash2)
        {
            unchecked
            {
                return ((hash1 << 5) + hash1) ^ hash2;
            }
        }
    }
}
