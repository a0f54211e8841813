// Stands in for the absent engine: a running 32-bit FNV-1a checksum over integers, a value type.
namespace Carbon.Core
{
    public struct Checksum
    {
        private const uint kOffsetBasis = 2166136261;
        private const uint kPrime = 16777619;

        public static readonly Checksum kSeed = MakeInitializedChecksum();

        private uint mValue;

        // The section this checksum covers, in a hierarchy of consistency checks.
        public Name Name { get; set; }

        public int Value => unchecked((int)mValue);

        public static implicit operator Checksum(int value) => new Checksum { mValue = unchecked((uint)value) };
        public static implicit operator Checksum(uint value) => new Checksum { mValue = value };
        public static implicit operator int(Checksum checksum) => checksum.Value;
        public static implicit operator uint(Checksum checksum) => checksum.mValue;

        public static Checksum MakeInitializedChecksum() => new Checksum { mValue = kOffsetBasis };

        public bool IsInitialized() => mValue != 0;

        public void Clear() => mValue = kOffsetBasis;

        public void ComputeHash(int seed)
        {
            mValue = kOffsetBasis;
            Add(seed);
        }

        // Folds the four bytes of the value, low byte first.
        public void Add(int value)
        {
            uint bits = unchecked((uint)value);
            for (int i = 0; i < 4; ++i)
            {
                mValue = unchecked((mValue ^ ((bits >> (8 * i)) & 0xFF)) * kPrime);
            }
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
    }
}
