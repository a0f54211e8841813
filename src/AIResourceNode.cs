namespace Carbon.Simulation
{
    using Carbon.Core.Collections;
    using Carbon.Core.Entities;
    using Carbon.Core.Pooling;
    using Carbon.Simulation.Data;
    using System.Runtime.CompilerServices;

    public sealed class AIResourceNode
    {
        private const int kExpectedHarvesterCount = 5;
        private const int kExpectedResourceNodeCount = 12;

        private static StackPool<AIResourceNode> sPool;
        private static int sPoolUsers;
        public readonly Collection<Entity<Sim>> AssignedWorkers;
        public Entity<Sim> ResourceNode;
        public Entity<Sim> DropOffEntity;
        public InventoryAttributes Resource;
        public int OptimalHarvesterCount;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public AIResourceNode()
        {
            AssignedWorkers = new Collection<Entity<Sim>>(kExpectedHarvesterCount);
        }

        /// <summary>Initializes the pooling system.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Initialize()
        {
            // The simulations of one process share the pool: the first to initialize makes it.
            if (sPoolUsers++ > 0)
            {
                return;
            }
            // Initial pool size of 12 nodes.
            sPool = new StackPool<AIResourceNode>(kExpectedResourceNodeCount);
        }

        /// <summary>Shuts down the pooling system.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Shutdown()
        {
            // The last simulation to shut down ends it.
            if (--sPoolUsers > 0)
            {
                return;
            }
            sPool.Release();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static AIResourceNode Reserve()
        {
            var node = sPool.Reserve();
            return node;
        }

        /// <summary>Releases a node to the pool.</summary>
        /// <param name="resourceNode">The node to release.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void Release(AIResourceNode resourceNode)
        {
            sPool.Release(resourceNode);
        }

        /// <summary>Releases an AIResourceNode for later use.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Release()
        {
            // Clears the fields and returns the node to the pool. The caller must not use it
            // afterward.
            OnPoolObjectReleased();
        }

        /// <summary>Handles the event when pool object is requested to release itself.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnPoolObjectReleased()
        {
            // Clear.
            AssignedWorkers.Clear();
            ResourceNode = null;
            DropOffEntity = null;
            Resource = null;
            OptimalHarvesterCount = 0;
            // Fields are reset before returning, so a reserved node starts empty.
            Release(this);
        }
    }
}
