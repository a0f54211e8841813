using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Carbon.Core.Collections;
using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Core.Numerics.Q64;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
    /// <summary>
    /// The AI commander is asked for a task taking the member (tracked by the component of the
    /// kind) back to base at the target.
    /// </summary>
    public sealed class ReturnToBaseTaskEvent<TTracker> : SynchronousEvent<ReturnToBaseTaskEvent<TTracker>>
    {
        public Entity<Sim> Member;
        public Entity<Sim> Target;

        public ReturnToBaseTaskEvent()
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public ReturnToBaseTaskEvent(Entity<Sim> member, Entity<Sim> target)
        {
            Member = member;
            Target = target;
        }
    }
}
