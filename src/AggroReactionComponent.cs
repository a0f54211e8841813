/*
 * Pooled component holding an entity's AggroReactionAttributes. AggroReactionProcessor reads them
 * for a hit unit's report range and for whether a unit ignores reactions.
 */
namespace Carbon.Simulation
{
    using Carbon.Simulation.Data;
    using Carbon.Core.Collections;
    using Carbon.Core.Numerics.Q64;
    using System.Runtime.CompilerServices;

    public sealed class AggroReactionComponent : PooledComponentBase<Sim, AggroReactionComponent>
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static AggroReactionComponent Reserve(AggroReactionAttributes attributes)
        {
            var summary = Reserve();

            summary.Attributes = attributes;

            return summary;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnPoolObjectReleased()
        {
            base.OnPoolObjectReleased();

            // Dropped on release so the pool keeps no reference to the old attributes; Reserve
            // sets them again.
            Attributes = null;
        }

        public AggroReactionAttributes Attributes
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get;
            [MethodImpl(MethodImplOptions.NoInlining)]
            private set;
        }
    }
}
