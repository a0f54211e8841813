/*
 * Entry point for changing suspension. It checks, in debug builds only, that the entity is alive
 * and not flagged deleted, then broadcasts the request that SuspendedProcessor handles.
 */
using System.Diagnostics;
using System.Runtime.CompilerServices;
using Carbon.Core.Entities;
using Carbon.Core.Events;

namespace Carbon.Simulation
{
    public static class SuspensionHelper
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void SetSuspensionState<TEntity>(Entity<TEntity> entity, SuspensionStateChange suspensionState, IEventBroadcaster eventBroadcaster)
            where TEntity : EntityType
        {
            AssertLifetimeStage(entity);

            eventBroadcaster.Broadcast(ModifyEntitySuspensionStateEvent.GetEvent(entity, suspensionState));
        }
        /// <summary>
        /// Conditional("DEBUG") removes calls to this method, including the evaluation of their
        /// arguments, from builds without DEBUG.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        [Conditional("DEBUG")]
        private static void AssertLifetimeStage<TEntity>(Entity<TEntity> entity)
            where TEntity : EntityType
        {
            if (entity.IsAlive && !entity.Has<IsDeletedFlag>())
                return;

            SimAssert.IsTrue(false, "Invalid Suspension State For: {0}, {1}", entity, entity.GetLifetimeStage());
        }
    } // End of SuspensionHelper
}
