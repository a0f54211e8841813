// Stands in for the absent engine: checksums of plain values that are the same on every machine.
namespace Carbon
{
    public static class ChecksumExtensions
    {
        // FNV-1a over the characters; null gives 0.
        public static int GetChecksum(this string value)
        {
            if (value == null)
            {
                return 0;
            }

            uint hash = 2166136261;
            foreach (char c in value)
            {
                hash = unchecked((hash ^ c) * 16777619);
            }
            return unchecked((int)hash);
        }

        public static int GetChecksum(this bool value) => value ? 1 : 0;

        public static int GetValueOrNullChecksum<T>(this T value) where T : struct, System.Enum => System.Convert.ToInt32(value);
    }
}
