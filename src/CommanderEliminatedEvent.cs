/*
 * Carries one commander entity as the payload of an external event reporting that commander's
 * elimination. The GetEvent overload takes an instance from the base type's parameterless GetEvent
 * and stores the commander, and OnEventReleased resets it to default on release, so the instance
 * keeps no reference to the commander.
 */
using Carbon.Core.Entities;
using Carbon.Core.Events;

namespace Carbon.Simulation
{
    /// <summary>
    /// Intended to simply notify external parties that a commander has been eliminated.
    /// </summary>
    /// <typeparam name="TEntity">The entity type, e.g. <see cref="Carbon.Simulation.Sim"/>.</typeparam>
    public class CommanderEliminatedEvent<TEntity> : ExternalEvent<CommanderEliminatedEvent<TEntity>>
        where TEntity : EntityType
    {
        /// <summary>
        /// The setter is private, so only GetEvent and the release reset write the commander.
        /// </summary>
        public Entity<TEntity> EliminatedCommander { [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)] get; [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)] private set; }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        static CommanderEliminatedEvent()
        {
            AllocationThreshold = 4;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static CommanderEliminatedEvent<TEntity> GetEvent(Entity<TEntity> commander)
        {
            var @event = GetEvent();
            @event.EliminatedCommander = commander;
            return @event;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        protected override void OnEventReleased()
        {
            EliminatedCommander = default;
        }
    }
}
