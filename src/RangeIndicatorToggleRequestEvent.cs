/*
 * Pooled external event asking to change a range indicator for an owner entity, generic over the
 * entity type, so each closed type registers its own pool in its static constructor. GetEvent sets
 * all five properties from its arguments, and Clone copies them into a second pooled instance.
 * OnEventReleased resets the owner and blueprint; the other three are overwritten whenever
 * GetEvent or Clone hands the instance out again.
 */
using System.Runtime.CompilerServices;
using Carbon.Core;
using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Core.Numerics.Q64;
using static System.Runtime.CompilerServices.MethodImplOptions;

namespace Carbon.Simulation {
    public class RangeIndicatorToggleRequestEvent<TEntity> : ExternalEvent<RangeIndicatorToggleRequestEvent<TEntity>> where TEntity : EntityType {
        public Entity<TEntity> Owner { get; private set; }
        public ModificationOperation ModifyOperation { get; private set; }
        public EntityBlueprint Blueprint { get; private set; }
        public Real Radius { get; private set; }
        public bool UseWeaponRange { get; private set; }

        [MethodImpl(AggressiveInlining)]
        static RangeIndicatorToggleRequestEvent() {
            RegisterPoolablePool(new TypedPoolable<RangeIndicatorToggleRequestEvent<TEntity>>());
        }

        [MethodImpl(AggressiveInlining)]
        public override RangeIndicatorToggleRequestEvent<TEntity> Clone() {
            var ev = EventPool.GetTypedPoolable<RangeIndicatorToggleRequestEvent<TEntity>>();

            ev.Owner = Owner;
            ev.ModifyOperation = ModifyOperation;
            ev.Blueprint = Blueprint;
            ev.Radius = Radius;
            ev.UseWeaponRange = UseWeaponRange;

            return ev;
        }

        /// <summary>
        /// Every property is assigned here, so nothing left from the instance's previous use
        /// reaches the caller.
        /// </summary>
        [MethodImpl(AggressiveInlining)]
        public static RangeIndicatorToggleRequestEvent<TEntity> GetEvent(Entity<TEntity> owner, ModificationOperation modifyOperation, EntityBlueprint blueprint, Real radius, bool useWeaponRange) {
            var ev = EventPool.GetTypedPoolable<RangeIndicatorToggleRequestEvent<TEntity>>();

            ev.Owner = owner;
            ev.ModifyOperation = modifyOperation;
            ev.Blueprint = blueprint;
            ev.Radius = radius;
            ev.UseWeaponRange = useWeaponRange;

            return ev;
        }

        [MethodImpl(AggressiveInlining)]
        protected override void OnEventReleased() {
            Owner = default;
            Blueprint = default;
        }
    }
}
