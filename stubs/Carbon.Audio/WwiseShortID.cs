// Stands in for the absent engine: the 32-bit id of a sound event, computed from its name (FNV-1 of the lower-case name).
using System;
using System.Globalization;

namespace Carbon.Audio
{
    public readonly struct WwiseShortID : IEquatable<WwiseShortID>
    {
        private const uint kFnvOffset = 2166136261;
        private const uint kFnvPrime = 16777619;

        public static readonly WwiseShortID Zero = new WwiseShortID(0);

        public readonly uint Value;

        public WwiseShortID(uint value)
        {
            Value = value;
        }

        public static WwiseShortID Compute(string name)
        {
            uint hash = kFnvOffset;
            foreach (char c in name.ToLowerInvariant())
            {
                hash = unchecked(hash * kFnvPrime) ^ (byte)c;
            }
            return new WwiseShortID(hash);
        }

        public static WwiseShortID TryComputeFromString(string text, WwiseShortID fallback)
        {
            if (string.IsNullOrEmpty(text))
            {
                return fallback;
            }
            if (uint.TryParse(text, NumberStyles.None, CultureInfo.InvariantCulture, out uint value))
            {
                return new WwiseShortID(value);
            }
            return Compute(text);
        }

        public bool Equals(WwiseShortID other) => Value == other.Value;

        public override bool Equals(object obj) => obj is WwiseShortID other && Equals(other);

        public override int GetHashCode() => (int)Value;

        public override string ToString() => Value.ToString(CultureInfo.InvariantCulture);

        public static bool operator ==(WwiseShortID a, WwiseShortID b) => a.Value == b.Value;

        public static bool operator !=(WwiseShortID a, WwiseShortID b) => a.Value != b.Value;
    }
}
