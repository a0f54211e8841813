/*
 * Pairs a formation member with its offset from the group's destination, as FormationProcessor
 * records for each arranged member. Such pairs are ordered by their distance from the destination,
 * with the entity ID as the tie-break.
 */
using Carbon.Core.Entities;
using Carbon.Core.Numerics.Q64;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace Carbon.Simulation
{
    public struct OffsetFromDestination : IEquatable<OffsetFromDestination>
    {
        public readonly Entity<Sim> Entity;
        public readonly Vector2 Offset;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public OffsetFromDestination(Entity<Sim> entity, Vector2 offset)
        {
            Entity = entity;
            Offset = offset;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool Equals(OffsetFromDestination other)
        {
            // Only the entity counts here, so two records of one entity are equal whatever their
            // offsets.
            return Entity == other.Entity;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public int CompareTo(OffsetFromDestination other)
        {
            // Higher offset -> dest is further away
            if (Offset.SquaredMagnitude > other.Offset.SquaredMagnitude)
                return 1;
            // Squared lengths are enough for ordering. Offsets (3,4) and (0,5) both give 25, so
            // their entity IDs decide.
            if (Offset.SquaredMagnitude < other.Offset.SquaredMagnitude)
                return -1;

            // Higher entity ID tie-breaks
            return Entity.Id.CompareTo(other.Entity.Id);
        }

        /// <summary>
        /// Exposes CompareTo as an IComparer. Default is one shared instance.
        /// </summary>
        public sealed class Comparer : IComparer<OffsetFromDestination>
        {
            public static readonly Comparer Default = new Comparer();

            [MethodImpl(MethodImplOptions.NoInlining)]
            int IComparer<OffsetFromDestination>.Compare(OffsetFromDestination x, OffsetFromDestination y)
            {
                return x.CompareTo(y);
            }
        }
    }
}
