// Stands in for the absent engine: a running 32-bit FNV-1a checksum over integers. The simulation keeps
// checksums in readonly fields and passes them by value (SimController.mSimChecksum, the event system's,
// the record store's EndFrameRecord), so the running value lives in a cell that every copy shares: adding
// through a readonly field or through a copy changes the one checksum. A checksum made from an integer
// (or by MakeInitializedChecksum, or new Checksum()) gets a cell of its own; a copy meant to keep a value
// takes its Value.
namespace Carbon.Core
{
    public struct Checksum
    {
        private const uint kOffsetBasis = 2166136261;
        private const uint kPrime = 16777619;

        private sealed class Cell
        {
            public uint Value;
        }

        public static readonly Checksum kSeed = MakeInitializedChecksum();

        private Cell mCell;

        // A checksum with a cell of its own, not yet initialized (value 0).
        public Checksum()
        {
            mCell = new Cell();
            Name = default;
        }

        private Checksum(uint value)
        {
            mCell = new Cell { Value = value };
            Name = default;
        }

        // The section this checksum covers, in a hierarchy of consistency checks.
        public Name Name { get; set; }

        public int Value => unchecked((int)Raw);

        private uint Raw => mCell == null ? 0u : mCell.Value;

        public static implicit operator Checksum(int value) => new Checksum(unchecked((uint)value));
        public static implicit operator Checksum(uint value) => new Checksum(value);
        public static implicit operator int(Checksum checksum) => checksum.Value;
        public static implicit operator uint(Checksum checksum) => checksum.Raw;

        public static Checksum MakeInitializedChecksum() => new Checksum(kOffsetBasis);

        public bool IsInitialized() => Raw != 0;

        public void Clear() => Set(kOffsetBasis);

        public void ComputeHash(int seed)
        {
            Set(kOffsetBasis);
            Add(seed);
        }

        // Folds the four bytes of the value, low byte first.
        public void Add(int value)
        {
            uint hash = Raw;
            uint bits = unchecked((uint)value);
            for (int i = 0; i < 4; ++i)
            {
                hash = unchecked((hash ^ ((bits >> (8 * i)) & 0xFF)) * kPrime);
            }
            Set(hash);
        }

        // Adds the value and hands back the result, so calls chain: c = c.Accumulate(a).Accumulate(b).
        public Checksum Accumulate(int value)
        {
            Add(value);
            return this;
        }

        // Folds this section's value into the aggregate, then starts the section afresh, so each
        // section counts once.
        public void AddToAndReset(ref int aggregate)
        {
            Checksum folded = aggregate;
            folded.Add(Value);
            aggregate = folded.Value;
            Clear();
        }

        // The object's type name stands for it: the same in every run, unlike GetHashCode.
        public void Accumulate(object value)
        {
            string name = value == null ? string.Empty : value.GetType().FullName;
            foreach (char c in name)
            {
                Add(c);
            }
        }

        public static Checksum ChecksumOptimizedArray(Checksum checksum, int value)
        {
            checksum.Add(value);
            return checksum;
        }

        public static int Combine(int a, int b)
        {
            Checksum checksum = MakeInitializedChecksum();
            checksum.Add(a);
            checksum.Add(b);
            return checksum.Value;
        }

        public static int Combine(int a, int b, int c)
        {
            Checksum checksum = MakeInitializedChecksum();
            checksum.Add(a);
            checksum.Add(b);
            checksum.Add(c);
            return checksum.Value;
        }

        public override string ToString() => Value.ToString();

        public static int Combine(int a, int b, int c, int d, params int[] more)
        {
            Checksum checksum = MakeInitializedChecksum();
            checksum.Add(a);
            checksum.Add(b);
            checksum.Add(c);
            checksum.Add(d);
            foreach (int value in more)
            {
                checksum.Add(value);
            }
            return checksum.Value;
        }

        // A checksum without a cell (default) gets one here; held in a readonly field it must have
        // been made with a cell, or the new cell stays with the copy.
        private void Set(uint value)
        {
            if (mCell == null)
            {
                mCell = new Cell();
            }
            mCell.Value = value;
        }
    }
}
