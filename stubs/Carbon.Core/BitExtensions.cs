// Stands in for the absent engine: iterating the set bits of a mask.
using System.Collections.Generic;

namespace Carbon.Core
{
    public static class BitExtensions
    {
        // The indices of the set bits, lowest first.
        public static IEnumerable<int> EnumerateSetBits(this uint bits)
        {
            for (int index = 0; bits != 0; ++index, bits >>= 1)
            {
                if ((bits & 1u) != 0)
                {
                    yield return index;
                }
            }
        }
    }
}
