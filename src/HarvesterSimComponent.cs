using System.Runtime.CompilerServices;
using Carbon.Attributes;
using Carbon.Core;
using Carbon.Core.Components;
using Carbon.Core.Entities;
using Carbon.Core.Graph;
using Carbon.Core.Lookup;
using Carbon.Core.Numerics;
using Carbon.Core.Numerics.Q64;
using Carbon.Core.Pipeline;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
    /// <summary>
    /// Pooled base class. OnPoolObjectReleased resets the node and cargo fields to None before
    /// returning the object to the pool, so a reused instance never carries stale targets.
    /// </summary>
    public abstract class HarvesterComponentBase<TEntity, TComponent> : PooledComponentBase<TEntity, TComponent>
        where TEntity : EntityType
        where TComponent : HarvesterComponentBase<TEntity, TComponent>, new()
    {
        #region State

        public Entity<TEntity> CurrentResourceNode;
        public HarvesterAttributes Attributes;

        public InventoryAttributes CurrentResourceNodeType;
        public InventoryAttributes CurrentCargoType;
        #endregion

        #region Lifetime Management
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnPoolObjectReleased()
        {
            CurrentResourceNode = Entity<TEntity>.None;
            Attributes = null;

            CurrentResourceNodeType = InventoryAttributes.None;
            CurrentCargoType = InventoryAttributes.None;

            // The base Release hands the object back to the pool after this reset, so a
            // concurrent Reserve never sees old values.
        }
        #endregion
    }

    public sealed class HarvesterSimComponent : HarvesterComponentBase<Sim, HarvesterSimComponent>, IHarvester<Sim>
    {
        #region State

        public Real ElapsedTime;
        public HarvestStateBase CurrentState;

        public Entity<Sim> CurrentDropOff;

        /// <summary>
        /// The drop-off the returning state heads for; Invalid until one is chosen.
        /// </summary>
        public Entity<Sim> TargetDropOffEntity;
        public Entity<Sim> ClosestResourceNode;

        /// <summary>
        /// The node the harvester works with now: its drop-off while it has one, its resource node
        /// otherwise.
        /// </summary>
        public Entity<Sim> CurrentNode => CurrentDropOff.IsValid ? CurrentDropOff : CurrentResourceNode;

        public bool HasGoal;
        public bool ResourceNodeTypeIsDirty;

        public bool CargoTypeIsDirty;
        #endregion

        #region Ready State Flags

        public bool IsHarvestingNode;

        public bool IsDroppingOff;

        /// <summary>
        /// Set once the harvester first heads back with cargo; it stays set.
        /// </summary>
        public bool IsReturning;

        /// <summary>
        /// Loaded into its node: the harvester stands within its reach of the node it is assigned
        /// to. The harvesting state sets it each time it looks at the node.
        /// </summary>
        public bool IsLoaded { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }
        #endregion

        #region Harvesting

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void CancelHarvester()
        {
            IsLoaded = false;
        }

        /// <summary>
        /// Takes from the node's inventory of the resource as much as the deposit inventory has
        /// room for (what the node has left when that is less) and puts it in the deposit.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void StartHarvesting(Entity<Sim> resourceNode, InventoryAttributes resourceType, Inventory depositInventory)
        {
            Inventory nodeInventory = StoreHelper<Sim>.GetInventoryForEntity(resourceNode, resourceType);
            if (nodeInventory == null || depositInventory == null)
            {
                return;
            }

            Real taken = nodeInventory.RemoveAmount(depositInventory.ActiveCap - depositInventory.CurrentAmount);
            depositInventory.AddAmount(taken);
        }
        #endregion
        
        #region Setup and Teardown

        /// <summary>
        /// Only the attributes, the timer and the state are set here. The remaining flags and the
        /// drop-off rely on the values left by the previous release.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static HarvesterSimComponent Reserve(HarvesterAttributes attributes, HarvestStateBase harvestState)
        {
            HarvesterSimComponent retComponent = PooledComponentBase<Sim, HarvesterSimComponent>.Reserve();

            retComponent.Attributes = attributes;
            retComponent.ElapsedTime = Real.Zero;
            retComponent.CurrentState = harvestState;

            return retComponent;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnPoolObjectReleased()
        {
            base.OnPoolObjectReleased();
            CurrentDropOff = Entity<Sim>.None;
            TargetDropOffEntity = Entity<Sim>.None;
            ClosestResourceNode = Entity<Sim>.None;
            HasGoal = false;
            ResourceNodeTypeIsDirty = false;
            CargoTypeIsDirty = false;
            IsHarvestingNode = false;
            IsDroppingOff = false;
            IsReturning = false;
            IsLoaded = false;
        }

        /// <summary>
        /// Deterministic state hash used for consistency checks. Every field that affects the
        /// simulation must be folded in, in a fixed order.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public int GetChecksum()
        {
            int checksum = 0;

            checksum = (checksum * 397) ^ ElapsedTime.GetHashCode();
            checksum = (checksum * 397) ^ CurrentState.GetType().GetHashCode();

            checksum = (checksum * 397) ^ CurrentResourceNode.GetEntityId().GetHashCode();
            checksum = (checksum * 397) ^ Attributes.GetHashCode();
            checksum = (checksum * 397) ^ CurrentResourceNodeType.GetHashCode();
            checksum = (checksum * 397) ^ CurrentCargoType.GetHashCode();

            checksum = (checksum * 397) ^ CurrentDropOff.GetEntityId().GetHashCode();
            // Because multiplication binds tighter than the conditional, true mixes in 3 and false
            // mixes in 5 * 397, which is 1985.
            checksum = (checksum * 397) ^ (HasGoal ? 3 : 5 * 397);
            checksum = (checksum * 397) ^ (ResourceNodeTypeIsDirty ? 3 : 5 * 397);
            checksum = (checksum * 397) ^ (IsHarvestingNode ? 3 : 5 * 397);
            checksum = (checksum * 397) ^ (CargoTypeIsDirty ? 3 : 5 * 397);

            checksum = (checksum * 397) ^ (IsDroppingOff ? 3 : 5 * 397);
            return checksum;
        }
        #endregion
    }
}
