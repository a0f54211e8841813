// Stands in for the absent engine: deterministic hash builder (the same on every machine and run).
namespace Carbon.Core
{
    public struct HashCode
    {
        private int mValue;

        public void Append(int value)
        {
            mValue = unchecked(mValue * 31 + value);
        }

        public static implicit operator int(HashCode hashCode) => hashCode.mValue;
    }
}
