/*
 * Synchronous event asking a commander to perform its chosen task on the given targets with the
 * given number of casters.
 */
using System;
using System.Runtime.CompilerServices;
using Carbon.Core.Collections;
using Carbon.Core.Entities;
using Carbon.Core.Events;

namespace Carbon.Simulation
{
    /// <summary>
    /// The commander performs its best task: at its targets, with as many casters.
    /// </summary>
    public sealed class PerformTaskTransientEvent : SynchronousEvent<PerformTaskTransientEvent>
    {
        public Collection<Target<Sim>> Targets { get; private set; }
        public Entity<Sim> Commander { get; private set; }
        public int CasterCount { get; private set; }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static PerformTaskTransientEvent GetEvent(Collection<Target<Sim>> targets, Entity<Sim> commander, int casterCount)
        {
            return new PerformTaskTransientEvent { Targets = targets, Commander = commander, CasterCount = casterCount };
        }
    }
}
