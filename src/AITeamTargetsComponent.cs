namespace Carbon.Simulation
{
    using Carbon.Core.Collections;
    using Carbon.Core.Entities;
    using Carbon.Core.Numerics.Q64;
    using System.Collections.Generic;
    using System.Runtime.CompilerServices;

    /// <summary>Component for AI tactical management.</summary>
    public sealed class AITeamTargetsComponent : PooledComponentBase<Sim, AITeamTargetsComponent>
    {
        private const int kExpectedMaxTeams = 4;

        /// <summary>A dictionary of enemies to determine their priority order.</summary>
        public Dictionary<Entity<Sim>, Collection<Entity<Sim>>> TargetPriorityOrder;

        /// <summary>
        /// For each attack wave, the entities its defenders fall back to.
        /// </summary>
        public readonly Collection<Collection<Entity<Sim>>> DefenseTargets = new Collection<Collection<Entity<Sim>>>();

        /// <summary>Handles the event when pool object is requested to release itself.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnPoolObjectReleased()
        {
            // Cleared on release so a reused component starts with no priorities. The dictionary
            // instance itself is kept.
            TargetPriorityOrder.Clear();
        }
    }
}
