/*
 * An external event pairing a producer with its rally point. It takes its instance from the base
 * class's Reserve and resets both values on release.
 */
using System.Runtime.CompilerServices;
using Carbon.Core.Entities;
using Carbon.Core.Events;

namespace Carbon.Simulation
{
    /// <summary>
    /// Pooled event told when a producer's rally point is set; a rally point of None clears it.
    /// </summary>
    public sealed class AssignRallyPointEvent : ExternalEvent<AssignRallyPointEvent>
    {
        public Entity<Sim> Producer { get; private set; }
        public Target<Sim> RallyPoint { get; private set; }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static AssignRallyPointEvent GetEvent(Entity<Sim> producer, Target<Sim> rallyPoint)
        {
            AssignRallyPointEvent ev = Reserve();
            ev.Producer = producer;
            ev.RallyPoint = rallyPoint;
            return ev;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override AssignRallyPointEvent Clone()
        {
            // Clone goes through GetEvent, so the copy is obtained the same way as any new event
            // and carries the same producer and target.
            return GetEvent(Producer, RallyPoint);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnEventReleased()
        {
            // The reset values are None rather than null, so a released instance reports the empty
            // entity and the empty target.
            Producer = Entity<Sim>.None;
            RallyPoint = Target<Sim>.None;
        }
    }
}
