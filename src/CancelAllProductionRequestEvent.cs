/*
 * A pooled synchronous event that carries one producer entity. GetEvent takes an instance from the
 * shared pool and sets Producer. OnEventReleased nulls Producer so a pooled instance does not keep
 * the entity referenced.
 */
#region ========================================================================================================================================================================================

using System.Runtime.CompilerServices;
using Carbon.Core;
using Carbon.Core.Entities;
using Carbon.Core.Events;

#endregion ========================================================================================================================================================================================

namespace Carbon.Simulation
{
    public sealed class CancelAllProductionRequestEvent:SynchronousEvent<CancelAllProductionRequestEvent>
    {
        public Entity<Sim> Producer { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static CancelAllProductionRequestEvent GetEvent(Entity<Sim> producer)
        {
            // Instances come from a pool rather than from new, so Producer must be assigned on
            // every reservation.
            var e = BasePoolManager<CancelAllProductionRequestEvent>.Pool.Reserve();
            e.Producer = producer;
            return e;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnEventReleased() { Producer = null; }
    }
}
