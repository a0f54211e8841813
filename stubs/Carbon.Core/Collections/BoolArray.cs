// Stands in for the absent engine: arrays of flags.
namespace Carbon.Core.Collections
{
    public struct BoolArray
    {
        private bool[] mValues;

        // As many flags as asked for, all clear.
        public BoolArray(int length)
        {
            mValues = new bool[length];
        }

        public int Length => mValues?.Length ?? 0;

        public void SetValue(int index, bool value) => mValues[index] = value;

        // The flags live in a shared array, so setting one through a copy sets it for all copies.
        public readonly bool this[int index]
        {
            get => mValues[index];
            set => mValues[index] = value;
        }
    }

    public struct BoolArray32
    {
        public uint Bits;
    }
}
