/*
 * Pooled external event saying whether an ability of an entity is being highlighted, generic over
 * the entity type. Because a static constructor belongs to each closed generic type, every TEntity
 * registers its own typed pool. GetEvent fills an instance from its arguments, Clone copies all
 * three properties into another pooled instance, and OnEventReleased resets the entity and
 * ability.
 */
using System.Runtime.CompilerServices;
using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Simulation.Data;
using static System.Runtime.CompilerServices.MethodImplOptions;

namespace Carbon.Simulation {
    public sealed class HighlightAbilityEvent<TEntity> : ExternalEvent<HighlightAbilityEvent<TEntity>> where TEntity : EntityType {
        public Entity<TEntity> TargetEntity { get; private set; }
        public AbilityAttributes Ability { get; private set; }
        public bool IsHighlighting { get; private set; }

        [MethodImpl(AggressiveInlining)]
        static HighlightAbilityEvent() {
            RegisterPoolablePool(new TypedPoolable<HighlightAbilityEvent<TEntity>>());
        }

        [MethodImpl(AggressiveInlining)]
        public override HighlightAbilityEvent<TEntity> Clone() {
            var ev = EventPool.GetTypedPoolable<HighlightAbilityEvent<TEntity>>();

            ev.TargetEntity = TargetEntity;
            ev.Ability = Ability;
            ev.IsHighlighting = IsHighlighting;

            return ev;
        }

        [MethodImpl(AggressiveInlining)]
        public static HighlightAbilityEvent<TEntity> GetEvent(Entity<TEntity> targetEntity, AbilityAttributes ability, bool isHighlighting) {
            var ev = EventPool.GetTypedPoolable<HighlightAbilityEvent<TEntity>>();

            ev.TargetEntity = targetEntity;
            ev.Ability = ability;
            ev.IsHighlighting = isHighlighting;

            return ev;
        }

        [MethodImpl(AggressiveInlining)]
        protected override void OnEventReleased() {
            TargetEntity = default;
            // IsHighlighting is left as it was, but GetEvent and Clone set it every time an
            // instance is handed out.
            Ability = default;
        }
    }
}
