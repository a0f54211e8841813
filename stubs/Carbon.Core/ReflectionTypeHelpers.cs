// Stands in for the absent engine: per-type constants read without reflection at the call site; the name hash is stable across runs (checksums use it).
using System;
using System.Text;

namespace Carbon.Core
{
    public static class ReflectionTypeHelpers
    {
        public static class GetType<T>
        {
            public static readonly Type kType = typeof(T);

            public static readonly string kName = typeof(T).Name;

            public static readonly int kFullNameHashCode = StableHash(typeof(T).FullName);
        }

        private static int StableHash(string text)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(text);
            return unchecked((int)CRC.Calculate(0, bytes.Length, bytes));
        }
    }
}
