/*
 * A value type that wraps one entity and defines equality, hashing and the == and != operators
 * entirely by that entity, so payloads can be compared and used as keys.
 */
using System.Runtime.CompilerServices;
using Carbon.Core.Entities;

namespace Carbon.Simulation
{
    /// <summary>
    /// One entity occupying an anchor cell, as <see cref="AnchorCellState{TEntity}"/> lists them.
    /// Two payloads are equal when they name the same entity.
    /// </summary>
    public struct AnchorCellPayload<TEntity> : System.IEquatable<AnchorCellPayload<TEntity>>
        where TEntity : EntityType
    {
        public Entity<TEntity> Entity;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public AnchorCellPayload(Entity<TEntity> entity)
        {
            Entity = entity;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool Equals(AnchorCellPayload<TEntity> other)
        {
            // This call resolves to the static object.Equals. It returns true for two nulls, false
            // when only one is null, and otherwise uses the entity's own Equals.
            return Equals(Entity, other.Entity);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override bool Equals(object obj)
        {
            // A boxed payload of the same type compares by entity; any other object, including
            // null, gives false.
            return obj is AnchorCellPayload<TEntity> other && Equals(other);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override int GetHashCode()
        {
            // This matches Equals: a null entity hashes to 0, and equal entities give equal
            // hashes, as hashed collections require.
            return Entity != null ? Entity.GetHashCode() : 0;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool operator ==(AnchorCellPayload<TEntity> lhs, AnchorCellPayload<TEntity> rhs)
        {
            return lhs.Equals(rhs);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool operator !=(AnchorCellPayload<TEntity> lhs, AnchorCellPayload<TEntity> rhs)
        {
            return !lhs.Equals(rhs);
        }
    }
}
