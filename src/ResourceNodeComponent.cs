using System.Runtime.CompilerServices;
using Carbon.Core.Collections;
using Carbon.Core.Entities;
using Carbon.Core.Numerics.Q64;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
    /// <summary>
    /// Pooled per-node state: the harvesters assigned to the node and those waiting for a slot.
    /// </summary>
    public sealed class ResourceNodeComponent<TEntity> : PooledComponentBase<TEntity, ResourceNodeComponent<TEntity>>, IResourceTargeter<TEntity>
        where TEntity : EntityType
    {
        public Entity<TEntity> ClosestDropOff;

        /// <summary>
        /// The store that holds the node's resources; the initializer registers the node's
        /// inventory in it.
        /// </summary>
        public Store<TEntity> Store;

        /// <summary>
        /// Set once the node is found depleted; it then gives no more.
        /// </summary>
        public bool IsInactive;

        private readonly Collection<Target<TEntity>> mTargets = new Collection<Target<TEntity>>(1);
        private ResourceNodeAttributes mAttributes;
        /// <summary>
        /// Both lists start with room for 4 and are emptied on release, so a reused component never
        /// carries another node's harvesters.
        /// </summary>
        public readonly Collection<Entity<TEntity>> AssignedHarvesters =
            new Collection<Entity<TEntity>>(4);

        public readonly Collection<Entity<TEntity>> QueuedHarvesters =
            new Collection<Entity<TEntity>>(4);

        public ResourceNodeAttributes Attributes
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return mAttributes;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            private set
            {
                mAttributes = value;
            }
        }

        public InventoryAttributes InventoryID
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return mAttributes.Inventory.Inventory.Target;
            }
        }

        /// <summary>
        /// The node's resource left, in whole units; 0 once the node is inactive.
        /// </summary>
        public int CurrentListCount
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                Inventory inventory = Store?.InventoryManager.GetInventory(InventoryID);
                return IsInactive || inventory == null ? 0 : inventory.CurrentAmountInt;
            }
        }

        /// <summary>
        /// True once the node has nothing left to give.
        /// </summary>
        public bool IsDepleted
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return CurrentListCount <= 0; }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void MarkNodeAsInactive()
        {
            IsInactive = true;
        }

        /// <summary>
        /// Gives the node back an amount of its resource; false when the node does not hold that
        /// inventory or the amount passes its capacity (then nothing is added).
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool AddInventory(InventoryAttributes inventoryID, Real amount)
        {
            Inventory inventory = Store?.InventoryManager.GetInventory(inventoryID);
            if (inventory == null || (!inventory.HasUnlimitedCapacity && inventory.CurrentAmount + amount > inventory.ActiveCap))
            {
                return false;
            }
            inventory.AddAmount(amount);
            return true;
        }

        /// <summary>
        /// Registers a harvester as working this node; false when it already was.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool EnterHarvester(Entity<TEntity> harvester)
        {
            QueuedHarvesters.Remove(harvester);
            if (AssignedHarvesters.Contains(harvester))
            {
                return false;
            }
            AssignedHarvesters.Add(harvester);
            return true;
        }

        /// <summary>
        /// Takes a harvester off the node, assigned or queued; false when it was on neither.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool ExitHarvester(Entity<TEntity> harvester)
        {
            bool wasQueued = QueuedHarvesters.Remove(harvester);
            return AssignedHarvesters.Remove(harvester) || wasQueued;
        }

        /// <summary>
        /// The closest drop-off asks for the drop-off nearest the node, as the harvest reporter
        /// keeps it; the closest swarm target is the node itself. Empty when there is none.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public Collection<Target<TEntity>> GetTargets(QueryType queryType, Entity<TEntity> harvester, Entity<TEntity> resourceNode)
        {
            mTargets.Clear();
            Entity<TEntity> target = queryType == QueryType.ClosestDropOff ? ClosestDropOff : resourceNode;
            if (target.IsValid)
            {
                mTargets.Add(Target<TEntity>.Create(target));
            }
            return mTargets;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static ResourceNodeComponent<TEntity> Reserve(
            ResourceNodeAttributes attributes)
        {
            ResourceNodeComponent<TEntity> component = PooledComponentBase<TEntity, ResourceNodeComponent<TEntity>>.Reserve();
            component.Attributes = attributes;
            return component;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnPoolObjectReleased()
        {
            AssignedHarvesters.Clear();
            QueuedHarvesters.Clear();
            mTargets.Clear();
            ClosestDropOff = Entity<TEntity>.None;
            Store = null;
            IsInactive = false;
            // Lists are emptied before the base release returns the object to the pool.
            base.OnPoolObjectReleased();
        }
    }
}
