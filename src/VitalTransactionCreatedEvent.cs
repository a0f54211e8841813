/*
 * Pooled external event reporting a vital transaction on an entity, along with the transaction,
 * its damage origin and whether it crosses the depletion threshold. The static constructor
 * registers a typed pool per closed generic type. GetEvent fills an instance from its arguments,
 * Clone copies all four stored properties into another pooled instance, and OnEventReleased resets
 * the owner, transaction and origin.
 */
using System;
using System.Runtime.CompilerServices;
using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Core.Services;
using static System.Runtime.CompilerServices.MethodImplOptions;

namespace Carbon.Simulation {
    public class VitalTransactionCreatedEvent<TEntity> : ExternalEvent<VitalTransactionCreatedEvent<TEntity>> where TEntity : EntityType {

        public Entity<TEntity> VitalOwner { get; private set; }
        // The name the AI's group processor reads.
        public Entity<TEntity> Entity => VitalOwner;
        public Transaction<TEntity> VitalTransaction { get; private set; }
        public Target<Sim> DamageOrigin { get; private set; }
        public bool IsCrossingDepletionThreshold { get; private set; }

        [MethodImpl(AggressiveInlining)]
        [Obsolete("Parameterless constructor required for pooling; not intended for use from code.")]
        static VitalTransactionCreatedEvent() {
            ExternalEventOfTypeBase<VitalTransactionCreatedEvent<TEntity>>.RegisterPoolablePool(new TypedPoolable<VitalTransactionCreatedEvent<TEntity>>());
        }

        [MethodImpl(AggressiveInlining)]
        public override VitalTransactionCreatedEvent<TEntity> Clone() {
            var ev = EventPool.GetTypedPoolable<VitalTransactionCreatedEvent<TEntity>>();

            ev.VitalOwner = VitalOwner;
            // VitalTransaction and DamageOrigin are copied as they are; whether that shares data
            // with the original depends on their types.
            ev.VitalTransaction = VitalTransaction;
            ev.DamageOrigin = DamageOrigin;
            ev.IsCrossingDepletionThreshold = IsCrossingDepletionThreshold;

            return ev;
        }

        [MethodImpl(AggressiveInlining)]
        public static VitalTransactionCreatedEvent<TEntity> GetEvent(Entity<TEntity> vitalOwner, Transaction<TEntity> vitalTransaction, Target<Sim> damageOrigin, bool isCrossingDepletionThreshold) {
            var ev = EventPool.GetTypedPoolable<VitalTransactionCreatedEvent<TEntity>>();

            ev.VitalOwner = vitalOwner;
            ev.VitalTransaction = vitalTransaction;
            ev.DamageOrigin = damageOrigin;
            // IsCrossingDepletionThreshold is not reset on release, but this method and Clone
            // always set it.
            ev.IsCrossingDepletionThreshold = isCrossingDepletionThreshold;

            return ev;
        }

        [MethodImpl(AggressiveInlining)]
        protected override void OnEventReleased() {
            VitalOwner = default;
            VitalTransaction = default;
            DamageOrigin = default;
        }
    }
}
