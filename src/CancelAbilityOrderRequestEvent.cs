/*
 * Holds the data of a request to cancel ability orders, plus a notice that an order was released.
 * The cancel event names the order either by ability or by order ID: each GetEvent overload sets
 * one and defaults the other, along with the status filter and whether uninterruptible abilities
 * may be stopped. Its caster collection is allocated once per instance, each GetEvent appends one
 * caster, and OnEventReleased empties it. CancelAbilityOrderRequestRecord keeps the same request
 * for one caster as a value whose fields are set only by its constructor.
 */
namespace Carbon.Simulation
{
    using Carbon.Core;
    using Carbon.Core.Collections;
    using Carbon.Core.Entities;
    using Carbon.Core.Events;
    using Carbon.Simulation.Data;
    using System.Runtime.CompilerServices;

    #region CancelAbilityOrderRequestRecord

    /// <summary>
    /// Unlike the event, a record carries both the ability and the order ID at once, exactly as
    /// passed to its constructor, and exactly one caster.
    /// </summary>
    public struct CancelAbilityOrderRequestRecord
    {
        public readonly Entity<Sim> CasterEntity;

        public readonly AbilityAttributes AbilityToCancel;

        public readonly ID<IAbilityOrderID> AbilityIDToCancel;
        
        public readonly AbilityOrderStatusFilter OrderStatusFilter;
        
        public readonly bool CanStopUninterruptibleAbilities;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public CancelAbilityOrderRequestRecord(
            Entity<Sim> casterEntity,
            AbilityAttributes abilityToCancel,
            ID<IAbilityOrderID> abilityIDToCancel,
            AbilityOrderStatusFilter orderStatusFilter,
            bool canStopUninterruptibleAbilities)
        { 
            CasterEntity = casterEntity;
            AbilityToCancel = abilityToCancel;
            AbilityIDToCancel = abilityIDToCancel;
            OrderStatusFilter = orderStatusFilter;
            CanStopUninterruptibleAbilities = canStopUninterruptibleAbilities;
        }
    }

    #endregion  

    #region AbilityOrderReleasedEvent

    public class AbilityOrderReleasedEvent : SynchronousEvent<AbilityOrderReleasedEvent>
    {
        public ID<IAbilityOrderID> AbilityOrderID { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }

        /// <summary>
        /// Only the order ID is carried; OnEventReleased sets it back to default.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static AbilityOrderReleasedEvent GetEvent(ID<IAbilityOrderID> abilityOrder)
        {
            var instance = GetEvent();
            instance.AbilityOrderID = abilityOrder;
            return instance;
        }
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnEventReleased()
        {
            this.AbilityOrderID = default;
        }
    }

    #endregion

    #region CancelAbilityOrderRequestEvent

    public sealed class CancelAbilityOrderRequestEvent : SynchronousEvent<CancelAbilityOrderRequestEvent>
    {
        public readonly Collection<Entity<Sim>> CasterEntities;

        public AbilityAttributes AbilityToCancel { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }

        public ID<IAbilityOrderID> AbilityOrderIDToCancel { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }

        public AbilityOrderStatusFilter OrderStatusFilter { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }

        public bool CanStopUninterruptibleAbilities { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }

        /// <summary>
        /// Marked Obsolete so that direct calls are flagged; the caster collection made here lives
        /// as long as the instance.
        /// </summary>
        [System.Obsolete("Parameterless constructor required for pooling; not intended for use from code.")]
        public CancelAbilityOrderRequestEvent()
        {
            CasterEntities = new Collection<Entity<Sim>>();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static CancelAbilityOrderRequestEvent GetEvent(
            Entity<Sim> caster,
            AbilityAttributes abilityToCancel,
            AbilityOrderStatusFilter orderStatusFilter,
            bool canStopUninterruptibleAbilities)
        {
            var instance = GetEvent();
            // Add appends, so the collection holds only this caster because it is empty at
            // creation and cleared by OnEventReleased.
            instance.CasterEntities.Add(caster);
            instance.AbilityToCancel = abilityToCancel;
            // The ID is reset so that only AbilityToCancel names the order in this form of the
            // request.
            instance.AbilityOrderIDToCancel = default;
            instance.OrderStatusFilter = orderStatusFilter;
            instance.CanStopUninterruptibleAbilities = canStopUninterruptibleAbilities;
            return instance;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static CancelAbilityOrderRequestEvent GetEvent(
            Entity<Sim> caster,
            ID<IAbilityOrderID> abilityOrderID,
            AbilityOrderStatusFilter orderStatusFilter,
            bool canStopUninterruptibleAbilities)
        {
            var instance = GetEvent();
            instance.CasterEntities.Add(caster);
            // Mirror of the other overload: the ability is defaulted and only the order ID names
            // the order.
            instance.AbilityToCancel = default;
            instance.AbilityOrderIDToCancel = abilityOrderID;
            instance.OrderStatusFilter = orderStatusFilter;
            instance.CanStopUninterruptibleAbilities = canStopUninterruptibleAbilities;
            return instance;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnEventReleased()
        {
            // Clearing the casters here is what keeps the next GetEvent from adding to a previous
            // request's list.
            this.CasterEntities.Clear();
            this.AbilityToCancel = default;
            this.AbilityOrderIDToCancel = default;
            this.OrderStatusFilter = default;
            this.CanStopUninterruptibleAbilities = default;
        }
    }
    
    #endregion
}
