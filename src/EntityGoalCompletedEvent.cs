/*
 * A synchronous event pairing an entity with the GoalResult of its goal. The instance is reserved
 * from the base class and both values are reset on release.
 */
using System.Runtime.CompilerServices;
using Carbon.Core.Entities;
using Carbon.Core.Events;

namespace Carbon.Simulation
{
    /// <summary>
    /// Tells whoever waits on an entity that its goal completed, and how.
    /// </summary>
    public sealed class EntityGoalCompletedEvent : SynchronousEvent<EntityGoalCompletedEvent>
    {
        public Entity<Sim> Entity { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }
        public GoalResult Result { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static EntityGoalCompletedEvent GetEvent(Entity<Sim> entity, GoalResult result)
        {
            // Reserve from the base class supplies the instance; this method only sets the two
            // values on it.
            var newEvent = Reserve();
            newEvent.Entity = entity;
            newEvent.Result = result;
            return newEvent;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnEventReleased()
        {
            // Both values go to None, so a released instance reports no entity and no result
            // instead of the last ones.
            Entity = Entity<Sim>.None;
            Result = GoalResult.None;
        }
    }
}
