// Stands in for the absent engine: an interned name, compared and hashed by its interned index.
using System;
using System.Collections.Generic;

namespace Carbon.Core
{
    public readonly struct Name : IEquatable<Name>, IComparable<Name>
    {
        private static readonly object sLock = new object();
        private static readonly Dictionary<string, int> sIndices = new Dictionary<string, int>(StringComparer.Ordinal);
        private static readonly List<string> sStrings = new List<string> { null };

        public static readonly Name ANY = new Name("*");

        private readonly int mIndex;

        public Name(string value)
        {
            mIndex = Intern(value);
        }

        // A label for a member of a type: "Type.Member".
        public Name(Type owner, string member)
            : this(owner.Name + "." + member)
        {
        }

        public bool IsNone => mIndex == 0;

        public int Hash => mIndex == 0 ? 0 : StableHash(sStrings[mIndex]);

        public static Name Create(string value) => new Name(value);

        public static Name Create(string value, bool reserve) => new Name(value);

        public static Name Reserve(string value) => new Name(value);

        public static Name GetName(string value) => new Name(value);

        public static Name FromString(string value) => new Name(value);

        public bool Equals(Name other) => mIndex == other.mIndex;

        public override bool Equals(object obj) => obj is Name other && Equals(other);

        public override int GetHashCode() => Hash;

        public int CompareTo(Name other) => string.CompareOrdinal(ToString(), other.ToString());

        public override string ToString()
        {
            lock (sLock)
            {
                return sStrings[mIndex] ?? string.Empty;
            }
        }

        public static bool operator ==(Name a, Name b) => a.mIndex == b.mIndex;

        public static bool operator !=(Name a, Name b) => a.mIndex != b.mIndex;

        public static implicit operator Name(string value) => new Name(value);

        public static implicit operator string(Name name) => name.ToString();

        private static int Intern(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return 0;
            }

            lock (sLock)
            {
                if (!sIndices.TryGetValue(value, out int index))
                {
                    index = sStrings.Count;
                    sStrings.Add(value);
                    sIndices.Add(value, index);
                }

                return index;
            }
        }

        // FNV-1a over the characters: the same on every machine, unlike string.GetHashCode.
        private static int StableHash(string value)
        {
            unchecked
            {
                uint hash = 2166136261;
                foreach (char c in value)
                {
                    hash = (hash ^ c) * 16777619;
                }

                return (int)hash == 0 ? 1 : (int)hash;
            }
        }
    }
}
