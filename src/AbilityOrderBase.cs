/*
 * Base for ability orders, holding an order ID, the issuing commander, the ability's attributes,
 * an activation group owner, a completion callback and status, and the entities and targets the
 * order applies to. The two collections are readonly and created once in the constructor. Release
 * therefore empties them instead of replacing them, and the same object can be filled again.
 */
namespace Carbon.Simulation
{
    using Carbon.Core;
    using Carbon.Core.Collections;
    using Carbon.Core.Entities;
    using Carbon.Core.Pooling;
    using Carbon.Simulation.Data;
    using System.Runtime.CompilerServices;

    public abstract class AbilityOrderBase : IAbilityOrderID, IReleasable
    {
        public const int kMaxEntitiesPerAbilityOrder = 300;

        public const int kMaxTargetsPerAbilityOrder = 2;

        public ID<IAbilityOrderID> AbilityOrderID;

        public Entity<Sim> IssuingCommander;

        public AbilityAttributes Ability;

        public Entity<Sim> ActivationGroupOwner;

        public AbilityOrderFulfilledDelegate OnAbilityOrderFulfilled;

        public readonly Collection<Entity<Sim>> IssuedToEntities;

        public readonly Collection<Target<Sim>> Targets;

        public AbilityOrderFulfillmentStatus CompletedStatus;

        protected AbilityOrderBase()
        {
            IssuedToEntities = new Collection<Entity<Sim>>();
            // Targets is created with capacity kMaxTargetsPerAbilityOrder, while IssuedToEntities
            // starts at the collection's default size.
            Targets = new Collection<Target<Sim>>(kMaxTargetsPerAbilityOrder);
        }

        /// <summary>
        /// Resets every field so that an order taken again from the pool carries nothing of its
        /// previous use.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Release()
        {
            AbilityOrderID = default;
            IssuingCommander = default;
            Ability = null;
            ActivationGroupOwner = default;
            OnAbilityOrderFulfilled = null;
            IssuedToEntities.Clear();
            Targets.Clear();
            CompletedStatus = AbilityOrderFulfillmentStatus.None;
        }
    }
}
