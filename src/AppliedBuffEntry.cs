/*
 * Pairs a buff with an integer scalar, such as a stack count. Equality and hashing look at the
 * buff alone, so two entries with the same buff but different scalars compare equal; the checksum
 * folds in both values.
 */
using System;
using System.Runtime.CompilerServices;
using Carbon.Core;
using Carbon.Core.Entities;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
    public struct AppliedBuffEntry : IEquatable<AppliedBuffEntry>
    {
        public BuffAttributes Buff;
        public int Scalar;

        #region // Constructors //

        [MethodImpl(MethodImplOptions.NoInlining)]
        public AppliedBuffEntry(BuffAttributes buff, int scalar)
        {
            Buff = buff;
            Scalar = scalar;
        }

        #endregion // Constructors //

        #region // Comparison //

        /// <summary>
        /// Scalar is ignored here, so an equality-based search finds the entry for a buff whatever
        /// its scalar; buffs are compared with BuffAttributes' == operator.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool Equals(AppliedBuffEntry other)
        {
            // Only matters to get uniqueness of buff
            return Buff == other.Buff;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override bool Equals(object obj)
        {
            return obj is AppliedBuffEntry && Equals((AppliedBuffEntry)obj);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override int GetHashCode()
        {
            // Hashes only the buff so that it agrees with Equals; a null buff hashes to 0.
            return Buff?.GetHashCode() ?? 0;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool operator ==(AppliedBuffEntry lhs, AppliedBuffEntry rhs)
        {
            return lhs.Equals(rhs);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool operator !=(AppliedBuffEntry lhs, AppliedBuffEntry rhs)
        {
            return !(lhs == rhs);
        }

        #endregion // Comparison //

        /// <summary>
        /// The buff and its stack count; a buffer's checksum folds these in applied order.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public int GetChecksum()
        {
            // Example: a buff checksum of 5 with Scalar 2 gives 5 * 31 + 2 = 157. A null buff
            // contributes 0, which leaves just Scalar.
            return ((Buff != null ? Buff.GetChecksum() : 0) * 31) + Scalar;
        }
    }
}
