/*
 * Asks for one objective, named by key, to be removed from its owner. The event comes from the
 * pool through Reserve. Its setters are private, so GetEvent is the only way to fill it. When the
 * event is released, both fields are reset, so a reused instance carries nothing stale.
 */
using Carbon.Core.Entities;
using Carbon.Core.Events;
using System.Runtime.CompilerServices;

namespace Carbon.Simulation
{
    /// <summary>
    /// Pooled event asking to remove one objective, by key, from its owner's ObjectivesComponent.
    /// </summary>
    public sealed class RemoveObjectiveEvent<TEntity> : ExternalEvent<RemoveObjectiveEvent<TEntity>> where TEntity : EntityType
    {
        public Entity<TEntity> Entity { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }

        public string ObjectiveKey { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override RemoveObjectiveEvent<TEntity> Clone()
        {
            // Reserves a separate pooled event with the same owner and key, so releasing one copy
            // does not clear the other.
            return GetEvent(Entity, ObjectiveKey);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static RemoveObjectiveEvent<TEntity> GetEvent(Entity<TEntity> owner, string key)
        {
            RemoveObjectiveEvent<TEntity> ev = Reserve();
            ev.Entity = owner;
            ev.ObjectiveKey = key;
            return ev;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnEventReleased()
        {
            // Reset to None and null on release, so a later reuse that skips GetEvent would show
            // no owner and no key.
            Entity = Entity<TEntity>.None;
            ObjectiveKey = null;
        }
    }
}
