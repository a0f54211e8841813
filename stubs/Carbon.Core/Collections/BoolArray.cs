// Stands in for the absent engine: arrays of flags.
namespace Carbon.Core.Collections
{
    public struct BoolArray
    {
        private bool[] mValues;

        public int Length => mValues?.Length ?? 0;

        public void SetValue(int index, bool value) => mValues[index] = value;
    }

    public struct BoolArray32
    {
        public uint Bits;
    }
}
