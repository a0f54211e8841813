namespace Carbon.Simulation
{
    using Carbon.Core;
    using Carbon.Core.Collections;
    using Carbon.Core.Entities;
    using Carbon.Core.Pooling;
    using Carbon.Simulation.Data;
    using System.Runtime.CompilerServices;

    /// <summary>Component for AI Harvesting.</summary>
    public sealed class AIHarvestingComponent : PooledComponentBase<Sim, AIHarvestingComponent>
    {
        private const int kExpectedResourceNodeCount = 2;

        /// <summary>Stores the nodes assigned to each commander </summary>
        public readonly Collection<AIResourceNode> ResourceNodes;

        /// <summary>
        /// Set for the first commander when it is created, and for every commander when the
        /// drop-off changes. Counting code reads it from Commanders[0].
        /// </summary>
        public AbilityAttributes WorkerProductionAbility;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public AIHarvestingComponent()
        {
            ResourceNodes = new Collection<AIResourceNode>(kExpectedResourceNodeCount);
        }

        /// <summary>Handles the event when pool object is requested to release itself.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnPoolObjectReleased()
        {
            // Each node goes back to the shared pool before the list is cleared. Clearing first
            // would lose the nodes.
            for (var i = 0; i < ResourceNodes.Count; i++)
            {
                ResourceNodes[i].Release();
            }
            ResourceNodes.Clear();
        }
    }
}
