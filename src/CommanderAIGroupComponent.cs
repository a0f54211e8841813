/*
 * Pooled component listing a commander's AI groups: the member groups plus separate worker and
 * building groups. Release empties the list and resets both handles to Entity<Sim>.Invalid, so a
 * reused instance starts with no group references.
 */
using System.Runtime.CompilerServices;
using System.Timers;
using Carbon.Core;
using Carbon.Core.Entities;
using Carbon.Core.Collections;
using Carbon.Core.Math;
using Carbon.Core.Numerics.Q64;
using Carbon.Simulation.Data;
using Carbon.Simulation.Events;

namespace Carbon.Simulation
{
    public sealed class CommanderAIGroupComponent : PooledComponentBase<Sim, CommanderAIGroupComponent>
    {
        /// <summary>
        /// Initial capacity of the member list, also passed back to Clear on release.
        /// </summary>
        private const int kExpectedGroupCount = 16;
        public readonly Collection<Entity<Sim>> MemberGroups = new Collection<Entity<Sim>>(kExpectedGroupCount);
        public Entity<Sim> WorkerAIGroup;
        public Entity<Sim> BuildingAIGroup;

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnPoolObjectReleased()
        {
            MemberGroups.Clear(kExpectedGroupCount);
            WorkerAIGroup = Entity<Sim>.Invalid;
            BuildingAIGroup = Entity<Sim>.Invalid;
        }
    }
}
