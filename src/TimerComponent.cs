/*
 * Attaches a timer collection to an entity and empties it when the component is released.
 */
using Carbon.Core.Entities;
using Carbon.Core.Pooling;
using Carbon.Simulation.Data;
using System.Runtime.CompilerServices;

namespace Carbon.Simulation
{
    public sealed class TimerComponent<TEntity> : PooledComponentBase<TEntity, TimerComponent<TEntity>>
        where TEntity : EntityType
    {
        /// <summary>
        /// The field is readonly, so the same collection object is reused across every use of the
        /// component.
        /// </summary>
        public readonly TimerCollection Timers = new TimerCollection();

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnPoolObjectReleased()
        {
            // Resetting here means the next entity given this component starts with no timers.
            Timers.Reset();
        }
    }
}
