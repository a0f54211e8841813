// Stands in for the absent engine: deterministic hash-code combining for value types.
using System.Collections.Generic;

namespace Carbon.Core.Utility
{
    public static class EqualityHelper
    {
        public const int InitialHashCode = 17;

        public static int CombineHashCodes(int hashCode, int value)
        {
            return unchecked(hashCode * 31 + value);
        }

        public static int GetHashCode<T>(T value)
        {
            return EqualityComparer<T>.Default.GetHashCode(value);
        }
    }
}
